using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.UI.Support.Models;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The model of a feature with a list of choices (used by the beeps view model): its
    /// value is the chosen one of the feature's values, also when the feature holds the choice by its id.
    /// </summary>
    public class EnumFeatureModel : FeatureModel
    {
        public EnumFeatureModel(IFeature feature)
            : base(feature)
        {
            string id = Value as string;
            if (id != null && Values != null && Values.ContainsKey(id))
            {
                Value = Values[id];
            }
        }
    }
}
