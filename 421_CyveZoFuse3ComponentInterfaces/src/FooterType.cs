namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Where a footer is shown, which sets its layout.
    /// </summary>
    public enum FooterType
    {
        Dialog,
        Modal,
        Button
    }
}
