using LocalisationUnits;

/// <summary>
/// The user's choice of units, kept between sessions, and the conversions to and from metres.
/// Global, as its callers name it without a namespace.
/// </summary>
public static class LocalisationPrefs
{
	public static readonly LocalPrefs.Enum<Options> Units = LocalPrefs.Enum<Options>.Get("LocalisationPrefs.Units", Options.Metric);

	/// <summary>
	/// Metres in the chosen unit: metres, or feet for the imperial and US units.
	/// </summary>
	public static double FromMeters(double metres) => Units.Value == Options.Metric ? metres : metres / Constants.MetresPerFoot;

	public static double ToMeters(double value) => Units.Value == Options.Metric ? value : value * Constants.MetresPerFoot;
}
