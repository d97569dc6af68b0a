/// <summary>
/// Reads a float's bits as an int (the identifiers packed into mesh UVs).
/// </summary>
public static class FloatInt
{
	public static int RawBytesAsInt(float value) => System.BitConverter.SingleToInt32Bits(value);
}
