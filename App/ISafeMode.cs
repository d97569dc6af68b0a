/// <summary>
/// Observable switch for starting a project in safe mode.
/// </summary>
public interface ISafeMode : IEventfulValue<bool>
{
}
