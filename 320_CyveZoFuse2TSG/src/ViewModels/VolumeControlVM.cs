using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Prism.Mvvm;
using System;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    /// <summary>
    /// The volume control of an ear whose volume limit sliders are hidden: only whether the
    /// environment steers the volume too (Tsg.EnvironmentalSteeringEnabled). A change the program
    /// does not hold yet is written to the current program.
    /// </summary>
    public class VolumeControlVM : BindableBase, IDisposable
    {
        private readonly EarSide _EarSide;
        private IFittingAPIFeaturesHandler _FeaturesHandler;
        private bool _IsVolPlusEnv;

        public VolumeControlVM(EarSide earSide, IStringServiceManager stringService, IFittingAPIFeaturesHandler featuresHandler)
        {
            _EarSide = earSide;
            _FeaturesHandler = featuresHandler;
        }

        public bool IsVolPlusEnv
        {
            get => _IsVolPlusEnv;
            set
            {
                if (SetProperty(ref _IsVolPlusEnv, value) && _FeaturesHandler != null)
                {
                    var stored = _FeaturesHandler.GetCurrentProgramFeatureValue(_EarSide, FeatureIDs.TsgEnvSteering);
                    if (stored is bool b && b != value)
                    {
                        _FeaturesHandler.SetFeatureOnCurrentProgram(_EarSide, FeatureIDs.TsgEnvSteering, value, true).Wait();
                    }
                }
            }
        }

        public void Dispose()
        {
            _FeaturesHandler = null;
            GC.SuppressFinalize(this);
        }
    }
}
