/*
 * Specializes the slider feature for the noise tracker, tracking whether the value whose id is
 * "PerEnv" is the one selected. The base constructor builds the labels, range and current index
 * first; this constructor then loads a tooltip string and derives the per-environment flag from
 * that index. Later index changes flow through the base OnPropertyChanged into the overridden
 * FeatureValueChanged, which lets the base send the value and synchronize, then refreshes the
 * flag. ResetDefaults resends the current value unless per-environment is selected.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
	/// <summary>
	/// Special noise tracker feature model implementation.
	/// </summary>
	public class SingleSideNoiseTrackerFeature : SingleSideSliderFeature
	{
		#region Private Members

		private readonly ObjectName _PerEnvironmentToolTipText;
		private bool _IsPerEnvironmentSelected;
		private bool _IsDNNFeature;

		#endregion

		#region Properties

		public ObjectName PerEnvironmentToolTipText
		{
			get { return _PerEnvironmentToolTipText; }
		}

		public bool IsPerEnvironmentSelected
		{
			get { return _IsPerEnvironmentSelected; }
			set { SetProperty(ref _IsPerEnvironmentSelected, value); }
		}

		// Not a bindable property - set from outside.
		public ICommand OpenNoiseTrackerCommand { get; set; }

		public bool IsDNNFeature
		{
			get { return _IsDNNFeature; }
			set { SetProperty(ref _IsDNNFeature, value); }
		}
		#endregion

		#region Constructor, Initialization etc.

		/// <summary>
		/// Arguments are passed on in the slider's order, with the logger and string service ahead
		/// of the session handler.
		/// </summary>
		public SingleSideNoiseTrackerFeature(EarSide side, IFeature feature, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler,
											ICyveZoLogger logger, IStringServiceManager stringService, IEventAggregator eventAggregator = null)
			: base(side, feature, featuresHandler, logger, stringService, sessionHandler, eventAggregator)
		{
			_PerEnvironmentToolTipText = StringService.GetString(RunTimeStringIDs.SettingsToolTipId);
			IsPerEnvironmentSelected = DetermineIfPerEnvironmentSelected(FeatureValueIndex);
		}

		#endregion

		#region Handlers / Commands

		/// <summary>
		/// Skipped until the base initialization has finished, so indexes set while it runs neither
		/// reach the device nor change the flag here.
		/// </summary>
		protected override async Task FeatureValueChanged(int newValueIndex)
		{
			if (_IsInitialized)
			{
				await base.FeatureValueChanged(newValueIndex);
				IsPerEnvironmentSelected = DetermineIfPerEnvironmentSelected(newValueIndex); // update visuals
			}
		}

		#endregion

		#region Helpers
		private bool DetermineIfPerEnvironmentSelected(int index)
		{
			// FeatureValueIndex is 1-based and GetValueIndex 0-based, hence index - 1; with values
			// [Low, PerEnv, High], index 2 selects PerEnv. When "PerEnv" is absent GetValueIndex
			// returns -1, so no index matches.
			return index > 0 && GetValueIndex("PerEnv") == index - 1;
		}
		#endregion

		#region Static Methods
		private static class RunTimeStringIDs
		{
			public const string SettingsToolTipId = "9720";
		}

		/// <summary>
		/// Goes to the base method directly, so the per-environment flag is left as it is.
		/// </summary>
		public async Task ResetDefaults()
		{
			if (!IsPerEnvironmentSelected)
			{
				await base.FeatureValueChanged(FeatureValueIndex);
			}
		}

		#endregion
	}
}
