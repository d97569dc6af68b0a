using System;
using System.Collections.Generic;

/// <summary>
/// Regions found at a point by the reverse geocoding endpoint, first feature first. latitude and
/// longitude are not in the response: the API sets them to the queried point.
/// </summary>
[Serializable]
public class ReverseGeolocationResult
{
    public List<Feature> features;
    public double latitude;
    public double longitude;

    [Serializable]
    public class Feature
    {
        public string id;
        public string text;
        public List<string> place_type;
    }
}
