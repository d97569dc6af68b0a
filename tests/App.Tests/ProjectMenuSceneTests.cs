using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The project menu: behind the licence check (the test's own licensed token, handed in by the test's
/// sign-in host as the program receives tokens), the login menu's Continue loads the project menu as the start builds
/// it; every binding of its scene context resolves, every view it binds wakes, and the chosen tenant's projects come
/// from the backend stand-in.
/// </summary>
public class ProjectMenuSceneTests : IDisposable
{
    const string Email = "planner@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void BehindTheLicenceCheckTheProjectMenuBuildsAndListsTheTenantsProjectsFromTheBackend()
    {
        // Another user's program made the tenant and a project in it.
        var tenantId = ProgramRun.CreateTenant(Email, "Harbour Works");
        ProgramRun.CreateProject(Email, tenantId, "Quay Wall");
        var errors = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type is LogType.Exception or LogType.Error) errors.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        try
        {
            ProgramRun.SignIn(Email).ContinueButton.onClick.Invoke();

            // No tenant chosen yet: the menu asks for one.
            UserInputView popup = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (popup = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title == "No active tenant")) != null, 1000, 10));
            popup.Fields.OfType<Deets.IDropdownFieldView>().Single().Value = 0;
            popup.AcceptButton.Click();
            var menu = Object.FindObjectOfType<ProjectMenuView>();
            Assert.True(HeadlessPlayer.RunUntil(() => menu.ProjectItemsList.RowCount == 1, 1000, 10));

            var context = Object.FindObjectsOfType<Zenject.SceneContext>().Single();
            var bindings = (IEnumerable<object>)typeof(Zenject.DiContainer).GetField("_ordered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Container);
            foreach (var binding in bindings)
            {
                var resolved = context.Container.Resolve((Type)binding.GetType().GetField("ConcreteType").GetValue(binding));
                if (resolved is MonoBehaviour view)
                    Assert.True((bool)typeof(MonoBehaviour).GetField("m_Awoken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view), view.name);
            }
            Assert.Equal("Harbour Works", Injector.Resolve<ITenantSettings>().CurrentTenant.Value.tenantName);
            Assert.Equal(new[] { "Quay Wall" }, Injector.Resolve<ProjectMenuControllerPC>().ListedProjectData.Select(p => p.name));
            Assert.Equal(Email, menu.UserLabel.text);
            // The folder locations popup's toggle shows a folder picker for each of the program's folders.
            Object.FindObjectOfType<FolderLocationPopup>().Target.Toggle.isOn = true;
            var folders = Object.FindObjectOfType<FolderLocationView>();
            Assert.Equal(new[] { "Video Exports", "Screenshots", "Programme Exports", "Lorsania Cache" },
                new[] { folders.VideoFolder, folders.ScreenshotFolder, folders.ProgrammeFolder, folders.LorsaniaCacheFolder }.Select(p => p.Label.Text));
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }
        finally
        {
            Application.logMessageReceived -= log;
            HeadlessPlayer.Frames(2);
        }
    }
}
