/// <summary>
/// An IFC link editor that raises OnSelect and can enable or disable selection.
/// </summary>
public interface IIfcBimLinksView
{
   event System.Action OnSelect;

   bool CanSelect { get; set; }
}
