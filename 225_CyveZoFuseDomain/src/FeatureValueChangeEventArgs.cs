/*
 * Event data for a feature value change, carrying the feature plus its value before and after; all
 * three are set once in the constructor and have private setters, so handlers can only read them.
 */
using System;

using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.Domain
{
    public class FeatureValueChangeEventArgs : EventArgs
    {
        #region Constructor ...
        public FeatureValueChangeEventArgs(IFeature feature, Object originalValue, Object newValue)
        {
            this.Feature = feature;
            this.OriginalValue = originalValue;
            this.NewValue = newValue;
        }  
	    #endregion  
    
        #region "Public Properties"
        public IFeature Feature { get; private set; }
        public Object OriginalValue { get; private set; }
        public Object NewValue { get; private set; }
        #endregion
    }
}
