/// <summary>
/// Observable snap options, each replaceable through its setter: view visibility, an enabled flag,
/// and vertex, edge and angle snapping.
/// </summary>
public interface ISnapSettings
{
	IEventfulValue<bool> ShowView { get; set; }
	IEventfulValue<bool> Enabled { get; set; }
	IEventfulValue<bool> Vertex { get; set; }
	IEventfulValue<bool> Edge { get; set; }
	IEventfulValue<bool> Angle { get; set; }
}
