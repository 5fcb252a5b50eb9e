/*
 * Pairs a dragged payload with a tag; both are get-only, so the parameterless constructor leaves
 * them null.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public class DragDropData
    {
        public DragDropData()
        {
        }

        public DragDropData(object data, object tag)
        {
            this.Data = data;
            this.Tag = tag;
        }

        public object Data { get; }
        public object Tag { get; }
    }
}
