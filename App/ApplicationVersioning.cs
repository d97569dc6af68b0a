/// <summary>
/// Application versioning settings bound to the model
/// </summary>
public class ApplicationVersioning : EventfulValue<ApplicationVersioningInfo>, IApplicationVersioning
{
}
