using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The loading screen shows the load's names and goes once the project can be used; it lies
/// in front, Continue at its point hides it, and a Load with Shift and Control held then tells of safe mode.</summary>
public class LoadingScreenTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void ALoadByPointShowsTheScreenWithItsNamesContinueAtItsPointHidesItAndSafeModeFollows()
    {
        const string email = "h62a.loading@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h62a Viaduct");
        ProgramRun.CreateProject(email, tenantId, "Pier Three");
        var menu = ProgramRun.OpenProjectMenu(email, tenantId);
        var view = (ProjectLoadingScreenView)IProjectLoadingScreenView.Current;

        // Its format is brought up to date first; the screen then shows the tenant's and the project's names.
        ProgramRun.ClickAt(((ProjectMenuProjectItem)menu.ProjectItemsList.GetRowItem(0)).MainLabel);
        ProgramRun.Command($"hold left shift+left ctrl");
        ProgramRun.ClickAt(menu.LoadProjectButton);
        Assert.True(HeadlessPlayer.RunUntil(() => view.TryGetData(out _), 1000, 10));
        ProgramRun.Command($"release left shift+left ctrl");
        Assert.Equal(new Rect(0, 0, 1920, 1080), ((RectTransform)view.transform).GetWorldRect());
        Assert.Equal(new[] { "h62a Viaduct", "Pier Three" }, view.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Take(2));

        var continueButton = view.GetComponentsInChildren<Button>(true).Single();
        Assert.True(HeadlessPlayer.RunUntil(() => continueButton.gameObject.activeInHierarchy, 3000, 10));
        ProgramRun.ClickAt(continueButton);
        ProgramRun.Command($"frames 1");
        Assert.False(view.TryGetData(out _));
        Assert.NotNull(ProgramRun.Popup("Safe Mode Enabled"));
    }
}
