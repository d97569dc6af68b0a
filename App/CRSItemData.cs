/// <summary>
/// One coordinate reference system listed by the CRS look-up: its code (authority:number) and name.
/// </summary>
public class CRSItemData
{
    public string Code;
    public string Name;
}
