/*
 * Holds the shared InstrumentsContext for the instrument information area and tracks region
 * loading. RegionsLoaded starts empty and no code in this class adds to it. When a host invokes
 * RegionLoadedCompleted, both IsLoading and IsLoadingAsync are cleared, which ends the loading
 * state.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
  public class InstrumentInformationViewModel : BaseViewModel, IRegionContextAware<InstrumentsContext>, IRegionsContainerLoaded
  {

    private InstrumentsContext _RegionContext;


    #region Properties
    public InstrumentsContext RegionContext { get => _RegionContext; set => SetProperty(ref _RegionContext, value); }
    public IDictionary<string, bool> RegionsLoaded { get; }
    public Action<string> RegionLoaded { get; }
    public Action RegionLoadedCompleted { get; }
    #endregion

    public InstrumentInformationViewModel()
    {
      RegionsLoaded = new Dictionary<string, bool>();
      RegionLoaded = (region) => OnRegionLoaded(region);
      RegionLoadedCompleted = OnRegionLoadedCompleted;
    }

    private void OnRegionLoaded(string region)
    {
    }
    private void OnRegionLoadedCompleted()
    {
      IsLoading = IsLoadingAsync = false;
    }
  }
}
