/// <summary>
/// Stream object following and focusing. It can check whether an object is followed, focus on it,
/// optionally at a time, and start or stop following it.
/// </summary>
public interface IStreamObjectFollower
{
	bool IsFollowingObject(StreamObject streamObject);
	void FocusObject(StreamObject streamObject);
	void FocusObjectAndTime(StreamObject streamObject, System.DateTime time);
	void Follow(StreamObject streamObject);
	void Unfollow(StreamObject streamObject);
}
