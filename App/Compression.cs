using System;
using System.IO;
using System.IO.Compression;

public static class Compression
{
	/// <summary>
	/// Reads a gzip file and gives its unpacked bytes; false when the file is missing or not gzip.
	/// </summary>
	public static bool TryGunZip(string filePath, out byte[] data)
	{
		try
		{
			using var file = File.OpenRead(filePath);
			using var gzip = new GZipStream(file, CompressionMode.Decompress);
			using var output = new MemoryStream();
			gzip.CopyTo(output);
			data = output.ToArray();
			return true;
		}
		catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
		{
			data = null;
			return false;
		}
	}
}
