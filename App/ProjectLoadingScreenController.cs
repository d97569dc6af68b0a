/*
 * Sets the project loading screen to "Loading GIS" at 0.1 progress when constructed. It enables
 * continuing once the GIS layer controller reports that project GIS data is set up. Both steps do
 * nothing when the screen has no data, and with no GIS controller this class never enables
 * continuing. Dispose detaches from the GIS event.
 */
using System;

public class ProjectLoadingScreenController : IDisposable
{
	public readonly IGisLayerController GisLayerController;
	public readonly IProjectLoadingScreenView ProjectLoadingScreenView;

	public ProjectLoadingScreenController(IGisLayerController gisLayerController,
		IProjectLoadingScreenView projectLoadingScreenView)
	{
		GisLayerController = gisLayerController;
		ProjectLoadingScreenView = projectLoadingScreenView;
		if (ProjectLoadingScreenView.TryGetData(out var data))
		{
			data.Status.Value = "Loading GIS";
			data.Progress.Value = 0.1f;
		}

		if (GisLayerController != null)
		{
			GisLayerController.OnProjectGisDataSetup += OnProjectGisDataSetup;
		}
	}

	public void Dispose()
	{
		if (GisLayerController != null)
		{
			GisLayerController.OnProjectGisDataSetup -= OnProjectGisDataSetup;
		}
	}

	private void OnProjectGisDataSetup(ProjectGisData data)
	{
		if (ProjectLoadingScreenView.TryGetData(out var projectLoadingScreenData))
		{
			projectLoadingScreenData.CanContinue.Value = true;
		}
	}
}
