/*
 * Decodes a serialized audiometric session into a left and a right Audiogram, plus speech-test
 * results stored on the base session. ReadAudiograms converts the bytes into a TAudioSession200
 * and keeps it in a field. It then runs the threshold, MCL, UCL and speech readers in that order,
 * and each reads that field. The tone readers share GetCurveFromAudioSession to turn one raw
 * audiogram into a curve in dB, then route it to an ear and curve slot by its signal output.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Noah4Host
{
	public class NoahAudiometricSessionType200 : NoahAudiometricSession
	{
		/// <summary>
		/// ReadAudiograms sets this at the start of each call, and every helper below reads it, so
		/// the helpers depend on a successful conversion. If conversion throws, the field keeps the
		/// previous session.
		/// </summary>
		private TAudioSession200 _TAudioSession;

		/// <summary>
		/// Returns an empty list for null input or when a reader throws, because both audiograms
		/// are added only after all readers finish. Otherwise it returns two items, left first.
		/// </summary>
		public override IList<IAudiogram> ReadAudiograms(byte[] byteArray)
		{
			IList<IAudiogram> audiograms = new List<IAudiogram>();

			if (byteArray == null)
			{
				return audiograms;
			}

			try
			{
				_TAudioSession = byteArray.ToTAudioSession200();

				var leftAudiogram = new Audiogram(EarSide.Left);
				var rightAudiogram = new Audiogram(EarSide.Right);

				// UsingHostAudiogram below is computed only after all three tone readers have
				// placed their curves. The speech reader writes inherited properties, not these
				// audiograms.
				GetToneAudiograms(ref leftAudiogram, ref rightAudiogram);
				GetMCLAudiograms(ref leftAudiogram, ref rightAudiogram);
				GetUCLAudiograms(ref leftAudiogram, ref rightAudiogram);
				ReadTestSpeechResults();

				leftAudiogram.UsingHostAudiogram = leftAudiogram.HasConventionalData();
				rightAudiogram.UsingHostAudiogram = rightAudiogram.HasConventionalData();

				audiograms.Add(leftAudiogram);
				audiograms.Add(rightAudiogram);
			}
			catch (Exception ex)
			{
				// The exception is logged and swallowed, so callers see an empty list rather than
				// a failure.
				CyveZoLogger.Instance.LogException(ex);
			}

			return audiograms;
		}

		/// <summary>
		/// Skips entries with no signal output, and entries for which GetCurveFromAudioSession
		/// returns null (no stimulus or SPL weighting). Signal outputs not listed in the switch,
		/// such as free field, are ignored.
		/// </summary>
		private void GetToneAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
		{
			if (leftAudiogram == null || rightAudiogram == null)
			{
				return;
			}

			foreach (var toneAudiogram in _TAudioSession.ToneTHRAudiogram)
			{
				var toneAudiogram1 = toneAudiogram;
				var singalOutput = toneAudiogram1.MeasCondition.SignalOutput1;

				if (singalOutput == TSignalOutput.so_NoSignalOutput)
				{
					continue;
				}

				var curve = GetCurveFromAudioSession(toneAudiogram1);
				if (curve == null)
				{
					continue;
				}

				switch (singalOutput)
				{
					case TSignalOutput.so_IPL:
						// An insert measurement with the first user transducer in the aided
						// condition becomes the left in-situ curve. Any other insert measurement
						// becomes the conventional air-conduction curve.
						if (toneAudiogram1.MeasCondition.TransType1 == TTransType.TT_User1 && toneAudiogram1.MeasCondition.Condition1 == THICondition.hc_Aided1)
						{
							curve.Type = AudiogramCurveType.AC_insitu;
							leftAudiogram.SetInSituACCurve(curve);
						}
						else
						{
							if (toneAudiogram1.MeasCondition.TransType1 == TTransType.TT_EARTONE3A)
							{
								// Records on the base session that the left ear was tested with
								// insert phones. The right branch does the same for
								// RightHeadPhones.
								LeftHeadPhones = AudiometerPhoneType.Insert;
							}

							curve.Type = AudiogramCurveType.AirConduction;
							leftAudiogram.SetConventionalACCurve(curve);
						}
						break;
					case TSignalOutput.so_ACL:
						curve.Type = AudiogramCurveType.AirConduction;
						leftAudiogram.SetConventionalACCurve(curve);
						break;
					case TSignalOutput.so_BCL:
						curve.Type = AudiogramCurveType.BoneConduction;
						leftAudiogram.BoneConduction = curve;
						break;
					case TSignalOutput.so_IPR:
						if (toneAudiogram1.MeasCondition.TransType1 == TTransType.TT_User2 && toneAudiogram1.MeasCondition.Condition1 == THICondition.hc_Aided1)
						{
							curve.Type = AudiogramCurveType.AC_insitu;
							rightAudiogram.SetInSituACCurve(curve);
						}
						else
						{
							if (toneAudiogram1.MeasCondition.TransType1 == TTransType.TT_EARTONE3A)
							{
								RightHeadPhones = AudiometerPhoneType.Insert;
							}

							curve.Type = AudiogramCurveType.AirConduction;
							rightAudiogram.SetConventionalACCurve(curve);
						}
						break;
					case TSignalOutput.so_ACR:
						curve.Type = AudiogramCurveType.AirConduction;
						rightAudiogram.SetConventionalACCurve(curve);
						break;
					case TSignalOutput.so_BCR:
						curve.Type = AudiogramCurveType.BoneConduction;
						rightAudiogram.BoneConduction = curve;
						break;
				}
			}
		}

		/// <summary>
		/// Every most-comfortable-level entry gets the same curve type whatever the transducer.
		/// Air, free-field and insert outputs all go to MostComfortable of the matching ear, and
		/// bone outputs are ignored.
		/// </summary>
		private void GetMCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
		{
			if (leftAudiogram == null || rightAudiogram == null)
			{
				return;
			}

			foreach (var toneAudiogram in _TAudioSession.ToneMCLAudiogram)
			{
				var toneAudiogram1 = toneAudiogram;
				var singalOutput = toneAudiogram1.MeasCondition.SignalOutput1;

				if (singalOutput == TSignalOutput.so_NoSignalOutput)
				{
					continue;
				}

				var curve = GetCurveFromAudioSession(toneAudiogram1);
				if (curve == null)
				{
					continue;
				}

				curve.Type = AudiogramCurveType.MostComfortable;
				switch (singalOutput)
				{
					case TSignalOutput.so_ACL:
					case TSignalOutput.so_FFL:
					case TSignalOutput.so_IPL:
						leftAudiogram.MostComfortable = curve;
						break;
					case TSignalOutput.so_ACR:
					case TSignalOutput.so_FFR:
					case TSignalOutput.so_IPR:
						rightAudiogram.MostComfortable = curve;
						break;
				}
			}
		}

		/// <summary>
		/// Mirrors GetToneAudiograms for discomfort levels. Aided insert measurements with TT_User1
		/// or TT_User2 become in-situ LDL curves. Air, free-field and other insert measurements
		/// become conventional LDL curves, and bone outputs are ignored.
		/// </summary>
		private void GetUCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
		{
			if (leftAudiogram == null || rightAudiogram == null)
			{
				return;
			}

			foreach (var toneAudiogram in _TAudioSession.ToneUCLAudiogram)
			{
				var toneAudiogram1 = toneAudiogram;
				var singalOutput = toneAudiogram1.MeasCondition.SignalOutput1;

				if (singalOutput == TSignalOutput.so_NoSignalOutput)
				{
					continue;
				}

				var curve = GetCurveFromAudioSession(toneAudiogram1);
				if (curve == null)
				{
					continue;
				}

				switch (singalOutput)
				{
					case TSignalOutput.so_IPL:
						if (toneAudiogram1.MeasCondition.TransType1 == TTransType.TT_User1 && toneAudiogram1.MeasCondition.Condition1 == THICondition.hc_Aided1)
						{
							curve.Type = AudiogramCurveType.UCL_insitu;
							leftAudiogram.SetInSituLDLCurve(curve);
						}
						else
						{
							curve.Type = AudiogramCurveType.UCL;
							leftAudiogram.SetConventionalLDLCurve(curve);
						}
						break;
					case TSignalOutput.so_ACL:
					case TSignalOutput.so_FFL:
						curve.Type = AudiogramCurveType.UCL;
						leftAudiogram.SetConventionalLDLCurve(curve);
						break;
					case TSignalOutput.so_IPR:
						if (toneAudiogram1.MeasCondition.TransType1 == TTransType.TT_User2 && toneAudiogram1.MeasCondition.Condition1 == THICondition.hc_Aided1)
						{
							curve.Type = AudiogramCurveType.UCL_insitu;
							rightAudiogram.SetInSituLDLCurve(curve);
						}
						else
						{
							curve.Type = AudiogramCurveType.UCL;
							rightAudiogram.SetConventionalLDLCurve(curve);
						}
						break;
					case TSignalOutput.so_ACR:
					case TSignalOutput.so_FFR:
						curve.Type = AudiogramCurveType.UCL;
						rightAudiogram.SetConventionalLDLCurve(curve);
						break;
				}
			}
		}

		/// <summary>
		/// Fills the inherited speech curves and best word-recognition scores. The target is chosen
		/// by ear (right, left or binaural) and by whether the signal type is st_SN.
		/// </summary>
		private void ReadTestSpeechResults()
		{
			foreach (var speechAudiogram in _TAudioSession.SpeechDLAudiogram)
			{
				var speechAudiogram1 = speechAudiogram;
				var singalOutput = speechAudiogram1.MeasCondition.SignalOutput1;
				// Uses break, not continue, so the first entry with no signal output ends
				// processing of all remaining speech entries.
				if (singalOutput == TSignalOutput.so_NoSignalOutput || (short)singalOutput == 0)
				{
					break;
				}

				// Tracks the highest raw ScorePct kept for this entry. It starts at -32767, the
				// same value the input uses for an empty score.
				short currentMaxScorePct = -32767;
				var signalType = speechAudiogram1.MeasCondition.SignalType2;

				foreach (var point in speechAudiogram1.Curve)
				{
					// Empty or negative scores are dropped before they can reach a curve or the
					// maximum.
					if (point.ScorePct == -32767 || point.ScorePct < 0)
					{
						continue;
					}

					// Stored intensities are in tenths. For example, 655 becomes 65.5, and the
					// short cast truncates it to 65.
					var intensity = (short)(point.Intensity1 / 10.0);
					// The division runs on the integer field before conversion to double, so a raw
					// 8550 yields 85.0. Points scoring above 100 or louder than 120 are then
					// dropped.
					double scorePct = point.ScorePct / 100;
					if (scorePct > 100.0 || intensity > 120)
					{
						continue;
					}
					// The maximum stays in raw units, so for that point the stored score would be
					// 8550, not 85.
					currentMaxScorePct = Math.Max(point.ScorePct, currentMaxScorePct);
					var speechPoint = new AudiogramPoint(intensity, scorePct);
					switch (singalOutput)
					{
						case TSignalOutput.so_ACR:
						case TSignalOutput.so_FFR:
						case TSignalOutput.so_IPR:
							if (signalType == TSignalType.st_SN)
							{
								SpeechScoreWRNRight.AddPoint(speechPoint);
							}
							else
							{
								SpeechScoreWRRight.AddPoint(speechPoint);
							}
							break;
						case TSignalOutput.so_ACL:
						case TSignalOutput.so_FFL:
						case TSignalOutput.so_IPL:
							if (signalType == TSignalType.st_SN)
							{
								SpeechScoreWRNLeft.AddPoint(speechPoint);
							}
							else
							{
								SpeechScoreWRLeft.AddPoint(speechPoint);
							}
							break;
						case TSignalOutput.so_ACBin:
						case TSignalOutput.so_FFBin:
						case TSignalOutput.so_IPBin:
							if (signalType == TSignalType.st_SN)
							{
								SpeechScoreWRNBinaural.AddPoint(speechPoint);
							}
							else
							{
								SpeechScoreWRBinaural.AddPoint(speechPoint);
							}
							break;
					}
				}

				// When no point survived the filters the maximum is still -32767, and the switch
				// below writes that value.
				if (currentMaxScorePct < 0)
				{
					currentMaxScorePct = -32767;
				}

				switch (singalOutput)
				{
					case TSignalOutput.so_ACR:
					case TSignalOutput.so_FFR:
					case TSignalOutput.so_IPR:
						if (signalType == TSignalType.st_SN)
						{
							WRNRight = currentMaxScorePct;
						}
						else
						{
							WRRight = currentMaxScorePct;
						}
						break;
					case TSignalOutput.so_ACL:
					case TSignalOutput.so_FFL:
					case TSignalOutput.so_IPL:
						if (signalType == TSignalType.st_SN)
						{
							WRNLeft = currentMaxScorePct;
						}
						else
						{
							WRLeft = currentMaxScorePct;
						}
						break;
					case TSignalOutput.so_ACBin:
					case TSignalOutput.so_FFBin:
					case TSignalOutput.so_IPBin:
						if (signalType == TSignalType.st_SN)
						{
							WRNBinaural = currentMaxScorePct;
						}
						else
						{
							WRBinaural = currentMaxScorePct;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Returns null when the entry has no stimulus or is weighted in dB SPL. Otherwise it
		/// returns a curve, possibly empty, built from the points before the -32767 end marker.
		/// </summary>
		private AudiogramCurve GetCurveFromAudioSession(TToneAudiogram200 audiogram)
		{
			var signalOutput = audiogram.MeasCondition.SignalOutput1;
			var weighting = audiogram.MeasCondition.dBWeighting1;
			// if there is no stimulus or if the audiogram is measured in dB SPL, ignore
			if ((short)signalOutput == 0 || weighting == TdBWeighting.DW_SPL)
			{
				return null;
			}

			var curve = new AudiogramCurve();

			foreach (var tonePoint in audiogram.Curve)
			{
				// edge condition: The end of the array is marked with the value '-32767' 
				if (tonePoint.Freq1 == -32767)
				{
					break;
				}

				const short defaultIntensity = 0;
				// Leaves out points with frequency 0 or a status of could-not-test, did-not-test
				// or not-measurable. No-response points are kept but flagged.
				if (defaultIntensity != tonePoint.Freq1 && tonePoint.Status != TPointStatus.ps_CouldNotTest && tonePoint.Status != TPointStatus.ps_DidNotTest && tonePoint.Status != TPointStatus.ps_NotMeasureable)
				{
					var frequency = tonePoint.Freq1;
					// Intensities are stored in tenths of a dB, so 250 gives 25.0.
					var intensity = tonePoint.Intensity1 / 10.0;
					var point = new AudiogramPoint(frequency, intensity);

					point.IsNoResponse = tonePoint.Status == TPointStatus.ps_NoResponse;

					// Any Intensity2 other than -32767 marks the point as masked. For example, 400
					// gives a masking intensity of 40.0.
					if (tonePoint.Intensity2 != -32767)
					{
						point.IsMasked = true;
						point.MaskingIntensity = tonePoint.Intensity2 / 10.0;
					}

					curve.CurvePoints.Add(point);
				}
			}

			return curve;
		}
	}
}
