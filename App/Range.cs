/*
 * A generic min/max pair with value equality, plus float and double helpers that shift, clamp,
 * intersect, merge and smooth ranges. Equality compares both ends through the default comparer for
 * T, and the hash combines both ends. The extensions that return a Range change or build a copy,
 * so callers must keep the result.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Lorsania.Unity;
using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout keeps min before max in memory.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Range<T>
{
	public T min;
	public T max;

	public Range(T minMax)
	{
		this.min = minMax;
		this.max = minMax;
	}
	public Range(T min, T max)
	{
		this.min = min;
		this.max = max;
	}
	
	public override readonly string ToString()
	{
		return $"Range({min}->{max})";
	}



	#region Equalities
	
	public readonly bool Equals(Range<T> other)
		=> EqualityComparer<T>.Default.Equals(min, other.min) && EqualityComparer<T>.Default.Equals(max, other.max);
	public override readonly bool Equals(object obj)
		=> obj is Range<T> other && Equals(other);
	public override readonly int GetHashCode() 
		=> HashCode.Combine(min, max);
	public static bool operator ==(Range<T> a, Range<T> b) 
		=> a.Equals(b);
	public static bool operator !=(Range<T> a, Range<T> b) 
		=> !a.Equals(b);
	#endregion
	
	/// <summary>
	/// Swaps the ends, so min can end up above max; nothing in Range enforces min &lt;= max.
	/// </summary>
	public readonly Range<T> GetInverted() => new Range<T>(max, min);
}


public static class RangeExtensions
{
	public static Range<float> Add(this Range<float> range, float value)
	{
		range.min += value;
		range.max += value;
		return range;
	}
	public static Range<double> Add(this Range<double> range, double value)
	{
		range.min += value;
		range.max += value;
		return range;
	}
	/// <summary>
	/// Moves the range instead of trimming it, keeping its size: (-0.2, 0.3) in (0, 1) becomes (0,
	/// 0.5). If the range is wider than the bounds and starts below them, only the min side is
	/// fixed: (-1, 3) gives (0, 4).
	/// </summary>
	public static Range<float> Clamp(this Range<float> range, Range<float> bounds)
	{
		if(range.min < bounds.min)
		{
			float size = range.Size();
			range.min = bounds.min;
			range.max = bounds.min + size;
		}
		else if(range.max > bounds.max)
		{
			float size = range.Size();
			range.min = bounds.max - size;
			range.max = bounds.max;
		}
		return range;
	}
	public static Range<double> Clamp(this Range<double> range, Range<double> bounds)
	{
		if(range.min < bounds.min)
		{
			double size = range.Size();
			range.min = bounds.min;
			range.max = bounds.min + size;
		}
		else if(range.max > bounds.max)
		{
			double size = range.Size();
			range.min = bounds.max - size;
			range.max = bounds.max;
		}

		return range;
	}
	public static Range<float> Clamp01(this Range<float> range)
	{
		return Clamp(range, new Range<float>(0f, 1f));
	}
	public static Range<double> Clamp01(this Range<double> range)
	{
		return Clamp(range, new Range<double>(0, 1));
	}

	/// <summary>
	/// Clamps a single value between the ends, unlike the overloads that move a whole range.
	/// </summary>
	public static double Clamp(this Range<double> range, double value)
	{
		return MathUtilities.Clamp(value, range.min, range.max);
	}

	/// <summary>
	/// Returns true if a and b share mutual values.
	/// </summary>
	public static bool Overlaps(this Range<double> a, Range<double> b)
	{
		// The comparisons are strict, so ranges that only touch, such as (0, 1) and (1, 2), do not
		// overlap.
		return a.min < b.max && a.max > b.min;
	}

	/// <summary>
	/// Intersection: with no overlap, as for (0, 1) and (2, 3), the result is (2, 1), with min
	/// above max.
	/// </summary>
	public static Range<double> Minimise(this Range<double> range, Range<double> bounds)
	{
		return new Range<double>(System.Math.Max(range.min, bounds.min), System.Math.Min(range.max, bounds.max));
	}

	/// <summary>
	/// Smallest range covering both: (0, 1) and (3, 4) give (0, 4).
	/// </summary>
	public static Range<double> Encapsulate(this Range<double> range, Range<double> bounds)
	{
		return new Range<double>(System.Math.Min(range.min, bounds.min), System.Math.Max(range.max, bounds.max));
	}
	public static Range<double> Encapsulate(this Range<double> range, double value)
	{
		return new Range<double>(System.Math.Min(range.min, value), System.Math.Max(range.max, value));
	}


	public static float Size(this Range<float> range)
	{
		return range.max - range.min;
	}
	public static double Size(this Range<double> range)
	{
		return range.max - range.min;
	}

	/// <summary>
	/// Damps each end separately and writes each end's velocity back through the ref range, so the
	/// velocity carries into the next call.
	/// </summary>
	public static Range<float> SmoothDamp(this Range<float> current, Range<float> target, ref Range<float> velocity, float smoothingTime)
	{
		return new Range<float>(
			Mathf.SmoothDamp(current.min, target.min, ref velocity.min, smoothingTime),
			Mathf.SmoothDamp(current.max, target.max, ref velocity.max, smoothingTime)
			);
	}
	public static Range<double> SmoothDamp(this Range<double> current, Range<double> target, ref Range<double> velocity, double smoothingTime)
	{
		return new Range<double>(
			MathUtilities.SmoothDamp(current.min, target.min, ref velocity.min, smoothingTime),
			MathUtilities.SmoothDamp(current.max, target.max, ref velocity.max, smoothingTime)
			);
	}
	
	/// <summary>
	/// Passes b's start and finish through a's InverseLerp and pairs the results as min and max.
	/// </summary>
	public static Range<double> InverseLerp<T,U>(this T a, U b) 
		where T : IDateTimePeriod
		where U : IDateTimePeriod
	{
		double min = a.InverseLerp(b.StartDateTime);
		double max = a.InverseLerp(b.FinishDateTime);
		return new Range<double>(min, max);
	}
	/// <summary>
	/// Both ends must lie within epsilon.
	/// </summary>
	public static bool ApproximatelyEquals(this Range<double> current, Range<double> target, double epsilon = 1e-10)
	{
		return Mathd.Approximately(current.min, target.min, epsilon)
			&& Mathd.Approximately(current.max, target.max, epsilon);
	}
}
