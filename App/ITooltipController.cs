/// <summary>
/// Declares an eventful set of persistent hover tooltips, with register and unregister calls.
/// </summary>
public interface ITooltipController
{
    IEventfulHashSet<IPersistentHoverTooltip> ToolTips { get; }
    void Register(IPersistentHoverTooltip persistentHoverTooltip);
    void UnRegister(IPersistentHoverTooltip persistentHoverTooltip);
}
