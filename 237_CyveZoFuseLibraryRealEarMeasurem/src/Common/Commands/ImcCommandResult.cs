/*
 * Holds the buffer and status returned by an IMC call.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using System.Diagnostics.CodeAnalysis;

  internal struct ImcCommandResult
  {
    private readonly object _ReturnBuffer;
    private readonly int _ReturnStatus;

    internal object ReturnBuffer
    {
        get { return _ReturnBuffer; }
    }

    internal int ReturnStatus
    {
        get { return _ReturnStatus; }
    }

    internal ImcCommandResult(object returnBuffer, int returnStatus)
    {
      _ReturnBuffer = returnBuffer;
      _ReturnStatus = returnStatus;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
    internal bool Equals(ImcCommandResult result)
    {
      // Only the status is compared, so results with different buffers but the same status count
      // as equal. This is an overload, not an override, so Equals(object) and == are not affected.
      return result._ReturnStatus == this._ReturnStatus;
    }
  }
}
