using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.Support.Models
{
    /// @interface CyveZo#Fuse#UI#Support#Models#IFeatureModelFactory
    /// @brief A factory class for producing feature models. This interface allows different feature models to be manufactured based on the parent model's need (if any).
    /// @date  3/21/2016
    public interface IFeatureModelFactory
    {
        /// @fn  IEnumerable<FeatureModel> GetModels(EarSide side, Func<IFeature, bool> matchCriteria);
        /// @brief  Gets a list of feature models.
        /// @param  side           The side that feature models should be created for.
        /// @param  matchCriteria  (optional) if non-null, if enumerable should be filtered.
        /// @returns  The models.
        IEnumerable<FeatureModel> GetModels(EarSide side, Func<IFeature, bool> matchCriteria = null);
    }

    /// @enum  MelodyUIPresenter
    /// @brief Simple way to define what type of UI Component should be used to display a
    /// melody feature. This is used by the melody data import to specify a presentation type.
    /// Helps the UI build different types of melodies.
    /// @date  3/21/2016
    public enum MelodyUIPresenter
    {
        /// <summary>
        /// The values are explicit because melody import names a presenter by number; renumbering
        /// would change which control is built.
        /// </summary>
        DefaultType = 0,
        PlayType = 1,
        DoubleType = 2,
        SliderType = 3,
        BoolType = 4,
        ComboType = 5,
    }
}
