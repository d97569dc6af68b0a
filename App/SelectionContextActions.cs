/// <summary>
/// Main store for all defined actions per selection in the model and heirarchy and inspector view. 
/// </summary>
public class SelectionContextActions : EventfulHashSet<NamedAction>, ISelectionContextActions {}
