public static class StringExtensions
{
	public static StringSpliterator Spliterate(this string input, params string[] separators) => new StringSpliterator(input, separators);

	/// <summary>
	/// Finds the first of any separator at or after findStart. Returns its index and moves findStart
	/// past it; with none left, returns the input's length and sets findStart to -1.
	/// </summary>
	public static int IndexOfSeparatorAnyBetween(this string input, string[] separators, ref int findStart)
	{
		var bestIndex = -1;
		var bestLength = 0;
		foreach (var separator in separators)
		{
			var index = input.IndexOf(separator, findStart, System.StringComparison.Ordinal);
			if (index >= 0 && (bestIndex < 0 || index < bestIndex))
			{
				bestIndex = index;
				bestLength = separator.Length;
			}
		}

		if (bestIndex < 0)
		{
			findStart = -1;
			return input.Length;
		}

		findStart = bestIndex + bestLength;
		return bestIndex;
	}
}
