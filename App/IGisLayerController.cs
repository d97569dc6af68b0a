using System;
using VALVIDEX.Model.Forge;

/// <summary>
/// Handles the GIS layers for a loaded project.
/// </summary>
public interface IGisLayerController
{
    /// <summary>
    /// The flag is passed along with the changed project data.
    /// </summary>
    event Action<ProjectData, bool> OnProjectDataChanged;
    event Action<ProjectGisData> OnProjectGisDataCreated;
    event Action<ProjectGisData> OnProjectGisDataSetup;
    event Action OnMapLoadTimeout;
}
