using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Logging.Interfaces;
using Prism.Mvvm;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    /// <summary>
    /// One natural sound button of an ear: the program's value id, its name and icon, and the radio
    /// group the side's buttons share.
    /// </summary>
    public class NaturalSound : BindableBase
    {
        private readonly ICyveZoLogger _Logger;
        private bool _IsChecked;

        public NaturalSound(string featureValueId, ObjectName name, Geometries geometry, string groupName, ICyveZoLogger logger)
        {
            FeatureValueId = featureValueId;
            Name = name;
            Geometry = geometry;
            GroupName = groupName;
            _Logger = logger;
        }

        public string FeatureValueId { get; }
        public ObjectName Name { get; }
        public Geometries Geometry { get; }
        public string GroupName { get; }

        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                if (SetProperty(ref _IsChecked, value) && value)
                {
                    _Logger?.Log($"TSG natural sound {FeatureValueId} selected", Category.Debug);
                }
            }
        }
    }
}
