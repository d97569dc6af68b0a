/*
 * Tests the undo/redo history with Step events that write each call into one shared log, so the
 * log shows which step each Undo or Redo reached.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>UndoRedo steps back and forward through its history.</summary>
public class UndoRedoTests
{
    /// <summary>
    /// Always reports success and gives null dependencies, so only the log's order records what
    /// happened.
    /// </summary>
    class Step : IUndoRedoEvent
    {
        public readonly List<string> Log;
        public readonly string Name;
        public Step(List<string> log, string name) { Log = log; Name = name; }
        public string[] DependencyGuids => null;
        public bool Undo() { Log.Add("undo " + Name); return true; }
        public bool Redo() { Log.Add("redo " + Name); return true; }
    }

    [Fact]
    public void UndoAndRedoStepThroughTheHistoryAndANewStepDropsTheRedo()
    {
        // Set as the global installer sets it.
        IEventService.LogEvents = LocalPrefs.Bool.Get("LogEvents", false);
        var log = new List<string>();
        IUndoRedo undoRedo = new UndoRedo();
        Assert.False(undoRedo.CanUndo.Value);

        undoRedo.Add(new Step(log, "a"));
        undoRedo.Add(new Step(log, "b"));
        Assert.True(undoRedo.CanUndo.Value);

        // Trace: with a and b added, Undo takes b, Redo restores b, then two Undos take b and a;
        // the third Undo returns false and adds nothing to the log.
        Assert.True(undoRedo.Undo());
        Assert.True(undoRedo.CanRedo.Value);
        Assert.True(undoRedo.Redo());
        Assert.True(undoRedo.Undo());
        Assert.True(undoRedo.Undo());
        Assert.False(undoRedo.CanUndo.Value);
        Assert.False(undoRedo.Undo());
        Assert.Equal(new[] { "undo b", "redo b", "undo b", "undo a" }, log);

        // Adding after undoing replaces what could be redone.
        undoRedo.Redo();
        // The Redo above restores a; adding c then drops b.
        undoRedo.Add(new Step(log, "c"));
        Assert.False(undoRedo.CanRedo.Value);
        Assert.False(undoRedo.Redo());
    }
}
