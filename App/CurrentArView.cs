using System.Collections.Generic;

/// <summary>
/// IsLoaded is created once and never replaced, so its subscribers stay attached when ArView
/// changes.
/// </summary>
public class CurrentArView : ICurrentArView
{
	public ArView ArView { get; set; }
	public Dictionary<ArModel, bool> SelectedModels { get; set; }
	public EventfulValue<bool> IsLoaded { get; } = new EventfulValue<bool>();
}
