namespace TELSANIA.Constants
{
	public static class UnitsUtilities
	{
		/// <summary>
		/// True when no unit is given (null, empty or blank).
		/// </summary>
		public static bool IsNothing(this string unit) => string.IsNullOrWhiteSpace(unit);
	}
}
