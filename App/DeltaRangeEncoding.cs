using System;

// Runs of consecutive numbers will be VERY small, and small gaps will compress better than a normal 7-bit encoding array.
public class DeltaRangeEncoding
{
	public const int EncodingVersion = 1;
	
	public static void Encode(Base7BinaryWriter writer, int[] values)
	{
		Array.Sort(values);  // Sort numbers for efficient delta encoding.
		writer.Write7BitEncodedInt(values.Length);
		if (values.Length == 0)
			return;

		var previousValue = values[0];
		var runLength = 1;
		writer.Write7BitEncodedInt(previousValue); // Write first number as base.

		for (var i = 1; i < values.Length; i++)
		{
			var currentValue = values[i];

			if (currentValue == previousValue + 1)
			{
				runLength++; // Extend the current run.
			}
			else
			{
				// Write the run length followed by the gap to the next value.
				writer.Write7BitEncodedInt(runLength);
				writer.Write7BitEncodedInt(currentValue - previousValue);
				runLength = 1;
			}

			previousValue = currentValue;
		}

		// Write the last run.
		if (runLength > 0)
			writer.Write7BitEncodedInt(runLength);
	}

	public static int[] Decode(Base7BinaryReader reader)
	{
		// Read total count and preallocate array.
		var totalCount = reader.Read7BitEncodedInt();
		var values = new int[totalCount];
		var valueIndex = 0;

		var stream = reader.BaseStream;
		var isIncluded = false;
		var previousValue = 0;
		while (stream.Position < stream.Length)
		{
			var runLength = reader.Read7BitEncodedInt();
			if (isIncluded)
			{
				while (true)
				{
					// Insert [runLength] consecutive numbers starting from [previousValue]
					values[valueIndex++] = previousValue;
					
					runLength--;
					if (runLength <= 0) break;
					
					previousValue++;
				}
			}
			else previousValue += runLength; // Skip over gaps.

			isIncluded = !isIncluded;  // Toggle include/exclude
		}

		if (valueIndex != totalCount)
		{
			Log.Warning($"{nameof(DeltaRangeEncoding)}.{nameof(Decode)} " +
			            $"decoded {valueIndex} values but expected {totalCount}");
		}

		return values;
	}
}
