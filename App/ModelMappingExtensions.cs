/// <summary>
/// Casts a ModelMapping to VBModelMapping; any other runtime type throws InvalidCastException.
/// </summary>
public static class ModelMappingExtensions {

    public static VBModelMapping AsVB(this ModelMapping modelMapping)
    {
        return (VBModelMapping) modelMapping;
    }
}
