using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// Serialized by name, so renaming a member changes the JSON it reads and writes.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum FeatureLevel
{
	Hide,
	Read,
	Full,
	// The level that moving objects and admin mode ask for: full access.
	Advanced = Full
}
