/*
 * Holds the shared link-bar state for a fitting view as bindable properties: stored flags are set
 * from outside, while IsUILinkEnabled, IsUILinkVisible and IsUILinked are read-only results
 * computed from those flags on every get. Because the computed properties keep no field of their
 * own, each setter whose flag feeds one of them raises change notifications for those computed
 * names too, so bound controls re-read them. Setters notify only when SetProperty sees a new
 * value.
 */
using Prism.Mvvm;

namespace CyveZo.Fuse2.FittingInfrastructure.Models
{
    public class FittingContext : BindableBase
    {
        private bool _IsGainAdjustment;
        /// <summary>
        /// Starts as binaural, so link bars are visible and may be enabled before any value is set.
        /// </summary>
        private bool _IsBinaural = true;
        private bool _IsOneSideSimulatedOneSideConnected;
        private bool _IsLinkDisabledDueToCompression;
        private bool _IsLinkHiddenDueToCROSS;
        private bool _IsUILinked;
        private bool _IsInOutputMode;
        private int _CopyProgramIndex;
        /// <summary>
        /// Starts at 1 rather than 0.
        /// </summary>
        private int _CachedChangeSize = 1;

        public bool IsGainAdjustment
        {
            get { return _IsGainAdjustment; }
            set
            {
                if (SetProperty(ref _IsGainAdjustment, value))
                {
                    RaisePropertyChanged(nameof(IsUILinkEnabled));
                    RaisePropertyChanged(nameof(IsUILinked));
                }
            }
        }

        //Fuse-51093 Channel - If the Channel is opened inside the event - Link bars should be hidden
        public bool IsBinaural
        {
            get { return _IsBinaural; }
            set
            {
                if (SetProperty(ref _IsBinaural, value))
                {
                    RaisePropertyChanged(nameof(IsUILinkVisible));
                    RaisePropertyChanged(nameof(IsUILinkEnabled));
                    RaisePropertyChanged(nameof(IsUILinked));
                }
            }
        }

        public bool IsOneSideSimulatedOneSideConnected
        {
            get { return _IsOneSideSimulatedOneSideConnected; }
            set
            {
                if (SetProperty(ref _IsOneSideSimulatedOneSideConnected, value))
                {
                    RaisePropertyChanged(nameof(IsUILinkEnabled));
                    RaisePropertyChanged(nameof(IsUILinked));
                }
            }
        }

        public bool IsLinkDisabledDueToCompression
        {
            // The compression flag only counts while gain adjustment is on: with IsGainAdjustment
            // false and the stored flag true, this returns false, so the link stays enabled.
            get { return IsGainAdjustment && _IsLinkDisabledDueToCompression; }
            set
            {
                if (SetProperty(ref _IsLinkDisabledDueToCompression, value))
                {
                    RaisePropertyChanged(nameof(IsUILinkEnabled));
                    RaisePropertyChanged(nameof(IsUILinked));
                }
            }
        }

        //Fuse-51093 Channel - If the Channel is opened inside the event - Link bars should be hidden
        public bool IsLinkHiddenDueToCROSS
        {
            get { return _IsLinkHiddenDueToCROSS; }
            set
            {
                if (SetProperty(ref _IsLinkHiddenDueToCROSS, value))
                {
                    // IsUILinkEnabled does not read this flag, so only the visible and linked
                    // results need to be notified.
                    RaisePropertyChanged(nameof(IsUILinked));
                    RaisePropertyChanged(nameof(IsUILinkVisible));
                }
            }
        }

        public bool IsUILinkEnabled
        {
            // BF-49711: Default gain limiters - "Link" bars scale changes when direcly applying Preset Fitting
            get { return IsBinaural && !IsOneSideSimulatedOneSideConnected && !IsLinkDisabledDueToCompression; }
        }

        public bool IsUILinkVisible
        {
            get { return IsBinaural && !_IsLinkHiddenDueToCROSS; }
        }

        public bool IsUILinked
        {
            // The stored choice is kept, but it reads as false while the link is disabled or
            // hidden, and comes back once those conditions clear.
            get { return IsUILinkEnabled && _IsUILinked && !_IsLinkHiddenDueToCROSS; }
            set
            {
                // Only IsUILinked is notified here; the enabled and visible results do not depend
                // on this field.
                SetProperty(ref _IsUILinked, value);
            }
        }

        public bool IsInOutputMode
        {
            get { return _IsInOutputMode; }
            set { SetProperty(ref _IsInOutputMode, value); }
        }

        public int CopyProgramIndex
        {
            get { return _CopyProgramIndex; }
            set { SetProperty(ref _CopyProgramIndex, value); }
        }

        public int CachedChangeSize
        {
            get { return _CachedChangeSize; }
            set { SetProperty(ref _CachedChangeSize, value); }
        }
    }
}
