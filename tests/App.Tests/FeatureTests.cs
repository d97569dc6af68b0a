/*
 * Checks that FeaturePolicy clamps child levels, that events obey those levels on send and
 * receive, and that project permissions cap them. The policy is global static state shared across
 * tests.
 */
using Xunit;

public class FeatureTests
{
    [Fact]
    public void PolicySetsLevelsEnforcerChecksThemAndProjectPermissionsCapThem()
    {
        // A child set above its parent is clamped to the parent's level.
        FeaturePolicy.DeserializeFeatures("{\"Application\":\"Full\",\"Views\":\"Read\",\"ViewStatesMenu\":\"Full\",\"Tooltips\":\"Hide\"}");
        // ViewStatesMenu asks for Full but sits under Views at Read, so it is clamped to Read.
        // Projects is absent from the JSON and is expected at Full.
        Assert.Equal(FeatureLevel.Read, Features.ViewStatesMenu.Level);
        Assert.Equal(FeatureLevel.Full, Features.Projects.Level);

        var viewStateEvent = new ViewStateRenameData("x");
        // At Read level a view-state event may be received but not sent.
        Assert.False(viewStateEvent.EnforceSend());
        Assert.True(viewStateEvent.EnforceReceive());
        Assert.True(new ProjectRemovedData().EnforceSend());

        var permissions = new CurrentProjectUserPermissions();
        try
        {
            permissions.Value = UserAccessPermissions.Read;
            // A Read permission lowers Projects to Read but leaves Tenant at Full.
            Assert.Equal(FeatureLevel.Read, Features.Projects.Level);
            Assert.False(new ProjectRemovedData().EnforceSend());
            Assert.Equal(FeatureLevel.Full, Features.Tenant.Level);

            permissions.Value = UserAccessPermissions.ReadAndWrite;
            Assert.Equal(FeatureLevel.Full, Features.Projects.Level);
        }
        finally
        {
            // Disposed in finally so the cap does not carry over into other tests.
            permissions.Dispose();
        }
    }
}
