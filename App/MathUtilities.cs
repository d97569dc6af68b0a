using System;
using UnityEngine;

/// <summary>
/// Double-precision versions of Unity's scalar helpers, and a look rotation that accepts any
/// direction.
/// </summary>
public static class MathUtilities
{
	public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

	public static double LerpUnclamped(double a, double b, double t) => a + (b - a) * t;

	/// <summary>
	/// Wraps value into 0..length; length itself is kept rather than wrapped to 0.
	/// </summary>
	public static float WrapInclusive(this float value, float length)
	{
		if (length <= 0) return 0;
		if (value >= 0 && value <= length) return value;
		var wrapped = value % length;
		return wrapped < 0 ? wrapped + length : wrapped;
	}

	/// <summary>
	/// Like Quaternion.LookRotation, but a zero direction gives no turn and a direction along the
	/// up axis takes forward as its up, so the result is never undefined.
	/// </summary>
	public static Quaternion SafeLookRotation(Vector3 forward)
	{
		if (forward.sqrMagnitude < 1e-12f) return Quaternion.identity;
		var up = Mathf.Abs(Vector3.Dot(forward.normalized, Vector3.up)) > 0.9999f ? Vector3.forward : Vector3.up;
		return Quaternion.LookRotation(forward, up);
	}

	/// <summary>
	/// Moves current toward target over about smoothTime seconds as a critically damped spring,
	/// over this frame's Time.deltaTime, without overshooting.
	/// </summary>
	public static double SmoothDamp(double current, double target, ref double currentVelocity, double smoothTime)
	{
		double deltaTime = Time.deltaTime;
		smoothTime = Math.Max(0.0001, smoothTime);
		double omega = 2 / smoothTime;
		double x = omega * deltaTime;
		double exp = 1 / (1 + x + 0.48 * x * x + 0.235 * x * x * x);
		double change = current - target;
		double temp = (currentVelocity + omega * change) * deltaTime;
		currentVelocity = (currentVelocity - omega * temp) * exp;
		double output = target + (change + temp) * exp;
		// Stops at the target instead of passing it.
		if ((target - current > 0) == (output > target))
		{
			output = target;
			currentVelocity = 0;
		}
		return output;
	}
}
