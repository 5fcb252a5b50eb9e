/*
 * Signature of IMaterialAddChild's MaterialColumnChangedEvent, carrying a
 * MaterialColumnChangedEventArgs.
 */
namespace CyveZo.Fuse3.Material
{
    public delegate void MaterialColumnChangedEventHandler(object sender, MaterialColumnChangedEventArgs e);
}
