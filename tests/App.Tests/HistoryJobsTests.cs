/*
 * Checks the project scene's history list, the vitals panel and the licence view after ProgramRun
 * opens a project. The history tests post transform events as another user through the backend and
 * wait for rows to appear. They click a row to read its description and apply a filter word
 * through the view's private input field. The vitals test compares panel values with SystemInfo,
 * Application, BuildDetails and the current frame time. The licence test validates a self-made JWT
 * carrying a trial and checks the expiry text.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the history of object events, the device and build
/// vitals panel and the licence view.
/// </summary>
public class HistoryJobsTests : IDisposable
{
    const string Email = "k16b.history@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>
    /// Only active rows count, so rows hidden by the filter are left out.
    /// </summary>
    static HistoryItemView[] Rows() => Object.FindObjectsOfType<HistoryItemView>().Where(r => r.gameObject.activeInHierarchy).ToArray();

    [Fact]
    public void AModelsTransformEventFromAnotherUserShowsInTheHistoryListAndAFilterHidesOtherObjects()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k16b History");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k16b Quay");
        // These objects are never placed; only their transform events are posted.
        var guids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
        ProgramRun.OpenProject(Email, tenantId, "k16b Quay");

        // Another user's program moved two models.
        foreach (var guid in guids)
            LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token("k16b.site@example.com"), $"api/tenants/{tenantId}/events",
                new[] { ((IEventData)new ProjectObjectTransformData(new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default))).BuildEvent(projectGuid, guid) });
        // Both events must arrive as rows; on failure, the message shows how many arrived.
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().Length == 2, 1000, 10), Rows().Length.ToString());
        var row = Rows().Single(r => r.objectIdText.text == guids[0]);
        // The type text and the event path are both derived from the event key.
        Assert.Equal(("object", $"{projectGuid}/object/{guids[0]}/transform"), (row.objectTypeText.text, row.eventPathText.text));

        // Clicking the row describes the event; a filter word keeps only the rows that hold it.
        row.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        var view = Object.FindObjectOfType<HistoryView>();
        // The description text is a private field, read through reflection.
        var description = (TMPro.TMP_Text)typeof(HistoryView).GetField("_descriptionText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
        Assert.EndsWith("by k16b.site@example.com", description.text);
        Assert.StartsWith($"object {guids[0]} was {projectGuid}/object/{guids[0]}/transform on ", description.text);
        var input = (TMPro.TMP_InputField)typeof(HistoryView).GetField("_inputField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
        // guids[1] is lower case from Guid.ToString, so matching it in upper case shows the filter
        // ignores case.
        input.text = guids[1].ToUpper();
        // Setting text does not fire onEndEdit, so it is invoked by hand to apply the filter.
        input.onEndEdit.Invoke(input.text);
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().Length == 1, 1000, 10));
        Assert.Equal(guids[1], Rows().Single().objectIdText.text);
    }

    /// <summary>While a filter word is active, an event that comes in on another object joins the list hidden, and
    /// one on the filtered object shows.</summary>
    [Fact]
    public void AnEventComingInWhileAFilterIsActiveShowsOnlyWhenItHoldsTheFilterWord()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k16c History");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k16c Quay");
        var guids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
        ProgramRun.OpenProject(Email, tenantId, "k16c Quay");
        // Posts one transform event on the given object as another user.
        void Moved(string guid) => LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token("k16c.site@example.com"), $"api/tenants/{tenantId}/events",
            new[] { ((IEventData)new ProjectObjectTransformData(new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default))).BuildEvent(projectGuid, guid) });
        Moved(guids[0]);
        Assert.True(HeadlessPlayer.RunUntil(() => Rows().Length == 1, 1000, 10), Rows().Length.ToString());

        var view = Object.FindObjectOfType<HistoryView>();
        var input = (TMPro.TMP_InputField)typeof(HistoryView).GetField("_inputField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
        // The filter word is set before the next two events arrive, so they meet an active filter.
        input.text = guids[0];
        input.onEndEdit.Invoke(input.text);
        Moved(guids[1]);
        Moved(guids[0]);
        // FindObjectsOfType(true) includes inactive rows, so all three events are counted even
        // though one of them is hidden.
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectsOfType<HistoryItemView>(true).Length == 3, 1000, 10));
        // The guids[1] event's row exists but is inactive, so only the two guids[0] rows are
        // active.
        Assert.Equal(new[] { guids[0], guids[0] }, Rows().Select(r => r.objectIdText.text));
    }

    [Fact]
    public void TheVitalsPanelShowsTheDeviceTheBuildAndTheFramesPerSecondAsTheyRun()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k16b Vitals");
        ProgramRun.CreateProject(Email, tenantId, "k16b Mole");
        ProgramRun.OpenProject(Email, tenantId, "k16b Mole");
        var view = Object.FindObjectOfType<DeviceVitalsView>();
        // Finds the attribute row whose label matches and returns its value, or null if there is
        // no such row.
        string Value(string label) => view.GetComponentsInChildren<TBNodeItemAttributeValue>(true).SingleOrDefault(r => r.LabelField.text == label)?.ValueField.text;
        Assert.Equal($"{SystemInfo.processorCount}", Value("Processor Count"));
        Assert.Equal((Application.productName, BuildDetails.CommitHash), (Value("Product Name"), Value("Commit Hash")));
        // The shown rate is the integer part of 1 / unscaledDeltaTime; for example, 0.016 s gives
        // 62.5, which is shown as 62. Polling repeats until a frame's value matches.
        Assert.True(HeadlessPlayer.RunUntil(() => Value("Frames Per Second") == ((int)(1 / Time.unscaledDeltaTime)).ToString(), 1000, 10), Value("Frames Per Second"));
    }

    [Fact]
    public void TheLicenceViewShowsTheLicenceTheProgramHasAndATrialsDaysLeft()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k16b Licence");
        ProgramRun.CreateProject(Email, tenantId, "k16b Slip");
        ProgramRun.OpenProject(Email, tenantId, "k16b Slip");
        var view = Object.FindObjectOfType<LicenseView>();
        // The signed-in user's licence has no expiry: its code shows, no days.
        Assert.Equal(("TBB", true, false), (view.LicenseFieldLabel.text, view.LicenseContent.activeSelf, view.ExpiryContent.activeSelf));

        // A refreshed token (the test's own) holds a trial with 12 days left.
        var trial = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(claims: new[] { new System.Security.Claims.Claim("email", Email),
            new System.Security.Claims.Claim("iddLicenses", "TBB"), new System.Security.Claims.Claim("iddPolicies", "{\"Application\":\"Full\"}"),
            new System.Security.Claims.Claim("iddTrialExpiries", "{\"isTrial\":true,\"expiryDateString\":\"2030-01-01\",\"daysRemaining\":12}") });
        // The token is built unsigned, with only the claims the licensing reads: the email, the
        // licence code, the policies and the trial expiry JSON.
        Assert.True(view.Licensing.Validate("k16b", Email, trial));
        Assert.True(view.ExpiryContent.activeSelf);
        // The days come from daysRemaining in the trial claim.
        Assert.Equal("You have 12 days remaining on your trial.", view.ExpiryFieldLabel.text);
    }
}
