/*
 * Exposes one side's hearing instrument volume range as two integers stored in the
 * "MaxVolIncreaseHI" and "MaxVolDecreaseHI" features. All reads and writes go through the feature
 * service for the side given to the constructor. The setters keep the pair from both becoming
 * zero, by moving the increase to 1 or the decrease to -1. They notify bindings and raise
 * VolumeRangeChanged with the side. The constructor snapshots both values, and RevertToSnapshot
 * restores them in an order that keeps the zero rule from altering them.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Models;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class VolumeRangeDataViewModel : BeepsBaseViewModel
    {
        /// <summary>
        /// Every feature read, write and availability check in this class uses _FeatureService
        /// together with _Side.
        /// </summary>
        private IServiceFactory _Factory;
        private IFeatureService _FeatureService;

        private EarSide _Side;

        public event Action<EarSide> VolumeRangeChanged;

        private ObjectName _InfoMessage;
        public ObjectName InfoMessage
        {
            get
            {
                return _InfoMessage;
            }
            set
            {
                _InfoMessage = value;
            }
        }

        private int _MaxVolumeIncreaseSnapshot;
        private int _MaxVolumeDecreaseSnapshot;

        public VolumeRangeDataViewModel(IServiceFactory factory, EarSide side, Dictionary<EarSide, IMelodyPlayingService> melodyServices) : base(factory, melodyServices)
        {
            _Factory = factory;
            _FeatureService = _Factory.GetFeatureService(false, null);
            _Side = side;

            AddStrings(typeof(LocalStringIDs));

            // Taken at construction, so a revert returns to the values present when the view model
            // was created.
            TakeSnapshot();
        }

        public static class LocalStringIDs
        {
            public static readonly string HearingInstrumentRange = "2993";
        }

        public bool IsUIEnabled
        {
            // The enabled state of the UI is read from the increase feature alone.
            get { return _FeatureService.IsFeatureUIEnabled("MaxVolIncreaseHI", _Side); }
        }

        public bool IsAvailable
        {
            // The range counts as available only when both features exist on this side.
            get { return HasFeature("MaxVolIncreaseHI") && HasFeature("MaxVolDecreaseHI"); }
        }

        public int MaxVolumeIncrease
        {
            get { return GetFeatureValue<int>("MaxVolIncreaseHI"); }
            set
            {
                // Example: with the decrease at 0, setting the increase to 0 stores 1. The
                // adjustment runs before the equality test, so the adjusted value is the one
                // compared.
                if (MaxVolumeDecrease == 0 && value == 0)
                {
                    value = 1;
                }
                if (MaxVolumeIncrease != value)
                {
                    SetFeatureValue<int>("MaxVolIncreaseHI", value);
                    RaisePropertyChanged(() => MaxVolumeIncrease);
                    RaiseVolumeChangedEvent();
                }
            }
        }

        public int MaxVolumeDecrease
        {
            get { return GetFeatureValue<int>("MaxVolDecreaseHI"); }
            set
            {
                // Here the equality test runs before the adjustment. Example: with the increase at
                // 0 and the decrease at -1, setting the decrease to 0 passes the test, becomes -1
                // and is written again with notifications.
                if (MaxVolumeDecrease != value)
                {
                    if (MaxVolumeIncrease == 0 && value == 0)
                    {
                        value = -1;
                    }
                    SetFeatureValue<int>("MaxVolDecreaseHI", value);
                    RaisePropertyChanged(() => MaxVolumeDecrease);
                    RaiseVolumeChangedEvent();
                }
            }
        }

        private void RaiseVolumeChangedEvent()
        {
            // Subscribers receive the side so they can tell which ear's range changed.
            if (VolumeRangeChanged != null)
            {
                VolumeRangeChanged(_Side);
            }
        }

        protected T GetFeatureValue<T>(string featureId)
        {
            return _FeatureService.GetFeatureValue<T>(featureId, _Side);
        }

        private bool HasFeature(string featureId)
        {
            return _FeatureService.IsFeatureAvailable(featureId, _Side);
        }

        protected void SetFeatureValue<T>(string featureId, T value)
        {
            _FeatureService.SetFeatureValue<T>(featureId, _Side, value);
        }

        public override void RevertToSnapshot()
        {
            base.RevertToSnapshot();

            // The decrease is restored first, so the zero-pair rule in the increase setter checks
            // against the restored decrease; a zero decrease is restored after the increase.
            if (_MaxVolumeDecreaseSnapshot == 0)
            {
                // Example: a snapshot of 3 and 0 sets the increase to 3 first, then the decrease
                // to 0, which stays 0 because the increase is no longer 0.
                MaxVolumeIncrease = _MaxVolumeIncreaseSnapshot;
                MaxVolumeDecrease = _MaxVolumeDecreaseSnapshot;
            }
            else
            {
                // Example: a snapshot of 0 and -2 sets the decrease to -2 first, so setting the
                // increase to 0 is not pushed up to 1.
                MaxVolumeDecrease = _MaxVolumeDecreaseSnapshot;
                MaxVolumeIncrease = _MaxVolumeIncreaseSnapshot;
            }
        }

        public override void TakeSnapshot()
        {
            base.TakeSnapshot();

            // Read straight from the features rather than through the properties, so no adjustment
            // or event is involved.
            _MaxVolumeIncreaseSnapshot = GetFeatureValue<int>("MaxVolIncreaseHI");
            _MaxVolumeDecreaseSnapshot = GetFeatureValue<int>("MaxVolDecreaseHI");
        }
    }
}
