namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Arrangement of the items of an IItemsViewModel.
    /// </summary>
    public enum ItemOrientation
    {
        Default,
        Horizontal,
        Vertical,
        VerticalReverse,
        HorizontalWrap,
        VerticalWrap,
        WrapLeftToRight,
        LeftRight,
        RightToLeft,
        BottomToTop,
        Stack,
        Rows,
        Columns
    }
}
