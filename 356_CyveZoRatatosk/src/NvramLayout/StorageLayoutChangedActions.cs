namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The kinds of change a <see cref="StorageLayout"/> reports through StorageLayoutHasChanged.
    /// </summary>
    public enum StorageLayoutChangedActions
    {
        LayoutItemAdded,
        LayoutItemRemoved
    }
}
