/*
 * Keeps one nullable GpsItem in a static, process-wide settable property.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels.Support;

using CyveZo.Fuse2.Fitting.Support;

internal static class GpsBag
{
    internal static GpsItem? CurrentGpsItem { get; set; }
}
