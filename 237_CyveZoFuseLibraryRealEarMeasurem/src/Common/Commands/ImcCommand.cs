namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using PrileNor;

  using CyveZo.Fuse.Common.Validation;

  using PublicApi.Enums;

  /// <summary>
  /// Sends one command to the IMC client, but only while the device reports it is ready, unless
  /// IgnoreStatus is set.
  /// </summary>
  internal class ImcCommand : IImcCommand
  {
    private readonly ArgumentValidator _Validator = new ArgumentValidator();

    public virtual ImcCommandParameters Parameters { get; set; }
    public virtual int ExpectedStatus { get; set; }
    public virtual bool IgnoreStatus { get; set; }

    /// <summary>
    /// The status list index is queried first. The real command is sent only when that status
    /// equals SuccessOrReady or IgnoreStatus is set; otherwise the device status is returned
    /// unchanged.
    /// </summary>
    public virtual RemOperationResult Execute(IIMCClientCtrl remClient)
    {
      RemOperationResult result = RemOperationResult.SuccessOrReady;

      _Validator.VerifyNonNull(remClient);
      var statusVariable = 0;
      var buffer = Parameters.CommandBuffer;

      try
      {
        remClient.IMCCmd((int)RemImcCommandCode.GetStatusListIndex, 0, ref buffer, ref statusVariable);

        result = (RemOperationResult)(statusVariable);

        if (IgnoreStatus || statusVariable == (int)RemOperationResult.SuccessOrReady)
        {
          remClient.IMCCmd(Parameters.Code, Parameters.CommandParameter, ref buffer, ref statusVariable);
          // After the real command, the result is forced to success. The status written back by
          // that second call is not examined.
          result = RemOperationResult.SuccessOrReady;
        }
        else
        {
          result = (RemOperationResult)(statusVariable);
        }
      }
      catch
      {
        result = RemOperationResult.UnspecifiedError;
      }

      return result;
    }
  }
}
