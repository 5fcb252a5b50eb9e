/*
 * Supplies audiogram data to the counseling screens from three sources: sample audiograms read
 * through a CounselingXMLReader, the patient's per-ear audiograms and creation dates taken from
 * the fitting session handler, and flat zero-dB curves built over a fixed frequency list. No
 * audiogram data is cached here. Each call reads the injected services again, so results reflect
 * the session at the moment of the call.
 */
using System;
using System.Collections.ObjectModel;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Counseling.Models
{
  public class AudiogramsStorage
  {
    #region members
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private IStringServiceManager _StringService;
    private ICyveZoLogger _Logger;
    private IConfigMan _ConfigMan;

    /// <summary>
    /// Frequencies in Hz, in ascending order, used as the x positions of the points GetZeroCurve
    /// creates; ten entries give a ten-point curve.
    /// </summary>
    private short[] _Frequencies = { 125, 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

    #endregion

    #region constructor    

    public AudiogramsStorage(IStringServiceManager stringService, ICyveZoLogger logger, IConfigMan configMan, IFittingAPISessionPropertiesHandler sessionHandler)
    {
      _StringService = stringService;
      _Logger = logger;
      _ConfigMan = configMan;
      _SessionHandler = sessionHandler;
    }
    #endregion

    #region public
    public ObservableCollection<SampleAudiogram> GetSampleAudiograms()
    {
      var sampledAudiograms = new ObservableCollection<SampleAudiogram>();

      // A new reader is built on every call, so the samples are read again each time rather than
      // kept.
      var counselingXMLReader = new CounselingXMLReader(_StringService, _Logger, _ConfigMan);
      var sampleAudiograms = counselingXMLReader.GetSamples();
      foreach (var sampleAudiogram in sampleAudiograms)
      {
        sampledAudiograms.Add(sampleAudiogram);
      }

      _Logger.Log("Sample Audiograms are loaded.", Category.Info);
      return sampledAudiograms;
    }


    public IAudiogram GetPatientAudiogram(EarSide side)
    {
      // Any side other than Right, not only Left, yields the left audiogram.
      return side == EarSide.Right ? _SessionHandler.RightAudiogram : _SessionHandler.LeftAudiogram;
    }


    public DateTimeOffset? GetAudiogramCreationDate(EarSide side)
    {
      DateTimeOffset? date = null;

      if (side == (EarSide.Right))
      {
        // The host audiogram's date takes precedence and the session audiogram's date is the
        // fallback; when both are missing, or the side is neither Right nor Left, null is
        // returned.
        date = _SessionHandler.HostRightAudiogram?.CreationDate ?? _SessionHandler.RightAudiogram?.CreationDate;
      }

      if (side == (EarSide.Left))
      {
        date = _SessionHandler.HostLeftAudiogram?.CreationDate ?? _SessionHandler.LeftAudiogram?.CreationDate;
      }

      return date;
    }

    /// <summary>
    /// Get a curve with 0 db for giver curvetype.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public AudiogramCurve GetZeroCurve(AudiogramCurveType type)
    {
      var curve = new AudiogramCurve();
      curve.Type = type;
      for (int i = 0; i < _Frequencies.Length; i++)
      {
        curve.AddPoint(new AudiogramPoint(_Frequencies[i], 0.0));
      }

      return curve;
    }

    #endregion
  }
}
