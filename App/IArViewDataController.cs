using System;
using System.Collections.Generic;

/// <summary>
/// The XR views of every project, keyed by project guid, kept in step with "arview" events.
/// </summary>
public interface IArViewDataController
{
	IReadOnlyDictionary<string, List<ArView>> ArViews { get; }

	event Action<string, ArView> OnCreated;
	event Action<string, ArView> OnUpdated;
	event Action<string, ArView> OnRenamed;
	event Action<string, ArView> OnStatusSet;
	event Action<string, ArView> OnMessageSet;
	event Action<string, ArView> OnModelsSet;
	event Action<string, ArView> OnTimeInfoSet;
	event Action<string, ArView> OnDeprecated;
	event Action<string, ArView> OnRemoved;

	void Init();
	void Detach();
}
