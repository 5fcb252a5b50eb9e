using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
	/// <summary>
	/// Single side slider (or combi-box) feature (discrete values or ordered values).
	/// </summary>
	public class SingleSideSliderFeature : SingleSideFeature
	{
		#region Private Members
		private readonly IEventAggregator _EventAggregator;

		private ObservableCollection<ObjectName> _LabelTexts;
		private int _Minimum;
		private int _Maximum;
		private volatile bool _bIgnoreEvents;
		private volatile bool _bSkipEvents;
		private int _FeatureValueIndex;

		private int _RecommendedValueIndex;
		private int _RFTFeatureValueIndex;
		private int _DefaultValueIndex;

		#endregion

		#region Public Properties

		public ObservableCollection<ObjectName> LabelTexts
		{
			get { return _LabelTexts; }
			set { SetProperty(ref _LabelTexts, value); }
		}

		public int Minimum
		{
			get { return _Minimum; }
			set { SetProperty(ref _Minimum, value); }
		}

		public int Maximum
		{
			get { return _Maximum; }
			set { SetProperty(ref _Maximum, value); }
		}

		/// <summary>
		/// Index starting at '1' for this particular feature value. 
		/// Sets the actual value of type FeatureValue in this.FeatureValue.
		/// </summary>
		public int FeatureValueIndex
		{
			get { return _FeatureValueIndex; }
			set
			{
				if (_FeatureValueIndex != value)
				{
					// The flag is set only while SetProperty runs, which raises OnPropertyChanged
					// and starts the device write; OnFeatureChanged ignores device events for that
					// span. The try/finally clears it even if a handler throws.
					_bIgnoreEvents = true;
					try
					{
						SetProperty(ref _FeatureValueIndex, value);
					}
					finally
					{
						_bIgnoreEvents = false;
					}
				}
			}
		}

		public int RecommendedValueIndex
		{
			get { return _RecommendedValueIndex; }
			set { SetProperty(ref _RecommendedValueIndex, value); }
		}

		public int RFTFeatureValueIndex
		{
			get { return _RFTFeatureValueIndex; }
			set { SetProperty(ref _RFTFeatureValueIndex, value); }
		}

		public int DefaultValueIndex
		{
			get { return _DefaultValueIndex; }
			set { SetProperty(ref _DefaultValueIndex, value); }
		}

		#endregion

		#region Constructor, Initialization etc.

		/// <summary>
		/// The constructor (mostly just delegates to the base class constructor).
		/// </summary>
		public SingleSideSliderFeature(EarSide side, IFeature feature, IFittingAPIFeaturesHandler featuresHandler, ICyveZoLogger logger,
			IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventAggregator = null)
			: base(side, feature, featuresHandler, sessionHandler, logger, stringService)
		{
			_EventAggregator = eventAggregator;
			InitializeFeature();
		}

		/// <summary>
		/// Sets everything that must be set when this features model is fully initialized.
		/// </summary>
		protected void InitializeFeature()
		{
			// Cleared so the index set below from the device value is not written back to the
			// device.
			_IsInitialized = false;

			SetLabelTexts();

			Minimum = 1;
			// The slider is 1-based: Minimum 1 and Maximum = number of values, e.g. 4 values give
			// range 1..4.
			Maximum = LabelTexts.Count;

			SetSpecialValues();

			SetValueIndex(Feature.FeatureValue);

			// Make sure to update the default name of the slider because now we know the
			// values of the slider.
			// HACK: Add a new ID (-1) for default value to the ObjectName because we have to hard code the use of 
			// (%%)=Default anyway when setting the value - BUT we would like to be able to annotate with "Mixed"
			// multiple devices have a different value for the feature (harder to implement if strings are not accessible).
			long defaultValueStringID = -1;

			// Uses DefaultValueIndex as a 0-based index into LabelTexts; it is skipped for the -1
			// from GetValueIndex, and it runs before the CROS reset below.
			if (DefaultValueIndex >= 0)
			{
				Default = new ObjectName(defaultValueStringID,
						  string.Format($"{StringService.GetString(LabelTexts[DefaultValueIndex].StringValue)} " +
						  $"({StringService.GetString(StringIDs.Default)})"));
			}

			// On the transmitting side of a binaural CROS fitting, no recommended or default
			// marker is shown.
			if (SessionHandler.FittingType == FittingTypes.Bilateral &&
				SessionHandler.GetCrosTxSide() == Side)
			{
				RecommendedValueIndex = -1;
				DefaultValueIndex = -1;

				Logger.Log($"Feature: {Feature?.FeatureID} Side: {Side} DefaultValueIndex: -1, RecommendedValueIndex -1",
						Category.Debug);
			}

			if (Feature.FeatureValues?.Any(fv => fv.IsAppRequestedForRFT) == true)
			{
				// In RFT situations all the languages does not load same way sometimes so we need to 
				//  keep the rft value that was set for that language slider
				var rftValue = Feature.FeatureValues.FirstOrDefault(fv => fv.IsAppRequestedForRFT);
				RFTFeatureValue = rftValue.FeatureValueId;
				// RFTFeatureValueIndex is 1-based, -1 when not found.
				RFTFeatureValueIndex = GetSliderValueIndex(rftValue.FeatureValueId, -1);
			}
			else
			{
				RFTFeatureValue = null;
				RFTFeatureValueIndex = -1;
			}

			// In case the noise tracker feature is changed while e.g. enabling \ disabled the aid, we want to keep it updated.
			// NOTE: For all other features (e.g. Echo) we do not want to update the front end.
			if (Feature.FeatureID == "NoiseTracker")
			{
				// Subscribed only for NoiseTracker; Dispose unsubscribes, so Dispose must be
				// called to release this model from the aggregator.
				_EventAggregator?
					.GetEvent<CurrentProgramFeatureChangedEvent>()?
					.Subscribe(OnFeatureChanged);
			}

			_IsInitialized = true;
		}

		/// <summary>
		/// Event handler for current program feature changes.
		/// </summary>
		private void OnFeatureChanged(EventArgs<EarSide, string> ea)
		{
			// Only NoiseTracker events for a NoiseTracker model pass; ea.OldValue carries the
			// feature id.
			if(ea.OldValue != "NoiseTracker" || ea.OldValue != Feature.FeatureID)
			{
				// Not the NR feature
				return;
			}

			if (ea.Value != Side)
			{
				//NR change was not for this side
				return;
			}

			if (_bIgnoreEvents)
			{
				//NR value changed but the front end is handling it.
				return;
			}

			//Feature that changed is the NR and
			//Side is the same side as this control
			//_bIgnoreEvents == false, this control did not cause the event
			//we want to update the control.
			var featureValue = FeaturesHandler.GetCurrentProgramFeatureValue(Side, "NoiseTracker") as FeatureValue;
			SetValueIndex(featureValue);
		}

		public void ConvertFeatureValueToIndex(object featureValue, bool skipEvents = false)
		{
			// While set, FeatureValueIndexChanged still writes to the device but does not raise
			// OnFeatureIndexChanged.
			_bSkipEvents = skipEvents;
			var fv = featureValue as FeatureValue;
			if (fv != null)
			{
				var fvi = GetValueIndex(fv.FeatureValueId);
				if (fvi >= 0)
				{
					// GetValueIndex is 0-based, the slider 1-based. A missing id returns -1 and
					// is filtered out here.
					FeatureValueIndex = fvi + 1;
				}
			}
			_bSkipEvents = false;
		}

		#endregion

		#region IDisposable

		public override void Dispose()
		{
			if (_EventAggregator != null)
			{
				_EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?
						.Unsubscribe(OnFeatureChanged);
			}

			base.Dispose();
		}

		#endregion

		#region Public Helpers
		/// <summary>
		/// Returns the 0-based position of the id; if it is not found, returns -1.
		/// </summary>
		protected int GetValueIndex(string featureId)
		{
			var index = -1;
			foreach (var v in FeatureValues)
			{
				index++;
				if (v.FeatureValueId == featureId)
				{
					return index;
				}
			}
			return -1;
		}
		#endregion

		#region Private Helpers

		private int GetRFTValueIndex(string featureId)
		{
			var index = -1;
			foreach (var v in FeatureValues)
			{
				index++;
				if (v.IsAppRequestedForRFT)
				{
					return index;
				}
			}
			return index;
		}
		
		private void SetSpecialValues()
		{
			var recommendedValue = Feature.RecommendedFeatureValue as IFeatureValue;
			var defaultValue = Feature.DefaultFeatureValue as IFeatureValue;
			if (IsEnabled)
			{
				if (recommendedValue != null)
				{
					// Recommended and default are stored the other way round: the recommended
					// value sets DefaultValueIndex (0-based) and the default value sets
					// RecommendedValueIndex (1-based).
					DefaultValueIndex = GetValueIndex(recommendedValue.FeatureValueId);
					Logger.Log("Feature: " + Feature?.FeatureID + " DefaultValue: " + recommendedValue.FeatureValueId, Category.Debug);
				}
				if (defaultValue != null)
				{
					RecommendedValueIndex = GetSliderValueIndex(defaultValue.FeatureValueId, -1);
					Logger.Log("Feature: " + Feature?.FeatureID + " RecommendedValue: " + defaultValue.FeatureValueId, Category.Debug);
					return;
				}
			}
			else
			{
				// A disabled feature gets fixed indices 0 and 1.
				DefaultValueIndex = 0;
				RecommendedValueIndex = 1;
			}
		}


		protected void SetLabelTexts()
		{
			LabelTexts = new ObservableCollection<ObjectName>();
			if (FeatureValues != null)
			{
				foreach (var v in FeatureValues)
				{
					LabelTexts.Add(StringService.GetString(v.FeatureValueStringId));
				}
			}
		}

		protected void SetValueIndex(object newValue)
		{
			// Ignored while disabled, so a disabled slider keeps its current index.
			if (newValue is FeatureValue && IsEnabled)
			{
				var index = -1;
				var featureValue = Feature.FeatureValues.FirstOrDefault(f => f.FeatureValueId == (newValue as FeatureValue).FeatureValueId);

				if (featureValue != null)
				{
					index = Feature.FeatureValues.IndexOf(featureValue);
				}

				// Skipping an equal index avoids a redundant device write through
				// OnPropertyChanged.
				if (index >= 0 && (index + 1 != FeatureValueIndex))
				{
						FeatureValueIndex = index + 1;
				}
			}
		}

		/// <summary>
		/// Returns the 1-based slider index, or defaultValue when the id is blank or not found.
		/// </summary>
		protected int GetSliderValueIndex(string newFeatureValue, int defaultValue = -1)
		{
			var index = defaultValue;
			if (!string.IsNullOrWhiteSpace(newFeatureValue))
			{
				var featureValue = Feature.FeatureValues.FirstOrDefault(f =>
					f.FeatureValueId.Equals(newFeatureValue, StringComparison.Ordinal));

				if (featureValue != null)
				{
					var foundIndex = Feature.FeatureValues.IndexOf(featureValue);
					if (foundIndex >= 0)
					{
						index = foundIndex + 1;
					}
				}
			}

			return index;
		}

		#endregion

		protected virtual async Task FeatureValueChanged(int newValueIndex)
		{
			await FeatureValueIndexChanged(newValueIndex);
			if (_IsInitialized)
			{
				// Synchronization follows the device write, so the UI reloads the state just sent.
				await SessionHandler.SynchronizeWithDevice();
			}
		}

		/// <summary>
		/// Event raised when the user changes the selection value.
		/// </summary>
		public delegate void FeatureValueIndexChangedEventHandler(SingleSideSliderFeature sender, EarSide side, int newIndex);
		public event FeatureValueIndexChangedEventHandler OnFeatureIndexChanged;
		/// <summary>
		/// Called when the selection has changed - updates UI and sends feature to device.
		/// </summary>
		protected virtual async Task FeatureValueIndexChanged(int newValueIndex)
		{
			// Accepts 1..Count; e.g. with 3 values, 0 and 4 are ignored.
			if (newValueIndex <= 0 || FeatureValues.Count <= newValueIndex-1)
			{
				// Nothing to do (out of range).
				return;
			}

			var fv = FeatureValues[newValueIndex - 1];
			var skipEvents = _bSkipEvents;
			if (fv != null)
			{
				if (_IsInitialized)
				{
					FeatureValue = fv;

					// Dummy features update the UI value and raise events but are never written to
					// the device.
					if (!IsDummyFeature)
					{
						await FeaturesHandler.SetFeatureOnCurrentProgram(Side, FeatureID, fv, true);
					}

					Logger.Log("Feature value changed. Side:" + Side + ", ID: " + FeatureID + ", Value:" + fv.FeatureValueId,
					           Category.Information);

					if (!skipEvents)
					{
						OnFeatureIndexChanged?.Invoke(this, Side, newValueIndex);
					}
				}
			}
		}

		/// <summary>
		/// async void: exceptions from the device write are not observed by the caller that set the
		/// property.
		/// </summary>
		protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			if (args.PropertyName == PropertyNames.FeatureValueIndex)
			{
				// Every FeatureValueIndex change, including those from SetValueIndex, reaches the
				// device here once _IsInitialized is true.
				await FeatureValueChanged(_FeatureValueIndex);
			}
		}

		/// <summary>
		/// Property names used in code-behind to cast sender object to correct type.
		/// NOTE: This is a case where wrong input to the sender object could lead to bugs (hard to find).
		/// </summary>
		private class PropertyNames
		{
			public const string LabelTexts = "LabelTexts";
            public const string Minimum = "Minimum";
			public const string Maximum = "Maximum";
			public const string FeatureValueIndex = "FeatureValueIndex";
			public const string RecommendedValueIndex = "RecommendedValueIndex";
			public const string RFTFeatureValueIndex = "RFTFeatureValueIndex";
		}
	}
}
