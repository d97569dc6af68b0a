using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 9: the loading screen shows the load's status and progress and goes once the project can be used.</summary>
public class LoadingScreenTests
{
    [Fact]
    public void LoadingScreenFollowsTheLoadAndHidesOnContinue()
    {
        var view = new GameObject("loading").AddComponent<ProjectLoadingScreenView>();
        Assert.Same(view, IProjectLoadingScreenView.Current);
        var shown = new List<bool>();
        view.OnShowHide += shown.Add;
        bool started = false;

        view.Show(new ProjectLoadingScreenData(() => started = true, "Tenant", "Bridge"));
        Assert.True(started);
        var controller = new ProjectLoadingScreenController(null, view);
        Assert.True(view.TryGetData(out var data));
        Assert.Equal("Loading GIS", data.Status.Value);

        data.Progress.Value = ProjectLoadingScreenData.CalculateBimLoadingProgress(5, 10);
        Assert.Equal(0.55f, view.GetComponentInChildren<Slider>(true).value, 3);

        data.InvokeOnLoadingComplete();
        Assert.Equal(1f, data.Progress.Value);
        data.CanContinue.Value = true;
        var continueButton = view.GetComponentInChildren<Button>(true);
        Assert.True(continueButton.gameObject.activeSelf);
        continueButton.onClick.Invoke();

        Assert.False(view.TryGetData(out _));
        Assert.Equal(new[] { true, false }, shown);
        controller.Dispose();
    }
}
