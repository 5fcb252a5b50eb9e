/*
 * Converts a collection of curves into the fixed-layout binary REM record `TRemData200`, but only
 * when the low 16 bits of the module id equal `AURICAL_PLUS_MANUF_CODE`. The constructor sorts the
 * curves by type into fields: RECD curves go to `_REUR`, insertion-gain curves to `_REIR`, and
 * target curves to `_Target`. For each, it derives a condition record from the curve's input
 * level. `Write` then zero-allocates the record and fills every slot with the -32767/NU "unknown"
 * markers. Next it overwrites the slots the stored curves can fill, and returns the record's
 * bytes. `Dispose` drops the stored curves, so a later `Write` returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.Noah4Host
{
	/// <summary> 
	/// Writes REM curves to the Noah REM data structure.
	/// </summary>
	public class NoahREMWriter : IDisposable
	{
		/// <summary>
		/// Condition values shared by every target slot written; `VentDiam`, `VentLen` and
		/// `ResGain` are set in `InitAuricalPlus` but not copied into the record.
		/// </summary>
		struct TREMTarget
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

		/// <summary>
		/// Loop bounds for `InitializeREMData` and `WriteREMData`; the arrays inside `TRemData200`
		/// must be at least this long, or indexing throws.
		/// </summary>
		private class REMConstants
		{
			public const int InvalidIndex = -1;
			public const int MAX_TARGETS = 3;
			public const int MAX_HRM_DISTORSION = 3;
			public const int MAX_OCLUSION = 3;
			public const int MAX_TARGET_POINTS = 24;
			public const int MAX_REIR_MEASUREMENTS = 5;
			public const int MAX_MEASUREMENT_POINTS = 169;
			public const int AURICAL_PLUS_MANUF_CODE = 2002;
			public const int MAX_IOMEAS_POINTS = 61;
			public const int MAX_HRM_DISTORSION_POINTS = 161;
		}

		/// <summary>
		/// Target curves in input order; only the first `MAX_TARGETS` are written.
		/// </summary>
		private CurveCollection _Target;
		/// <summary>
		/// Holds the last RECD curve seen, because each later RECD curve replaces the earlier one.
		/// </summary>
		private DomainCurve _REUR;
		private CurveCollection _REIR;
		/// <summary>
		/// One condition per insertion-gain curve; at write time an entry is found by signal level,
		/// not by position.
		/// </summary>
		private List<TRHMeasCond> _REIRMeasCond = new List<TRHMeasCond>();
		private EarSide _Side;
		private TRHMeasCond _REURMeasCond;
		/// <summary>
		/// Overwritten by each target curve, so all written target slots carry the last target's
		/// signal level.
		/// </summary>
		private TREMTarget _TargetCond;
		private int _ModuleId;
		private PowerBands _CurveConfig;

		/// <summary>
		///  Initialise a new Class
		/// </summary>
		/// <param name="REMCurves">DomainCurves</param>
		/// <param name="side">side</param>
		/// <param name="moduleId">moduleId</param>
		public NoahREMWriter(CurveCollection REMCurves, EarSide side, int moduleId, PowerBands powerbands = PowerBands.Unknown)
		{
			_Side = side;
			_ModuleId = moduleId;
			_CurveConfig = powerbands;

			// Masking keeps only the low 16 bits, so a module id of 0x000107D2 matches 2002
			// (0x7D2). Any other id leaves all curve fields null.
			if ((_ModuleId & 0xFFFF) == REMConstants.AURICAL_PLUS_MANUF_CODE) //Auricalplus m504 has field with 16b module Id
			{
				InitAuricalPlus(REMCurves);
			}
		}

		/// <summary>
		/// Main function to Write REM Data
		/// </summary>
		/// <returns>byte[] REM data</returns>
		public byte[] Write()
		{
			if ((_ModuleId & 0xFFFF) == REMConstants.AURICAL_PLUS_MANUF_CODE)
			{
				return WriteAuricalPlusData();
			}
			else
			{
				// Any module other than the matched one yields no REM data.
				return null;
			}
		}

		/// <summary>
		/// Auricalplus
		/// </summary>
		/// <param name="REMCurves"></param>
		private void InitAuricalPlus(CurveCollection REMCurves)
		{
			// Only Left or Right is handled. Any other side leaves `_REUR`, `_REIR` and `_Target`
			// null, so `Write` returns null.
			if (_Side == EarSide.Left || _Side == EarSide.Right)
			{
				if (REMCurves != null)
				{
					//Fill REM Data
					short nManufcode = 2002;
					// Starting from an empty list keeps the conditions in step with the curves of
					// this call.
					_REIRMeasCond.Clear();
					foreach (DomainCurve curve in REMCurves)
					{
						// Cast to int and scaled by ten, this gives the tenth-dB level stored
						// below; for example, a level of 65 becomes 650.
						InputLevelDecibels inputLevel = CurveConversionHelpers.GetInputLevelDecibels(curve.SoundInputLevel,
							_CurveConfig);

						//Unaided response
						if (curve.CurveType == CurveType.RECD)
						{
							_REUR = curve;
							_REURMeasCond.ManufCode = nManufcode;
							_REURMeasCond.MeasMode = TMeasMode_REM.mm_FFT;
							_REURMeasCond.Measurement = TMeasurement_REM.meas_UnAided;
							// Device type code 3 marks the left ear; any other handled side, which
							// can only be Right here, gets 4.
							_REURMeasCond.DevTypeCode = (_Side == EarSide.Left ? (short)3 : (short)4);
							_REURMeasCond.SignalType = TSignalType_REM.st_SpeechNoise;
							_REURMeasCond.SignalOutput = TSignalOutput_REM.so_FF;
							_REURMeasCond.SignalLevel = (short)((int)inputLevel * 10.0);
						}
						//Insertion Gain
						if (curve.CurveType == CurveType.InsertionGain)
						{
							if (_REIR == null)
							{
								_REIR = new CurveCollection();
							}
							_REIR.Add(curve);
							TRHMeasCond localMeasCond = new TRHMeasCond();
							localMeasCond.ManufCode = nManufcode;
							localMeasCond.MeasMode = TMeasMode_REM.mm_FFT;
							localMeasCond.Measurement = TMeasurement_REM.meas_InsertGain_C;
							localMeasCond.DevTypeCode = (_Side == EarSide.Left ? (short)3 : (short)4);
							localMeasCond.SignalType = TSignalType_REM.st_SpeechNoise;
							localMeasCond.SignalOutput = TSignalOutput_REM.so_FF;
							localMeasCond.SignalLevel = (short)((int)inputLevel * 10.0);
							_REIRMeasCond.Add(localMeasCond);
						}
						//Target
						if (curve.CurveType == CurveType.Target)
						{
							if (_Target == null)
							{
								_Target = new CurveCollection();
							}
   
							_Target.Add(curve);
							_TargetCond.ManufCode = nManufcode;
							_TargetCond.CouplerType = TCouplerType_REM.CT_RealEar;
							_TargetCond.DevTypeCode = (_Side == EarSide.Left ? (short)3 : (short)4);
 							_TargetCond.SignalLevel = (short)((int)inputLevel * 10.0);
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

		/// <summary>
		/// Write AuricalPlus DATA
		/// </summary>
		/// <returns></returns>
		private byte[] WriteAuricalPlusData()
		{
			// Returns null when no usable curve was collected, including after `Dispose`.
			if (_REUR == null && _Target == null && _REIR == null)
			{
				return null;
			}

			int nSize = Marshal.SizeOf(typeof(TRemData200));
			byte[] RemData = new byte[nSize];
			for (int i = 0; i < nSize; ++i)
				RemData[i] = 0x0;

			// The record is built from a zeroed buffer of the marshalled size, so every field
			// starts at zero before the explicit initialisation.
			TRemData200 rem = RemData.ToTRemData200();

			//Init
			InitializeREMData(ref rem);

			//WriteData
			WriteREMData(ref rem);

			return rem.ToByteArray();
		}
		
		/// <summary>
		/// Initialize a measurement condition structure for Auricalplus
		/// </summary>
		/// <param name="measCond"></param>
		private void  InitMeasCond(ref TRHMeasCond measCond)
		{	
			//unused = -1
			//unknown = -32767
			measCond.ManufCode = -32767;
			measCond.MeasMode = TMeasMode_REM.mm_NU;
			measCond.Measurement = TMeasurement_REM.meas_NU;
			measCond.DevTypeCode = -32767;
			measCond.SignalType = TSignalType_REM.st_NU;
			measCond.SignalLevel = -32767;
			measCond.SignalOutput = TSignalOutput_REM.so_NU;
			measCond.SignalFreq = -32767;
			measCond.BattImp = -32767;
			measCond.BattPill = TBattPill_REM.BP_NU;
			measCond.BattType = TBattType_REM.BT_NU;
			measCond.BattVoltage = -32767;
			measCond.UseRECoupler = -1;
		}

		/// <summary>
		/// Initialize a REM frequency point
		/// </summary>
		/// <param name="point"></param>
		private void InitFreqMeasPoint(ref TFreqMeasPoint point)
		{
			point.Freq = -32767;
			point.Input = -32767;
			point.Output = -32767;
		}

		/// <summary>
		/// Init REMData Structure
		/// </summary>
		/// <param name="REMSession"></param>
		private void InitializeREMData(ref TRemData200 REMSession)
		{
			//Target
			for (int indexTarget = 0; indexTarget < REMConstants.MAX_TARGETS; indexTarget++)
			{
				//Target conditions
				REMSession.Target[indexTarget].ManufCode = -32767;
				REMSession.Target[indexTarget].CouplerType = TCouplerType_REM.CT_NU;
				REMSession.Target[indexTarget].DevTypeCode = -32767;
				REMSession.Target[indexTarget].SignalLevel = -32767;
				REMSession.Target[indexTarget].HIType = THIType_REM.hit_Undefined;
				REMSession.Target[indexTarget].FittingRule = TFittingRule_REM.fr_Undefined;
				REMSession.Target[indexTarget].ResGain = -32767;
				REMSession.Target[indexTarget].VentDiam = -32767;
				REMSession.Target[indexTarget].VentLen = -32767;

				for (int indexTargetPoint = 0; indexTargetPoint < REMConstants.MAX_TARGET_POINTS; indexTargetPoint++)
				{
					REMSession.Target[indexTarget].Target[indexTargetPoint].TargetFreq = -32767;
					REMSession.Target[indexTarget].Target[indexTargetPoint].TargetGain = -32767;
				}
			}
			//REUR
			InitMeasCond(ref REMSession.REUR.MeasCond);
			for (int indexFreqPt = 0; indexFreqPt < REMConstants.MAX_MEASUREMENT_POINTS; indexFreqPt++)
			{
				InitFreqMeasPoint(ref REMSession.REUR.FreqCrv[indexFreqPt]);
			}
			//REOR
			InitMeasCond(ref REMSession.REOR.MeasCond);
			for (int indexFreqPt = 0; indexFreqPt < REMConstants.MAX_MEASUREMENT_POINTS; indexFreqPt++)
			{
				InitFreqMeasPoint(ref REMSession.REOR.FreqCrv[indexFreqPt]);
			}
			//REIR
			for (int indexREIR = 0; indexREIR < REMConstants.MAX_REIR_MEASUREMENTS; indexREIR++)
			{
				InitMeasCond(ref REMSession.REIR[indexREIR].MeasCond);
				for (int indexFreqPt = 0; indexFreqPt < REMConstants.MAX_MEASUREMENT_POINTS; indexFreqPt++)
				{
					InitFreqMeasPoint(ref REMSession.REIR[indexREIR].FreqCrv[indexFreqPt]);
				}
			}
			//REAR
			for (int indexREAR = 0; indexREAR < REMConstants.MAX_REIR_MEASUREMENTS; indexREAR++)
			{
				InitMeasCond(ref REMSession.REAR[indexREAR].MeasCond);
				for (int indexFreqPt = 0; indexFreqPt < REMConstants.MAX_MEASUREMENT_POINTS; indexFreqPt++)
				{
					InitFreqMeasPoint(ref REMSession.REAR[indexREAR].FreqCrv[indexFreqPt]);
				}
			}
			//IOMeas
			for (int indexIOMeas = 0; indexIOMeas < REMConstants.MAX_REIR_MEASUREMENTS; indexIOMeas++)
			{
				InitMeasCond(ref REMSession.IOMeas[indexIOMeas].MeasCond);
				for (int indexIOCurve = 0; indexIOCurve < REMConstants.MAX_IOMEAS_POINTS; indexIOCurve++)
				{
					REMSession.IOMeas[indexIOMeas].IOCrv[indexIOCurve].Input = -32767;
					REMSession.IOMeas[indexIOMeas].IOCrv[indexIOCurve].Output = -32767;
				}
			}
			//Distortion
			for (int indexHRM = 0; indexHRM < REMConstants.MAX_HRM_DISTORSION; indexHRM++)
			{
				InitMeasCond(ref REMSession.HrmDistortion[indexHRM].MeasCond);
				for (int indexHRM2 = 0; indexHRM2 < REMConstants.MAX_HRM_DISTORSION_POINTS; indexHRM2++)
				{
					REMSession.HrmDistortion[indexHRM].DistCrv[indexHRM2].Input = -32767;
					REMSession.HrmDistortion[indexHRM].DistCrv[indexHRM2].Freq = -32767;
				}
			}

			//Occlusion
			for (int indexOccl = 0; indexOccl < REMConstants.MAX_OCLUSION; indexOccl++)
			{
				InitMeasCond(ref REMSession.Occlusion[indexOccl].MeasCond);

				for (int indexOcclCurve = 0; indexOcclCurve < REMConstants.MAX_MEASUREMENT_POINTS; indexOcclCurve++)
				{
					InitFreqMeasPoint(ref REMSession.Occlusion[indexOccl].OcclEarCrv[indexOcclCurve]);
					InitFreqMeasPoint(ref REMSession.Occlusion[indexOccl].OpenEarCrv[indexOcclCurve]);
				}
			}
			//RECoupler
			InitMeasCond(ref REMSession.RECoupler.MeasCond);
			for (int indexRECDCrv = 0; indexRECDCrv < REMConstants.MAX_MEASUREMENT_POINTS; indexRECDCrv++)
			{
				InitFreqMeasPoint(ref REMSession.RECoupler.RECDCrv[indexRECDCrv]);
			}
		}

		/// <summary>
		/// Write REM informations
		/// </summary>
		/// <param name="REMSession"></param>
		private void WriteREMData(ref TRemData200 REMSession)
		{
			short shortAuricalPlus = (short)REMConstants.AURICAL_PLUS_MANUF_CODE;
			//-------------
			// Target curve
			//-------------
			if (_Target != null)
			{
				// Curves beyond `MAX_TARGETS`, and points beyond `MAX_TARGET_POINTS`, are dropped
				// silently.
				int nTargetIndex = 0;
				foreach (DomainCurve targetCurve in _Target)
				{
					if (nTargetIndex >= REMConstants.MAX_TARGETS)
					{
						break;
					}

					REMSession.Target[nTargetIndex].ManufCode = shortAuricalPlus;
					REMSession.Target[nTargetIndex].CouplerType = _TargetCond.CouplerType;
					REMSession.Target[nTargetIndex].DevTypeCode = _TargetCond.DevTypeCode;
					REMSession.Target[nTargetIndex].SignalLevel = _TargetCond.SignalLevel;
					REMSession.Target[nTargetIndex].HIType = _TargetCond.HIType;
					REMSession.Target[nTargetIndex].FittingRule = _TargetCond.FittingRule;

					int indexTargetPoint = 0;

					foreach (DomainPoint point in targetCurve.CurvePoints)
					{
						if (indexTargetPoint >= REMConstants.MAX_TARGET_POINTS)
						{
							break;
						}

						REMSession.Target[nTargetIndex].Target[indexTargetPoint].TargetFreq = point.Frequency;
						// Gain is stored in tenths of a dB and the cast truncates toward zero, so
						// 20.37 dB becomes 203.
						REMSession.Target[nTargetIndex].Target[indexTargetPoint].TargetGain = (short)(point.Intensity * 10.0);
						indexTargetPoint++;
					}
					nTargetIndex++;
				}
			}
			//----------
			// REUR Curve
			//----------
			if (_REUR != null)
			{
				// The input level is taken from this curve again, so it matches the level used
				// when `_REURMeasCond` was built.
				InputLevelDecibels inputLevel = CurveConversionHelpers.GetInputLevelDecibels(_REUR.SoundInputLevel,
					_CurveConfig);

				REMSession.REUR.MeasCond.ManufCode = shortAuricalPlus;
				REMSession.REUR.MeasCond.MeasMode = _REURMeasCond.MeasMode;
				REMSession.REUR.MeasCond.Measurement = _REURMeasCond.Measurement;
				REMSession.REUR.MeasCond.DevTypeCode = _REURMeasCond.DevTypeCode;
				REMSession.REUR.MeasCond.SignalType = _REURMeasCond.SignalType;
				REMSession.REUR.MeasCond.SignalOutput = _REURMeasCond.SignalOutput;
				REMSession.REUR.MeasCond.SignalLevel = _REURMeasCond.SignalLevel;

				int indexMeasurementPoint = 0;

				foreach (DomainPoint point in _REUR.CurvePoints)
				{
					if (indexMeasurementPoint >= REMConstants.MAX_MEASUREMENT_POINTS)
					{
						break;
					}

					REMSession.REUR.FreqCrv[indexMeasurementPoint].Freq = point.Frequency;

					REMSession.REUR.FreqCrv[indexMeasurementPoint].Input = (short)((int)inputLevel * 10.0);
					// Output is the curve value plus the input level, both in tenths of a dB. For
					// example, an intensity of 12.5 at input 65 gives 125 + 650 = 775.
					REMSession.REUR.FreqCrv[indexMeasurementPoint].Output = (short)(point.Intensity * 10.0 +
						REMSession.REUR.FreqCrv[indexMeasurementPoint].Input);

					indexMeasurementPoint++;
				}
			}
			//------------
			// REIR HP curve
			//------------
			if (_REIR != null)
			{
				int nREIRIndex = 0;
				foreach (DomainCurve Curve in _REIR)
				{
					InputLevelDecibels inputLevel = CurveConversionHelpers.GetInputLevelDecibels(Curve.SoundInputLevel,
						_CurveConfig);

					// The stored signal level is in tenths of a dB, so integer division by ten
					// recovers the level; 650 / 10 = 65 matches an input level of 65. When several
					// entries share a level, the first one is used.
					TRHMeasCond prefMeasCond = _REIRMeasCond.Where(x => ((x.SignalLevel / 10) == (int)inputLevel)).FirstOrDefault();

					// At most `MAX_REIR_MEASUREMENTS` insertion-gain curves are written, and later
					// ones are ignored.
					if (nREIRIndex >= REMConstants.MAX_REIR_MEASUREMENTS)
					{
						break;
					}

					REMSession.REIR[nREIRIndex].MeasCond.ManufCode = shortAuricalPlus;
					REMSession.REIR[nREIRIndex].MeasCond.MeasMode = prefMeasCond.MeasMode;
					REMSession.REIR[nREIRIndex].MeasCond.Measurement = prefMeasCond.Measurement;
					REMSession.REIR[nREIRIndex].MeasCond.DevTypeCode = prefMeasCond.DevTypeCode;
					REMSession.REIR[nREIRIndex].MeasCond.SignalType = prefMeasCond.SignalType;
					REMSession.REIR[nREIRIndex].MeasCond.SignalOutput = prefMeasCond.SignalOutput;
					REMSession.REIR[nREIRIndex].MeasCond.SignalLevel = prefMeasCond.SignalLevel;

					int indexMeasurementPoint = 0;

					foreach (DomainPoint point in Curve.CurvePoints)
					{
						if (indexMeasurementPoint >= REMConstants.MAX_MEASUREMENT_POINTS)
						{
							break;
						}

						REMSession.REIR[nREIRIndex].FreqCrv[indexMeasurementPoint].Freq = point.Frequency;

						REMSession.REIR[nREIRIndex].FreqCrv[indexMeasurementPoint].Input = (short)((int)inputLevel * 10.0);
						// Output is computed as in the REUR block: gain in tenths of a dB plus the
						// input level just stored.
						REMSession.REIR[nREIRIndex].FreqCrv[indexMeasurementPoint].Output =
							(short)(point.Intensity * 10.0 + REMSession.REIR[nREIRIndex].FreqCrv[indexMeasurementPoint].Input);

						indexMeasurementPoint++;
					}
					nREIRIndex++;
				}
			}
		}

		/// <summary>
		/// Clears all objects and sets all values to null
		/// </summary>
		public void Dispose()
		{
			// The condition list `_REIRMeasCond` is kept, but with all three curve fields null,
			// `Write` returns null.
			if (_Target != null)
				_Target.Clear();
			_Target = null;
			_REUR = null;
			if (_REIR != null)
				_REIR.Clear();
			_REIR = null;
		}

	}
}
