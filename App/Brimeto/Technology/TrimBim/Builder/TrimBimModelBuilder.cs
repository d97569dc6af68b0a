/*
 * Holds the geometry storage and one builder per part of a model under construction. Property
 * initializers run before the constructor body, so GeometryStorage and the other builders already
 * exist when the constructor gives GeometryBuilder this instance. The other builders are created
 * with no reference to the model builder.
 */
namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Builds a TrimBim model in memory; ModelSerializer writes it out as a .trb byte array.
    /// </summary>
    public class TrimBimModelBuilder : IModelBuilder
    {
        public TrimBimModelBuilder()
        {
            GeometryBuilder = new GeometryBuilder(this);
        }

        public GeometryStorage GeometryStorage { get; } = new GeometryStorage();

        public GeometryBuilder GeometryBuilder { get; }

        public EntityBuilder EntityBuilder { get; } = new EntityBuilder();

        public PropertiesBuilder PropertiesBuilder { get; } = new PropertiesBuilder();

        public ProductInformationBuilder ProductInformationBuilder { get; } = new ProductInformationBuilder();

        public MapConversionBuilder MapConversionBuilder { get; } = new MapConversionBuilder();

        public MetadataBuilder MetadataBuilder { get; } = new MetadataBuilder();
    }
}
