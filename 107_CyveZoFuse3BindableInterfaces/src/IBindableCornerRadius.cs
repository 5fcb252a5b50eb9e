/*
 * Corner radius with one value per corner plus an All property beside them.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableCornerRadius
    {
        double All { get; set; }
        double TopRight { get; set; }
        double BottomLeft { get; set; }
        double TopLeft { get; set; }
        double BottomRight { get; set; }
    }
}
