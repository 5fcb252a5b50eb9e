/*
 * Builds the firmware variables that load AFX-DFS initialization data. These are bulk delays,
 * reversed and resized filter coefficients for the main and Mie paths and the rear FIR, base-2
 * scale exponents, and a C-scale mode register. Nothing is produced when the recipe is "Disable",
 * which Afxdfs sets whenever the enable recipe is "Off".
 */
using CyveZo.Algorithm.Core;
using static CyveZo.Algorithm.Dooku3.DfsInitialization;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Modelling recipe
    /// </summary>
    [Property("EmptyModelData.AfxdfsCoefficientsRecipe", typeof(int), DefaultValue = 0)]
    [ModelDataProperties(@"AfxdfsCoefficientsRecipe")]
    public class AfxdfsCoefficientsRecipe : BlackboardComponent
    {
        /// <summary>
        /// The bulk delay arrays are resized to this count when they are shorter, so the firmware
        /// gets an entry per channel. Longer arrays are left as they are.
        /// </summary>
        private const int MaxChannels = 2;
        
        /// <summary>
        /// Recipe for the AfxdfsCoefficients property.
        /// </summary>
        [PropertyEncoder("AfxdfsCoefficientsRecipe", "DfsInitData", "DfsInitializationNumberOfZerosInModeller", "DfsInitializationNumberOfPolesInModeller", "DfsInitializationNumberOfCh2ZerosInModeller")]
        [NotForPreset]
        public static IEnumerable<FirmwareVariable> AfxdfsCoefficientsEncoder(string afxdfsCoefficientsRecipe, DfsCalibration dfsInitData, int dfsInitializationNumberOfZerosInModeller, int dfsInitializationNumberOfPolesInModeller, int dfsInitializationNumberOfCh2ZerosInModeller)
        {
            if (afxdfsCoefficientsRecipe == "Disable")
            {
                return null;
            }
            if (dfsInitData.BulkDelays.Length < MaxChannels)
            {
                dfsInitData.BulkDelays.resize(MaxChannels);
            }
            if (dfsInitData.BulkDelaysMie.Length < MaxChannels)
            {
                dfsInitData.BulkDelaysMie.resize(MaxChannels); 
            }

            // This takes the first poles-count A coefficients, reverses their order, negates them
            // and resizes them to the fixed firmware length. For example, with two poles and A
            // starting [a0, a1], iirA begins [-a1, -a0].
            var iirA = -Matlab.fliplr(dfsInitData.CoefficientsA[slice.init(0, dfsInitializationNumberOfPolesInModeller, 1)]);
            iirA.resize(FilterOrders.MaxOrderIirA);
            // The B (zero) coefficients are reversed and resized like A but are not negated.
            var firB = Matlab.fliplr(dfsInitData.CoefficientsB[slice.init(0, dfsInitializationNumberOfZerosInModeller, 1)]);
            firB.resize(FilterOrders.MaxOrderIirB);
            // The Mie path uses the same pole and zero counts as the main path.
            var iirAMie = -Matlab.fliplr(dfsInitData.CoefficientsAMie[slice.init(0, dfsInitializationNumberOfPolesInModeller, 1)]);
            iirAMie.resize(FilterOrders.MaxOrderIirA);
            var firBMie = Matlab.fliplr(dfsInitData.CoefficientsBMie[slice.init(0, dfsInitializationNumberOfZerosInModeller, 1)]);
            firBMie.resize(FilterOrders.MaxOrderIirB);
            // The rear FIR uses its own zero count and its own firmware length.
            var firC = Matlab.fliplr(dfsInitData.CoefficientsC[slice.init(0, dfsInitializationNumberOfCh2ZerosInModeller, 1)]);
            firC.resize(FilterOrders.MaxOrderFirCh2);

            // Scales are sent as base-2 exponents, so a ScaleA of 4 gives 2. Both scale lists
            // share the same ScaleOut exponent.
            var iirScales = new List<int>{Math.Log(dfsInitData.ScaleA,2).ToInt24(),
                Math.Log(dfsInitData.ScaleB,2).ToInt24(),
                Math.Log(dfsInitData.ScaleOut,2).ToInt24()};
            var iirScales3 = new List<int> {
                Math.Log(dfsInitData.ScaleAMie, 2).ToInt24(),
                Math.Log(dfsInitData.ScaleBMie, 2).ToInt24(),
                Math.Log(dfsInitData.ScaleOut,2).ToInt24()
            };

            // A ScaleC below 1.5 selects no shift and anything larger shifts right twice, so 1
            // gives NoShift and 4 gives ShiftRightTwice.
            var cscale = new Dooku2.ModeRegister { Bit24 = true, Round = Dooku2.RoundMode.Normal, Shift = dfsInitData.ScaleC < 1.5 ? Dooku2.ShiftMode.NoShift : Dooku2.ShiftMode.ShiftRightTwice };

            return new List<FirmwareVariable>{
                    new FirmwareVariable(@"afxdfs_fbdelay", dfsInitData.BulkDelays.ToInt16()),
                    new FirmwareVariable(@"afxdfs_iircoeff", iirA.ToFix24()),
                    new FirmwareVariable(@"afxdfs_fircoeff", firB.ToFix24()),
                    new FirmwareVariable(@"afxdfs_iircoeff3", iirAMie.ToFix24()),
                    new FirmwareVariable(@"afxdfs_fircoeff3", firBMie.ToFix24()),
                    new FirmwareVariable(@"afxdfs_fbdelay3", dfsInitData.BulkDelaysMie.ToInt16()),
                    new FirmwareVariable(@"afxdfs_fircoeffRear", firC.ToFix24()),
                    new FirmwareVariable(@"afxdfs_iirScales", iirScales.ToArray()),
                    new FirmwareVariable(@"afxdfs_iirScales3", iirScales3.ToArray()),
                    new FirmwareVariable(@"afxdfs_cscale",cscale.Value)
                };
        }
    }
}
