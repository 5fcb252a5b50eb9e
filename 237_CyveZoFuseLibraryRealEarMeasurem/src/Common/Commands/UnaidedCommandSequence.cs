/*
 * Builds the unaided measurement sequence. It selects the unaided measurement for the ear side,
 * sets the CSS signal type and the signal level, and then starts the measurement. The selection is
 * sent regardless of device status. Each later command needs a SuccessOrReady status, and
 * ExecuteAll stops at the first command that does not get one. NO_EARS is rejected before anything
 * is built.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using System;

  using CyveZo.Fuse.Common;
  using PublicApi.Enums;

  internal class UnaidedCommandSequence : RemCommandSequence
  {
    private readonly EarSide _Side;
    private readonly int _SignalLevel;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
    internal UnaidedCommandSequence(EarSide side, int signalLevel)
    {
      if (side == EarSide.NO_EARS)
      {
        throw new ArgumentException("Ear side cannot be no ears for an unaided measurement.", "side");
      }

      _Side = side;
      _SignalLevel = signalLevel;
      BuildSequence();
    }

    internal override void BuildSequence()
    {
      // This starting value is replaced for the three listed sides. Any other non-NO_EARS side
      // value keeps SetMeasurementToAidedLeft.
      var param = ImcCommandParameters.SetMeasurementToAidedLeft;

      switch (_Side)
      {
        case EarSide.LEFT_EAR:
          param = ImcCommandParameters.SetMeasurementToUnaidedLeft;
          break;
        case EarSide.RIGHT_EAR:
          param = ImcCommandParameters.SetMeasurementToUnaidedRight;
          break;
        case EarSide.BOTH_EARS:
          param = ImcCommandParameters.SetMeasurementToUnaidedBoth;
          break;
      }

      var command = new ImcCommand
        {
          IgnoreStatus = true,
          Parameters = param
        };
      Add(command);

      // This is the first status-gated command, so a device that is not ready ends the sequence
      // here.
      var signalTypeCommand = new ImcCommand
        {
          IgnoreStatus = false,
          ExpectedStatus = (int)IPMSignalParameter.CSS,
          Parameters = new ImcCommandParameters(RemImcCommandCode.SetSignalType, (int)IPMSignalParameter.CSS, null)
        };
      Add(signalTypeCommand);

      var signalLevelCommand = new ImcCommand
        {
          IgnoreStatus = false,
          ExpectedStatus = _SignalLevel,
          Parameters = new ImcCommandParameters(RemImcCommandCode.SetSignalLevel, _SignalLevel, null)
        };
      // The signal level reaches the device only through this command.
      Add(signalLevelCommand);

      // The start command is built directly with parameter 0 instead of a level step derived from
      // the signal level.
      var startMeasureCommand = new ImcCommand
      {
        ExpectedStatus = 1,
        Parameters = new ImcCommandParameters(RemImcCommandCode.StartMeasurement, 0, null)
      };
      Add(startMeasureCommand);
    }
  }
}
