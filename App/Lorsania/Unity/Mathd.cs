/*
 * Approximate equality checks for doubles.
 */
using System;

namespace Lorsania.Unity
{
	public struct Mathd
	{
		/// <summary>
		/// Tolerance is 1e-15 times the larger magnitude, floored at 4E-323; near 1000 it is 1e-12.
		/// </summary>
		public static bool Approximately(double a, double b) => Math.Abs(b - a) < Math.Max(1E-15 * Math.Max(Math.Abs(a), Math.Abs(b)), 4E-323);

		public static bool Approximately(double a, double b, double epsilon) => Math.Abs(b - a) < epsilon;
	}
}
