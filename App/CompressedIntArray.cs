/*
 * Holds a set of integers in two interchangeable forms, an int array and a Base64 string,
 * converting lazily between them so JSON stores only the string. The string is a 7-bit encoded
 * version number followed by DeltaRangeEncoding output.
 */
using System;
using System.IO;
using Newtonsoft.Json;

// Especially useful for sets of small IDs that are sparse or dense, like keys or indexes in an array.
[Serializable]
public class CompressedIntArray
{
	[JsonIgnore]
	private string _base64;
	[JsonProperty("base64")]
	public string Base64
	{
		// DeltaRangeEncoding.Encode sorts the passed array in place, so reading Base64 also
		// reorders the array held in Values.
		get => _base64 ??= EncodeBase64(_values);
		set
		{
			_base64 = value;
			// Clearing the other form makes its getter rebuild it from the new value on the next
			// read.
			_values = null;
		}
	}

	[JsonIgnore]
	private int[] _values;
	[JsonIgnore]
	public int[] Values
	{
		get => _values ??= DecodeBase64(_base64);
		set
		{
			_values = value;
			_base64 = null;
		}
	}

	public CompressedIntArray() { }
	public CompressedIntArray(string base64) => _base64 = base64;
	public CompressedIntArray(int[] values) => _values = values;


	private static string EncodeBase64(int[] values)
	{
		if (values == null) return null;
		using var memoryStream = new MemoryStream(values.Length);
		using var writer = new Base7BinaryWriter(memoryStream);
		// The version prefix lets DecodeBase64 reject data it cannot read; any version other than
		// 1 decodes to null with a warning.
		writer.Write7BitEncodedInt(1); // Array version.
		DeltaRangeEncoding.Encode(writer, values);
		return Convert.ToBase64String(memoryStream.ToArray());
	}

	private static int[] DecodeBase64(string base64)
	{
		if (string.IsNullOrEmpty(base64)) return null;
		var bytes = Convert.FromBase64String(base64);
		using var memoryStream = new MemoryStream(bytes);
		using var reader = new Base7BinaryReader(memoryStream);
		var version = reader.Read7BitEncodedInt();
		if (version == 1) // Array version.
			return DeltaRangeEncoding.Decode(reader);
		Log.Warning($"Unsupported version number {version} in {nameof(CompressedIntArray)} data prefix.");
		return null;
	}

	public static bool HasAnyIDs(CompressedIntArray[] arrays)
	{
		if (arrays.IsNullOrEmpty()) return false;
		foreach (var array in arrays)
			if (array != null && array.Values != null && array.Values.Length > 0)
				return true;
		return false;
	}

	public static string DeepToString(CompressedIntArray[] enumerable, string delimiter = "\n- ", bool includeType = false,
		int maxCount = 100)
	{
		if (enumerable == null) return "Null";
		// A delimiter starting with a newline switches to multi-line layout, which also puts the
		// delimiter before the first item.
		var isMultiline = delimiter[0] == '\n';
		var stringBuilder = ObjectPool.AcquireStringBuilder();

		if (includeType) stringBuilder.Append(enumerable.GetType().Name).Append(' ');
		stringBuilder.Append('[');
		var countPrefixIndex = stringBuilder.Length;
		stringBuilder.Append(isMultiline ? "]\n{" : "] { ");
		var count = 0;
		foreach (var item in enumerable)
		{
			count++;
			if (count > maxCount)
				continue;
			if (count > 1 || isMultiline)
				stringBuilder.Append(delimiter);
			stringBuilder.Append(item != null ? item.Values.DeepToString(", ", false, 5) : null);
		}

		// The total count, including items past maxCount, goes right after "[", e.g. three items
		// with ", " give "[3] { a, b, c }".
		stringBuilder.Insert(countPrefixIndex, count);
		if (count > maxCount)
			stringBuilder.Append(delimiter).Append("...");
		if (isMultiline)
			stringBuilder.Append("\n}");
		else
		{
			if (stringBuilder[^1] != ' ') stringBuilder.Append(' ');
			stringBuilder.Append('}');
		}

		return ObjectPool.ReleaseToString(stringBuilder);
	}
}
