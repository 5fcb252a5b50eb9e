/*
 * Line shape running from point X1,Y1 to point X2,Y2.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableLineViewModel : IBindableShapeViewModel
    {
        double X1 { get; set; }
        double Y1 { get; set; }
        double X2 { get; set; }
        double Y2 { get; set; }
    }
}
