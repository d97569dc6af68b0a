/// <summary>
/// The early returns give exact endpoints at t = 0 and t = 1 and for equal values, so float
/// rounding is avoided there.
/// </summary>
public static class Interpolation {
    // https://codereview.stackexchange.com/questions/181872/copied-from-the-original-unity3dmathf-lerpangle/187043

    /// <summary>
    /// Interpolates between two values using a linear function by a given amount
    /// </summary>
    /// <param name="t">The amount on how much it should be interpolated between <paramref name="end"/> and <paramref name="start"/> values.
    /// If 0 the <paramref name="start"/> value is returned while 1 gives you <paramref name="end"/> value.</param>
    /// <param name="start">The start value from which to interpolate from. (when <paramref name="t"/> is 0)</param>
    /// <param name="end">The target value from which to interpolate to. (when <paramref name="t"/> is 1)</param>
    /// <returns>Returns a value that is linearly interpolated between the specified start and end values by a given amount</returns>
    public static float Interpolate(float t, float start, float end) {
        if (t == 0)
            return start;
        if (t == 1)
            return end;
        if (start == end)
            return start;
        // Values of t outside 0–1 extrapolate.
        return start + t * (end - start);
    }

    /// <summary>
    /// Interpolates between two values using a linear function by a given amount
    /// </summary>
    /// <param name="t">The amount on how much it should be interpolated between <paramref name="end"/> and <paramref name="start"/> values.
    /// If 0 the <paramref name="start"/> value is returned while 1 gives you <paramref name="end"/> value.</param>
    /// <param name="start">The start value from which to interpolate from. (when <paramref name="t"/> is 0)</param>
    /// <param name="end">The target value from which to interpolate to. (when <paramref name="t"/> is 1)</param>
    /// <returns>Returns a value that is linearly interpolated between the specified start and end values by a given amount</returns>
    public static double Interpolate(double t, double start, double end) {
        if (t == 0)
            return start;
        if (t == 1)
            return end;
        if (start == end)
            return start;
        return start + t * (end - start);
    }

    /// <summary>
    /// Interpolates between two angle values using a linear function by a given amount.
    /// </summary>
    /// <param name="t">The amount on how much it should be interpolated between <paramref name="end"/> and <paramref name="start"/> angle values as degrees.
    /// If 0 the <paramref name="start"/> value is returned while 1 gives you <paramref name="end"/> value.</param>
    /// <param name="start">The start angle value (as degrees) from which to interpolate from. (when <paramref name="t"/> is 0)</param>
    /// <param name="end">The target angle value (as degrees) from which to interpolate to. (when <paramref name="t"/> is 1)</param>
    /// <returns>Returns a value that is linearly interpolated between the specified start and end values by a given amount</returns>
    public static double InterpolateAngle(double t, double start, double end) {
        if (t == 0)
            return start;
        if (t == 1)
            return end;
        if (start == end)
            return start;

        double resultAngle;

        double difference = end - start;
        // The sign follows end - start, so the remainder stays in (-360, 360) before folding to
        // the shorter way round.
        difference %= 360d;

        if (difference > 180d)
            difference -= 360d;
        else if (difference < -180d)
            difference += 360d;

        // The result is not wrapped into 0–360. For example, 350 to 10 at t = 0.5 gives a
        // difference of 20 and a result of 360, while t = 1 returns 10 as given.
        resultAngle = start + t * difference;

        return resultAngle;
    }

    /// <summary>
    /// Interpolates in-between the start and end point by the step amount.
    /// If the passed in step is 0, then <paramref name="start"/> will be returned, and if the step is 1 then <paramref name="end"/> will be returned.
    /// </summary>
    /// <param name="start">The start position (when <paramref name="t"/> is 0)</param>
    /// <param name="end">The target position (when <paramref name="t"/> is 1)</param>
    /// <param name="t">The parametric value (interpolater step value), between 0 and 1</param>
    /// <returns>Interpolated position from the start position towards the target position by the specified step</returns>
    public static VbPosition Interpolate(VbPosition start, VbPosition end, double t) {

        // Longitude and latitude use plain linear interpolation, without the wrap applied to
        // angles.
        return new VbPosition(
            Interpolate(t, start.Longitude, end.Longitude),
            Interpolate(t, start.Latitude, end.Latitude),
            Interpolate(t, start.Altitude, end.Altitude)
            );
    }

    /// <summary>
    /// Interpolates in-between the start and end rotation by the <paramref name="t"/> amount.
    /// If the passed in step is 0, then <paramref name="start"/> will be returned, and if the step is 1 then <paramref name="end"/> will be returned.
    /// </summary>
    /// <param name="start">The start rotation as degrees (when <paramref name="t"/> is 0)</param>
    /// <param name="end">The target position as degrees (when <paramref name="t"/> is 1)</param>
    /// <param name="t">The parametric value (interpolater step value), between 0 and 1</param>
    /// <returns>Interpolated position from the start rotation towards the target rotation by the specified <paramref name="t"/></returns>
    public static VbRotation Interpolate(VbRotation start, VbRotation end, double t) {

        // Each axis takes the shorter way round on its own.
        return new VbRotation(
            InterpolateAngle(t, start.Heading, end.Heading),
            InterpolateAngle(t, start.Pitch, end.Pitch),
            InterpolateAngle(t, start.Roll, end.Roll)
            );
    }

    /// <summary>
    /// Interpolates a <see cref="VbTransform"/> between the start and end points. If <paramref name="t"/> is 0, <paramref name="start"/> will be returned, and if <paramref name="t"/> is 1, <paramref name="end"/> will be returned.
    /// </summary>
    /// <param name="start">The start transform with position and rotation (when <paramref name="t"/> is 0)</param>
    /// <param name="end">The target transform with position and rotation (when <paramref name="t"/> is 1)</param>
    /// <param name="t">The parametric value (interpolater step value), between 0 and 1</param>
    /// <returns>Interpolates transform from the start towards the target transform by the step given of <paramref name="t"/></returns>
    public static VbTransform Interpolate(VbTransform start, VbTransform end, double t) {

        return new VbTransform(
            Interpolate(start.Position, end.Position, t),
            Interpolate(start.Rotation, end.Rotation, t)
            );
    }

}
