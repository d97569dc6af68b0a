using TELSANIA.Resources;
using UnityEngine;
using Xunit;

/// <summary>Job 7: resource constraints parsed from object names and applied.</summary>
public class ResourceConstraintTests
{
    [Fact]
    public void ALookConstraintNamedByWorldDirectionTurnsTheObjectThatWay()
    {
        var root = new GameObject("crane").transform;
        var jib = new GameObject("jib").transform;
        jib.SetParent(root);

        var name = new StringSpliterator("Look:up:100", ":");
        name.MoveNext();
        ResourceConstraintSet constraints = null;
        ResourceConstraintSet.Parse(root, name, jib, ref constraints);

        var look = Assert.IsType<WorldLookConstraint>(Assert.Single(constraints));
        Assert.Equal(1f, look.Weight);
        constraints.Apply();
        Assert.True(Vector3.Distance(Vector3.up, jib.forward) < 1e-4f);

        // A name that is no constraint adds nothing.
        var other = new StringSpliterator("Nothing:here", ":");
        other.MoveNext();
        ResourceConstraintSet none = null;
        ResourceConstraintSet.Parse(root, other, jib, ref none);
        Assert.Null(none);
    }
}
