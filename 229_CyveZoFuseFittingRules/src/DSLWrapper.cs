/*
 * Declares P/Invoke entry points into DSL32v42.dll for threshold, output, upper-limit and
 * speech-spectrum calculations. Scalar settings go in as short values, curve data travels through
 * DataRecord arguments, and each call returns an int.
 */
using System.Runtime.InteropServices;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingRules
{
	internal static class DSLWrapper
	{
		/// <summary>
		/// Passing each DataRecord by ref lets the native side read and write the caller's own
		/// variable instead of a copy.
		/// </summary>
		[DllImport("DSL32v42.dll")]
		public static extern int CalcThreshold(short MonthsOld, short XducerType, short XformType, short HAType, short HAXformType, ref DataRecord THorLDL, ref DataRecord HLToSPLUnCorr, ref DataRecord RETo2ccUnCorr, ref DataRecord ReOMin, ref DataRecord CoupMap);
		[DllImport("DSL32v42.dll")]
		public static extern int CalcOutput(short MonthsOld, short HAType, short HAXformType, short PrescType, short LtassType, short IDRType, short CTType, ref DataRecord InputLevel, ref DataRecord Expo, ref DataRecord RETo2ccXform, ref DataRecord ReOMin, ref DataRecord ReOmax, ref DataRecord ReUL, ref DataRecord ReOut, ref DataRecord CoupOut);
		[DllImport("DSL32v42.dll")]
		public static extern int CalcUpperLimit(short MonthsOld, short XducerType, short HAType, short HAXformType, ref DataRecord ReMap, ref DataRecord RETo2ccUnCorr, ref DataRecord ReUL, ref DataRecord CoupUL);
		[DllImport("DSL32v42.dll")]
		public static extern int GetSpeechSpectrum(short LTass, ref DataRecord Spectrum);

	}
}
