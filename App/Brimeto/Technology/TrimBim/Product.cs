namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A product; every member is an index into the lists of <see cref="IProductInformation"/>.
    /// </summary>
    public struct Product
    {
        public Product(uint ownerId, uint historyId, uint nameId, uint descriptionId, uint objectTypeId)
        {
            OwnerId = ownerId;
            HistoryId = historyId;
            NameId = nameId;
            DescriptionId = descriptionId;
            ObjectTypeId = objectTypeId;
        }

        public uint OwnerId { get; }

        public uint HistoryId { get; }

        public uint NameId { get; }

        public uint DescriptionId { get; }

        public uint ObjectTypeId { get; }
    }
}
