/*
 * Pairs a display name with an ImportThresholdsOptions value as one selectable entry; both stay
 * settable after construction.
 */
namespace CyveZo.Fuse.InSitu
{
    using CyveZo.Fuse.Common;

    public class ImportThresholdsOptionItem
    {
        public ObjectName Name { get; set; }

        public ImportThresholdsOptions Option { get; set; }

        public ImportThresholdsOptionItem(ObjectName name, ImportThresholdsOptions option)
        {
            this.Name = name;
            this.Option = option;
        }
    }
}
