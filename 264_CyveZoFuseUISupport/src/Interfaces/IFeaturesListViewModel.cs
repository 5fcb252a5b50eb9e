using System;
using System.Collections.Generic;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.UI.Support.Models;

namespace CyveZo.Fuse.UI.Support.Interfaces
{
    /// @interface CyveZo#Fuse#UI#Support#ViewModelSupport#IFeaturesListViewModel
    /// @brief Interface IFeaturesListViewModel - allows a view model to enumerate a list of
    /// feature models.
    /// The provided props in feature models are templated out in the UI at run
    /// time. Allowes from a model-less interface where the UI represents unknown features in a
    /// model.
    /// @date  3/21/2016
    public interface IFeaturesListViewModel : ITakeSnapshots
    {
        #region Methods
        /// @property Side
        /// @brief  Gets the side.
        /// @returns  The side.
        /// @date  3/21/2016
        EarSide Side { get; }
        /// @fn  void CopyFrom(IFeaturesListViewModel viewModelToCopy);
        /// @brief  Copy stuff from a given view model interface.
        /// @param  viewModelToCopy  The view model to copy.
        void CopyFrom(IFeaturesListViewModel viewModelToCopy);
        /// @property  Features
        /// @brief  Gets the features.
        /// @returns  The features.
        /// @date  3/21/2016
        IEnumerable<FeatureModel> Features { get; }
        /// @property  HasFeatures
        /// @brief  Gets a value indicating whether this object has features.
        /// @returns  true if this object has features, false if not.
        /// @date  3/21/2016
        bool HasFeatures { get; }
        /// @property  FeaturesFilter
        /// @brief Gets or sets the enumerable features filter.
        /// @returns  A predicate filter that changes the IEnumberable Features list.
        Func<IFeature, bool> FeaturesFilter { get; set; }
        #endregion
    }
}
