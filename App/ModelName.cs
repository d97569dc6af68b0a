using System;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// A model's file name, e.g. "V03_Tower.ifc", with the bare name ("Tower") used to match models
/// across versions and file types.
/// </summary>
public class ModelName : IDisposable
{
    private static readonly Regex VersionPrefix = new Regex(@"^V\d+_", RegexOptions.Compiled);

    private string _full;
    private string _extensionlessVersionless;

    public string Full
    {
        get => _full;
        set
        {
            _full = value;
            _extensionlessVersionless = null;
        }
    }

    /// <summary>
    /// The name without its "Vnn_" version prefix and its file extension.
    /// </summary>
    public string ExtensionlessVersionless =>
        _extensionlessVersionless ??= _full == null ? null : VersionPrefix.Replace(Path.GetFileNameWithoutExtension(_full), "");

    /// <summary>
    /// A pooled name; dispose it to give it back.
    /// </summary>
    public static ModelName Acquire(string full)
    {
        var modelName = ObjectPool.Acquire<ModelName>();
        modelName.Full = full;
        return modelName;
    }

    public void Dispose()
    {
        Full = null;
        ObjectPool.Release(this);
    }

    /// <summary>
    /// Same bare name, ignoring case, version and extension.
    /// </summary>
    public bool MatchesName(ModelName other) =>
        other?.ExtensionlessVersionless != null
        && string.Equals(ExtensionlessVersionless, other.ExtensionlessVersionless, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// 0 for the same full name, 1 for the same bare name, int.MaxValue for another model.
    /// </summary>
    public int CalculateDifferenceTo(ModelName other) =>
        other != null && _full == other._full ? 0 : MatchesName(other) ? 1 : int.MaxValue;

    public override string ToString() => _full;

    public static implicit operator string(ModelName name) => name?.ToString();
}
