/// <summary>
/// Configures authentication for a given GIS layer source.
/// </summary>
public interface IGisLayerAuth {
	void ConfigureForSource(string layerSource);
}
