/// <summary>
/// An info list whose rows are built from string values and can optionally be clicked.
/// </summary>
public interface IDynamicInfoView : IComponent {
   TBNodeItem AddItem(params string[] values);
   TBNodeItem AddItem(System.Action onClick, params string[] values);
   void ClearItems();
}
