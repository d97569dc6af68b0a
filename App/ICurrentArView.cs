using System.Collections.Generic;

/// <summary>
/// The XR view being shown and which of its models are picked.
/// </summary>
public interface ICurrentArView
{
	ArView ArView { get; set; }
	Dictionary<ArModel, bool> SelectedModels { get; set; }
	EventfulValue<bool> IsLoaded { get; }
}
