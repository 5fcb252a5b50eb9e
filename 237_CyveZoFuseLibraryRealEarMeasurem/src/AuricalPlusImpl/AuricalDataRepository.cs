/*
 * Keeps one MeasurementData entry per MeasurementMode in memory and loads or saves sweep data
 * through an ICalibrationDao. Every mode starts with a Null placeholder. GetData reloads an entry
 * through GetStoredData only while that entry is still a null object. UpdateData replaces an
 * entry, and the key comes from MeasurementFactory. Persist writes only the sweep raw data,
 * together with the sweep parameters, the instrument and a fixed index when the plain save does
 * not succeed.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
  using CyveZo.Fuse.Common.Validation;

  using Common;
  using PublicApi.Enums;
  using PublicApi.DataTransfer;
  using System.Collections.Generic;

  /// <summary>
  /// This class handles measurement data repository responsibility for the AURICAL PLUS instrument.
  /// </summary>
  internal class AuricalDataRepository : ICalibrationDataRepository
  {
    private readonly ICalibrationDao _FileDao;
    /// <summary>
    /// Passed as the last argument of SaveAll in Persist.
    /// </summary>
    private const int _UniqueIndex = 1;

    private readonly ArgumentValidator _Validator = new ArgumentValidator();

    /// <summary>
    /// The default sweep range of 100 to 10000 stays in use until a non-null value is assigned
    /// through Parameters.
    /// </summary>
    private SweepParameters _Parameters = new SweepParameters()
    {
      StartFrequency = 100,
      StopFrequency = 10000
    };
    private HearingInstrument _Instrument = BuildDefaultHearingInstrument();

    /// <summary>
    /// Insertion uses the same FourierData placeholder type as Fourier, and None gets a sweep
    /// placeholder.
    /// </summary>
    private readonly Dictionary<MeasurementMode, MeasurementData> _Data = new Dictionary<MeasurementMode, MeasurementData>
                                      {
                                        { MeasurementMode.Sweep, SweepData.Null },
                                        { MeasurementMode.Fourier, FourierData.Null },
                                        { MeasurementMode.Insertion, FourierData.Null },
                                        { MeasurementMode.None, SweepData.Null }
                                      };

    internal AuricalDataRepository(ICalibrationDao fileDao)
    {
      _Validator.VerifyNonNull(fileDao);

      _FileDao = fileDao;

    }

    public SweepParameters Parameters
    {
      get
      {
        return _Parameters;
      }
      set
      {
        // Assigning null keeps the previous parameters, so this setter never makes _Parameters
        // null.
        _Parameters = value ?? _Parameters;
      }
    }

    public HearingInstrument Instrument
    {
      get { return _Instrument; }
      set { _Instrument = value; }
    }

    public MeasurementData GetStoredData(MeasurementMode mode)
    {
      VerifyOrThrow();

      // Fourier and Insertion are never read from the dao. Their entries are replaced with new
      // FourierData holding empty Measurement objects each time this runs.
      if (mode == MeasurementMode.Fourier || mode == MeasurementMode.Insertion)
      {
        _Data[mode] = new FourierData
                      {
                        Raw = new Measurement(),
                        Smooth = new Measurement()
                      };
      }
      else if (mode == MeasurementMode.Sweep)
      {
        // A null result from the dao keeps the previous Raw measurement instead of clearing it.
        _Data[mode].Raw = _FileDao.GetMeasurement() ?? _Data[mode].Raw;
      }

      // The entry's null flag follows its raw measurement, so GetData keeps calling back here for
      // as long as Raw reports a null object.
      _Data[mode].IsNullObject = _Data[mode].Raw.IsNullObject;

      return _Data[mode];
    }

    public MeasurementData GetData(MeasurementMode mode)
    {
      VerifyOrThrow();

      // Nothing is reloaded once an entry holds real data. For example, a sweep set through
      // UpdateData is returned as it is.
      if (_Data[mode].IsNullObject)
      {
        GetStoredData(mode);
      }

      return _Data[mode];
    }

    public void UpdateData(MeasurementData data)
    {
      _Validator.VerifyNonNull(data, "Cannot pass null data object to update data.");

      var factory = new MeasurementFactory();
      // The caller passes no mode. The dictionary slot is chosen by MeasurementFactory.GetMode
      // from the data itself, and any existing entry for that mode is overwritten.
      var mode = factory.GetMode(data);

      _Data[mode] = data;
    }

    public void Persist()
    {
      VerifyOrThrow();

      // SaveAll is the fallback used only when SaveMeasurement returns false.
      if (!_FileDao.SaveMeasurement(_Data[MeasurementMode.Sweep].Raw))
      {
        _FileDao.SaveAll(_Data[MeasurementMode.Sweep].Raw, _Parameters, _Instrument, _UniqueIndex);
      }
    }

    /// <summary>
    /// The fixed instrument used until Instrument is assigned.
    /// </summary>
    private static HearingInstrument BuildDefaultHearingInstrument()
    {
      var coupler = new Coupler(CyveZo.Fuse.Common.IntegerBool.False, 2);
      var battery = new Battery(3, 1300, 6000);

      return new HearingInstrument(coupler, battery, 2, 3, 12);
    }

    /// <summary>
    /// Checks the three fields through ArgumentValidator before GetStoredData, GetData and Persist
    /// touch them.
    /// </summary>
    private void VerifyOrThrow()
    {
      _Validator.VerifyNonNull(_Data, "Data object cannot be null in AuricalDataRepository.");
      _Validator.VerifyNonNull(_FileDao, "File dao cannot be null in AuricalDataRepository");
      _Validator.VerifyNonNull(_Parameters, "Measurement parameters cannot be null in AuricalDataRepository");
    }
  }
}
