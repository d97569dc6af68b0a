using System;

/// <summary>
/// A search text split into words; a text passes when it holds every word. An empty search is
/// inactive and lets everything through.
/// </summary>
public readonly struct WordFilter : IEquatable<WordFilter>
{
	static readonly char[] Separators = { ' ', '\t', '\r', '\n' };

	public readonly string Filter;
	readonly string[] Words;

	public bool IsActive => Words != null && Words.Length > 0;

	public WordFilter(string filter)
	{
		Filter = filter ?? string.Empty;
		Words = Filter.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
	}

	public static implicit operator WordFilter(string filter) => new WordFilter(filter);

	public bool Allows(string text, bool ignoreCase = true)
	{
		if (!IsActive) return true;
		if (string.IsNullOrEmpty(text)) return false;

		var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
		foreach (var word in Words)
		{
			if (text.IndexOf(word, comparison) < 0) return false;
		}
		return true;
	}

	/// <summary>
	/// Passes when any of the texts passes.
	/// </summary>
	public bool Allows(params string[] texts)
	{
		if (!IsActive) return true;
		foreach (var text in texts)
		{
			if (Allows(text, true)) return true;
		}
		return false;
	}

	/// <summary>
	/// Passes when the filter is off or any of the item's search tags passes; an item without tags
	/// passes only an inactive filter.
	/// </summary>
	public bool AllowsSearchTags(IHasTags item) => !IsActive || (item?.SearchTags != null && Allows(item.SearchTags));

	public bool Equals(WordFilter other) => string.Equals(Filter ?? string.Empty, other.Filter ?? string.Empty);
	public override bool Equals(object obj) => obj is WordFilter other && Equals(other);
	public override int GetHashCode() => (Filter ?? string.Empty).GetHashCode();
}
