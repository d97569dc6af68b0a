using System.Collections.Generic;

/// <summary>
/// Body of a request to convert a model's SVF derivative to GLB; field names are the JSON keys.
/// </summary>
public class SvfConversionRequest
{
	public string bucketPrefix;
	public string urn;
	public List<int> entityIds;
}
