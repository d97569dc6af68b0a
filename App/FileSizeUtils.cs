using System.IO;

public static class FileSizeUtils
{
	static readonly string[] Sizes = { "B", "KB", "MB", "GB", "TB" };

	public static string GetFileSize(string filename)
	{
		var fi = new FileInfo(filename);
		return GetFileSize(fi.Length);
	}

	public static string GetFileSize(double len)
	{
		int order = 0;
		// Stops at TB, so larger values stay in TB, for example 2048 TB.
		while (len >= 1024 && order < Sizes.Length - 1)
		{
			order++;
			// Example: 1536 is divided once to 1.5, giving "1.5 KB".
			len = len / 1024;
		}

		// Adjust the format string to your preferences. For example "{0:0.#}{1}" would
		// show a single decimal place, and no space.
		return string.Format("{0:0.##} {1}", len, Sizes[order]);
	}
}
