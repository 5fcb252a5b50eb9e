/*
 * Pairs an input level with its points, both held as untyped objects.
 */
namespace TargetAndResponseViewer
{
    public class CurveItem
    {
        public object InputLevel { get; set; }

        public object Points { get; set; }
    }
}
