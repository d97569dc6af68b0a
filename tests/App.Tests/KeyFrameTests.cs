/*
 * Exercises KeyFrameList and KeyFrameSet only through their public calls. The first test fills an
 * hour-trimmed list, then moves, looks up and removes frames by time. The second adds two frames
 * to a set inside a change-tracking scope, then reads interpolated frames between them, after the
 * last and before the first.
 */
using System;
using Xunit;

public class KeyFrameTests
{
    static readonly DateTime T0 = new DateTime(2026, 1, 5, 8, 0, 0);

    [Fact]
    public void KeyFrameListSnapsMergesMovesRemovesAndFinds()
    {
        // With hour trimming, a frame at 8:10 is asserted to be stored at 8:00, and one added at
        // 8:25 lands in the same slot.
        var list = new KeyFrameList<PositionKeyFrame>(DateTimeTrim.Hour);
        list.Add(false, new PositionKeyFrame(T0.AddMinutes(10), new VbPosition(1, 1, 1)));
        list.Add(false, new PositionKeyFrame(T0.AddHours(2), new VbPosition(2, 2, 2)));
        // Snaps to the same hour as the first frame: merged into it, keeping its time and flags.
        list.Add(true, new PositionKeyFrame(T0.AddMinutes(25), new VbPosition(3, 3, 3)) { Interpolate = default });

        Assert.Equal(2, list.Count);
        Assert.Equal(T0, (DateTime)list[0].DateTime);
        Assert.Equal(3, list[0].Position.Latitude);
        // The merge took the added frame's position (latitude 3) but kept the earlier frame's
        // Interpolate.to, even though the added frame passed a default Interpolate.
        Assert.True(list[0].Interpolate.to);

        // The frame is moved from 10:00 to 13:10, yet it is found exactly at 13:20, so both times
        // match the trimmed 13:00 slot.
        Assert.True(list.Move(T0.AddHours(2), T0.AddHours(5).AddMinutes(10)));
        Assert.Equal(1, list.TryGetExact(T0.AddHours(5).AddMinutes(20), out var moved));
        Assert.Equal(2, moved.Position.Latitude);
        // At 11:00 the 13:00 frame is closer, but the 8:00 frame is the expected answer; at 7:00,
        // before every frame, the lookup fails.
        Assert.True(list.TryGetNearest(T0.AddHours(3), out var nearest));
        Assert.Same(list[0], nearest);
        Assert.False(list.TryGetNearest(T0.AddHours(-1), out _));

        // 8:29 trims to 8:00 and removes the merged frame, while 7:40 trims to 7:00 and matches
        // nothing.
        Assert.True(list.Remove(T0.AddMinutes(29)));
        Assert.Equal(1, list.Count);
        Assert.False(list.Remove(T0.AddMinutes(-20)));
    }

    [Fact]
    public void KeyFrameSetInterpolatesBetweenFramesAndHoldsAfterTheLast()
    {
        using var transformers = new Transformers();
        var set = new KeyFrameSet();
        using (set.GetChangeTracking())
        {
            set.AddOrSet(new ResourceKeyFrame(T0, true, new VbTransform(new VbPosition(0, 0, 0), new VbRotation(0, 0, 0)), null, progress: 0f));
            set.AddOrSet(new ResourceKeyFrame(T0.AddMinutes(10), true, new VbTransform(new VbPosition(10, 20, 30), new VbRotation(0, 0, 0)), null, progress: 1f));
        }

        // At 8:02, two of ten minutes gives t = 0.2; latitude 0 + 0.2·10 = 4 and progress 0 +
        // 0.2·1 = 0.2.
        Assert.True(set.TryGetInterpolatedKeyFrame(T0.AddMinutes(2), out var frame, worldSpace: false));
        Assert.Equal(0.2, frame.t, 6);
        Assert.Equal(4, frame.keyFrame.TransformAfter.Position.Latitude, 6);
        Assert.Equal(0.2f, frame.keyFrame.Progress, 5);

        // At 9:00, past the last frame, the set holds that frame's altitude of 30; before the
        // first frame it returns false.
        Assert.True(set.TryGetInterpolatedKeyFrame(T0.AddHours(1), out var held, worldSpace: false));
        Assert.Equal(30, held.keyFrame.TransformAfter.Position.Altitude, 6);
        Assert.False(set.TryGetInterpolatedKeyFrame(T0.AddMinutes(-1), out _, worldSpace: false));
    }
}
