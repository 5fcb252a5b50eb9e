/*
 * Builds the aided (insertion) measurement sequence for one ear side or both. It selects the aided
 * measurement, sets the CSS signal type and the signal level, and then starts the measurement with
 * a step derived from the level. The first command is sent regardless of device status. Each later
 * command is sent only while the device reports SuccessOrReady, and if not, ExecuteAll stops
 * there. NO_EARS is rejected before anything is built.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using System;

  using CyveZo.Fuse.Common;
  using PublicApi.Enums;

  internal class InsertionCommandSequence : RemCommandSequence
  {
    private readonly EarSide _Side;
    private readonly int _SignalLevel;

    public InsertionCommandSequence(EarSide side, int signalLevel)
    {
      if (side == EarSide.NO_EARS)
      {
        throw new ArgumentException(
          "Ear side must be left, right or both for performing aided measurement in Free Fit.",
          "side");
      }

      _Side = side;
      _SignalLevel = signalLevel;
      BuildSequence();
    }

    internal override void BuildSequence()
    {
      // A side value not listed below keeps the both-ears selection.
      var param = ImcCommandParameters.SetMeasurementToAidedBoth;

      switch (_Side)
      {
        case EarSide.LEFT_EAR:
          param = ImcCommandParameters.SetMeasurementToAidedLeft;
          break;
        case EarSide.RIGHT_EAR:
          param = ImcCommandParameters.SetMeasurementToAidedRight;
          break;
        case EarSide.BOTH_EARS: 
          param = ImcCommandParameters.SetMeasurementToAidedBoth;
          break;
      }

      var command = new ImcCommand
                    {
                      IgnoreStatus = true,
                      Parameters = param
                    };
      Add(command);

      // IgnoreStatus is false, so this and the later commands run only when the status query
      // returns SuccessOrReady.
      var signalTypeCommand = new ImcCommand
               {
                 IgnoreStatus = false,
                 ExpectedStatus = (int)IPMSignalParameter.CSS,
                 Parameters = new ImcCommandParameters(
                                   RemImcCommandCode.SetSignalType, 
                                   (int)IPMSignalParameter.CSS, 
                                   null)
               };
      Add(signalTypeCommand);

      var signalLevelCommand = new ImcCommand
               {
                 IgnoreStatus = false,
                 ExpectedStatus = _SignalLevel,
                 Parameters = new ImcCommandParameters(
                                   RemImcCommandCode.SetSignalLevel,
                                   _SignalLevel,
                                   null)
               };
      Add(signalLevelCommand);

      // Maps the level onto steps from 0 (loudest) upward. pb is 400 - 900 = -500 and px is
      // -500/3, about -166.67. For example, 900 gives 0, 650 gives floor(-250/-166.67) =
      // floor(1.5) = 1, and 500 gives floor(2.4) = 2.
      var loudestDbLevel = (double)MeasurementSequenceFactory.LOUDEST_DB_LEVEL;

      var pb = MeasurementSequenceFactory.SOFTEST_DB_LEVEL - loudestDbLevel;
      var pm = 3;
      var px = pb / pm;
      var dbLevel = (int)Math.Floor((_SignalLevel - loudestDbLevel) / px);

      // IgnoreStatus keeps its default of false, so the start is also gated on a ready status.
      var startMeasureCommand = new ImcCommand
        {
          ExpectedStatus = 1,
          Parameters = ImcCommandParameters.StartMeasurement(dbLevel)
        };

      Add(startMeasureCommand);
    }
  }
}
