using TELSANIA.Resources;
using UnityEngine;
using Xunit;

/// <summary>Resource constraints parsed from object names and applied.</summary>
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

    /// <summary>At full weight a rotation constraint gives its target's rotation: the second of two orientation
    /// targets, as the blend toward it ends, and a rotation parent's own rotation for a child that rests turned.</summary>
    [Fact]
    public void ARotationConstraintAtFullWeightGivesItsTargetsRotation()
    {
        var root = new GameObject("crane").transform;
        Transform Child(string name, Quaternion rotation)
        {
            var child = new GameObject(name).transform;
            child.SetParent(root);
            child.rotation = rotation;
            return child;
        }
        void AssertTurnsTo(string constraintName, Transform constrained, Transform target)
        {
            var name = new StringSpliterator(constraintName, ":");
            name.MoveNext();
            ResourceConstraintSet constraints = null;
            ResourceConstraintSet.Parse(root, name, constrained, ref constraints);
            Assert.Single(constraints);
            constraints.Apply();
            Assert.True(Quaternion.Angle(target.rotation, constrained.rotation) < 0.01f, constrained.rotation.eulerAngles.ToString());
        }

        Child("from", Quaternion.identity);
        AssertTurnsTo("Orient:from:100:to", Child("jib", Quaternion.identity), Child("to", Quaternion.Euler(0, 90, 0)));
        AssertTurnsTo("Parent:R:arm:100", Child("hook", Quaternion.Euler(0, 90, 0)), Child("arm", Quaternion.Euler(30, 0, 0)));
    }
}
