using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The product data of a model (IFC owner history, name, description, object type) and the
    /// bindings of products to entities.
    /// </summary>
    public interface IProductInformation
    {
        IList<History> History { get; }

        IList<Owner> Owners { get; }

        IList<Product> Products { get; }

        IList<string> Names { get; }

        IList<string> Descriptions { get; }

        IList<string> ObjectTypes { get; }

        IList<ProductBinding> Bindings { get; }
    }
}
