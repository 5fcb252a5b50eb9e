/*
 * Supplies audiogram dates and validity for each ear and builds display text from them. Session
 * dates come from the left or right audiogram on the session handler, and instrument dates come
 * from the audiogram in each device's info. The two combine methods run the same logic on these
 * two sources: each included side's date becomes text, and ear names are added only when both
 * sides have dates that differ. DateTime.MinValue means no date throughout.
 */
using System;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Connection.Extensions
{
	public class AudiogramInfoProvider : IAudiogramInfoProvider
	{
		private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
		private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;

		public AudiogramInfoProvider(
			IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
			IFittingAPIDfsCalibrationHandler dfsCalibrationHandler)
		{
			ArgumentValidator.VerifyParamsNonNull(sessionPropertiesHandler, dfsCalibrationHandler);

			_SessionPropertiesHandler = sessionPropertiesHandler;
			_DfsCalibrationHandler = dfsCalibrationHandler;
		}

		public DateTime GetAudiogramDateTime(EarSide side)
		{
			var xxDatetime = side switch
			{
				EarSide.Left => _SessionPropertiesHandler.LeftAudiogram.GetLocalCreationDateTime(),
				EarSide.Right => _SessionPropertiesHandler.RightAudiogram.GetLocalCreationDateTime(),
				_ => DateTime.MinValue
			};

			return xxDatetime;
		}

		public DateTime GetInstrumentAudiogramDateTime(EarSide side)
		{
			// Unlike GetAudiogramDateTime, this passes the side through without any check.
			return _SessionPropertiesHandler.GetDeviceInfoSpaceAudiogram(side).GetLocalCreationDateTime();
		}

		/// <summary>
		/// Example: with both sides included, right date A and left date B give two lines,
		/// "rightName A" and "leftName B". Equal dates, or only one date, give just that date
		/// without a name. Dates are formatted with DateTime.ToString, so the current culture
		/// decides the text.
		/// </summary>
		public ObjectName CombineObjectNameWithAudiogramDateTime(
			bool includeRight,
			bool includeLeft,
			ObjectName rightEarObjectName,
			ObjectName leftEarObjectName)
		{
			var combinedStringBuilder = new System.Text.StringBuilder();
			var leftInstrumentDate = string.Empty;
			var rightInstrumentDate = string.Empty;
			if (includeRight)
			{
				var rightInstrumentDateTime = GetAudiogramDateTime(EarSide.Right);
				if (rightInstrumentDateTime != DateTime.MinValue)
				{
					rightInstrumentDate = rightInstrumentDateTime.ToString();
				}
			}

			if (includeLeft)
			{
				var leftInstrumentDateTime = GetAudiogramDateTime(EarSide.Left);
				if (leftInstrumentDateTime != DateTime.MinValue)
				{
					leftInstrumentDate = leftInstrumentDateTime.ToString();
				}
			}

			if (AreDatesDifferent(leftInstrumentDate, rightInstrumentDate))
			{
				combinedStringBuilder.AppendLine($"{rightEarObjectName?.StringValue} {rightInstrumentDate}");
				combinedStringBuilder.AppendLine($"{leftEarObjectName?.StringValue} {leftInstrumentDate}");
			}
			else
			{
				if (!string.IsNullOrEmpty(rightInstrumentDate))
				{
					combinedStringBuilder.AppendLine($"{rightInstrumentDate}");
				}

				if (!string.IsNullOrEmpty(leftInstrumentDate))
				{
					// Clearing drops the right date line so that a single date remains. This
					// branch is only reached when the dates are equal or at most one of them is
					// set.
					combinedStringBuilder.Clear();
					combinedStringBuilder.AppendLine($"{leftInstrumentDate}");
				}
			}

			// Trim removes the trailing newline that AppendLine leaves; the object id is -1.
			return new ObjectName(-1, combinedStringBuilder.ToString().Trim());
		}

		/// <summary>
		/// True only when both texts are set and differ; a single date or none gives false.
		/// </summary>
		private bool AreDatesDifferent(string leftInstrumentDateText, string rightInstrumentDateText)
		{
			return !string.IsNullOrEmpty(rightInstrumentDateText) && !string.IsNullOrEmpty(leftInstrumentDateText) &&
			       rightInstrumentDateText != leftInstrumentDateText;
		}

		/// <summary>
		/// Same as CombineObjectNameWithAudiogramDateTime, but the dates come from
		/// GetInstrumentAudiogramDateTime.
		/// </summary>
		public ObjectName CombineObjectNameWithInstrumentAudiogramDateTime(
			bool includeRight,
			bool includeLeft,
			ObjectName rightEarObjectName,
			ObjectName leftEarObjectName)
		{
			var combinedStringBuilder = new System.Text.StringBuilder();
			var leftInstrumentDate = string.Empty;
			var rightInstrumentDate = string.Empty;
			if (includeRight)
			{
				var rightInstrumentDateTime = GetInstrumentAudiogramDateTime(EarSide.Right);
				if (rightInstrumentDateTime != DateTime.MinValue)
				{
					rightInstrumentDate = rightInstrumentDateTime.ToString();
				}
			}

			if (includeLeft)
			{
				var leftInstrumentDateTime = GetInstrumentAudiogramDateTime(EarSide.Left);
				if (leftInstrumentDateTime != DateTime.MinValue)
				{
					leftInstrumentDate = leftInstrumentDateTime.ToString();
				}
			}

			if (AreDatesDifferent(leftInstrumentDate, rightInstrumentDate))
			{
				combinedStringBuilder.AppendLine($"{rightEarObjectName?.StringValue} {rightInstrumentDate}");
				combinedStringBuilder.AppendLine($"{leftEarObjectName?.StringValue} {leftInstrumentDate}");
			}
			else
			{
				if (!string.IsNullOrEmpty(rightInstrumentDate))
				{
					combinedStringBuilder.AppendLine($"{rightInstrumentDate}");
				}

				if (!string.IsNullOrEmpty(leftInstrumentDate))
				{
					combinedStringBuilder.Clear();
					combinedStringBuilder.AppendLine($"{leftInstrumentDate}");
				}
			}

			return new ObjectName(-1, combinedStringBuilder.ToString().Trim());
		}

		/// <summary>
		/// Both is valid only if each side is valid, and &amp;= still evaluates the left side after
		/// a false right. None gives false. A single side is valid when its audiogram exists and
		/// either has conventional data or uses in-situ curves.
		/// </summary>
		public bool CheckIfIsValidSessionAudiogram(EarSide side)
		{
			var isValid = false;

			if (side == EarSide.Both)
			{
				isValid = CheckIfIsValidSessionAudiogram(EarSide.Right);
				isValid &= CheckIfIsValidSessionAudiogram(EarSide.Left);
			}
			else if (side != EarSide.None)
			{
				IAudiogram audiogram = null;

				if (side == EarSide.Right)
				{
					audiogram = _SessionPropertiesHandler.RightAudiogram;
				}
				else if (side == EarSide.Left)
				{
					audiogram = _SessionPropertiesHandler.LeftAudiogram;
				}

				isValid = audiogram is not null && (audiogram.HasConventionalData() || audiogram.UsingInSituCurves);
			}

			return isValid;
		}
	}
}
