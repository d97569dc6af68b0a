/*
 * Holds process-wide API endpoint objects and GIS sign-in settings, all rebuilt together from one
 * hosts value. SetHosts constructs each endpoint from the hosts, merges the supplied GIS configs
 * over the built-in defaults, stores the GIS key, and only then raises OnHostsSet, so subscribers
 * read properties that are already updated. Until SetHosts runs, MaterialsAPI, ResourcesAPI and
 * GisAuthConfigs are null.
 */
using System.Collections.Generic;

public static class LorsaniaCloud
{
	public static ConsumptionAPI ConsumptionAPI { get; private set; }
	public static ConvertAPI ConvertAPI { get; private set; }
	public static RhinoAPI RhinoAPI { get; private set; }
	public static ArPublishAPI ArPublishAPI { get; private set; }
	
	public static ProgrammeAPI ProgrammeAPI { get; private set; }

	public static TenantsAPI TenantsAPI { get; private set; }
	public static EventsAPI EventsAPI { get; private set; }
	public static MaterialsAPI MaterialsAPI { get; private set; }
	public static ResourcesAPI ResourcesAPI { get; private set; }
	public static CloudFilesAPI CloudFilesAPI { get; private set; }
	public static SensgridAPI SensGridAPI { get; private set; }

	public static GisAuthConfig[] GisAuthConfigs { get; private set; }
	public static string GisApiKey { get; private set; }

	// Global event that fires when host endpoint's data is populated. 
	// Subscriber can simply initialize member variables with host endpoint info when this event is invoked.
	public static event System.Action OnHostsSet = () => { };
	public static void SetHosts(LorsaniaHosts hosts)
	{
		// A default hosts value is still applied rather than rejected. The warning only marks that
		// every endpoint built below carries default URLs and keys.
		if (hosts.Equals(default(LorsaniaHosts)))
		{
			Log.Warning($"{nameof(LorsaniaCloud)}: Clearing hosts, all API endpoints will be unavailable");
		}

		ConsumptionAPI = new ConsumptionAPI(hosts);
		ConvertAPI = new ConvertAPI(hosts);
		RhinoAPI = new RhinoAPI(hosts);
		ArPublishAPI = new ArPublishAPI(hosts);
		ProgrammeAPI = new ProgrammeAPI(hosts);
		TenantsAPI = new TenantsAPI(hosts);
		EventsAPI = new EventsAPI(hosts);
		MaterialsAPI = new MaterialsAPI(hosts);
		ResourcesAPI = new ResourcesAPI(hosts);
		CloudFilesAPI = new CloudFilesAPI(hosts);
		SensGridAPI = new SensgridAPI(hosts);

		SetGisAuthConfigs(hosts.GisAuthConfigs);
		GisApiKey = hosts.GisApiKey;
		OnHostsSet?.Invoke();
	}

	static void SetGisAuthConfigs(GisAuthConfig[] gisAuthConfigs)
	{
		// if null or empty, assign defaults
		if (gisAuthConfigs.IsNullOrEmpty())
		{
			// Assigns the Defaults array itself, so GisAuthConfigs and GisAuth.Defaults become the
			// same instance.
			GisAuthConfigs = GisAuth.Defaults;
			return;
		}

		// The capacity covers the defaults plus each supplied entry, which is the most the merge
		// can add. The pooled list is released when the method exits, so its contents are copied
		// out at the end.
		using var configs = PooledList<GisAuthConfig>.Acquire(GisAuth.Defaults.Length + gisAuthConfigs.Length);
		configs.AddRange(GisAuth.Defaults);

		foreach (var config in gisAuthConfigs)
		{
			// Entries missing a domain or a client ID are dropped, so they never override a
			// default.
			if (string.IsNullOrWhiteSpace(config.Domain) || string.IsNullOrWhiteSpace(config.ClientID)) continue;

			// Domains match case-insensitively against the defaults and against entries already
			// added. For example, a supplied X.EXAMPLE takes the slot of a default x.example, and
			// a later duplicate domain replaces the earlier one.
			int index = configs.FindIndex(c => c.Domain.Equals(config.Domain, System.StringComparison.OrdinalIgnoreCase));
			if (index >= 0)
			{
				// replace with the server supplied configuration
				configs[index] = config;
			}
			else
			{
				configs.Add(config);
			}
		}

		GisAuthConfigs = configs.ToArray();
	}
}

/// <summary>
/// Built-in GIS sign-in configs, one per domain, that SetGisAuthConfigs uses as the starting list.
/// </summary>
public static class GisAuth
{
	static readonly GisAuthConfig Agol     = new GisAuthConfig { Domain = "arcgis.com",              ClientID = "YOUR_ARCGIS_CLIENT_ID" };
	static readonly GisAuthConfig Tordenex      = new GisAuthConfig { Domain = "gis.contractor.example",  ClientID = "YOUR_CLIENT_ID_1" };
	static readonly GisAuthConfig DormemexDev = new GisAuthConfig { Domain = "gis-dev.group.example",   ClientID = "YOUR_CLIENT_ID_2" };
	static readonly GisAuthConfig DormemexProd= new GisAuthConfig { Domain = "gis-prod.group.example",  ClientID = "YOUR_CLIENT_ID_3" };
	static readonly GisAuthConfig Teltalix      = new GisAuthConfig { Domain = "maps.utility.example",    ClientID = "YOUR_CLIENT_ID_4" };
	
	public static readonly GisAuthConfig[] Defaults = { Agol, Tordenex, DormemexDev, DormemexProd, Teltalix };
}
