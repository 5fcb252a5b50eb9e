/*
 * Manual-mode actions: four directional moves and marking the current point.
 */
namespace CyveZo.Fuse2.InSitu.Models;

public enum ManualModeCommands
{
    MoveLeft,
    MoveUp,
    MoveRight,
    MoveDown,
    MarkPoint,
}
