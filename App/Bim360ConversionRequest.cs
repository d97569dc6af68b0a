/// <summary>
/// Body of a request to translate a BIM 360 file to SVF; field names are the JSON keys.
/// </summary>
public class Bim360ConversionRequest
{
	public string urn;
	public string bucketKey;
	public string objectKey;
}
