/*
 * A settable bool callback for playback. Unlike an event, assigning it replaces whatever handler
 * was set before.
 */
using System;

public interface ISequencesEvents
{
    Action<bool> OnPlaybackSet { get; set; }
}
