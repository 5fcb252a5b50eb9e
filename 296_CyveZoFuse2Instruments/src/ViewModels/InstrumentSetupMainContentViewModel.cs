/*
 * Empty view model for the instrument setup main content; it adds nothing to BaseViewModel.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
  public class InstrumentSetupMainContentViewModel : BaseViewModel
  {
    public InstrumentSetupMainContentViewModel()
    {
    }

  }

}
