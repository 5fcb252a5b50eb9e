/*
 * Declares a helper that saves one chosen ear side to the cloud and sets pairing info.
 */
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Save.ViewModels.Interfaces
{
  public interface ICloudSaveHelper
  {
    EarSide SaveSide { get; set; }

    Task<string> SaveToCloud();
    Task SetCallanoPairingInfo();
  }
}
