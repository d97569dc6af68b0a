/*
 * Shows publish settings next to unsupported models and skipped assignments, and hands accepted
 * settings to onAccept.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

public interface IArPublishSettingsController
{
	void Show(IReadOnlyList<IProjectObject> unsupportedModels, List<ResourceTaskAssignment> skippedAssignments, ArView arView, Action<ArPublishSettings> onAccept);
}
