using System;
using System.Linq;
using System.Net.Http;
using Lorsania.Builder;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static ProgramRun;
using Object = UnityEngine.Object;

/// <summary>
/// Through the scenes as the start builds them: a project's users (add with a permission level,
/// change it, remove; in the project menu and in the project scene's users window), and the tenants (TenantAlerter's popups, choosing or creating a tenant, the tenant's users).
/// </summary>
public class ProjectMenuTenantsTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void ProjectUsersAreAddedWithAPermissionChangedAndRemovedThroughTheMenu()
    {
        const string email = "i11b.users@example.com", other = "i11b.other@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11b Harbour");
        var guid = ProgramRun.CreateProject(email, tenantId, "i11b Quay");
        ProgramRun.OpenProjectMenu(email, tenantId);
        var row = Object.FindObjectsOfType<ProjectMenuProjectItem>().Single(r => r.MainLabel.text == "i11b Quay");
        row.MainToggle.isOn = true;

        var users = Object.FindObjectOfType<ProjectUsersView>();
        var field = Object.FindObjectOfType<AddProjectUserField>();
        Assert.True(HeadlessPlayer.RunUntil(() => users.ListView.RowCount == 1 && field.AddUserButton.interactable, 1000, 10));
        field.AddUserInput.text = other;
        field.PermissionDropdown.value = 1;
        field.AddUserButton.onClick.Invoke();
        ProjectUsersViewItem otherRow = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (otherRow = Object.FindObjectsOfType<ProjectUsersViewItem>().SingleOrDefault(r => r.Label.text == other)) != null, 1000, 10));
        Assert.Equal("Viewer", otherRow.PermissionsDropdown.options[otherRow.PermissionsDropdown.value].text);
        Assert.Equal("Read", UserOf(tenantId, guid, other));
        Assert.Contains(Injector.Resolve<ITenantSettings>().TenantUsers, u => u.userName == other);

        otherRow.PermissionsDropdown.value = 0;
        Assert.True(HeadlessPlayer.RunUntil(() => UserOf(tenantId, guid, other) == "ReadAndWrite", 1000, 10));

        otherRow.DeleteButton.onClick.Invoke();
        UserInputView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Popup($"Remove User: {other}?")) != null, 1000, 10));
        Click(popup, "Remove");
        Assert.True(HeadlessPlayer.RunUntil(() => users.ListView.RowCount == 1, 1000, 10));
        Assert.Null(UserOf(tenantId, guid, other));
    }

    /// <summary>A project user added again through the add field with another permission is listed once, with the
    /// new permission.</summary>
    [Fact]
    public void AProjectUserAddedAgainWithAnotherPermissionIsListedOnceWithIt()
    {
        const string email = "i11c.users@example.com", other = "i11c.other@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11c Harbour");
        var guid = ProgramRun.CreateProject(email, tenantId, "i11c Quay");
        ProgramRun.OpenProjectMenu(email, tenantId);
        Object.FindObjectsOfType<ProjectMenuProjectItem>().Single(r => r.MainLabel.text == "i11c Quay").MainToggle.isOn = true;
        var users = Object.FindObjectOfType<ProjectUsersView>();
        var field = Object.FindObjectOfType<AddProjectUserField>();
        Assert.True(HeadlessPlayer.RunUntil(() => users.ListView.RowCount == 1 && field.AddUserButton.interactable, 1000, 10));
        using var client = new HttpClient();
        string[] Listed() => JArray.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/api/tenants/{tenantId}/events?projectId={guid}").Result)
            .Select(e => JObject.Parse((string)e["DataJson"])).LastOrDefault(d => d["userEmails"] != null)?["userEmails"].Select(e => (string)e).ToArray() ?? new string[0];
        foreach (var (permission, sent) in new[] { (1, "Read"), (0, "ReadAndWrite") })
        {
            field.AddUserInput.text = other;
            field.PermissionDropdown.value = permission;
            field.AddUserButton.onClick.Invoke();
            Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectsOfType<ProjectUsersViewItem>().Any(r => r.Label.text == other)
                && UserOf(tenantId, guid, other) == sent, 1000, 10), string.Join(",", Listed()));
        }
        Assert.Single(Listed(), other);
    }

    /// <summary>The project's users and the tenant's users lie apart, so clicks at a project user row's permission
    /// dropdown and delete button reach that row, and at its popup's Cancel and Remove: the user leaves the
    /// project only, the tenant keeps them.</summary>
    [Fact]
    public void ClicksAtAProjectUserRowsDropdownAndDeleteButtonReachThatRow()
    {
        const string email = "h44a.users@example.com", bob = "h44a.bob@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h44a Harbour");
        var guid = ProgramRun.CreateProject(email, tenantId, "h44a Quay");
        ProgramRun.OpenProjectMenu(email, tenantId);
        Command($"click MainToggle");
        var (users, tenant) = (Object.FindObjectOfType<ProjectUsersView>().ListView, Object.FindObjectOfType<TenantUsersView>().ListView);
        foreach (var (other, rows) in new[] { ("h44a.ann@example.com", 1), (bob, 2) })
        {
            Assert.True(HeadlessPlayer.RunUntil(() => users.RowCount == rows, 1000, 10));
            foreach (var line in new[] { $"type AddUserInput {other}", "click AddUserButton" }) Command($"{line}");
        }
        // Bob's row is the third: a click at its dropdown opens it, one at its delete button asks to remove him.
        Assert.True(HeadlessPlayer.RunUntil(() => users.RowCount == 3 && tenant.RowCount == 3, 1000, 10));
        foreach (var line in new[] { "click 567 730", "click \"Item 1: Viewer\"" }) Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => UserOf(tenantId, guid, bob) == "Read", 1000, 10));
        // The popup's Remove and Cancel lie side by side: a click at Cancel keeps him, one at Remove removes him.
        foreach (var line in new[] { "click 592 730", "frames 1", "click 1020 480", "frames 5" }) Command($"{line}");
        Assert.Equal(("Read", null), (UserOf(tenantId, guid, bob), Popup($"Remove User: {bob}?")));
        foreach (var line in new[] { "click 592 730", "frames 1", "click 850 480" }) Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => UserOf(tenantId, guid, bob) == null, 1000, 10));
        Assert.Equal("ReadAndWrite", UserOf(tenantId, guid, "h44a.ann@example.com"));
        Assert.Equal(3, Injector.Resolve<ITenantSettings>().TenantUsers.Count);
    }

    /// <summary>An open dropdown's options lie one below another under it, over what lies there, so clicks at
    /// a project user row's second option and at its first pick each.</summary>
    [Fact]
    public void ClicksAtAnOpenPermissionDropdownsOptionsPickThem()
    {
        const string email = "h47b.users@example.com", ann = "h47b.ann@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h47b Harbour");
        var guid = ProgramRun.CreateProject(email, tenantId, "h47b Quay");
        ProgramRun.OpenProjectMenu(email, tenantId);
        Command($"click MainToggle");
        var users = Object.FindObjectOfType<ProjectUsersView>().ListView;
        foreach (var (other, rows) in new[] { (ann, 1), ("h47b.bob@example.com", 2) })
        {
            Assert.True(HeadlessPlayer.RunUntil(() => users.RowCount == rows, 1000, 10));
            foreach (var line in new[] { $"type AddUserInput {other}", "click AddUserButton" }) Command($"{line}");
        }
        // Ann's row is the second, its dropdown at 567 830 in a row 100 high: its options lie at 730 (over Bob's row) and 630.
        Assert.True(HeadlessPlayer.RunUntil(() => users.RowCount == 3, 1000, 10));
        foreach (var (option, permission) in new[] { ("click 567 630", "Read"), ("click 567 730", "ReadAndWrite") })
        {
            foreach (var line in new[] { "click 567 830", option }) Command($"{line}");
            Assert.True(HeadlessPlayer.RunUntil(() => UserOf(tenantId, guid, ann) == permission, 1000, 10));
        }
    }

    /// <summary>The project menu's parts, the add-user field's and the exit view's lie apart, each taking a click at
    /// its point: Back to login leaves for the login menu; a project's row, the field's input, its dropdown's Viewer and Add add a
    /// viewer to that project; Load opens it.</summary>
    [Fact]
    public void ClicksAtTheMenusPartsGoBackToLoginAddAUserAndLoadAProject()
    {
        const string email = "h53d.points@example.com", other = "h53d.pat@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "h53d Harbour");
        var guid = ProgramRun.CreateProject(email, tenantId, "h53d Quay");
        ProgramRun.OpenProjectMenu(email, tenantId);
        Command($"click 1695 1030");
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<LoginView>() != null, 1000, 10));
        Command($"click ContinueButton");
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuProjectItem>() != null, 3000, 10));
        Command($"click 200 382");
        var field = Object.FindObjectOfType<AddProjectUserField>();
        Assert.True(HeadlessPlayer.RunUntil(() => field.AddUserButton.interactable, 1000, 10));
        Command($"click 450 1030");
        Assert.True(field.AddUserInput.isFocused);
        foreach (var line in new[] { $"type AddUserInput {other}", "click 550 1030", "click 550 830", "frames 1", "click 650 1030" }) Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectsOfType<ProjectUsersViewItem>().Any(r => r.Label.text == other), 1000, 10));
        Assert.Equal("Read", UserOf(tenantId, guid, other));
        Command($"click 100 567");
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "h53d Quay" && !projects.IsLoadingScene, 3000, 10));
    }

    [Fact]
    public void InTheProjectSceneProjectUsersAreAddedAndRemovedThroughTheUsersWindow()
    {
        const string email = "i11b.scene@example.com", other = "i11b.guest@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11b Canal");
        var guid = ProgramRun.CreateProject(email, tenantId, "i11b Lock");
        ProgramRun.OpenProject(email, tenantId, "i11b Lock");

        ProgramRun.Show("ProjectUsersMenu");
        var menu = Object.FindObjectOfType<SelectableMenuDeets>();
        var field = Object.FindObjectOfType<AddProjectUserField>();
        field.AddUserInput.text = other;
        field.PermissionDropdown.value = 1;
        field.AddUserButton.onClick.Invoke();
        SelectableMenuItemData item = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (item = menu.Model.Items.SingleOrDefault(i => i.Name == other)) != null, 1000, 10));
        Assert.Equal("Read", UserOf(tenantId, guid, other));

        // Selected in the window, the user is removed with the Delete key (read each frame as the start does) and the dialog's Remove.
        item.Click();
        Input.PressKey(KeyCode.Delete);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(KeyCode.Delete);
        Assert.True(HeadlessPlayer.RunUntil(() => Popup($"Remove {other}?") != null, 1000, 10));
        Click(Popup($"Remove {other}?"), "Remove");
        Assert.True(HeadlessPlayer.RunUntil(() => !menu.Model.Items.Any(i => i.Name == other), 1000, 10));
        Assert.Null(UserOf(tenantId, guid, other));
    }

    [Fact]
    public void TenantAlerterAsksForATenantReportsANameInUseAndServerErrorsAndTheUserCreatesAndChoosesTenants()
    {
        const string email = "i11b.tenants@example.com";
        ProgramRun.CreateTenant("i11b.someone@example.com", "i11b Taken");
        ProgramRun.SignIn(email).ContinueButton.onClick.Invoke();
        var tenants = Injector.Resolve<ITenantSettings>();

        // No tenant yet: the popup asks for a new one; a name in use is refused and asked for again.
        CreateInPopup("No active tenant", "i11b Taken");
        Connected(() => CreateInPopup("Failed to create tenant 'i11b Taken'", "i11b Docks"));
        Assert.Equal("i11b Docks", tenants.CurrentTenant.Value.tenantName);

        // The add-tenant popup: a blank name is refused by the server, a new name becomes the current tenant.
        var toggle = Object.FindObjectsOfType<WinDocky.TogglePopupContent>().Single(t => t.name == "TenantAddPopup");
        TenantAddView add = null;
        foreach (var name in new[] { " ", "i11b Pier" })
        {
            toggle.Toggle.isOn = true;
            Assert.True(HeadlessPlayer.RunUntil(() => (add = Object.FindObjectOfType<TenantAddView>()) != null, 1000, 10));
            add.TenantNameInput.text = name;
            if (name == " ") add.AddTenantButton.onClick.Invoke();
            else Connected(add.AddTenantButton.onClick.Invoke);
            Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<TenantAddView>() == null, 1000, 10));
        }
        Assert.NotNull(Popup("Server Error"));
        Assert.Equal("i11b Pier", tenants.CurrentTenant.Value.tenantName);

        // Choosing a tenant in the dropdown makes it current.
        var dropdown = Object.FindObjectOfType<TenantDropdown>().Dropdown;
        Assert.True(HeadlessPlayer.RunUntil(() => dropdown.options.Count == 2 && dropdown.options[dropdown.value].text == "i11b Pier", 1000, 10));
        Connected(() => dropdown.value = dropdown.options.FindIndex(o => o.text == "i11b Docks"));
        Assert.Equal("i11b Docks", tenants.CurrentTenant.Value.tenantName);
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", LicensedSignIn.Token(email));
        Assert.Equal(new[] { "i11b Docks", "i11b Pier" }, JArray.Parse(client.GetStringAsync(ProgramRun.Backend.Url + "/api/tenants").Result).Select(t => (string)t["tenantName"]).OrderBy(n => n));
    }

    [Fact]
    public void TheTenantsUsersAreListedAndAUserIsRemoved()
    {
        const string email = "i11b.owner@example.com", other = "i11b.member@example.com";
        var tenantId = ProgramRun.CreateTenant(email, "i11b Wharf");
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(email), $"api/tenants/{tenantId}/users", new { TenantUsers = new[] { other } });
        ProgramRun.OpenProjectMenu(email, tenantId);

        TenantUserViewItem[] rows = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (rows = Object.FindObjectOfType<TenantUsersView>().GetComponentsInChildren<TenantUserViewItem>()).Length == 2, 1000, 10));
        Assert.Equal(new[] { (email, false), (other, true) }, rows.Select(r => (r.Label.text, r.DeleteButton.gameObject.activeSelf)).OrderBy(r => r.Item1 == other));
        rows.Single(r => r.Label.text == other).DeleteButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Popup($"Remove User: {other}?") != null, 1000, 10));
        Click(Popup($"Remove User: {other}?"), "Remove");
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ITenantSettings>().TenantUsers.Count == 1, 1000, 10));
        using var client = new HttpClient();
        Assert.Equal(new[] { email }, JArray.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/api/tenants/{tenantId}/users").Result).Select(a => (string)a["userName"]));
    }

    /// <summary>Does what changes the tenant and waits until the program has connected to it.</summary>
    static void Connected(Action change)
    {
        var projects = Injector.Resolve<ProjectControllerPC>();
        bool connected = false;
        Action onConnected = () => connected = true;
        projects.OnConnected += onConnected;
        change();
        Assert.True(HeadlessPlayer.RunUntil(() => connected, 1000, 10));
        projects.OnConnected -= onConnected;
    }

    /// <summary>Types the tenant name into the titled popup and clicks its Create Tenant.</summary>
    static void CreateInPopup(string title, string tenantName)
    {
        UserInputView popup = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (popup = Popup(title)) != null, 1000, 10));
        popup.Fields.OfType<Deets.IInputFieldView>().Single().Text = tenantName;
        Click(popup, "Create Tenant");
    }

    /// <summary>The user's permissions in the project's latest users event on the backend; null when not listed.</summary>
    static string UserOf(int tenantId, string guid, string email)
    {
        using var client = new HttpClient();
        var events = JArray.Parse(client.GetStringAsync($"{ProgramRun.Backend.Url}/api/tenants/{tenantId}/events?projectId={guid}").Result);
        var users = events.Select(e => JObject.Parse((string)e["DataJson"])).Last(d => d["userEmails"] != null);
        var index = users["userEmails"].Select(e => (string)e).ToList().IndexOf(email);
        return index < 0 ? null : ((UserAccessPermissions)(int)users["accessPermissions"][index]).ToString();
    }
}
