/*
 * Base chart marker shape. It sizes itself from the primary screen width, and WPF renders it from
 * a frozen StreamGeometry that each subclass fills in through InternalDrawGeometry.
 */
namespace CyveZo.Fuse.Common
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class NodeShape : Shape, ICloneable
    {
        internal double _GridScale;

        /// <summary>
        /// Recalculated on every read: width up to 1024 gives 6, up to 1280 gives 8, wider gives
        /// 10. The backing field is overwritten each time.
        /// </summary>
        public virtual double GridScale
        {
            get
            {
                if (SystemParameters.PrimaryScreenWidth <= 1024)
                    _GridScale = 6;
                else if (SystemParameters.PrimaryScreenWidth <= 1280)
                    _GridScale = 8;
                else
                    _GridScale = 10;

                return _GridScale;
            }
        }

        /// <summary>
        /// The base draws nothing, so a plain NodeShape has empty geometry.
        /// </summary>
        protected virtual void InternalDrawGeometry(StreamGeometryContext context)
        {
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                StreamGeometry result = new StreamGeometry();
                result.FillRule = FillRule.Nonzero;

                using (var context = result.Open())
                {
                    this.InternalDrawGeometry(context);
                }

                result.Freeze();

                return result;
            }
        }

        /// <summary>
        /// Returns a new instance of the same type. Property values such as Stroke are not carried
        /// over.
        /// </summary>
        public virtual object Clone()
        {
            return new NodeShape();
        }
    }
}
