/*
 * Four hide toggles for measurements, work zones, paths and annotations, each raising a bool
 * event. Set updates all four at once.
 */
using System;

public interface IVisibilitySettingsView
{
	event Action<bool> OnHideMeasurementsToggled;
	event Action<bool> OnHideWorkzonesToggled;
	event Action<bool> OnHidePathsToggled;
	event Action<bool> OnHideAnnotationsToggled;

	void Set(bool measurementsOn, bool workzonesOn, bool pathsOn, bool annotationsOn);
}
