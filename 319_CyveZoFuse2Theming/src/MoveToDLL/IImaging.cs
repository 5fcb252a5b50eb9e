/*
 * Checks an image file against an ImageSpecification; the file name may be null.
 */
namespace CyveZo.Fuse2.Theming.MoveToDLL
{
    public interface IImaging
    {
        bool ValidateImage(string? fileName, ImageSpecification imageSpecification);
    }
}
