/*
 * Exposes the persisted OverrideGeolocation preference, which defaults to false and chooses the
 * pivot mode used when imported models are placed.
 */
using Lorsania;

public interface IModelImportSettings
{
    LocalPrefs.ILocalPref<bool> OverrideGeolocation { get; }
}

public class ModelImportSettings : IModelImportSettings
{
	public LocalPrefs.ILocalPref<bool> OverrideGeolocation { get; } = LocalPrefs.Bool.Get("ModelImportSettings.OverrideGeolocation", false);
}
