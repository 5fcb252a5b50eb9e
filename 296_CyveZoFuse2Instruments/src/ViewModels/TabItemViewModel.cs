/*
 * Base class for instrument tab view models. It stores the configuration, resolves a localized
 * header once at construction, and calls the subclass's OnInstrumentsChanged whenever a different
 * InstrumentsContext is assigned.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Text;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
  public abstract class TabItemViewModel : BaseViewModel, IRegionContextAware<InstrumentsContext>
  {
    private ObjectName _Header;
    private InstrumentsContext _RegionContext;

    protected abstract void OnInstrumentsChanged();
    protected IConfigMan Config { get; private set; }

    #region Properties
    public ObjectName Header { get => _Header; set => SetProperty(ref _Header, value); }
    public InstrumentsContext RegionContext { get => _RegionContext;
      set { 
        // SetProperty returns false when the same instance is assigned again, so
        // OnInstrumentsChanged runs only for a new context, including a change to null.
        if(SetProperty(ref _RegionContext, value))
        {
          OnInstrumentsChanged();
        }
      }
    }

 
 
    #endregion

    protected TabItemViewModel(IConfigMan config, string headerId, IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService) : base(stringServiceManager, cyvezoDialogService)
    {
      Config = config;
      // If StringService is null, Header stays null.
      Header = StringService?.GetString(headerId);
    }
  }
}
