/*
 * Shared context passed between instrument views, holding one product view model per ear.
 */
namespace CyveZo.Fuse2.Instruments.ViewModels
{
  public class InstrumentsContext
  {
    public ProductViewmodel LeftProduct { get; set; }

    public ProductViewmodel RightProduct { get; set; }
  }

}
