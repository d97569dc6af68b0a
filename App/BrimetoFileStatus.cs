/// <summary>
/// Processing state of one file, as the Brimeto Connect item status query returns it.
/// </summary>
public class BrimetoFileStatus
{
    public string id;
    public string status;
}
