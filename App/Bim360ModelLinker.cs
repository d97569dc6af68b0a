/*
 * Base for the BIM 360 linkers. Init loads IFC property data as a coroutine, and
 * IfcGuidsToInstanceIDs uses that data to turn IFC GUIDs into entity ids and then, through the
 * subclass's EntityIdsToInstanceIds, into instance ids. GUID lookups find nothing until Init has
 * finished successfully.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public abstract class Bim360ModelLinker : ModelLinker
{
    protected Bim360IfcProperties Bim360IfcData { get; private set; }
    /// <summary>
    /// Shared by every instance of every subclass and cleared at the start of each lookup, so
    /// lookups must not overlap or nest.
    /// </summary>
    protected static readonly HashSet<int> TempEntitySet = new HashSet<int>();

    public Bim360ModelLinker(IProjectObject projectObject) : base(projectObject) { }

    public override IEnumerator Init(LoadPayload payload)
    {
        IRootNotification notification = payload.Notification;
        // Without a matching properties handler, Bim360IfcData stays null, and
        // IfcGuidsToInstanceIDs then returns no instance IDs.
        if (ProjectObject.BimPropertiesHandler is not Bim360PropertiesHandlerCommon propertiesHandler)
        {
            if (ProjectObject.BimPropertiesHandler is not null)
            {
                notification.AddSubNotification("Properties Handler is not a Bim360PropertiesHandler",
                    NotificationStatus.Failure, true);
            }
            else
            {
                notification.AddSubNotification("No Properties", NotificationStatus.None, true);
            }

            yield break; // Exit
        }

        var cancellationToken = payload.Cancellation;
        Task<Bim360IfcProperties> task = Bim360IfcProperties.Create(cancellationToken, notification, propertiesHandler);
        // Polls the task once per frame instead of blocking the main thread; if the task faults,
        // reading Result below throws.
        while (!task.IsCompleted)
        {
            yield return null;
        }

        Bim360IfcData = task.Result;
    }

    public override void IfcGuidsToInstanceIDs(HashSet<string> ifcGuidSet, ICollection<int> instanceIds)
    {
        TempEntitySet.Clear();
        Bim360IfcData?.IfcGuidsToEntityIDs(ifcGuidSet, TempEntitySet);
        // Returns early when no GUID matched, so instanceIds is left untouched.
        if (TempEntitySet.IsNullOrEmpty())
        {
            return;
        }

        EntityIdsToInstanceIds(TempEntitySet, instanceIds);
    }
}
