using System;
using System.Windows.Media;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.ADLEVFTCommon
{
    /// <summary>
    /// One bar of a logged-data chart: its id and name, where it stands (X) and the share or value
    /// logged for it (Y).
    /// </summary>
    public class ADLDataPoint : ICloneable
    {
        public string ID { get; set; }

        public ObjectName Name { get; set; }

        public int XValue { get; set; }

        public int YValue { get; set; }

        public Color Color { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Where the instrument logs this point.
        /// </summary>
        public int HIPosition { get; set; }

        public string Description { get; set; }

        public object Clone()
        {
            return Copy(this);
        }

        public static ADLDataPoint Copy(ADLDataPoint point)
        {
            return new ADLDataPoint { ID = point.ID, Name = point.Name, XValue = point.XValue, YValue = point.YValue, Color = point.Color, Width = point.Width, Height = point.Height, HIPosition = point.HIPosition, Description = point.Description };
        }

        /// <summary>
        /// One point for two classes: the first's place, name and colour, the two values summed.
        /// </summary>
        public static ADLDataPoint Combine(ADLDataPoint first, ADLDataPoint second)
        {
            ADLDataPoint point = Copy(first);
            point.YValue = first.YValue + second.YValue;
            return point;
        }
    }
}
