/// <summary>
/// The application's version information, with change events.
/// </summary>
public interface IApplicationVersioning : IEventfulValue<ApplicationVersioningInfo>
{
}
