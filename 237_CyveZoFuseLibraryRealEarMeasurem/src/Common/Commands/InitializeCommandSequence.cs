/*
 * The startup sequence. It sets the protocol and then shows the module, and both commands skip the
 * device-ready check.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using System.Diagnostics.CodeAnalysis;

  using PrileNor;

  using PublicApi.Enums;

  internal class InitializeCommandSequence : RemCommandSequence
  {
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
    internal InitializeCommandSequence()
    {
      // Filling the list in the constructor means the commands exist as soon as the object does.
      BuildSequence();
    }

    [SuppressMessage("Microsoft.Design",
      "CA1062:Validate arguments of public methods", MessageId = "1",
      Justification = "Validator is used.")]
    internal override RemOperationResult ExecuteAll(IIMCClientCtrl imcClient)
    {
      RemOperationResult result = RemOperationResult.SuccessOrReady;

      Validator.VerifyNonNull(imcClient);

      // Stops at the first command that does not return SuccessOrReady and returns that result.
      // Because both commands ignore status, a failure here comes only from an exception inside
      // Execute.
      foreach (var command in Commands)
      {
        result = command.Execute(imcClient);
        if (result != RemOperationResult.SuccessOrReady)
        {
          break;
        }
      }

      return result;
    }

    internal override void BuildSequence()
    {
      // The order matters, because the protocol is set before the module is shown.
      Add(new ImcCommand { IgnoreStatus = true, Parameters = ImcCommandParameters.SetProtocol });
      Add(new ImcCommand { IgnoreStatus = true, Parameters = ImcCommandParameters.ShowModule});
    }

  }
}
