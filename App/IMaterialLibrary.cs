/// <summary>
/// The cloud library of materials.
/// </summary>
public interface IMaterialLibrary : ICloudModelLibrary<MaterialMetaData>
{
}
