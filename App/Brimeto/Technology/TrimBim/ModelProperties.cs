namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The non-geometric data of a model: property sets and product information.
    /// </summary>
    public class ModelProperties
    {
        public ModelProperties(IPropertySets propertySets, IProductInformation productInformation)
        {
            PropertySets = propertySets;
            ProductInformation = productInformation;
        }

        public IPropertySets PropertySets { get; }

        public IProductInformation ProductInformation { get; }
    }
}
