/*
 * Thickness with one value per side plus an All property beside them.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableThickness
    {
        double All { get; set; }
        double Bottom { get; set; }
        double Left { get; set; }
        double Right { get; set; }
        double Top { get; set; }
    }
}
