/*
 * Appends histories, owners, products and bindings to one ProductInformation and returns list
 * positions as handles. A product is built from owner and history handles plus three texts, which
 * GetId turns into ids. Each of the three dictionaries remembers the id already given to a text,
 * so that text is looked up instead of added again.
 */
using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds product histories, owners and products, and binds products to entities. Equal names,
    /// descriptions and object types are stored once.
    /// </summary>
    public class ProductInformationBuilder
    {
        /// <summary>
        /// These dictionaries know only the texts added through this builder.
        /// </summary>
        private readonly Dictionary<string, uint> _nameIds = new Dictionary<string, uint>();
        private readonly Dictionary<string, uint> _descriptionIds = new Dictionary<string, uint>();
        private readonly Dictionary<string, uint> _objectTypeIds = new Dictionary<string, uint>();

        public ProductInformation ProductInformation { get; } = new ProductInformation();

        public HistoryHandle AddHistory(History history)
        {
            ProductInformation.History.Add(history);
            return new HistoryHandle((uint)(ProductInformation.History.Count - 1));
        }

        public OwnerHandle AddOwner(Owner owner)
        {
            ProductInformation.Owners.Add(owner);
            return new OwnerHandle((uint)(ProductInformation.Owners.Count - 1));
        }

        public ProductHandle AddProduct(OwnerHandle owner, HistoryHandle history, string name, string description, string objectType)
        {
            ProductInformation.Products.Add(new Product(owner.Id, history.Id,
                GetId(_nameIds, ProductInformation.Names, name),
                GetId(_descriptionIds, ProductInformation.Descriptions, description),
                GetId(_objectTypeIds, ProductInformation.ObjectTypes, objectType)));
            return new ProductHandle((uint)(ProductInformation.Products.Count - 1));
        }

        /// <summary>
        /// Bindings are not deduplicated; repeated calls add repeated entries.
        /// </summary>
        public void AddBinding(EntityHandle entity, ProductHandle product)
        {
            ProductInformation.Bindings.Add(new ProductBinding(entity.Id, product.Id));
        }

        private static uint GetId(Dictionary<string, uint> ids, IList<string> texts, string text)
        {
            // A null text is stored as the empty string, so null and "" share one id. Names
            // "Beam", "Column", "Beam" give the ids 0, 1, 0.
            if (!ids.TryGetValue(text ?? string.Empty, out var id))
            {
                // The new id is the list's count before the text is appended.
                id = (uint)texts.Count;
                texts.Add(text ?? string.Empty);
                ids.Add(text ?? string.Empty, id);
            }

            return id;
        }
    }
}
