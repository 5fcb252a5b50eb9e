using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Notifications.ViewModels
{
  public class EmptyViewModel : NavigationBaseViewModel
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="EmptyViewModel"/> class.
    /// </summary>
    public EmptyViewModel() : this(null, null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmptyViewModel"/> class.
    /// </summary>
    public EmptyViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, ISyneNia syneNia) : base(stringServiceManager, cyvezoDialogService, syneNia, "JALLERIXBackground")
    {
    }
    #endregion

    #region Override methods

    /// <summary>
    /// This method will initialize the ViewModel
    /// </summary>
    public override void Initialize()
    {
      // Repeated calls run base.Initialize only once.
      if (!IsInitialized)
      {
        base.Initialize();

        // The flag is set after base.Initialize returns, so if it throws, the flag stays false and
        // the next call retries.
        IsInitialized = true;
      }
    }

    /// <summary>
    /// This method will dispose the ViewModel
    /// </summary>
    public override void Dispose()
    {
      if (IsInitialized)
      {
        base.Dispose();

        // Clearing the flag lets Initialize run again, and a second Dispose does nothing.
        IsInitialized = false;
      }
    }

    #endregion
  }
}
