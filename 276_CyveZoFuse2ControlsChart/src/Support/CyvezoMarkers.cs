/*
 * Supplies chart markers, built once from an application resource dictionary, and shape outlines
 * for a few marker types. Markers are parsed lazily on first lookup from the "MarkersCollection"
 * resource. Its optional "MarkersSize" entry sets a scale shared by every marker, and each
 * remaining entry becomes one marker stored under its key. Marker turns a curve type, direction
 * and masking mode into such a key. MarkerSegments hands out fixed line-segment outlines drawn
 * within a -1 to 1 box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using CyveZo.XPlatform.Curves;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
  /// <summary>
  ///   Controller class to handle all CyveZoMarker objects
  /// </summary>
  internal static class CyvezoMarkers
  {
    /// <summary>
    /// Built on first access. Maps a marker type to the line segments that outline it.
    /// </summary>
    private static Dictionary<MarkerType, List<Tuple<ScreenPoint, ScreenPoint>>> _MarkerTypeSegments;
    private static Dictionary<string, CyvezoMarker> _Markers;
    private const string MarkersCollection = "MarkersCollection";
    private const string MarkersSize = "MarkersSize";

    private static Dictionary<MarkerType, List<Tuple<ScreenPoint, ScreenPoint>>> MarkerTypeSegments
    {
      get
      {
        if (_MarkerTypeSegments == null)
        {
          _MarkerTypeSegments = new Dictionary<MarkerType, List<Tuple<ScreenPoint, ScreenPoint>>>();
          // Coordinates lie within -1 to 1 on both axes, so every outline is centred on the
          // origin.
          _MarkerTypeSegments[MarkerType.Cross] = new List<Tuple<ScreenPoint, ScreenPoint>>
                                                 {
                                                   new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(-1, -1), new ScreenPoint(1, 1)),
                                                   new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(-1, 1), new ScreenPoint(1, -1))
                                                 };

          // The triangle's corners lie on the unit circle, 120 degrees apart. Because screen Y
          // grows downward, the (0, -1) corner is at the top.
          double sqrt32 = Math.Sqrt(3) / 2;
          double half = .5;
          _MarkerTypeSegments[MarkerType.Triangle] = new List<Tuple<ScreenPoint, ScreenPoint>>
                                                     {
                                                       new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+0, -1), new ScreenPoint(+sqrt32, +half)),
                                                       new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+sqrt32, +half), new ScreenPoint(-sqrt32, +half)),
                                                       new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(-sqrt32, +half), new ScreenPoint(+0, -1))
                                                     };

          _MarkerTypeSegments[MarkerType.Diamond] = new List<Tuple<ScreenPoint, ScreenPoint>>
                                                    {
                                                      new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(-1, +0), new ScreenPoint(+0, -1)),
                                                      new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+0, -1), new ScreenPoint(+1, +0)),
                                                      new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+1, +0), new ScreenPoint(+0, +1)),
                                                      new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+0, +1), new ScreenPoint(-1, +0))
                                                    };

          _MarkerTypeSegments[MarkerType.Square] = new List<Tuple<ScreenPoint, ScreenPoint>>
                                                   {
                                                     new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(-1, -1), new ScreenPoint(-1, +1)),
                                                     new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(-1, +1), new ScreenPoint(+1, +1)),
                                                     new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+1, +1), new ScreenPoint(+1, -1)),
                                                     new Tuple<ScreenPoint, ScreenPoint>(new ScreenPoint(+1, -1), new ScreenPoint(-1, -1))
                                                   };
        }
        return _MarkerTypeSegments;
      }
    }

    private static Dictionary<string, CyvezoMarker> Markers
    {
      get
      {
        if (_Markers == null)
        {
          _Markers = new Dictionary<string, CyvezoMarker>();
          // Filling happens inside the first access, so every later lookup reuses the same
          // dictionary.
          InitializeFromResources();
        }
        return _Markers;
      }
    }

    private static void InitializeFromResources()
    {
      ListDictionary weirdList = Application.Current.Resources[MarkersCollection] as ListDictionary;

      const double defaultMarkerSize = 100;
      object markerSizeObj = weirdList[MarkersSize];
      double markerSize = defaultMarkerSize;
      if (markerSizeObj != null)
      {
        // The size entry is removed so the loop below does not turn it into a marker. This changes
        // the shared resource dictionary itself.
        weirdList.Remove(MarkersSize);
        // A size that is not a double keeps the default of 100, and values below 1 are raised to
        // 1.
        if (markerSizeObj is double)
        {
          markerSize = (double) markerSizeObj;
          if (markerSize < 1)
          {
            markerSize = 1;
          }
        }
      }
      // The default size of 100 gives a scale of 0.02, and a size of 50 gives 0.04.
      double scale = 2.0/markerSize;

      foreach (DictionaryEntry entry in weirdList)
      {
        CreateMarker(entry.Key.ToString(), entry.Value.ToString(), scale);
      }
    }

    private static void CreateMarker(string key, string geometry, double scale)
    {
      // A value written as geometry(fill), for example "Abc(Def)", is split at the first "(". Here
      // idx is 3, fill becomes "Def" (length 8 - 3 - 2, which drops the final character) and
      // geometry becomes "Abc". A "(" at position 0, or no "(" at all, leaves fill null.
      int idx = geometry.IndexOf("(");
      string fill = null;
      if (idx > 0)
      {
        fill = geometry.Substring(idx + 1, geometry.Length - idx - 2);
        geometry = geometry.Substring(0, idx);
      }
      _Markers[key] = new CyvezoMarker(geometry, fill, scale);
    }

    internal static CyvezoMarker Marker(AudiogramCurveType curveType, Direction direction, MaskingMode mode)
    {
      string directionKey = string.Empty;
      // For these comfort-level types the direction is left out of the key and the masking modes
      // are folded: MaskedAndNoResponse becomes NoResponse, and Masked becomes None.
      if ((curveType == AudiogramCurveType.UCL) || (curveType == AudiogramCurveType.UCL) ||
          (curveType == AudiogramCurveType.UCL_insitu))
      {
        if (mode == MaskingMode.MaskedAndNoResponse)
        {
          mode = MaskingMode.NoResponse;
        }
        else if (mode == MaskingMode.Masked)
        {
          mode = MaskingMode.None;
        }
      }
      else
      {
        directionKey = direction.ToString();
      }

      // The key is the curve type, mode and direction joined with no separators. For example,
      // BoneConduction, None and Right give "BoneConductionNoneRight".
      string key = string.Format("{0}{1}{2}", curveType.ToString(), mode.ToString(), directionKey);
      CyvezoMarker marker;
      // An unknown key yields null rather than an exception, so callers have to allow for a
      // missing marker.
      if (!Markers.TryGetValue(key, out marker))
      {
        marker = null;
      }
      return marker;
    }

    internal static List<Tuple<ScreenPoint, ScreenPoint>> MarkerSegments(MarkerType markerType)
    {
      List<Tuple<ScreenPoint, ScreenPoint>> segments;
      // Only Cross, Triangle, Diamond and Square have outlines; any other type returns null.
      if (!MarkerTypeSegments.TryGetValue(markerType, out segments))
      {
        segments = null;
      }

      return segments;
    }
  }
}
