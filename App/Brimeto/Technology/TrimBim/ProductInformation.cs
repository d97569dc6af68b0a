using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The lists behind <see cref="IProductInformation"/>, filled by the reader or by the product information builder.
    /// </summary>
    public class ProductInformation : IProductInformation
    {
        public IList<History> History { get; } = new List<History>();

        public IList<Owner> Owners { get; } = new List<Owner>();

        public IList<Product> Products { get; } = new List<Product>();

        public IList<string> Names { get; } = new List<string>();

        public IList<string> Descriptions { get; } = new List<string>();

        public IList<string> ObjectTypes { get; } = new List<string>();

        public IList<ProductBinding> Bindings { get; } = new List<ProductBinding>();
    }
}
