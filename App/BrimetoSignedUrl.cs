/// <summary>
/// Holds one signed URL string and nothing else.
/// </summary>
public class BrimetoSignedUrl
{
    public string url;
}
