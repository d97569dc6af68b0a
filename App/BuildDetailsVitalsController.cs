/*
 * Fills the build section of the vitals view once, at construction, with the product name,
 * version, branch, commit hash and build date.
 */
using System;
using UnityEngine;

/// <summary>
/// Updates values when appropriate in the view.
/// </summary>
public class BuildDetailsVitalsController
{
    private readonly IDeviceVitalsView View;
    public BuildDetailsVitalsController(IDeviceVitalsView view)
    {
        View = view;

        DateTime buildDateTime = BuildDetails.BuildDate;
        View.AddBuildItem("Product Name", Application.productName);
        View.AddBuildItem("Version", Application.version);
        View.AddBuildItem("Branch Name", BuildDetails.BranchName);
        View.AddBuildItem("Commit Hash", BuildDetails.CommitHash);
        // The "F" pattern gives the full date and time in the current culture.
        View.AddBuildItem("Build Date", buildDateTime.ToString("F"));
    }
}
