/*
 * Names an inactive state (zero), three kinds of blocking, and a timeout.
 */
namespace CyveZo.Fuse2.JALLERIX.ViewModels;

public  enum Phase
{
    NotActive = 0,
    SimpleBlocking,
    WheelBlocking,
    MessageBlocking,
    Timeout,
}
