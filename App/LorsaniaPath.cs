/// <summary>
/// A path to a file the app keeps in its own (hidden) form: downloads are moved into place with
/// FileUtilities.TryMoveAndEncryptFile and read back through FileUtilities. The code holds no
/// scheme for that form, so the path on disk is the path given and the extension is kept as is.
/// </summary>
public readonly struct LorsaniaPath
{
	public readonly string Path;

	public LorsaniaPath(string path)
	{
		Path = path;
	}

	/// <summary>
	/// The path without the hidden form's marking.
	/// </summary>
	public string NotLorsania => Path;

	/// <summary>
	/// The extension a file of the given extension has in the hidden form.
	/// </summary>
	public static string LorsaniaExtension(string extension) => extension;

	public bool Exists => System.IO.File.Exists(Path);

	public System.IO.FileInfo FileInfo => new System.IO.FileInfo(Path);

	public static explicit operator LorsaniaPath(string path) => new LorsaniaPath(path);

	public static implicit operator string(LorsaniaPath path) => path.Path;

	public override string ToString() => Path;
}
