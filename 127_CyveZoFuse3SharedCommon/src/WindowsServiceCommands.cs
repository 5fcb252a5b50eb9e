/*
 * Explicit values 128 to 133; each start command is its stop command plus one.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public enum WindowsServiceCommands
  {
    StopCyveZoSAService = 128,
    StartCyveZoSAService = 129,
    StopObrirexSAService = 130,
    StartObrirexSAService = 131,
    StopFenvoraSAService = 132,
    StartFenvoraSAService = 133,
  }
}
