/*
 * Event data carrying a work zone's removed flag, under EventPath "remove".
 */
using Quanovia.Runtime.Common;
public class WorkZoneRemoveData : WorkZoneEventData
{
    public bool Removed;

    public override string EventPath => "remove";

    public WorkZoneRemoveData() { }

    public WorkZoneRemoveData(bool removed)
    {
        Removed = removed;
    }
}
