/*
 * Builds InspectorData for targets from every injected provider, then sorts it by priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

public class InspectorDataProviders
{
    private readonly IInspectorDataProvider[] Providers;

    public InspectorDataProviders([InjectLocal] IInspectorDataProvider[] providers)
    {
        Providers = providers.ToArray();
    }

    public InspectorData ProvideData(List<object> targets)
    {
        var data = new InspectorData(targets);

        foreach (var provider in Providers)
        {
            try
            {
                // A null result from FeatureEnforcer.Enforce skips that provider.
                FeatureEnforcer.Enforce(provider)?.ProvideData(data);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                // A failing provider is logged and shown as an exception panel while later
                // providers still run; later failures overwrite earlier ones in the single
                // exception item.
                data.GetOrCreate<InspectorExceptionData>().Value.Exception = ex;
            }
        }

        data.Sort();

        return data;
    }

}
