/*
 * Keeps the keyframe selection to keyframes of a single concrete type: each item added to the base
 * selection either clears everything (non-keyframes) or, when its runtime type differs from the
 * current first keyframe, replaces the selection with itself.
 */
using System;

public class SequenceKeyframeSelectionController : IDisposable
{
   public readonly ISequenceKeyframeSelection SequenceKeyframeSelection;

   public SequenceKeyframeSelectionController(
      ISequenceKeyframeSelection sequenceKeyframeSelection)
   {
      SequenceKeyframeSelection = sequenceKeyframeSelection;

      SequenceKeyframeSelection.Base.OnItemAdded += OnSelectionAdded;
   }

   public void Dispose()
   {
      SequenceKeyframeSelection.Base.OnItemAdded -= OnSelectionAdded;
   }

   private void OnSelectionAdded(ISelectable selection)
   {
      if (selection is not SequenceKeyframe)
      {
         SequenceKeyframeSelection.Clear();

         return;
      }

      SequenceKeyframeSelection.Base.RemoveAllExceptType(typeof(SequenceKeyframe));

      // GetType compares runtime types, so two different SequenceKeyframe subclasses count as a
      // mismatch and the newly added keyframe becomes the only one selected.
      if (SequenceKeyframeSelection.TryGetFirst(out var first) && first.GetType() !=
         selection.GetType())
      {
         SequenceKeyframeSelection.Clear();

         SequenceKeyframeSelection.Add((SequenceKeyframe)selection);
      }
   }
}
