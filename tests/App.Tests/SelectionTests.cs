using System.Collections.Generic;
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

        selection.ApplySelection(SelectionType.Set, new ISelectable[] { a, other });
        Assert.Equal(new[] { a }, items);
        Assert.False(items.ContainsEntireSelection);

        // Adding through the typed view reaches the shared selection.
        items.Add(b);
        Assert.Contains(b, selection);

        selection.ApplySelection(SelectionType.Toggle, new ISelectable[] { a, other });
        Assert.Equal(new[] { b }, items);
        Assert.True(items.ContainsEntireSelection);

        selection.ApplySelection(SelectionType.RemoveRange, new ISelectable[] { b });
        Assert.Empty(items);
        Assert.Same(selection, Selection.Instance);
        selection.Dispose();
        Assert.Null(Selection.Instance);
    }
}
