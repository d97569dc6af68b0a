/// <summary>
/// Receives the prefab creation panel's user actions: name validation, pivot and thumbnail
/// commands, option toggles, create and hide.
/// </summary>
public interface IPrefabCreateViewEventReceiver
{
    bool ValidateNameInput(string name);
    void ResetPivot();
    void CenterPivot();
    void TakeThumbnail();
    
    void CreatePrefab();
    void OnHide();
    void OnCreateBimChanged(bool createBim);
    void OnCreateResourceChanged(bool createResource);
}
