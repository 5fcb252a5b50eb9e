/*
 * Serializes real-ear measurement curves for one ear into the byte image of a TRemData200 session,
 * and only for modules whose low 16 bits of the id equal the AURICAL_PLUS_MANUF_CODE. The
 * constructor sorts the incoming curves into target, unaided (REUR) and insertion-gain (REIR)
 * groups and builds a measurement condition for each. Write then fills every slot of a fresh
 * session with -32767 or the NU/Undefined enum members. It overwrites only the slots that have
 * collected curves and converts the result to bytes. All levels and gains are stored as shorts in
 * tenths, so 65.5 becomes 655.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.StandaloneDomain;
using CyveZo.Fuse.Support;
using CyveZo.Fuse;
using CyveZo.Fuse.DomainSupport;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CyveZo.Fuse2.Noah4Host;

namespace CyveZo.Fuse.Hosts
{
    /// <summary>
    /// Holds the sorted curves between construction and Write; Dispose drops them, so Write must be
    /// called first.
    /// </summary>
    public class NoahREMWriter : IDisposable
    {
        /// <summary>
        /// Loop bounds matching the array lengths inside TRemData200; changing one without the
        /// struct's layout would index past the marshalled arrays.
        /// </summary>
        private class REMConstants
        {
            public const int InvalidIndex = -1;
            public const int MAX_TARGETS = 3;
            public const int MAX_HRM_DISTORSION = 3;
            public const int MAX_OCLUSION = 3;
            public const int MAX_TARGET_POINTS = 24;
            /// <summary>
            /// Also used as the slot count for REAR and IOMeas in InitializeREMData.
            /// </summary>
            public const int MAX_REIR_MEASUREMENTS = 5;
            public const int MAX_MEASUREMENT_POINTS = 169;
            /// <summary>
            /// Compared against the low 16 bits of the module id, e.g. 0x000107D2 masks to 0x07D2 =
            /// 2002 and matches.
            /// </summary>
            public const int AURICAL_PLUS_MANUF_CODE = 2002;
            public const int MAX_IOMeas_POINTS = 61;
            public const int MAX_HRM_DISTORSION_POINTS = 161;
        }

        /// <summary>
        /// One entry per Target curve found; only the first MAX_TARGETS reach the session.
        /// </summary>
        private CurveCollection _Target = null;
        /// <summary>
        /// Only one REUR slot exists, so when several REUR curves are passed the last one seen is
        /// kept.
        /// </summary>
        private SysCurve _REUR = null;
        private CurveCollection _REIR = null;
        private EarSide _Side;
        /// <summary>
        /// Assigned field by field in InitAuricalPlus and copied into the session's REUR condition
        /// by WriteREMData.
        /// </summary>
        private TRHMeasCond _REURMeasCond;
        /// <summary>
        /// One condition per REIR curve, in the same order as _REIR; WriteREMData looks them up by
        /// signal level, not by position.
        /// </summary>
        private List<TRHMeasCond> _REIRMeasCond = new List<TRHMeasCond>();
        /// <summary>
        /// Shared by all target slots; each Target curve overwrites it, so the last one's
        /// SignalLevel is the level written for every target.
        /// </summary>
        private TREMTarget _TargetCond;
        private int _ModuleId;

        /// <summary>
        /// Curves are read only for the matching module code; for other modules the fields stay
        /// null and Write returns null.
        /// </summary>
        public NoahREMWriter(CurveCollection REMCurves, EarSide Side, int ModuleId)
        {
            _Side = Side;
            _ModuleId = ModuleId;
            if ((ModuleId & 0xFFFF) == REMConstants.AURICAL_PLUS_MANUF_CODE)
            {
                InitAuricalPlus(REMCurves);
            }
        }

        /// <summary>
        /// Returns null both for a non-matching module and when no REUR, REIR or Target curve was
        /// collected.
        /// </summary>
        public byte[] Write()
        {
            if ((_ModuleId & 0xFFFF) == REMConstants.AURICAL_PLUS_MANUF_CODE)
            {
                return WriteAuricalPlusData();
            }

            return null;
        }

        #region Initialize

        private void InitAuricalPlus(CurveCollection REMCurves)
        {
            // Any side other than left or right leaves every curve field null, which makes Write
            // return null.
            if (_Side == EarSide.LEFT_EAR || _Side == EarSide.RIGHT_EAR)
            {
                if (REMCurves != null)
                {
                    short ManufCode = REMConstants.AURICAL_PLUS_MANUF_CODE;
                    // Clears conditions left by an earlier call so the list stays in step with
                    // _REIR.
                    _REIRMeasCond.Clear();
                    foreach (var Curve in REMCurves)
                    {
                        if (Curve.Type == CurveTypes.REUR)
                        {
                            _REUR = Curve;
                            _REURMeasCond.ManufCode = ManufCode;
                            _REURMeasCond.MeasMode = TMeasMode_REM.mm_FFT;
                            _REURMeasCond.Measurement = TMeasurement_REM.meas_UnAided;
                            // Left ear gets device type code 3, any other accepted side (right)
                            // gets 4; the same rule is used for REIR and targets.
                            _REURMeasCond.DevTypeCode = _Side == EarSide.LEFT_EAR ? (short)0x0003 : (short)0x0004;
                            _REURMeasCond.SignalType = TSignalType_REM.st_SpeechNoise;
                            _REURMeasCond.SignalOutput = TSignalOutput_REM.so_FF;
                            // Input level in tenths: a curve at 65 gives 650. The cast to short
                            // truncates, so 65.37 gives 653.
                            _REURMeasCond.SignalLevel = (short)(Curve.GetInputLevel() * 10);
                        }
                        // Each REIR curve is kept and a matching condition appended, so several
                        // REIR curves at different input levels can coexist.
                        if (Curve.Type == CurveTypes.REIR)
                        {
                            if (_REIR == null) _REIR = new CurveCollection();
                            _REIR.Add(Curve);

                            TRHMeasCond REIRMeasCond = new TRHMeasCond();
                            REIRMeasCond.ManufCode = ManufCode;
                            REIRMeasCond.MeasMode = TMeasMode_REM.mm_FFT;
                            REIRMeasCond.Measurement = TMeasurement_REM.meas_InsertGain_C;
                            REIRMeasCond.DevTypeCode = _Side == EarSide.LEFT_EAR ? (short)0x0003 : (short)0x0004;
                            REIRMeasCond.SignalType = TSignalType_REM.st_SpeechNoise;
                            REIRMeasCond.SignalOutput = TSignalOutput_REM.so_FF;
                            REIRMeasCond.SignalLevel = (short)(Curve.GetInputLevel() * 10);
                            _REIRMeasCond.Add(REIRMeasCond);
                        }
                        if (Curve.Type == CurveTypes.Target)
                        {
                            if (_Target == null) _Target = new CurveCollection();
                            _Target.Add(Curve);

                            // ManufCode and HIType are set here, but WriteREMData copies only some
                            // of these fields into the session; the vent and reserve values are
                            // not copied.
                            _TargetCond.ManufCode = ManufCode;
                            _TargetCond.CouplerType = TCouplerType_REM.CT_RealEar;
                            _TargetCond.DevTypeCode = _Side == EarSide.LEFT_EAR ? (short)0x0003 : (short)0x0004;
                            _TargetCond.SignalLevel = (short)(Curve.GetInputLevel() * 10);
                            _TargetCond.HIType = THIType_REM.hit_BTE;
                            _TargetCond.FittingRule = TFittingRule_REM.fr_User1;
                            _TargetCond.VentDiam = 0;
                            _TargetCond.VentLen = 0;
                            _TargetCond.ResGain = 0;

                        }

                    }
                }

            }
        }

        #endregion

        #region Write

        private byte[] WriteAuricalPlusData()
        {
            if (_REUR == null && _Target == null && _REIR == null) return null;

            // Buffer sized to the marshalled size of TRemData200 so that ToTRemData200 has exactly
            // one struct's worth of bytes to map.
            byte[] bREMSession = new byte[Marshal.SizeOf(typeof(TRemData200))];
            for (int i = 0; i < Marshal.SizeOf(typeof(TRemData200)); ++i)
            {
                bREMSession[i] = 0;
            }
            TRemData200 REMSession = bREMSession.ToTRemData200();
            // Must run before WriteREMData: writing touches only slots that have data, and every
            // other slot keeps the fill values set here.
            InitializeREMData(ref REMSession);

            WriteREMData(ref REMSession);

            return REMSession.ToByteArray();
        }

        /// <summary>
        /// Puts one measurement condition into the unused state: numeric fields -32767, enums their
        /// NU member, UseRECoupler -1.
        /// </summary>
        private void InitMeasCond(ref TRHMeasCond MeasCond)
        {
            MeasCond.ManufCode = -32767;
            MeasCond.MeasMode = TMeasMode_REM.mm_NU;
            MeasCond.Measurement = TMeasurement_REM.meas_NU;
            MeasCond.DevTypeCode = -32767;
            MeasCond.SignalType = TSignalType_REM.st_NU;
            MeasCond.SignalLevel = -32767;
            MeasCond.SignalOutput = TSignalOutput_REM.so_NU;
            MeasCond.SignalFreq = -32767;
            MeasCond.BattImp = -32767;
            MeasCond.BattPill = TBattPill_REM.BP_NU;
            MeasCond.BattType = TBattType_REM.BT_NU;
            MeasCond.BattVoltage = -32767;
            MeasCond.UseRECoupler = -1;

        }

        /// <summary>
        /// Marks one frequency point as unused by setting frequency, input and output to -32767.
        /// </summary>
        private void InitFreqMeasPoint(ref TFreqMeasPoint Point)
        {
            Point.Freq = -32767;
            Point.Input = -32767;
            Point.Output = -32767;
        }

        /// <summary>
        /// Walks every array in the session, including REOR, REAR, IOMeas, harmonic distortion,
        /// occlusion and RE coupler, which this class never writes, so they reach the output in the
        /// unused state.
        /// </summary>
        private void InitializeREMData(ref TRemData200 REMSession)
        {
            for (int i = 0; i < REMConstants.MAX_TARGETS; ++i)
            {
                REMSession.Target[i].ManufCode = -32767;
                REMSession.Target[i].CouplerType = TCouplerType_REM.CT_NU;
                REMSession.Target[i].DevTypeCode = -32767;
                REMSession.Target[i].SignalLevel = -32767;
                REMSession.Target[i].HIType = THIType_REM.hit_Undefined;
                REMSession.Target[i].FittingRule = TFittingRule_REM.fr_Undefined;
                REMSession.Target[i].ResGain = -32767;
                REMSession.Target[i].VentDiam = -32767;
                REMSession.Target[i].VentLen = -32767;

                // Each target holds MAX_TARGET_POINTS frequency/gain pairs.
                for (int j = 0; j < REMConstants.MAX_TARGET_POINTS; ++j)
                {
                    REMSession.Target[i].Target[j].TargetFreq = -32767;
                    REMSession.Target[i].Target[j].TargetGain = -32767;
                }
            }

            InitMeasCond(ref REMSession.REUR.MeasCond);
            for (int i = 0; i < REMConstants.MAX_MEASUREMENT_POINTS; ++i)
                InitFreqMeasPoint(ref REMSession.REUR.FreqCrv[i]);

            InitMeasCond(ref REMSession.REOR.MeasCond);
            for (int i = 0; i < REMConstants.MAX_MEASUREMENT_POINTS; ++i)
                InitFreqMeasPoint(ref REMSession.REOR.FreqCrv[i]);

            for (int i = 0; i < REMConstants.MAX_REIR_MEASUREMENTS; ++i)
            {
                InitMeasCond(ref REMSession.REIR[i].MeasCond);
                for (int j = 0; j < REMConstants.MAX_MEASUREMENT_POINTS; ++j)
                    InitFreqMeasPoint(ref REMSession.REIR[i].FreqCrv[j]);
            }

            for (int i = 0; i < REMConstants.MAX_REIR_MEASUREMENTS; ++i)
            {
                InitMeasCond(ref REMSession.REAR[i].MeasCond);
                for (int j = 0; j < REMConstants.MAX_MEASUREMENT_POINTS; ++j)
                    InitFreqMeasPoint(ref REMSession.REAR[i].FreqCrv[j]);
            }

            // IO curves have their own length, MAX_IOMeas_POINTS, and store only input and output,
            // with no frequency.
            for (int i = 0; i < REMConstants.MAX_REIR_MEASUREMENTS; ++i)
            {
                InitMeasCond(ref REMSession.IOMeas[i].MeasCond);
                for (int j = 0; j < REMConstants.MAX_IOMeas_POINTS; ++j)
                {
                    REMSession.IOMeas[i].IOCrv[j].Input = -32767;
                    REMSession.IOMeas[i].IOCrv[j].Output = -32767;
                }
            }

            // Distortion points carry input and frequency, not output.
            for (int i = 0; i < REMConstants.MAX_HRM_DISTORSION; ++i)
            {
                InitMeasCond(ref REMSession.HrmDistortion[i].MeasCond);
                for (int j = 0; j < REMConstants.MAX_HRM_DISTORSION_POINTS; ++j)
                {
                    REMSession.HrmDistortion[i].DistCrv[j].Input = -32767;
                    REMSession.HrmDistortion[i].DistCrv[j].Freq = -32767;
                }
            }

            // Each occlusion slot has two curves, occluded and open ear, both reset point by
            // point.
            for (int i = 0; i < REMConstants.MAX_OCLUSION; ++i)
            {
                InitMeasCond(ref REMSession.Occlusion[i].MeasCond);
                for (int j = 0; j < REMConstants.MAX_MEASUREMENT_POINTS; ++j)
                {
                    InitFreqMeasPoint(ref REMSession.Occlusion[i].OcclEarCrv[j]);
                    InitFreqMeasPoint(ref REMSession.Occlusion[i].OpenEarCrv[j]);
                }

            }

            InitMeasCond(ref REMSession.RECoupler.MeasCond);
            for (int j = 0; j < REMConstants.MAX_MEASUREMENT_POINTS; ++j)
                InitFreqMeasPoint(ref REMSession.RECoupler.RECDCrv[j]);

        }

        /// <summary>
        /// Copies the collected curves and their conditions into the prepared session, scaling
        /// levels to tenths. Points are taken in the order Pairs.Values returns them.
        /// </summary>
        private void WriteREMData(ref TRemData200 REMSession)
        {
            // Every written slot is stamped with this code.
            short ManufCode = REMConstants.AURICAL_PLUS_MANUF_CODE; 

            if (_Target != null)
            {
                int i = 0;
                foreach (SysCurve Curve in _Target)
                {
                    Logger.LogData($"NoahREMWriter: Target Curve={Curve.ToString()}", false);
                    // The log line comes before this check, so a fourth target is still logged but
                    // not stored.
                    if (i >= REMConstants.MAX_TARGETS) break;
                    REMSession.Target[i].ManufCode = ManufCode;
                    REMSession.Target[i].CouplerType = _TargetCond.CouplerType;
                    REMSession.Target[i].DevTypeCode = _TargetCond.DevTypeCode;
                    REMSession.Target[i].SignalLevel = _TargetCond.SignalLevel;
                    REMSession.Target[i].HIType = _TargetCond.HIType;
                    REMSession.Target[i].FittingRule = _TargetCond.FittingRule;
                    int j = 0;
                    foreach (SysCurvePoint Point in Curve.Pairs.Values)
                    {
                        // Stops once j reaches MAX_TARGET_POINTS - 1, so at most 23 pairs are
                        // written and the last slot keeps -32767.
                        if (j >= REMConstants.MAX_TARGET_POINTS - 1)
                        {
                            break;
                        }
                        REMSession.Target[i].Target[j].TargetFreq = (short)Point.Frequency;
                        // Gain in tenths: an intensity of 12.5 is stored as 125.
                        REMSession.Target[i].Target[j].TargetGain = (short)(Point.Intensity * 10);
                        ++j;
                    }
                    ++i;
                }
            }

            if (_REUR != null)
            {
                Logger.LogData($"NoahREMWriter: REUR Curve={_REUR.ToString()}", false);
                REMSession.REUR.MeasCond.ManufCode = ManufCode;
                REMSession.REUR.MeasCond.MeasMode = _REURMeasCond.MeasMode;
                REMSession.REUR.MeasCond.Measurement = _REURMeasCond.Measurement;
                REMSession.REUR.MeasCond.DevTypeCode = _REURMeasCond.DevTypeCode;
                REMSession.REUR.MeasCond.SignalType = _REURMeasCond.SignalType;
                REMSession.REUR.MeasCond.SignalOutput = _REURMeasCond.SignalOutput;
                REMSession.REUR.MeasCond.SignalLevel = _REURMeasCond.SignalLevel;

                int j = 0;
                foreach (SysCurvePoint Point in _REUR.Pairs.Values)
                {
                    if (j >= REMConstants.MAX_MEASUREMENT_POINTS - 1)
                    {
                        break;
                    }
                    REMSession.REUR.FreqCrv[j].Freq = (short)Point.Frequency;
                    // Every point gets the same input, the curve's input level in tenths.
                    REMSession.REUR.FreqCrv[j].Input = (short)(_REUR.GetInputLevel() * 10);
                    // Output is the point's intensity plus the input, both in tenths: intensity 20
                    // at input 650 gives 200 + 650 = 850. As with targets, at most 168 of the 169
                    // points are filled.
                    REMSession.REUR.FreqCrv[j].Output = (short)(Point.Intensity * 10 + REMSession.REUR.FreqCrv[j].Input);
                    ++j;
                }              
            }

            if (_REIR != null)
            {
                int i = 0;
                foreach (SysCurve Curve in _REIR)
                {
                    // Picks the first condition whose level, integer-divided by 10, equals the
                    // curve's SoundInputLevel cast to short. For example, 655 / 10 = 65 matches
                    // 65.9 cast to 65. Two curves at the same level share the first match.
                    var curveREIRMeasCond = _REIRMeasCond.Where(x => x.SignalLevel / 10 == (short)Curve.SoundInputLevel).FirstOrDefault();
                    Logger.LogData($"NoahREMWriter: REIR Curve={Curve.ToString()}", false);
                    // Checked after the lookup and logging, so curves past MAX_REIR_MEASUREMENTS
                    // are logged but not written.
                    if (i >= REMConstants.MAX_REIR_MEASUREMENTS) break;
                    REMSession.REIR[i].MeasCond.ManufCode = ManufCode;
                    REMSession.REIR[i].MeasCond.MeasMode = curveREIRMeasCond.MeasMode;
                    REMSession.REIR[i].MeasCond.Measurement = curveREIRMeasCond.Measurement;
                    REMSession.REIR[i].MeasCond.DevTypeCode = curveREIRMeasCond.DevTypeCode;
                    REMSession.REIR[i].MeasCond.SignalType = curveREIRMeasCond.SignalType;
                    REMSession.REIR[i].MeasCond.SignalOutput = curveREIRMeasCond.SignalOutput;
                    REMSession.REIR[i].MeasCond.SignalLevel = curveREIRMeasCond.SignalLevel;

                    int j = 0;
                    foreach (SysCurvePoint Point in Curve.Pairs.Values)
                    {
                        if (j >= REMConstants.MAX_MEASUREMENT_POINTS - 1)
                        {
                            break;
                        }
                        REMSession.REIR[i].FreqCrv[j].Freq = (short)Point.Frequency;
                        REMSession.REIR[i].FreqCrv[j].Input = (short)(Curve.GetInputLevel() * 10);
                        REMSession.REIR[i].FreqCrv[j].Output = (short)(Point.Intensity * 10 + REMSession.REIR[i].FreqCrv[j].Input);
                        ++j;
                    }
                    ++i;
                }
            }


        }

        #endregion

        /// <summary>
        /// Empties and releases the curve collections, after which Write returns null. The
        /// condition fields are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (_Target != null) _Target.Clear();
            _Target = null;
            _REUR = null;
            if (_REIR != null) _REIR.Clear();
            _REIR = null;
        }

        /// <summary>
        /// Target settings collected from the Target curves. FittingRule, HIType, CouplerType,
        /// DevTypeCode and SignalLevel are copied into every written target slot of the session.
        /// </summary>
        private struct TREMTarget
        {
            public short ManufCode;
            public short DevTypeCode;
            public TFittingRule_REM FittingRule;
            public THIType_REM HIType;
            public short VentDiam;
            public short VentLen;
            public short ResGain;
            public TCouplerType_REM CouplerType;
            public short SignalLevel;

        }
    }
}
