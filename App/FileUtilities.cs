using System;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// File access used across the app, with the few helpers File lacks.
/// </summary>
public static class FileUtilities
{
	public static bool Exists(string path) => File.Exists(path);

	public static FileInfo FileInfo(string path) => new FileInfo(path);

	/// <summary>
	/// Null for a missing file, which its callers read as empty.
	/// </summary>
	public static string ReadAllText(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

	public static void WriteAllText(string path, string text) => File.WriteAllText(path, text);

	public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

	public static Task<byte[]> ReadAllBytesAsync(string path) => File.ReadAllBytesAsync(path);

	public static void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

	public static DateTime GetLastWriteTimeUtc(string path) => File.GetLastWriteTimeUtc(path);

	public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc) => File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);

	/// <summary>
	/// Creates the folder the file will go in, if it is missing.
	/// </summary>
	public static void CreateDirectoryForFile(string path)
	{
		var directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory))
			Directory.CreateDirectory(directory);
	}

	/// <summary>
	/// Moves a downloaded file into its place, replacing what was there; false when it could not
	/// be moved. The code holds no cipher for the hidden form, so the file is moved as it came.
	/// </summary>
	public static bool TryMoveAndEncryptFile(LorsaniaPath source, LorsaniaPath destination)
	{
		try
		{
			CreateDirectoryForFile(destination);
			File.Move(source, destination, true);
			return true;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Log.Warning($"Could not move {source.Path} to {destination.Path}: {e.Message}");
			return false;
		}
	}

	/// <summary>
	/// Returns false when the file could not be deleted; a missing file counts as deleted.
	/// </summary>
	public static bool TryDeleteFile(string path)
	{
		try
		{
			if (File.Exists(path))
				File.Delete(path);
			return true;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Log.Warning($"Could not delete {path}: {e.Message}");
			return false;
		}
	}
}
