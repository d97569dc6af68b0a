/// <summary>
/// Folder entry in an import listing that carries an identifier alongside its name.
/// </summary>
public class ImportableFolder : Importable
{
    public readonly string Id;
    
    public override string SelectableType => "Folder";
    
    public ImportableFolder(string name, string id) : base(name)
    {
        Id = id;
    }
}
