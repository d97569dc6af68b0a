using System;

/// <summary>
/// IFC's 22-character form of a GUID (base 64 with the alphabet below).
/// </summary>
public static class IfcGuid
{
	private const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

	/// <summary>
	/// The first 2 characters hold the first byte, each next 4 characters hold 3 bytes.
	/// </summary>
	public static Guid FromIfcGuid(string ifcGuid)
	{
		if (ifcGuid == null || ifcGuid.Length != 22)
			throw new ArgumentException($"An IFC GUID has 22 characters: '{ifcGuid}'");

		var hex = new System.Text.StringBuilder(32);
		hex.Append(Decode(ifcGuid, 0, 2).ToString("x2"));
		for (int i = 2; i < 22; i += 4)
			hex.Append(Decode(ifcGuid, i, 4).ToString("x6"));
		return Guid.ParseExact(hex.ToString(), "N");
	}

	private static int Decode(string text, int start, int length)
	{
		var value = 0;
		for (int i = start; i < start + length; i++)
		{
			var digit = Alphabet.IndexOf(text[i]);
			if (digit < 0)
				throw new ArgumentException($"'{text[i]}' is not an IFC GUID character");
			value = value * 64 + digit;
		}
		return value;
	}
}
