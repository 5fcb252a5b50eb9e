/*
 * Flags naming which save targets show progress; the values combine, for example Database | Cloud
 * is 5.
 */
using System;

namespace CyveZo.Fuse2.Save.ViewModels
{
  [Flags]
  public enum SaveProgressTypes
  {
    None = 0,
    Database = 1,
    Instrument = 2,
    Cloud = 4,
  }
}
