/*
 * Two choices: DoNotUseInstrument is zero and the default, and UseInstrument is one.
 */
namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    public enum ClientDataMismatchTypes
    {
        DoNotUseInstrument,
        UseInstrument
    }
}
