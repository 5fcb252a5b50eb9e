using System.Linq;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Talrelio
{    
    /// <summary>
    /// Synchronize binaural features
    /// </summary>
    public class SynchronizedFeaturesViewModel : AbsractFeatureViewModel
    {
        /// <summary>
        /// Guards against re-entry: writing one ear's feature raises its PropertyChanged, which
        /// calls back into the Value setter while the first write is still running.
        /// </summary>
        bool _IsChanging;
        bool _IsDisposed;
        IFeature _Feature;
        IFeature _SynchronizedFeature;

        /// <summary>
        /// The role's label and tip on the advanced features page (the balance group's input, mic
        /// or mute row).
        /// </summary>
        public ObjectName Label { get; set; }
        public ObjectName Tips { get; set; }

        /// <summary>
        /// Gets or sets the feature
        /// </summary>
        public IFeature Feature
        {
            get
            {
                return _Feature;
            }
            set
            {
                if(_Feature != value)
                {
                    _Feature = value;
                    if(_Feature != null)
                    {
                        // The handler is never removed from the previous feature when the property
                        // is reassigned; only the instance held at Dispose time is detached.
                        _Feature.PropertyChanged += OnFeatureValueChanged;
                    }
                }
            }
        }
        private void OnFeatureValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Value" changes are mirrored; other property changes on either feature are
            // ignored.
            if(e.PropertyName == "Value" && sender != null && sender is IFeature)
            {
                // A change on either ear is pushed through the Value setter, so it lands on the
                // other ear unless the values already match.
                Value = ((IFeature)sender).Value;
            }
        }
        /// <summary>
        /// Gets or sets the synchronized feature
        /// </summary>
        public IFeature SynchronizedFeature
        {
            get
            {
                return _SynchronizedFeature;
            }
            set
            {
                if(_SynchronizedFeature != value)
                {
                    _SynchronizedFeature = value;
                    if(_SynchronizedFeature != null)
                    {
                        _SynchronizedFeature.PropertyChanged += OnFeatureValueChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the value of the feature or synchronized feature
        /// </summary>
        public object Value
        {
            get
            {
                // Feature takes precedence when both are set, so reads report the primary ear's
                // value.
                if (Feature != null)
                {
                    return Feature.Value;
                }
                else if (SynchronizedFeature != null)
                {
                    return SynchronizedFeature.Value;
                }
                return null;
            }
            set
            {
                if(!_IsChanging)
                {
                    _IsChanging = true;
                    // Values are compared as object references, so boxed value types that are
                    // equal still count as different and are written again.
                    if (SynchronizedFeature != null && (SynchronizedFeature.Value != value))
                    {
                        SynchronizedFeature.Value = value;
                    }
                    if (Feature != null && (Feature.Value != value))
                    { 
                        Feature.Value = value;
                    }
                    _IsChanging = false;
                }
            }
        }
        /// <summary>
        /// Returns whether the combination of feature and synchronized feature is valid
        /// </summary>
        public override bool IsValid()
        {
            // Valid as long as the primary feature is present, even with no synchronized feature.
            return Feature != null;
        }
        /// <summary>
        /// Returns whether the feature is visible/enabled
        /// </summary>
        public override bool IsVisible 
        { 
            get
            {
                return (Feature != null && Feature.IsVisible);
            }
        }
        /// <summary>
        /// Detach from event listener and disposes
        /// </summary>
        public override void Dispose()
        {
            if (!_IsDisposed)
            {
                if (Feature != null)
                {
                    Feature.PropertyChanged -= OnFeatureValueChanged;
                }
                if (SynchronizedFeature != null)
                {
                    SynchronizedFeature.PropertyChanged -= OnFeatureValueChanged;
                }
                _IsDisposed = true;
            }
            // The base is disposed on every call, even after this instance has already detached.
            base.Dispose();
        }
    }
}
