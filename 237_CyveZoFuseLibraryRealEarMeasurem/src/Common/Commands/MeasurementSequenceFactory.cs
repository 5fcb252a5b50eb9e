/*
 * Holds the ear side and the signal level, which is in tenths of dB between 400 and 900. It turns
 * a MeasurementMode into a new command sequence built from those values. The constructor throws on
 * invalid values, while the Side and SignalLevel setters ignore them. Each call to
 * GetMeasurementSequence builds a fresh sequence.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using System;

  using CyveZo.Fuse.Common;
  using PublicApi.Enums;

  internal class MeasurementSequenceFactory
  {
    /// <summary>
    /// 650 means 65 dB and lies inside the allowed range of 400 to 900.
    /// </summary>
    internal const int DEFAULT_SIGNAL_LEVEL = 650;

    public const int SOFTEST_DB_LEVEL = 400;
    public const int LOUDEST_DB_LEVEL = 900;

    private EarSide _Side;
    private int _SignalLevel;

    internal EarSide Side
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

    internal int SignalLevel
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
    
    /// <summary>
    /// Defaults to the left ear at DEFAULT_SIGNAL_LEVEL.
    /// </summary>
    internal MeasurementSequenceFactory() : this(EarSide.LEFT_EAR)
    {
    }

    internal MeasurementSequenceFactory(EarSide side, int signalLevel = DEFAULT_SIGNAL_LEVEL)
    {
      if (!SetEarSide(side))
      {
        throw new ArgumentException("Ear side must be left or right for FreeFit measurements.", "side");
      }

      if (!SetSignalLevel(signalLevel))
      {
        throw new ArgumentException("signalLevel must be between 400-900 (40-90Db) for FreeFit measurements.", "signalLevel");
      }
    }

    /// <summary>
    /// Sweep ignores side and level. Fourier maps to the unaided sequence and Insertion to the
    /// aided one. Any other mode, such as None, gets an empty sequence, and its ExecuteAll returns
    /// SuccessOrReady without sending anything.
    /// </summary>
    internal virtual RemCommandSequence GetMeasurementSequence(MeasurementMode mode)
    {
      switch (mode)
      {
        case MeasurementMode.Sweep:
          return new SweepCommandSequence();
        case MeasurementMode.Fourier:
          return new UnaidedCommandSequence(_Side, _SignalLevel);
        case MeasurementMode.Insertion:
          return new InsertionCommandSequence(_Side, _SignalLevel);
        default:
          return new RemCommandSequence();
      }
    }

    /// <summary>
    /// Returns a flag so the constructor can throw on NO_EARS while the property setter drops it
    /// without error.
    /// </summary>
    private bool SetEarSide(EarSide target)
    {
      if (target != EarSide.NO_EARS)
      {
        _Side = target;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Inclusive bounds. For example, 400 and 900 are accepted and 399 is refused.
    /// </summary>
    private bool SetSignalLevel(int value)
    {
      if (value >= SOFTEST_DB_LEVEL && value <= LOUDEST_DB_LEVEL)
      {
        _SignalLevel = value;
        return true;
      }

      return false;
    }
  }
}
