/*
 * Checks that a TypedSelection<T> shows only the T members of a shared Selection and writes its
 * additions back into it, through Set, Toggle and RemoveRange, and that disposing the selection
 * clears Selection.Instance. It also checks that a SceneSelectionController selects the scene item
 * its raycaster reports on a left pointer-up, when no selection type controller is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The shared selection and its typed views; set, add, toggle and remove.</summary>
public class SelectionTests
{
    class Item : ISelectable
    {
        public string SelectableName { get; set; }
        public string SelectableType => "Item";
    }

    class Other : ISelectable
    {
        public string SelectableName => "other";
        public string SelectableType => "Other";
    }

    [Fact]
    public void TypedSelectionFollowsTheSharedSelectionBothWays()
    {
        var selection = new Selection();
        var items = new TypedSelection<Item>(selection);
        Item a = new Item { SelectableName = "a" }, b = new Item { SelectableName = "b" };
        var other = new Other();

        // Set leaves a and other selected, so the typed view holds only a and does not cover the
        // two-member selection.
        selection.ApplySelection(SelectionType.Set, new ISelectable[] { a, other });
        Assert.Equal(new[] { a }, items);
        Assert.False(items.ContainsEntireSelection);

        // Adding through the typed view reaches the shared selection.
        items.Add(b);
        Assert.Contains(b, selection);

        // Toggle removes a and other, which were both selected, leaving b alone, so the typed view
        // now covers the whole selection.
        selection.ApplySelection(SelectionType.Toggle, new ISelectable[] { a, other });
        Assert.Equal(new[] { b }, items);
        Assert.True(items.ContainsEntireSelection);

        selection.ApplySelection(SelectionType.RemoveRange, new ISelectable[] { b });
        Assert.Empty(items);
        // The constructed selection is expected to be Selection.Instance until Dispose clears it.
        Assert.Same(selection, Selection.Instance);
        selection.Dispose();
        Assert.Null(Selection.Instance);
    }

    class SceneItem : ISceneSelectable
    {
        public string SelectableType => "SceneItem";
    }

    class Raycaster : VALVIDEX.Placement.ISceneRaycaster
    {
        public ISceneSelectable Hit;
        /// <summary>
        /// Reports no hits, so only RayCast can supply a selectable.
        /// </summary>
        public int RayCastAll(Ray ray, int layerMask, out RaycastHit[] hits) { hits = new RaycastHit[0]; return 0; }
        /// <summary>
        /// Every ray yields a hit carrying Hit as its selectable, whatever its origin or mask.
        /// </summary>
        public VALVIDEX.Utility.VBRaycastHit RayCast(Ray ray, int layerMask = Physics.DefaultRaycastLayers, ICollection<object> ignore = null, bool prioritiseSelectables = false)
            => new(ray.origin, Vector3.up, 1, selectable: Hit);
        public Ray ScreenPointToRay(Vector3 screenPosition) => new(screenPosition, Vector3.forward);
    }

    [Fact]
    public void AClickOnASceneItemSelectsItWithoutASelectionTypeController()
    {
        var selection = new Selection();
        var item = new SceneItem();
        var controller = new VALVIDEX.Placement.SceneSelectionController(new PointerManager(), new Raycaster { Hit = item }, selection, null);
        try
        {
            // The position is arbitrary, since the stub raycaster hits the item for any ray.
            controller.OnPointerUp(new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = new Vector2(5, 5) });
            Assert.Equal(new ISelectable[] { item }, selection);
        }
        finally
        {
            // Disposed in finally so a failed assertion still leaves Selection.Instance cleared
            // for later tests.
            controller.Dispose();
            selection.Dispose();
        }
    }
}
