using VALVIDEX.Api.Forge.OSS;

/// <summary>
/// Endpoint URLs of the consumption host (token exchange, Forge calls, analytics, map look-ups); each
/// carries the host key as the code query parameter.
/// </summary>
public readonly struct ConsumptionAPI
{
	readonly string Url;
	readonly string Key;

	/// <summary>
	/// The region object storage buckets are created in.
	/// </summary>
	public readonly BucketRegion BucketRegion;

	public string TwoLeggedApi => Endpoint(nameof(TwoLeggedApi));
	public string Bim360Token => Endpoint(nameof(Bim360Token));
	public string BrimetoToken => Endpoint(nameof(BrimetoToken));
	public string ConvertBim360ToSvf => Endpoint(nameof(ConvertBim360ToSvf));
	public string GetModelDerivative => Endpoint(nameof(GetModelDerivative));
	public string TrimBimUploader => Endpoint(nameof(TrimBimUploader));
	public string GetCesiumIonAsset => Endpoint(nameof(GetCesiumIonAsset));
	public string UserpilotIdentify => Endpoint(nameof(UserpilotIdentify));
	public string UserpilotTrack => Endpoint(nameof(UserpilotTrack));
	public string MapTilerGetRegion => Endpoint(nameof(MapTilerGetRegion));
	public string MapTilerGetCRSInRegion => Endpoint(nameof(MapTilerGetCRSInRegion));
	public string MapTilerGetOffset => Endpoint(nameof(MapTilerGetOffset));

	string Endpoint(string name) => $"{Url}{name}?code={Key}";

	public static ConsumptionAPI Local => new ConsumptionAPI(LorsaniaHosts.Of(UserEnvironment.LCL));
	public static ConsumptionAPI Dev => new ConsumptionAPI(LorsaniaHosts.Of(UserEnvironment.DEV));
	public static ConsumptionAPI Uat => new ConsumptionAPI(LorsaniaHosts.Of(UserEnvironment.UAT));
	public static ConsumptionAPI Prod => new ConsumptionAPI(LorsaniaHosts.Of(UserEnvironment.PROD));

	public ConsumptionAPI(LorsaniaHosts host)
	{
		Url = host.Consumption.Url;
		Key = host.Consumption.Key;
		BucketRegion = BucketRegion.APAC;
	}
}
