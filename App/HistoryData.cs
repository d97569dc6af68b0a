/// <summary>
/// Holds one history record as plain strings and builds from them the sentence used for both
/// display and filtering, in the form "&lt;type&gt; &lt;id&gt; was &lt;event path&gt; on &lt;date
/// and time&gt; by &lt;user&gt;"; filter terms can therefore match text in any of those fields.
/// </summary>
public class HistoryData
{
    public string GUID;
    public string ProjectId;
    public string ObjectType;
    public string ObjectId;
    public string EventPath;
    public string UserId;
    public string DateAndTime;
    public HistoryData( string guid, string projectId, string objectType, string objectId, string eventPath, string userId, string dateTime)
    {
        GUID = guid;
        ProjectId = projectId;
        ObjectType = objectType;
        ObjectId = objectId;
        EventPath = eventPath;
        UserId = userId;
        DateAndTime = dateTime;
    }

    public string Description
    {
        get
        {
            return $"{ObjectType} {ObjectId} was {EventPath} on {DateAndTime} by {UserId}";
        }
    }
}
