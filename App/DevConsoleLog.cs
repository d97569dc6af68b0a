/// <summary>
/// The full log to display.
/// </summary>
public class DevConsoleLog : EventfulList<DevConsoleRootData> { }
