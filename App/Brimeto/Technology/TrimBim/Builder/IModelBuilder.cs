namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Collects the parts of a TrimBim model before it is serialized.
    /// </summary>
    public interface IModelBuilder
    {
        GeometryStorage GeometryStorage { get; }

        GeometryBuilder GeometryBuilder { get; }

        EntityBuilder EntityBuilder { get; }

        PropertiesBuilder PropertiesBuilder { get; }

        ProductInformationBuilder ProductInformationBuilder { get; }

        MapConversionBuilder MapConversionBuilder { get; }

        MetadataBuilder MetadataBuilder { get; }
    }
}
