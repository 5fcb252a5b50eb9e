/*
 * An immutable value that describes one IMC call: a command code, an integer parameter and a
 * buffer object. The static members are the preset calls that the command sequences are built
 * from. Each preset creates a new value on every read, and every preset passes a null buffer.
 * ImcCommand reads Code, CommandParameter and CommandBuffer to make the actual IMCCmd call.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using PublicApi.Enums;

  internal struct ImcCommandParameters
  {
    private readonly RemImcCommandCode _Code;
    private readonly int _CommandParameter;
    private readonly object _CommandBuffer;

    internal static ImcCommandParameters SetProtocol
    {
      get
      {
        // Selects the Isa protocol. InitializeCommandSequence sends it first.
        return new ImcCommandParameters(RemImcCommandCode.SetProtocolNumber, (int) RemProtocolNumber.Isa, null);
      }
    }

    internal static ImcCommandParameters StopMeasurement
    {
      get
      {
        // Used by the terminate sequence, with the XMC measurement value as its parameter.
        return new ImcCommandParameters(RemImcCommandCode.StopMeasurement, (int)RemMeasurementXMC.XMC, null);
      }
    }

    internal static ImcCommandParameters SetMeasurementToUnaidedLeft
    {
      get
      {
        // All six side and aided presets share the SetMeasurement code and differ only in the
        // parameter value.
        return new ImcCommandParameters(RemImcCommandCode.SetMeasurement, (int) RemMeasurementParameter.UnaidedLeft, null);
      }
    }

    internal static ImcCommandParameters SetMeasurementToUnaidedRight
    {
      get
      {
        return new ImcCommandParameters(RemImcCommandCode.SetMeasurement, (int) RemMeasurementParameter.UnaidedRight, null);
      }
    }

    internal static ImcCommandParameters SetMeasurementToAidedLeft
    {
      get
      {
        return new ImcCommandParameters(RemImcCommandCode.SetMeasurement, (int) RemMeasurementParameter.AidedLeft, null);
      }
    }

    internal static ImcCommandParameters SetMeasurementToAidedRight
    {
      get
      {
        return new ImcCommandParameters(RemImcCommandCode.SetMeasurement, (int)RemMeasurementParameter.AidedRight, null);
      }
    }

    /// <summary>
    /// The only preset that takes an argument. InsertionCommandSequence passes its computed level
    /// step here.
    /// </summary>
    internal static ImcCommandParameters StartMeasurement(int dbLevel)
    {
      return new ImcCommandParameters(RemImcCommandCode.StartMeasurement, dbLevel, null);
    }

    internal static ImcCommandParameters StartCalibration
    {
      get
      {
        // SweepCommandSequence uses this as its single command.
        return new ImcCommandParameters(RemImcCommandCode.StartCalibration, (int) RemMeasurementSequence.CalibrateAndStart, null);
      }
    }

    internal static ImcCommandParameters ShowModule
    {
      get
      {
        // Sent by InitializeCommandSequence after the protocol is set.
        return new ImcCommandParameters(RemImcCommandCode.ShowModule, (int)RemMeasurementSequence.CalibrateSpeakerWithOutFileSave, null);
      }
    }

    internal static ImcCommandParameters StoreData
    {
      get
      {
        // Uses parameter 0 and no buffer.
        return new ImcCommandParameters(RemImcCommandCode.StoreData, 0, null);
      }
    }

    internal static ImcCommandParameters SetMeasurementToUnaidedBoth
    {
      get
      {
        return new ImcCommandParameters(RemImcCommandCode.SetMeasurement, (int) RemMeasurementParameter.UnaidedBinaural, null);
      }
    }

    internal static ImcCommandParameters SetMeasurementToAidedBoth
    {
      get
      {
        return new ImcCommandParameters(RemImcCommandCode.SetMeasurement, (int)RemMeasurementParameter.AidedBinaural, null);
      }
    }

    /// <summary>
    /// Exposed as int because IMCCmd takes the command code as an int.
    /// </summary>
    internal int Code { get { return (int) _Code; } }
    internal int CommandParameter { get { return _CommandParameter; } }
    internal object CommandBuffer { get { return _CommandBuffer; } }

    /// <summary>
    /// A default-constructed value, by contrast, has code 0, parameter 0 and a null buffer.
    /// </summary>
    internal ImcCommandParameters(RemImcCommandCode code, int commandParameter, object commandBuffer)
    {
      _Code = code;
      _CommandParameter = commandParameter;
      _CommandBuffer = commandBuffer;
    }
  }
}
