/// <summary>
/// Popup factory pairing the IObjectSelectorMenu interface with its ObjectSelectorMenu
/// implementation.
/// </summary>
public class ObjectSelectorMenuFactory : PopupFactory<IObjectSelectorMenu, ObjectSelectorMenu>
{
    
}
