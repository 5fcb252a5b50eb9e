/*
 * Soft, medium and loud levels, numbered 0 to 2.
 */
namespace CyveZo.Fuse.UI.FittingControls 
{
   public enum SoundLevel
   {
      Soft = 0,
      Medium = 1,
      Loud = 2
   }
}
