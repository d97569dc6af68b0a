/*
 * Holds a settable playback callback that defaults to a no-op.
 */
using System;

public class SequencesEvents : ISequencesEvents {
    public Action<bool> OnPlaybackSet { get; set; } = _ => { };
}
