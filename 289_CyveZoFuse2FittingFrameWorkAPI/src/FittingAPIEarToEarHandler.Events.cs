/*
 * Keeps the directionality settings of the right and left programs consistent in an ear-to-ear or
 * CROS fitting, reacting to product-cleared, current-program-feature-changed and program-fitted
 * events. Each event handler hands off to an async method; the feature-changed and program-fitted
 * paths unsubscribe from EventHandler while they work and subscribe again afterwards. This stops
 * the feature writes they trigger from re-entering them. All feature writes go through
 * SetFeatureOnProgram, which forwards to FeaturesHandler for a single side only and decides
 * whether the write raises an event. The BASS helpers pick a focus-ear or monitor-ear variant of
 * each side's current directionality value and set which variants are visible on each side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
	{
		internal class EarToEarFeaturesValueNameId
		{
			public const string SynchronizedSoftswitchingTopId = "6948";
			public const string SoftswitchingTopId = "264";
			public const string SynchronizedSoftSwitchingBasicId = "9862";
			public const string SoftSwitchingBasicID = "9863";
			public const string Bass45BasicID = "8661";
			public const string ClearFocusID = "11240";
		}

		/// <summary>
		/// RemoveEnvironmentId is the key GetRemoveBinauralEnvironmentWarning passes to GetString.
		/// </summary>
		internal class BinauralMessagesId
		{
			public const string RemoveFrontFocusEnvironmentId = "10859";
			public const string RemoveUltraFocusEnvironmentId = "10479";
			public const string RemoveEnvironmentId = "7880";
		}

		/// <summary>
		/// Despite the parameter name, any feature ID works. The result is true only when the
		/// feature exists and its value is a boxed bool equal to true; a null program, an empty ID,
		/// a missing feature, a null value or a non-bool value all give false.
		/// </summary>
		private bool IsBooleanFeatureTrue(Program program, string bassSync)
		{
			if (program == null || string.IsNullOrEmpty(bassSync))
				return false;
			var feature = program.Features.FirstOrDefault(f => f.FeatureID == bassSync);
			if (feature is not {FeatureValue: { }}) return false;
			return feature.FeatureValue is bool && (bool)feature.FeatureValue;
		}

		private async Task EnableDisableAutoSteering(Program program, bool value)
		{
			if (program == null)
				return;
			var autoSteering = program.Features.FirstOrDefault(f => f.FeatureID == "E2E.SynchronizedAutosteering");
			if (autoSteering == null || autoSteering.FeatureValue == null)
				return;
			// The write happens only when the stored bool differs from the requested one, and the
			// value written can differ from the request. For example, if value is true but
			// ear-to-ear is off and the fitting is not CROS, false is written. No fireEvent is
			// passed, so an event is raised only if this is the side's current program.
			if (autoSteering.FeatureValue is bool && (bool)autoSteering.FeatureValue != value)
			{
				var autoSteeringTgtValue = ((value && (Session.IsEarToEarEnabled || Session.FittingType == FittingTypes.CROS)) ? value : false);
				await SetFeatureOnProgram(program.Side, program.ProgramIndex, autoSteering.FeatureID, autoSteeringTgtValue, null);
			}
		}

		internal async Task SetFeatureVisibility(Program program, string featureId, bool value)
		{
			if (program == null)
				return;
			var feature = program.Features
				.FirstOrDefault(f => f.FeatureID == featureId);
			if (feature == null)
				return;
			// Nothing changes when visibility already matches. Hiding a feature that holds a value
			// also resets it to its default.
			if (feature.IsVisible != value)
			{
				feature.IsVisible = value;
				if (!feature.IsVisible && feature.FeatureValue != null)
				{
					var validFV = true;
					// A FeatureValue default is written only if its ID is in the feature's own
					// FeatureValues list. A default of any other type is written without that
					// check.
					if (feature.DefaultFeatureValue is FeatureValue defaultFv)
						validFV = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == defaultFv.FeatureValueId) != null;
					if (validFV)
						await SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, feature.DefaultFeatureValue);
				}
			}
		}

		/// <summary>
		/// Returns true only for a single side whose program at this index exists and has a
		/// Directionality feature.
		/// </summary>
		private bool IsBassEnvironment(EarSide side, int index)
		{
			if (!EarSideExtentions.IsMonaural(side) || FeaturesHandler.GetProgram(side, index) == null)
				return false;
			return FeaturesHandler.GetProgram(side, index).HasFeature("Directionality");
		}

		/// <summary>
		/// The focused ear comes from the session's BassCalculator. Each side gets the Focus
		/// variant if it is that ear and the Monitor variant otherwise, within its current BASS
		/// generation.
		/// </summary>
		private async Task UseCalculatedValuesForDirectionality(Program rightProgram, Program leftProgram)
		{
			var focus = (Session as Session)!.BassCalculator.FocusedEar;
			var rightFeature = GetDirectionalityFeature(rightProgram);
			var leftFeature = GetDirectionalityFeature(leftProgram);
			if (rightFeature?.FeatureValues != null && leftFeature?.FeatureValues != null)
			{
				var featureValueRight = GetCalculatedBassValue(rightFeature.FeatureValues, rightFeature.FeatureValue as FeatureValue, focus == EarSide.Right);
				var featureValueLeft = GetCalculatedBassValue(leftFeature.FeatureValues, leftFeature.FeatureValue as FeatureValue, focus == EarSide.Left);
				if (featureValueRight != null && featureValueLeft != null)
				{
					// Right is handled first and left second. The left pass overwrites the
					// visibility of any left value the right pass touched, and the same holds in
					// reverse.
					SetFeatureValueVisibilityOnSides(EarSide.Right, featureValueRight, leftFeature);
					if (featureValueRight.IsVisible)
						rightFeature.RecommendedFeatureValue = rightFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValueRight.FeatureValueId);
					SetFeatureValueVisibilityOnSides(EarSide.Left, featureValueLeft, rightFeature);
					if (featureValueLeft.IsVisible)
						leftFeature.RecommendedFeatureValue = leftFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValueLeft.FeatureValueId);
				}

				// Both sides receive whatever RecommendedFeatureValue holds, including an older
				// value when no calculated variant was found or it was hidden.
				await SetFeatureOnProgram(EarSide.Right, rightProgram.ProgramIndex, rightFeature.FeatureID, rightFeature.RecommendedFeatureValue);
				await SetFeatureOnProgram(EarSide.Left, leftProgram.ProgramIndex, leftFeature.FeatureID, leftFeature.RecommendedFeatureValue);
			}
		}

		private void SetFeatureValueVisibilityOnSides(EarSide side, FeatureValue featureValue, Feature featureOnOtherSide)
		{
			if (featureValue == null || featureOnOtherSide?.FeatureValues == null)
				return;
			// A BASS2 value is always visible. For other generations, the matching value on the
			// other side is shown only when this side's value is hidden, so such a variant appears
			// on at most one side. For example, if FocusEar3 is visible on the right, FocusEar3 on
			// the left is hidden.
			featureValue.IsVisible = IsBass2Value(featureValue.FeatureValueId) || IsVisibleBasedOnFocusValue(side, featureValue.FeatureValueId);
			var otherSideFeatureValue = featureOnOtherSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValue.FeatureValueId);
			if (otherSideFeatureValue == null)
				return;
			otherSideFeatureValue.IsVisible = IsBass2Value(otherSideFeatureValue.FeatureValueId) || !featureValue.IsVisible;
		}

		/// <summary>
		/// The generation checks run in a fixed order and the first match wins. For example, a
		/// current BASS4 value on the focused ear selects "FocusEar4", and on the other ear
		/// "MonitorEar4".
		/// </summary>
		private FeatureValue GetCalculatedBassValue(List<FeatureValue> featureValues, FeatureValue currentValue, bool isFocused)
		{
			string featureValueId = string.Empty;
			if (currentValue != null)
			{
				if (IsBass2Value(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar" : "MonitorEar";
				else if (IsBass3Value(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar3" : "MonitorEar3";
				else if (IsBass4Value(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar4" : "MonitorEar4";
				else if (IsBass45Value(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar45" : "MonitorEar45";
				else if (IsBass5Value(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar5" : "MonitorEar5";
				else if (IsBass5MieValue(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar5Mie" : "MonitorEar5Mie";
				else if (IsBass6Value(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar6" : "MonitorEar6";
				else if (IsBass6MieValue(currentValue.FeatureValueId))
					featureValueId = isFocused ? "FocusEar6Mie" : "MonitorEar6Mie";
			}

			return featureValues?.FirstOrDefault(fv => fv.FeatureValueId == featureValueId);
		}

		internal ObjectName GetRemoveBinauralEnvironmentWarning() => GetString(BinauralMessagesId.RemoveEnvironmentId);

		/// <summary>
		/// The async void wrapper fits the event signature; the work itself is in the
		/// Task-returning method below.
		/// </summary>
		private async void OnProductCleared(object sender, EventArgs<EarSide> e)
		{ await OnProductClearedAsync(e); }
		private async Task OnProductClearedAsync(EventArgs<EarSide> e)
		{
			if (e != null)
			{
				// The other side is processed before ear-to-ear is switched off in the session.
				await ProcessOneSideRemoved(e.Value);
				Session.IsEarToEarEnabled = false;
			}
		}

		private async void OnCurrentProgramFeatureChanged(object sender, EventArgs<EarSide, string> e)
		{ await OnCurrentProgramFeatureChangedAsync(e); }
		private async Task OnCurrentProgramFeatureChangedAsync(EventArgs<EarSide, string> e)
		{
			// Here OldValue carries the changed feature ID and Value carries the side. Only
			// Directionality, BandsplitLevel and BeamWidthLevel are handled.
			if (e == null || (e.OldValue != "Directionality" && e.OldValue != "BandsplitLevel" && e.OldValue != "BeamWidthLevel"))
				return;
			if (e.Value.IsMonaural())
			{
				// The handler unsubscribes here so that feature writes below do not call it again;
				// it subscribes again at the end.
				EventHandler.CurrentProgramFeatureChanged -= OnCurrentProgramFeatureChanged;

				//Synchronize SoftSwitching
				if (e.OldValue == "Directionality")
				{
					// When a linked check applies, the sync softswitching name is refreshed and
					// the bandsplit and beam-width visibility is recalculated. Otherwise the
					// directionality is copied to the other side.
					if (IsLinkedCheckNeeded(e.Value))
					{
						var isEarToEarEnabled = (Session as Session)!.IsEarToEarEnabled;

						SetSyncSoftswitchingName(isEarToEarEnabled);

						await SetCurrentProgramBandsplitBeamWidthVisibility(e.Value);
					}
					else
						await SetOtherSideDirectionality(e.Value);

					// Listeners get the feature ID that triggered the ear-to-ear change.
					EventHandler.RaiseEarToEarChanged(this, new EventArgs<string>(e.OldValue));
				}
				else if (e.OldValue == "BandsplitLevel")
					await SetBandsplitBassLevel(e.Value);
				else if (SessionPropertiesHandler.FittingType == FittingTypes.CROS && e.Value == CrosBiCrosHandler.TxSide && e.OldValue == "BeamWidthLevel")
					await SetCurrentProgramBandsplitBeamWidthVisibility(e.Value);

				EventHandler.CurrentProgramFeatureChanged += OnCurrentProgramFeatureChanged;
			}
		}
		/// <summary>
		/// The current program index of this side is used to find the program on both sides.
		/// </summary>
		private Task SetCurrentProgramBandsplitBeamWidthVisibility(EarSide side)
		{
			var index = GetCurrentProgramIndex(side);
			var program = GetRegularOrAutoPhonePerSide(side, index);
			var programOtherSide = GetRegularOrAutoPhonePerSide(side.ReturnOppositeSide(), index);
			return SetDirectionalityDependedOnSides(program, programOtherSide, true);
		}

		internal async Task SetFeatureOnProgram(EarSide side, int programIndex, string featureId, object featureValue, object fireEvent = null)
		{
			if (side.IsMonaural())
			{
				// If fireEvent is given, it must be a boxed bool. If it is null, an event fires
				// only when the target program is the side's current one. For example, with
				// current program 2, a write to program 0 raises no event. Both and other
				// non-single sides are ignored.
				var bFireEvent = fireEvent != null ? (bool)fireEvent : false;
				if (fireEvent == null)
				{
					var index = GetCurrentProgramIndex(side);
					bFireEvent = (index == programIndex);
				}
				await FeaturesHandler.SetFeatureOnProgram(side, programIndex, featureId, featureValue, bFireEvent);
			}
		}

		private async void OnProgramFittedChanged(object sender, EventArgs<EarSide, int> e)
		{ await OnProgramFittedChangedAsync(e); }
		private async Task OnProgramFittedChangedAsync(EventArgs<EarSide,int> e)
		{
			if (e == null)
				return;
			// The handler unsubscribes while validating or initializing, and subscribes again
			// afterwards.
			EventHandler.ProgramFitted -= OnProgramFittedChanged;
			// In a binaural session a single-side fit checks the other side. Anything else
			// reinitializes directionality on that program index for both sides.
			if (e.Value.IsMonaural() && Session.IsBinaural)
				await ValidateOtherSideDirectionality(e.Value, e.OldValue);
			else
				await InitializeDirectionalityOnProgram(e.OldValue, EarSide.Both);
			EventHandler.ProgramFitted += OnProgramFittedChanged;
		}

		internal async Task ValidateOtherSideDirectionality(EarSide side, int programIndex)
		{
			// Nothing is done while _Synchronizing is set or for a side that is not a single ear.
			if (_Synchronizing || !side.IsMonaural())
				return;
			var ap = side == EarSide.Right ? Session.RightActiveProduct as ActiveProduct : Session.LeftActiveProduct as ActiveProduct;
			var apOtherSide = side == EarSide.Right ? Session.LeftActiveProduct as ActiveProduct : Session.RightActiveProduct as ActiveProduct;
			var program = GetRegularOrAutoPhoneProgram(ap, programIndex);
			var programOtherSide = GetRegularOrAutoPhoneProgram(apOtherSide, programIndex);
			var dir = GetDirectionalityFeature(program);
			var dirOtherSide = GetDirectionalityFeature(programOtherSide);
			// A program without a directionality feature switches binaural visibility off on the
			// other side's matching program.
			if (dir == null)
				await SetBinauralVisibilityOffOnProgram(programOtherSide, true);
			else
				await InitializeDirectionalityOnProgram(programIndex, side);
			if (program == null || programOtherSide == null)
				return;
			// SetSyncSoftswitchingNameOnPrograms always receives the right program first and the
			// left second.
			if (program.Side == EarSide.Right)
				SetSyncSoftswitchingNameOnPrograms(program, programOtherSide, Session.IsEarToEarEnabled);
			else
				SetSyncSoftswitchingNameOnPrograms(programOtherSide, program, Session.IsEarToEarEnabled);
		}

		/// <summary>
		/// The synchronizing flag is cleared and listeners are detached before the base reset runs.
		/// </summary>
		public override Task Reset()
		{
			ResetLocals();
			DetachListeners();
			return base.Reset();
		}

		private void ResetLocals()
		{
			_Synchronizing = false;
		}

		public override void Dispose()
		{
			DetachListeners();
			base.Dispose();
		}

		internal void SynchronizeSoftSwitchingNames(EarSide side)
		{
			// Only Right and Left select a product; any other side does nothing.
			var ap = side == EarSide.Right
				? SessionPropertiesHandler.RightActiveProduct
				: side == EarSide.Left ? SessionPropertiesHandler.LeftActiveProduct : null;
			if (ap == null)
				return;
			foreach (var p in ap.AllPrograms)
			{
				// Only a visible Directionality feature whose value is SoftSwitching gets the
				// synchronized name.
				var feature = p?.Features?.FirstOrDefault(f => f.IsVisible && f.FeatureID == "Directionality");
				if ((feature?.FeatureValue as FeatureValue)?.FeatureValueId == "SoftSwitching")
					SetSoftswitchingSyncName(feature.FeatureValue as FeatureValue, true, p.Side);
			}
		}
	}
}
