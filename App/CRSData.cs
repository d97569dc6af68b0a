/// <summary>
/// A coordinate reference system picked for the project, with the grid offset it gives.
/// The default value holds no code and is not valid.
/// </summary>
public struct CRSData
{
    public string Code;
    public double GridOffsetX;
    public double GridOffsetY;
    public double GridOffsetZ;

    public bool IsValid => !string.IsNullOrEmpty(Code);
}
