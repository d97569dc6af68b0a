/*
 * Formatting helpers: currency gets a dollar sign, thousands separators and up to two decimals,
 * plain numbers get up to one decimal, and PascalCase names are split into words.
 */
namespace TELSANIA.Constants
{
	public static class StringFormatUtilities
	{
		public static string ToCurrencyString(this double amount)
		{
			return string.Format("${0:#,0.##}", amount);
		}

		public static string ToFormattedNumber(double amount)
		{
			return string.Format("{0:#,0.#}", amount);
		}

		public static string ToFriendlyName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return "";
			}
			System.Text.StringBuilder stringBuilder = ObjectPool.AcquireStringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				// A space goes before each capital except the first character, so "TotalCost"
				// becomes "Total Cost" and "ABC" becomes "A B C".
				if (i > 0 && char.IsUpper(c))
				{
					stringBuilder.Append(' ');
				}
				stringBuilder.Append(c);
			}
			return ObjectPool.ReleaseToString(stringBuilder);
		}
	}
}
