using System.Globalization;
using System.Text.RegularExpressions;

namespace LocalisationUnits
{
	/// <summary>
	/// Reads a distance typed the way Displaying shows it ("1.5m", "3ft 2.5in", "-2in") back into
	/// metres. A number without a unit is in the user's units (metres, or feet for imperial/US).
	/// </summary>
	public static class Parsing
	{
		private const string Number = @"\d+(?:[.,]\d*)?|[.,]\d+";
		private static readonly Regex Whole = new Regex(@"^\s*-?(?:\s*(?:" + Number + @")\s*(?:m|ft|in)?)+\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		private static readonly Regex Part = new Regex(@"(?<number>" + Number + @")\s*(?<unit>m|ft|in)?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		public static bool TryParseLocalised(string text, out float metres)
		{
			var parsed = TryParseLocalised(text, out double value);
			metres = (float)value;
			return parsed;
		}

		public static bool TryParseLocalised(string text, out double metres)
		{
			metres = double.NaN;
			if (text == null || !Whole.IsMatch(text))
				return false;

			var parts = Part.Matches(text);
			var total = 0d;
			foreach (Match part in parts)
			{
				var unit = part.Groups["unit"];
				// A bare number stands alone; "3ft 2in" needs a unit on every part.
				if (!unit.Success && parts.Count > 1)
					return false;

				// Displaying writes the culture's decimal mark and no group separators.
				var value = double.Parse(part.Groups["number"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
				total += unit.Value.ToLowerInvariant() switch
				{
					"m" => value,
					"ft" => value * Constants.MetresPerFoot,
					"in" => value * Constants.MetresPerInch,
					_ => LocalisationPrefs.ToMeters(value),
				};
			}

			metres = text.TrimStart().StartsWith("-") ? -total : total;
			return true;
		}
	}
}
