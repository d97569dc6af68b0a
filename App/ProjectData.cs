/*
 * Serializable project record holding location, orientation, GIS settings, data format version,
 * creator and a per-email user map. Allows answers access checks against the creator and that map.
 * CopyFrom and CopyTo exchange fields with ProjectCreateData; CopyFrom fills the creator and
 * creation timestamp only if they are still empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ProjectData
{
    public string parentProjectGuid;
    public string name;
    public string guid;
    public double latitude;
    public double longitude;
    public double roll;
    public double heading;
    public bool hasCameraTransform;
    public bool isLocal;
    public bool isRemoved;
    public double altitude = 1000;
    public double pitch = 20;
    public VbTransform transform;
    public VbVector3d gridOffset;
    public bool useCustomGisData;
    public CustomGisData customGisData;
    public string defaultBaseMap;
    public string crsCode;

    public int currentDataFormatVersion;
    public string currentDataFormatVersionName;

    private string _createUserId;

    public string createTimestamp;
    /// <summary>
    /// The setter stores the value lower-cased, and Allows lower-cases the queried email, so
    /// creator checks ignore case; null stays null.
    /// </summary>
    public string CreateUserId
    {
        get => _createUserId;
        set => _createUserId = value?.ToLower();
    }

    /// <summary>
    /// Format version 2 is current: a higher version needs an application update, a lower one needs
    /// a project upgrade, and exactly 2 needs neither.
    /// </summary>
    public bool NeedsApplicationUpdate => currentDataFormatVersion > 2;
    public bool NeedsProjectUpgrade => currentDataFormatVersion < 2;

    /// <summary>
    /// Allows looks up a lower-cased email, so keys must be stored in lower case to be found.
    /// </summary>
    public readonly Dictionary<string, ProjectUser> EmailToUser = new Dictionary<string, ProjectUser>();

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the creator is always allowed; anyone else needs
    /// an entry at Reader level or above. email must not be null.
    /// </summary>
    public bool Allows(string email)
    {
        email = email.ToLower();
        return CreateUserId == email || EmailToUser.TryGetValue(email, out var user) && user.Permissions >= UserAccessPermissions.Reader;
    }

    public bool Allows(string email, UserAccessPermissions permissions)
    {
        email = email.ToLower();
        // Relies on the enum's numeric order, so any level at or above the required one passes.
        return CreateUserId == email || EmailToUser.TryGetValue(email, out var user) && (user.Permissions) >= permissions;
    }

    public void CopyFrom(IEvent<ProjectCreateData> iEvent)
    {
        var data = iEvent.Data;
        parentProjectGuid = data.parentProjectGuid;
        name = data.name;
        guid = data.guid;
        latitude = data.latitude;
        longitude = data.longitude;
        gridOffset = data.gridOffset;
        useCustomGisData = data.useCustomGisData;
        customGisData = data.customGisData;
        isLocal = iEvent.IsLocal;
        // Loading from a create event always clears the removed flag and takes IsLocal from the
        // event.
        isRemoved = false;
        defaultBaseMap = data.defaultBaseMap;
        currentDataFormatVersion = data.currentDataFormatVersion;
        currentDataFormatVersionName = data.currentDataFormatVersionName;
        crsCode = data.crsCode;

        // The first value set wins: an existing creator is kept; otherwise the event data's
        // creator is used, and if that is empty the event's user. createTimestamp follows the same
        // order.
        if (string.IsNullOrEmpty(CreateUserId))
        {
            CreateUserId = data.createUserId;
            if (string.IsNullOrEmpty(CreateUserId))
            {
                CreateUserId = iEvent.User;
            }
        }
        if(string.IsNullOrEmpty(createTimestamp))
        {
            createTimestamp = data.createTimestamp;
            if (string.IsNullOrEmpty(createTimestamp))
            {
                createTimestamp = iEvent.Timestamp;
            }
        }

    }

    /// <summary>
    /// The reverse of CopyFrom; isLocal, isRemoved and the orientation fields are not written.
    /// </summary>
    public void CopyTo(ProjectCreateData data)
    {
        data.parentProjectGuid = parentProjectGuid;
        data.name = name;
        data.guid = guid;
        data.createUserId = CreateUserId;
        data.createTimestamp = createTimestamp;
        data.latitude = latitude;
        data.longitude = longitude;
        data.gridOffset = gridOffset;
        data.useCustomGisData = useCustomGisData;
        data.customGisData = customGisData;
        data.defaultBaseMap = defaultBaseMap;
        data.currentDataFormatVersion = currentDataFormatVersion;
        data.currentDataFormatVersionName = currentDataFormatVersionName;
        data.crsCode = crsCode;
    }
}
