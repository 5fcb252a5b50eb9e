/*
 * Event data holding one received string, which ToString and the debugger display return
 * unchanged.
 */
using System;
using System.Diagnostics;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
  [DebuggerDisplay("Data = \"{Data}\"")]
  [CLSCompliant(true)]
  public class DataReceivedEventArgs : EventArgs
  {
    public string Data { get; }

    public DataReceivedEventArgs(string data)
    {
      // A null argument throws here, so Data is never null afterwards.
      this.Data = data ?? throw new ArgumentNullException(nameof(data));
    }

    public override string ToString()
    {
      return this.Data;
    }
  }
}
