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

	/// <summary>
	/// Returns name when no existing name uses it, else name with the next free number after
	/// lastIndex ("Sequence 2"), keeping that number in lastIndex.
	/// </summary>
	public static string MakeUniqueName(this string name, System.Collections.Generic.IEnumerable<string> existingNames, ref int lastIndex)
	{
		var names = new System.Collections.Generic.HashSet<string>(existingNames);
		var unique = name;
		while (names.Contains(unique))
			unique = $"{name} {++lastIndex}";
		return unique;
	}
}
