using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Program Number: 1-8
    /// </summary>
    public class AppProgramDataModel
    {
        /// <summary>
        /// Raw gain block: byte 0 crossover, byte 1 bass, byte 2 mid/treble, then 9 or 10 handle
        /// bytes.
        /// </summary>
        const int GainDataSizeStandard = 12;
        const int GainDataSizeExtended = 13;

        /// <summary>
        /// Decoded curve is three levels of 9 or 10 handles: 3 by 9 gives 27, 3 by 10 gives 30.
        /// </summary>
        const int GainCurveDataSizeStandard = 27;
        const int GainCurveDataSizeExtended = 30 ; 

        const short CrossOverStartOffset = 0;
        const short BassStartOffset = 1;
        const short MidTrebleStartOffset = 2;
        const short GainHandleStartOffset = 3;

        const short BitFieldSize = 4;

        const short GainHandlesStandard = 9;
        const short GainHandlesExtended = 10;

        AlgoPackage _AlgoPlatform;
        bool _IsExtendedBandWidth;

        public short ProgramIndex { get; set; }

        public uint ProgramEnvironmentId { get; set; }

        public byte[] GNGainData { get; set; }

        public short[] GainOffsets { get; set; }

        public List<AppProgramFeatureModel> Features { get; set; }
        
        public bool IsMarkedAsFavorite { get; set; }

        public short Treble { get; set; }
        public short Mid { get; set; }
        public short Bass { get; set; }

        public short CrossOverHandleMin { get; set; }
        public short CrossOverHandleMax { get; set; }

        /// <summary>
        /// Initializing for Programs
        /// </summary>
        public AppProgramDataModel(): this(-1)
        {

        }

        /// <summary>
        /// AlgoPackage 0 decides the bandwidth here; any value but P6 sizes the arrays as extended.
        /// </summary>
        public AppProgramDataModel(short programIndex) : this(programIndex, (AlgoPackage)0)
        {
        }

        public AppProgramDataModel(short programIndex, AlgoPackage algoPlatform)
        {
            ProgramIndex = programIndex;
            _AlgoPlatform = algoPlatform;
            _IsExtendedBandWidth = _AlgoPlatform != AlgoPackage.Palpatine6;

            Features = new List<AppProgramFeatureModel>();
            
            GNGainData = _IsExtendedBandWidth
                                ? new byte[GainDataSizeExtended]
                                : new byte[GainDataSizeStandard];

            GainOffsets = _IsExtendedBandWidth
                                    ? new short[GainCurveDataSizeExtended]
                                    : new short[GainCurveDataSizeStandard];
        }

        /// <summary>
        /// The package is replaced after the arrays were sized, and the bandwidth flag and array
        /// sizes are set again from the new package.
        /// </summary>
        public AppProgramDataModel(short programIndex, string deviceName) : this(programIndex)
        {
            if(!string.IsNullOrEmpty(deviceName))
            {
                var bleIdentifier = new BleIdentifier.BleIdentifier(deviceName);
                if(bleIdentifier != null)
                {
                    _AlgoPlatform = bleIdentifier.AlgoPackage;
                    _IsExtendedBandWidth = _AlgoPlatform != AlgoPackage.Palpatine6;
                    GNGainData = _IsExtendedBandWidth ? new byte[GainDataSizeExtended] : new byte[GainDataSizeStandard];
                    GainOffsets = _IsExtendedBandWidth ? new short[GainCurveDataSizeExtended] : new short[GainCurveDataSizeStandard];
                }
            }
        }

        public void AddFeature(AppProgramFeatureModel featureModel)
        {
            if (featureModel != null && Features != null)
            {
                Features.Add(featureModel);
            }

		}

        public void SetProgramGainData(byte[] gainData)
        {
            // Stored before validation, so raw data of the wrong length is kept while GainOffsets
            // keeps its previous curve.
            GNGainData = gainData;
             
            if (gainData != null)
            {
                if ((_IsExtendedBandWidth && gainData.Length == GainDataSizeExtended)
                    || ((!_IsExtendedBandWidth && gainData.Length == GainDataSizeStandard)))
                {
					byte cOvHandles = gainData[CrossOverStartOffset];
                    byte bassvalue = gainData[BassStartOffset];
                    byte midAntreble = gainData[MidTrebleStartOffset];

                    // Handle bytes are everything after the three header bytes: 9 for standard, 10
                    // for extended.
                    byte[] gainoffsets = gainData.Skip(GainHandleStartOffset).Take(gainData.Length - GainHandleStartOffset).ToArray();

					GainOffsets = this.GetGainCurveCollection(gainoffsets, bassvalue, midAntreble, cOvHandles);
				}
			}
        }

        /// <summary>
        /// Gets the gaincurve data.
        /// </summary>
        /// <returns>The gain curve collection.</returns>
        /// <param name="gainOffsets">Gain offsets.</param>
        private short[] GetGainCurveCollection(byte[] gainOffsets, byte bassValue, byte midAndtreble, byte crossoverHandles)
        {
            // Each level has one entry per handle; the loops below assume the crossover indices
            // fit in this length.
            var GainLevel1 = _IsExtendedBandWidth ? new short[GainHandlesExtended] : new short[GainHandlesStandard];
            var GainLevel2 = _IsExtendedBandWidth ? new short[GainHandlesExtended] : new short[GainHandlesStandard];
            var GainLevel3 = _IsExtendedBandWidth ? new short[GainHandlesExtended] : new short[GainHandlesStandard];

            // get MinMax Crossover handle values based on the CrossOver bit values
            CrossOverHandleMin = HelperMethods.GetHighBits(crossoverHandles, BitFieldSize);
            // Both nibbles are decoded as signed values from -8 to 7, so a negative crossover
            // index skips or shortens the bass loop.
            CrossOverHandleMax = HelperMethods.GetLowBits(crossoverHandles, BitFieldSize);

            // get bas ,and  Mid and Treble Gain offset from bass tre mid source
            Bass = HelperMethods.GetLowBits(bassValue, BitFieldSize);
            // The bass byte's high nibble is not used; mid sits in the high nibble and treble in
            // the low nibble of the shared byte.
            Treble = HelperMethods.GetLowBits(midAndtreble, BitFieldSize);
            Mid = HelperMethods.GetHighBits(midAndtreble, BitFieldSize);

            // Set Gainoffset values for all gain handles
            for (int i = 0; i < gainOffsets.Length; i++)
            {
                // offset value of level 1  is the  highBit of gain offset
                GainLevel1[i] = HelperMethods.GetHighBits(gainOffsets[i], BitFieldSize);

                // offset value of level 3 is low 4 bits of gain offset
                GainLevel3[i] = HelperMethods.GetLowBits(gainOffsets[i], BitFieldSize);

                // offset value of level 2 is calculated in bare as 
                // level[2]=-(level[3]+level[1]) i.e the negative of  added gain handles
                GainLevel2[i] = (short)-(GainLevel1[i] + GainLevel3[i]);
            }


            // Add Bass offset value to handles 
            for (int i = 0; i <= this.CrossOverHandleMin; i++)
            {
                // Bass covers handles 0..CrossOverHandleMin inclusive; a min of 2 adds it to
                // handles 0, 1 and 2.
                GainLevel1[i] += this.Bass;
                GainLevel3[i] += this.Bass;
                GainLevel2[i] += this.Bass;
            }

            // Add Mid offset value to handles between cross overs 
            for (int i = (this.CrossOverHandleMin + 1); i <= this.CrossOverHandleMax; i++)
            {
                // Mid covers the handles above min up to max inclusive; when max is at or below
                // min, no handle gets mid.
                GainLevel1[i] += this.Mid;
                GainLevel3[i] += this.Mid;
                GainLevel2[i] += this.Mid;
            }

            // Add Treble offset value to handles above Crossover 
            var gainHandlesCount = _IsExtendedBandWidth ? GainHandlesExtended : GainHandlesStandard;
            for (int i = (this.CrossOverHandleMax + 1); i < gainHandlesCount; i++)
            {
                // Treble covers the handles above max; with a max of 5 and 9 handles, that is
                // handles 6..8.
                GainLevel1[i] += this.Treble;
                GainLevel3[i] += this.Treble;
                GainLevel2[i] += this.Treble;
            }

            // concatenate the three GainLevels
            var gainHandles = new List<short>();

            // add level 1 handle values
            gainHandles.AddRange(GainLevel1);

            // add level 2 handle values
            gainHandles.AddRange(GainLevel2);

            // add level3 handle values
            gainHandles.AddRange(GainLevel3);

            // Result order is level 1, then level 2, then level 3, each block holding one value
            // per handle.
            return gainHandles.ToArray();
        }
    }
}
