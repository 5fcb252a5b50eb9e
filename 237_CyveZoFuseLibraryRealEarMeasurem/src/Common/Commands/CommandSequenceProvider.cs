/*
 * Gives out the command sequences for a real-ear session and keeps ear side and signal level in
 * step with a MeasurementSequenceFactory. The provider copies the factory's values when it is
 * built. Later valid assignments update both copies, while invalid ones are dropped without error.
 * Measurement sequences come from the factory, while the init and terminate sequences are built
 * here.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using CyveZo.Fuse.Common;
  using CyveZo.Fuse.Common.Validation;

  using PublicApi.Enums;

  internal class CommandSequenceProvider : ICommandSequenceProvider
  {
    private readonly MeasurementSequenceFactory _MeasurementFactory;

    private EarSide _Side;
    private int _SignalLevel;

    private readonly ArgumentValidator _Validator = new ArgumentValidator();

    internal CommandSequenceProvider(MeasurementSequenceFactory measurementFactory)
    {
      _Validator.VerifyNonNull(measurementFactory);
      _MeasurementFactory = measurementFactory;
      // Copied so the getters match the factory's state before any setter is used.
      _Side = _MeasurementFactory.Side;
      _SignalLevel = _MeasurementFactory.SignalLevel;
    }

    public EarSide Side
    {
      get
      {
        return _Side;
      }
      set
      {
        SetEarSide(value);
      }
    }

    public int SignalLevel
    {
      get
      {
        return _SignalLevel;
      }
      set
      {
        SetSignalLevel(value);
      }
    }
    
    public RemCommandSequence GetInitializationSequence()
    {
      return new InitializeCommandSequence();
    }

    public RemCommandSequence GetTerminateSequence()
    {
      var sequence = new RemCommandSequence();

      // IgnoreStatus makes the stop command go out whatever the device reports, so termination is
      // not blocked by a busy or faulted status.
      sequence.Add(new ImcCommand { IgnoreStatus = true, Parameters = ImcCommandParameters.StopMeasurement });
      return sequence;
    }

    public RemCommandSequence GetMeasurementSequence(MeasurementMode mode)
    {
      return _MeasurementFactory.GetMeasurementSequence(mode);
    }

    private void SetEarSide(EarSide value)
    {
      // NO_EARS and any other value are ignored, and both the provider and the factory keep their
      // previous side.
      if (value == EarSide.LEFT_EAR || value == EarSide.RIGHT_EAR || value == EarSide.BOTH_EARS)
      {
        _Side = value;
        _MeasurementFactory.Side = value;
      }
    }

    private void SetSignalLevel(int value)
    {
      // The range is inclusive, from 400 to 900. For example, 650 updates both copies, while 950
      // or 300 leaves both unchanged.
      if (value >= MeasurementSequenceFactory.SOFTEST_DB_LEVEL && value <= MeasurementSequenceFactory.LOUDEST_DB_LEVEL)
      {
        _SignalLevel = value;
        _MeasurementFactory.SignalLevel = value;
      }
    }
  }
}
