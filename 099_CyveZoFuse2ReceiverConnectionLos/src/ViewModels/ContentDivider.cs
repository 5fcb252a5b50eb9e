namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels;

/// <summary>
/// Empty type with no members; nothing in these screens reads or creates it.
/// </summary>
public class ContentDivider
{
}
