/// <summary>
/// A locally stored preference for overriding geolocation on model import.
/// </summary>
public interface IModelImportSettings {
    LocalPrefs.ILocalPref<bool> OverrideGeolocation { get; }
}
