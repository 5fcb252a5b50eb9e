/*
 * Flags recording the save outcome for each target; each value is a power of two, so
 * DatabaseSuccessful | CloudFailed is 34.
 */
using System;

namespace CyveZo.Fuse2.Save.ViewModels
{
  [Flags]
  public enum SaveResults
  {
    None = 0,
    DatabaseFailed = 1,
    DatabaseSuccessful = 2,
    InstrumentSuccessful = 4,
    InstrumentFailed = 8,
    CloudSuccessful = 16, // 0x00000010
    CloudFailed = 32, // 0x00000020
    Complete = 64, // 0x00000040
  }
}
