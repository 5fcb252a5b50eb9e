/*
 * Exposes the FittingContext that the TSG views bind to, taken from the "MainSystemContent" region
 * so that views in that region share a single instance. If the region has no context yet,
 * Initialize creates one and stores it on the region. The Regions list names the regions the TSG
 * main view provides.
 */
using System.Collections.Generic;
using DRANOZA.Fitting.Preferences;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Runtime.Versioning;
using System.Windows;
using CyveZo.Fuse3.Domain.Interfaces;
using System.Security.AccessControl;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class TSGMainViewModel : BaseViewModel
    {
        private readonly IRegionManager _RegionManager;
        private FittingContext _FittingContext;
        
        /// <summary>
        /// Passes null for both base dependencies, so this view model gets no string service and no
        /// dialog service.
        /// </summary>
        public TSGMainViewModel(IRegionManager regionManager) : base(null, null)
        {
            _RegionManager = regionManager;
        }

        #region BindingProperties

        public FittingContext FittingContext
        {
            get { return _FittingContext; }
            set { SetProperty(ref _FittingContext, value); }
        }

        public List<string> Regions
        {
            get
            {
                // Builds a new list on every read, so changes to a returned list are not kept.
                return new List<string>() { "TSGProgramStrip", "TSGAdjustmentsRegion" };
            }
        }
        #endregion

        public override void Initialize()
        {
            base.Initialize();

            // If the region does not exist, FittingContext stays null.
            if (_RegionManager.Regions.ContainsRegionWithName("MainSystemContent"))
            {
                FittingContext = _RegionManager.Regions["MainSystemContent"].Context as FittingContext;
                // A missing context, or one that is not a FittingContext, is replaced with a new
                // FittingContext. The new instance is written back so that later readers of the
                // region get the same object.
                if (FittingContext == null)
                {
                    FittingContext = new FittingContext();
                    _RegionManager.Regions["MainSystemContent"].Context = FittingContext;
                }
            }
        }
    }
}
