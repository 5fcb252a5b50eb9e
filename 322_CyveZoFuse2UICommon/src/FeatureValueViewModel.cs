/*
 * Wraps a FeatureValue for display, resolving its label once in the constructor through the string
 * service and marking it available.
 */
using System;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.UICommon
{
    public class FeatureValueViewModel : BaseViewModel
	{
		public bool IsAvailable
		{
			get => _IsAvailable;
			set => SetProperty(ref _IsAvailable, value);
		}
		private bool _IsAvailable;

		public FeatureValue FeatureValue { get; private set; }

		public string FeatureValueStringId => FeatureValue.FeatureValueStringId;

		public ObjectName FeatureValueString { get; private set; }

		public string FeatureValueDisplayValue => FeatureValueString.StringValue;

		private const string VolumeUp = "8726";

        private const string VolumeDown = "8727";

        private const string CrosUp = "11005";

        private const string CrosDown = "11006";

        private const string MinimumVolume = "8410";

        private const string MinimumCros = "11094";

        public FeatureValueViewModel(IStringServiceManager stringServiceManager, FeatureValue featureValue, bool useCrosName = false) : base(stringServiceManager)
		{
			// Both a null value and an empty string id are rejected before any lookup.
			if (featureValue == null)
			{
				throw new ArgumentNullException("FeatureValue cannot be null");
			}

			FeatureValue = featureValue;
			if (string.IsNullOrEmpty(FeatureValue.FeatureValueStringId))
			{
				throw new ArgumentNullException("FeatureValue.FeatureValueStringId cannot be null or empty string");
			}

			// Three feature ids get fixed string ids instead of their own; useCrosName picks the
			// second id of each pair, e.g. VolumeUp with useCrosName true looks up CrosUp.
			if (FeatureValue.FeatureValueId == "VolumeDown")
			{
				FeatureValueString = !useCrosName ? GetString(VolumeDown) : GetString(CrosDown);
			}
			else if (FeatureValue.FeatureValueId == "VolumeUp")
			{
				FeatureValueString = !useCrosName ? GetString(VolumeUp) : GetString(CrosUp);
			}
			else if (FeatureValue.FeatureValueId == "MinimumVolume")
			{
				FeatureValueString = !useCrosName ? GetString(MinimumVolume) : GetString(MinimumCros);
			}
			else
			{
				// Every other id is looked up by its FeatureValueStringId, already checked to be
				// non-empty.
				FeatureValueString = GetString(featureValue.FeatureValueStringId);
			}

			// IsAvailable starts true; nothing in this class sets it false.
			IsAvailable = true;
		}
	}
}
