/*
 * Holds one copied animation state, tells whether copy or paste is possible now, and raises an
 * event when the value changes.
 */
using System;
using Deets;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public interface IResourceKeyframeClipboard
{
    AnimationStateCopyPaste Value { get; set; }

    event Action OnValueChanged;

    bool CanCopy { get; }
    /// <summary>
    /// Besides the bool, this also gives back the target that a paste would go into.
    /// </summary>
    bool CanPaste(out IResourceKeyframeTargetInfo target);
    void Copy();
    void Paste();
}
