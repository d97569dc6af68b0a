/// <summary>
/// Holds a bucket key and three object keys as public strings.
/// </summary>
public class SvfPreviousData
{
    public string bucketKey;
    public string objectKey1;
    public string objectKey2;
    public string objectKey3;
}
