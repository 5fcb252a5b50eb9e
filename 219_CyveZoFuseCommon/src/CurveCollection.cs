using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// The curves of one kind, one per input level.
    /// </summary>
    public class CurveCollection : Collection<SysCurve>, ICloneable
    {
        public CurveCollection()
        {
        }

        public CurveCollection(IEnumerable<SysCurve> curves) : base(curves.ToList())
        {
        }

        public CurveCollection(params SysCurve[] curves) : base(curves.ToList())
        {
        }

        /// <summary>
        /// The first curve at the input level, or null.
        /// </summary>
        public SysCurve GetCurveByInputLevel(InputLevels inputLevel)
        {
            return this.FirstOrDefault(c => c != null && c.SoundInputLevel == inputLevel);
        }

        /// <summary>
        /// The first curve of the type, or null.
        /// </summary>
        public SysCurve GetCurveByType(CurveTypes curveType)
        {
            return this.FirstOrDefault(c => c != null && c.Type == curveType);
        }

        /// <summary>
        /// The first curve of the type at the input level, or null.
        /// </summary>
        public SysCurve GetCurveByType(CurveTypes curveType, InputLevels inputLevel)
        {
            return this.FirstOrDefault(c => c != null && c.Type == curveType && c.SoundInputLevel == inputLevel);
        }

        /// <summary>
        /// The input levels of the curves, in their order.
        /// </summary>
        public List<InputLevels> GetInputLevels()
        {
            return this.Where(c => c != null).Select(c => c.SoundInputLevel).ToList();
        }

        /// <summary>
        /// A copy holding a copy of each curve.
        /// </summary>
        public CurveCollection Clone()
        {
            return new CurveCollection(this.Select(c => c?.Clone()));
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// The curves' values as bytes (SysCurve.ToBytes), one curve after another in the
        /// collection's order; a curve without values adds none.
        /// </summary>
        public byte[] ToBytes()
        {
            return this.SelectMany(curve => curve.ToBytes() ?? new byte[0]).ToArray();
        }
    }
}
