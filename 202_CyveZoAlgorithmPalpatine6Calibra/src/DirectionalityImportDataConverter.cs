/*
 * Supplies a fixed table that pairs each calibration key under the "Dir." prefix with the name it
 * is imported as and the CLR type its value is expected to have. The table is handed to the
 * ImportDataConverter base through the inherited Mapping member. The table is an instance field
 * that the constructor copies into a new list, so every converter instance starts with its own
 * list, holding the entries in declaration order. Nothing in this class parses, looks up or
 * converts values; that is left to whatever code reads Mapping.
 */
using CyveZo.Algorithm.Core;
using System.Collections.Generic;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly. Its only contribution beyond
    /// the base class is the choice of entries. To change what gets imported, edit the
    /// ParameterMappings array and keep the constructor's copy into Mapping, since the base class
    /// only sees entries that reach Mapping.
    /// </summary>
    class DirectionalityImportDataConverter : ImportDataConverter
    {
        /// <summary>
        /// Each entry's arguments are source key, target name and value type, in that order. Many
        /// targets keep the source path and only swap "Dir." for "Directionality.", as in the
        /// monitorPattern and focusPattern entries. Others rename it:
        /// "Dir.fd.fixedDirectionality.bblHigh.fdOutputScaling" becomes
        /// "Directionality.FDOutputScalingHighBB". The first entry maps to "RearChannelDelay" with
        /// no prefix, and the last maps fsUsedForCalibration to SampleFrequencyUsedInCalibration.
        /// The bblHigh, bblMedium, bblMild and bblLow variants each need their own entry, while tap
        /// counts are listed once per front or rear side and fdParDel once per pattern. Types mix
        /// float, int, int[], double and double[].
        /// </summary>
        private ImportParameter[] ParameterMappings = new ImportParameter[]
        {

            new ImportParameter(@"Dir.iad.FtrDelayKemar","RearChannelDelay", typeof(float)),

            new ImportParameter(@"Dir.BandSplitCutOffFrequenciesRange","Directionality.BandSplitCutOffFrequency", typeof(int[])),

            new ImportParameter(@"Dir.PfilterNumberOfNumeratorTaps",@"Directionality.PfilterNumberOfNumeratorTaps", typeof(int)),
            new ImportParameter(@"Dir.PZeroDegreesCancellationFilter",@"Directionality.PZeroDegreesCancellationFilter", typeof(double[])),
            new ImportParameter(@"Dir.PfilterParallelDelay",@"Directionality.PfilterParallelDelay", typeof(int)),
            new ImportParameter(@"Dir.PfilterInputDelay",@"Directionality.PfilterInputDelay", typeof(int)),
            new ImportParameter(@"Dir.BNoiseReferenceEqualizationFilter",@"Directionality.BNoiseReferenceEqualizationFilter", typeof(double[])),
            new ImportParameter(@"Dir.KfilterInputDelay",@"Directionality.KfilterInputDelay", typeof(int[])),
            new ImportParameter(@"Dir.KfilterNumberOfNumeratorTaps",@"Directionality.KfilterNumberOfNumeratorTaps", typeof(int[])),
            new ImportParameter(@"Dir.K180DegreesCancellationFilter",@"Directionality.K180DegreesCancellationFilter", typeof(double[])),
            new ImportParameter(@"Dir.HFirFilterInit", @"Directionality.HFirFilterInit", typeof(double[])),
            new ImportParameter(@"Dir.HfilterNumberOfTaps", @"Directionality.HfilterNumberOfTaps", typeof(int)),
            new ImportParameter(@"Dir.HfilterParallelDelay", @"Directionality.HfilterParallelDelay", typeof(int)),
            new ImportParameter(@"Dir.MinimalAdaptationThresholdForABWA",@"Directionality.MinimalAdaptationThresholdForABWA", typeof(double[])),
            new ImportParameter(@"Dir.MaximalAdaptationThresholdForABWA",@"Directionality.MaximalAdaptationThresholdForABWA", typeof(double[])),
            new ImportParameter(@"Dir.UpperAdaptationThreshold",@"Directionality.UpperAdaptationThreshold", typeof(double)),

            new ImportParameter(@"Dir.bmns.avMicNoisePower",@"Directionality.bmns.avMicNoisePower", typeof(double)),
      	
            new ImportParameter(@"Dir.bmns.stnGoToDirThldBmnpMarginIndB",@"Directionality.bmns.stnGoToDirThldBmnpMarginIndB", typeof(int)),
            new ImportParameter(@"Dir.bmns.nonstnGoToDirThldBmnpMarginIndB",@"Directionality.bmns.nonstnGoToDirThldBmnpMarginIndB", typeof(int)),

            new ImportParameter(@"Dir.bmns.steeringFactorAttCntInitInSec",@"Directionality.bmns.steeringFactorAttCntInitInSec", typeof(double)),
            new ImportParameter(@"Dir.bmns.nonStnDoNotGoToDirCntInitInSec",@"Directionality.bmns.nonStnDoNotGoToDirCntInitInSec", typeof(double)),

            new ImportParameter(@"Dir.bmns.steeringFactorMinTcAttStnInSec",@"Directionality.bmns.steeringFactorMinTcAttStnInSec", typeof(double)),
            new ImportParameter(@"Dir.bmns.steeringFactorMinTcAttNonStnInSec",@"Directionality.bmns.steeringFactorMinTcAttNonStnInSec", typeof(double)),
            new ImportParameter(@"Dir.bmns.steeringFactorMinTcRelInSec",@"Directionality.bmns.steeringFactorMinTcRelInSec", typeof(double)),
            	            
            new ImportParameter(@"Dir.bmns.pinnaRestoration.bblFixed.micNoiseLevelBoostInDb",@"Directionality.bmns.PRmaxBassBoostInDb", typeof(double)),

            new ImportParameter(@"Dir.bmns.fixedDirectionality.bblHigh.micNoiseLevelBoostInDb",@"Directionality.bmns.FDmaxBassBoostInDbHighBB", typeof(double)),
            new ImportParameter(@"Dir.bmns.fixedDirectionality.bblMedium.micNoiseLevelBoostInDb",@"Directionality.bmns.FDmaxBassBoostInDbMediumBB", typeof(double)),
            new ImportParameter(@"Dir.bmns.fixedDirectionality.bblMild.micNoiseLevelBoostInDb",@"Directionality.bmns.FDmaxBassBoostInDbMildBB", typeof(double)),
            new ImportParameter(@"Dir.bmns.fixedDirectionality.bblLow.micNoiseLevelBoostInDb",@"Directionality.bmns.FDmaxBassBoostInDbLowBB", typeof(double)),
            
            new ImportParameter(@"Dir.bmns.monitorPattern.bblHigh.micNoiseLevelBoostInDb","Directionality.bmns.monitorPattern.bblHigh.micNoiseLevelBoostInDb", typeof(double)),
            new ImportParameter(@"Dir.bmns.monitorPattern.bblMedium.micNoiseLevelBoostInDb","Directionality.bmns.monitorPattern.bblMedium.micNoiseLevelBoostInDb", typeof(double)),
            new ImportParameter(@"Dir.bmns.monitorPattern.bblMild.micNoiseLevelBoostInDb","Directionality.bmns.monitorPattern.bblMild.micNoiseLevelBoostInDb", typeof(double)),
            new ImportParameter(@"Dir.bmns.monitorPattern.bblLow.micNoiseLevelBoostInDb","Directionality.bmns.monitorPattern.bblLow.micNoiseLevelBoostInDb", typeof(double)),


            new ImportParameter(@"Dir.bmns.focusPattern.bblHigh.micNoiseLevelBoostInDb","Directionality.bmns.focusPattern.bblHigh.micNoiseLevelBoostInDb", typeof(double)),
            new ImportParameter(@"Dir.bmns.focusPattern.bblMedium.micNoiseLevelBoostInDb","Directionality.bmns.focusPattern.bblMedium.micNoiseLevelBoostInDb", typeof(double)),
            new ImportParameter(@"Dir.bmns.focusPattern.bblMild.micNoiseLevelBoostInDb","Directionality.bmns.focusPattern.bblMild.micNoiseLevelBoostInDb", typeof(double)),
            new ImportParameter(@"Dir.bmns.focusPattern.bblLow.micNoiseLevelBoostInDb","Directionality.bmns.focusPattern.bblLow.micNoiseLevelBoostInDb", typeof(double)),
          

            new ImportParameter(@"Dir.fd.fixedDirectionality.filters.front.filterNumberOfTaps",@"Directionality.FDfrontFilterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.fixedDirectionality.bblHigh.filters.front.filterCoefs",@"Directionality.FDfrontFilterCoefsHighBB", typeof(double[])),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblMedium.filters.front.filterCoefs",@"Directionality.FDfrontFilterCoefsMediumBB", typeof(double[])),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblMild.filters.front.filterCoefs",@"Directionality.FDfrontFilterCoefsMildBB", typeof(double[])),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblLow.filters.front.filterCoefs",@"Directionality.FDfrontFilterCoefsLowBB", typeof(double[])),

            new ImportParameter(@"Dir.fd.fixedDirectionality.filters.rear.filterNumberOfTaps",@"Directionality.FDrearFilterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.fixedDirectionality.bblHigh.filters.rear.filterCoefs",@"Directionality.FDrearFilterCoefsHighBB", typeof(double[])),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblMedium.filters.rear.filterCoefs",@"Directionality.FDrearFilterCoefsMediumBB", typeof(double[])),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblMild.filters.rear.filterCoefs",@"Directionality.FDrearFilterCoefsMildBB", typeof(double[])),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblLow.filters.rear.filterCoefs",@"Directionality.FDrearFilterCoefsLowBB", typeof(double[])),

            new ImportParameter(@"Dir.fd.fixedDirectionality.bblHigh.fdOutputScaling",@"Directionality.FDOutputScalingHighBB", typeof(int)),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblMedium.fdOutputScaling",@"Directionality.FDOutputScalingMediumBB", typeof(int)),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblMild.fdOutputScaling",@"Directionality.FDOutputScalingMildBB", typeof(int)),
            new ImportParameter(@"Dir.fd.fixedDirectionality.bblLow.fdOutputScaling",@"Directionality.FDOutputScalingLowBB", typeof(int)),

            new ImportParameter(@"Dir.fd.fixedDirectionality.fdParDel",@"Directionality.FDParDel", typeof(int)),

            new ImportParameter(@"Dir.fd.pinnaRestoration.bblFixed.filters.front.filterNumberOfTaps",@"Directionality.PRfrontFilterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.pinnaRestoration.bblFixed.filters.front.filterCoefs",@"Directionality.PRfrontFilterCoefs", typeof(double[])),

            new ImportParameter(@"Dir.fd.pinnaRestoration.bblFixed.filters.rear.filterNumberOfTaps",@"Directionality.PRrearFilterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.pinnaRestoration.bblFixed.filters.rear.filterCoefs",@"Directionality.PRrearFilterCoefs", typeof(double[])),

            new ImportParameter(@"Dir.fd.pinnaRestoration.bblFixed.fdOutputScaling",@"Directionality.PROutputScaling", typeof(int)),

            new ImportParameter(@"Dir.fd.pinnaRestoration.bblFixed.fdParDel",@"Directionality.PRParDel", typeof(int)),

            new ImportParameter(@"Dir.fd.monitorPattern.filters.front.filterNumberOfTaps",@"Directionality.fd.monitorPattern.filters.front.filterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.monitorPattern.bblHigh.filters.front.filterCoefs",@"Directionality.fd.monitorPattern.bblHigh.filters.front.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.monitorPattern.bblMedium.filters.front.filterCoefs",@"Directionality.fd.monitorPattern.bblMedium.filters.front.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.monitorPattern.bblMild.filters.front.filterCoefs",@"Directionality.fd.monitorPattern.bblMild.filters.front.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.monitorPattern.bblLow.filters.front.filterCoefs",@"Directionality.fd.monitorPattern.bblLow.filters.front.filterCoefs", typeof(double[])),

            new ImportParameter(@"Dir.fd.monitorPattern.filters.rear.filterNumberOfTaps",@"Directionality.fd.monitorPattern.filters.rear.filterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.monitorPattern.bblHigh.filters.rear.filterCoefs",@"Directionality.fd.monitorPattern.bblHigh.filters.rear.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.monitorPattern.bblMedium.filters.rear.filterCoefs",@"Directionality.fd.monitorPattern.bblMedium.filters.rear.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.monitorPattern.bblMild.filters.rear.filterCoefs",@"Directionality.fd.monitorPattern.bblMild.filters.rear.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.monitorPattern.bblLow.filters.rear.filterCoefs",@"Directionality.fd.monitorPattern.bblLow.filters.rear.filterCoefs", typeof(double[])),

            new ImportParameter(@"Dir.fd.monitorPattern.bblHigh.fdOutputScaling",@"Directionality.fd.monitorPattern.bblHigh.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.monitorPattern.bblMedium.fdOutputScaling",@"Directionality.fd.monitorPattern.bblMedium.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.monitorPattern.bblMild.fdOutputScaling",@"Directionality.fd.monitorPattern.bblMild.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.monitorPattern.bblLow.fdOutputScaling",@"Directionality.fd.monitorPattern.bblLow.fdOutputScaling", typeof(int)),

            new ImportParameter(@"Dir.fd.monitorPattern.fdParDel",@"Directionality.fd.monitorPattern.fdParDel", typeof(int)),

            new ImportParameter(@"Dir.fd.focusPattern.filters.front.filterNumberOfTaps",@"Directionality.fd.focusPattern.filters.front.filterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.focusPattern.bblHigh.filters.front.filterCoefs",@"Directionality.fd.focusPattern.bblHigh.filters.front.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.focusPattern.bblMedium.filters.front.filterCoefs",@"Directionality.fd.focusPattern.bblMedium.filters.front.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.focusPattern.bblMild.filters.front.filterCoefs",@"Directionality.fd.focusPattern.bblMild.filters.front.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.focusPattern.bblLow.filters.front.filterCoefs",@"Directionality.fd.focusPattern.bblLow.filters.front.filterCoefs", typeof(double[])),

            new ImportParameter(@"Dir.fd.focusPattern.filters.rear.filterNumberOfTaps",@"Directionality.fd.focusPattern.filters.rear.filterNumberOfTaps", typeof(int)),

            new ImportParameter(@"Dir.fd.focusPattern.bblHigh.filters.rear.filterCoefs",@"Directionality.fd.focusPattern.bblHigh.filters.rear.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.focusPattern.bblMedium.filters.rear.filterCoefs",@"Directionality.fd.focusPattern.bblMedium.filters.rear.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.focusPattern.bblMild.filters.rear.filterCoefs",@"Directionality.fd.focusPattern.bblMild.filters.rear.filterCoefs", typeof(double[])),
            new ImportParameter(@"Dir.fd.focusPattern.bblLow.filters.rear.filterCoefs",@"Directionality.fd.focusPattern.bblLow.filters.rear.filterCoefs", typeof(double[])),

            new ImportParameter(@"Dir.fd.focusPattern.bblHigh.fdOutputScaling",@"Directionality.fd.focusPattern.bblHigh.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.focusPattern.bblMedium.fdOutputScaling",@"Directionality.fd.focusPattern.bblMedium.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.focusPattern.bblMild.fdOutputScaling",@"Directionality.fd.focusPattern.bblMild.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.focusPattern.bblLow.fdOutputScaling",@"Directionality.fd.focusPattern.bblLow.fdOutputScaling", typeof(int)),
            new ImportParameter(@"Dir.fd.focusPattern.fdParDel",@"Directionality.fd.focusPattern.fdParDel", typeof(int)),

            new ImportParameter(@"Dir.fsUsedForCalibration", "Directionality.SampleFrequencyUsedInCalibration", typeof(int))
                    
        };

        /// <summary>
        /// C# runs instance field initializers, ParameterMappings included, before the base
        /// constructor and before this body. So the array is fully populated by the time the body
        /// reads it, even though no code here builds it explicitly. Any value Mapping held after
        /// the base constructor ran is overwritten by the assignment below, so this subclass's
        /// table is the one that takes effect.
        /// </summary>
        public DirectionalityImportDataConverter()
        {
            // The List<T> constructor that takes a sequence copies the array's elements into a new
            // list in the same order, so the list's count equals the array length. Entries later
            // added to or removed from Mapping do not change ParameterMappings, and the array does
            // not change Mapping. Because both the field initializer and this constructor run per
            // instance, every new converter builds a fresh array and a fresh list rather than
            // sharing one.
            Mapping = new System.Collections.Generic.List<ImportParameter>(ParameterMappings);
        }
    }
}
