/*
 * Takes a snapshot of one program: cloned Satisfy start gains, gains and MPO curves, plus cloned
 * values of the FreqLow.Level, CompressionLimitMode and JALLERIX.CompressionMode features. A
 * feature value is null when the program's environment lacks that feature. AutoRelateManager turns
 * the gain curves into a delta and copies the other values to target programs.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
    public class AutoRelateProperties : ICloneable
    {
        #region Properties
        public CurveCollection SatisfyGains { get; private set; }
        public CurveCollection Gains { get; private set; }
        public CurveCollection MPO { get; private set; }
        public object FrequencyLoweringValue { get; private set; }
        public object CompressionLimitModeValue { get; private set; }
        public object CompressionModeValue { get; private set; }
        #endregion

        #region Constructor
        private AutoRelateProperties() { }

        /// <summary>
        /// A null program leaves every property null; a non-null program must have an Environment,
        /// since it is read without a check.
        /// </summary>
        public AutoRelateProperties(Program program)
        {
            if (program != null)
            {
                SatisfyGains = Utils.Clone(program.SatisfyStartGains) as CurveCollection;
                Gains = Utils.Clone(program.Gains) as CurveCollection;
                MPO = Utils.Clone(program.MPO) as CurveCollection;
                FrequencyLoweringValue = program.Environment.ContainsFeatureWithId("FreqLow.Level") ? Utils.Clone(program.Environment.Features["FreqLow.Level"].Value) : null;
                CompressionLimitModeValue = program.Environment.ContainsFeatureWithId("CompressionLimitMode") ? Utils.Clone(program.Environment.Features["CompressionLimitMode"].Value) : null;
                CompressionModeValue = program.Environment.ContainsFeatureWithId("JALLERIX.CompressionMode") ? Utils.Clone(program.Environment.Features["JALLERIX.CompressionMode"].Value) : null;
            }
        }
        #endregion

        #region Methods
        public object Clone()
        {
            return Utils.CloneInstance(this);
        }
        #endregion
    }
}
