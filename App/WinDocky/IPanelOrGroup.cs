namespace WinDocky
{
    /// <summary>
    /// A window's or group's child with a share of its parent's space.
    /// </summary>
    public interface IPanelOrGroup : IDockable
    {
        /// <summary>
        /// The flexible size of its LayoutElement; in a group the shares add up to the child count
        /// after PanelGroup.NormalizeChildSizes.
        /// </summary>
        float NormalizedSize { get; set; }
    }
}
