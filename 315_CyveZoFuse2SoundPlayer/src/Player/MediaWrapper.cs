/*
 * Wraps a Sound for display in the player. The constructor copies every public instance property
 * of a given sound onto itself by reflection. It then works out whether the sound is recommended
 * for the environments of the programs currently active on either ear. Dimension properties
 * resolve each stored dimension option through the MultiMedia catalogue, and Points lazily builds
 * an amplitude outline from a .par file beside the sound file. Refresh and UpdatePoints recompute
 * or drop cached state and raise PropertyChanged so bindings re-read it; FitToWidth and
 * FitToHeight should be set before Points is first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.MultiMedia.Interfaces.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.SoundPlayer.Player
{
#pragma warning disable RA1004
    public class MediaWrapper : Sound, INotifyPropertyChanged
#pragma warning restore RA1004
    {
        #region members

        // ReSharper disable once InconsistentNaming
#pragma warning disable RA1004
        public bool IsRecommended { get; private set; }

        /// <summary>
        /// Each of these returns null when the sound has no such dimension or the lookup fails; see
        /// GetValue.
        /// </summary>
        public ISoundDimensionValue Intensity => GetValue(SoundDimensionModes.Intensity);

        public ISoundDimensionValue Frequency => GetValue(SoundDimensionModes.Frequency);

        public ISoundDimensionValue Category => GetValue(SoundDimensionModes.Category);

        // ReSharper disable once InconsistentNaming
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        // ReSharper disable once InconsistentNaming
        private readonly IFittingAPIProgramsHandler _ProgramHandler;

#pragma warning disable RA1008
        /// <summary>
        /// Cache for Points. It stays null until first read, after UpdatePoints, or when no .par
        /// file exists, so each such read retries GetPoints.
        /// </summary>
        private PointCollection _Points;
#pragma warning restore RA1008

        public PointCollection Points
        {
            get
            {
                if (_Points == null)
                    _Points = GetPoints();
                return _Points;
            }
        }
        /// <summary>
        /// Replaces the text after the last dot with par, so a path ending in tone.wav gives
        /// tone.par in the same folder.
        /// </summary>
        public string ParFile => FilePath.Substring(0,FilePath.LastIndexOf('.'))+ ".par";

        public int Length { get; set; }
        public double FitToHeight { get; set; }
        public double FitToWidth { get; set; }
        private Fuse3.MultiMedia.MultiMedia _Media;
#pragma warning restore RA1004

        #endregion

        #region constructors

        public MediaWrapper() : this(null, null, null, null)
        {
        }

        /// <summary>
        /// All four arguments may be null. The parameterless constructor passes nulls, which copies
        /// nothing and leaves IsRecommended false because no active product is found.
        /// </summary>
        public MediaWrapper(Sound sound, Fuse3.MultiMedia.MultiMedia media, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPIProgramsHandler programHandler)
        {
            _Media = media;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _ProgramHandler = programHandler;

            //Copy Attributes
            var p = sound?.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) ?? new System.Reflection.PropertyInfo[0];
            foreach (var prop in p)
            {
                // Properties come from the runtime type of sound. The handlers are assigned above
                // so that GetRecommended on the next line can use them.
                prop.SetValue(this, prop.GetValue(sound, null), null);
            }
            IsRecommended = GetRecommended();
        }

        #endregion
        /// <summary>
        /// IsRecommended is only computed in the constructor and here, so callers must invoke this
        /// when the active programs change.
        /// </summary>
        public void Refresh()
        {
            // Recomputes IsRecommended for the current active programs and raises the change.
            IsRecommended = GetRecommended();
            NotifyChange("IsRecommended");
        }

        // ReSharper disable once InconsistentNaming
        public ISoundDimensionValue GetValue(SoundDimensionModes sd)
        {
            ISoundDimensionValue val = null;
            try
            {
                // Dimensions and DimensionValues are parallel: the position of the mode in
                // Dimensions is the position of its stored option in DimensionValues. A null
                // Dimensions counts as not found.
                int index = Dimensions?.IndexOf(sd) ?? -1;
                if (index >= 0)
                {
                    var currentValue = (SoundDimensionOptions)DimensionValues[index];
                    ISoundDimension dimension = _Media?.GetDimensionById(sd);
                    // Any exception in this lookup is logged below, and the method returns null
                    // instead of throwing.
                    val = dimension.GetDimensionValueById(currentValue);
                }
            }
            catch(Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            return val;
        }

#pragma warning disable RA1004
        /// <summary>
        /// Clearing the cache and raising Points makes the next read rebuild the outline, for
        /// example after FitToWidth or FitToHeight change.
        /// </summary>
        public void UpdatePoints()
        {
            _Points = null;
            NotifyChange("Points");
        }
#pragma warning restore RA1004
        #region INotifyPropertyChanged Members

#pragma warning disable RA1004
        public event PropertyChangedEventHandler PropertyChanged;

#pragma warning disable RA1004
        protected void NotifyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
#pragma warning restore RA1004

        #endregion



        /// <summary>
        /// Checks if the soundfile is marked as environment and matches with at least one of the currenly active programs
        /// </summary>
        /// <param name="earSide"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        private bool EnvironmentMatches(EarSide earSide, ActiveProduct product)
        {
            bool ret = false;
            if (product != null)
            {
                if (earSide != EarSide.None || earSide != EarSide.Left)
                {
                    if (Environments!=null)
                    {
                        if (product.SupportedEnvironments != null)
                        {
                            // The current UI program for the side supplies an environment id,
                            // which is mapped to a name through the product's supported
                            // environments. A missing program or id yields a null name.
                            IUIProgram p = _ProgramHandler?.GetCurrentUIProgram(earSide);
                            string currentEnvName = product.SupportedEnvironments.Find(ev => ev.EnvironmentID == p?.EnvironmentId)?.EnvironmentName?.ToString();
                            //find an enviroment that matches the current enviroment (left or right)
                            if (Environments.Exists(env => currentEnvName == env))
                            {
                                ret = true;
                            }
                        }
                    }
                }
            }
            return ret;
        }



        /// <summary>
        /// checks if another program is allowing this enviroment
        /// </summary>
        /// <returns></returns>
        private bool GetRecommended()
        {
            // The right ear is checked first and the left only if the right does not match, so the
            // sound is recommended when either side's current environment name is in Environments.
            if (!EnvironmentMatches(EarSide.Right, _SessionPropertiesHandler?.RightActiveProduct as ActiveProduct))
                return EnvironmentMatches(EarSide.Left, _SessionPropertiesHandler?.LeftActiveProduct as ActiveProduct);
            return true;
        }

        private PointCollection GetPoints()
        {
            #region Loading Derived Points from PAR File and displaying sample amplitude image

            PointCollection samplePoints = new PointCollection();

            // Without a .par file this returns null, not an empty collection.
            if (!File.Exists(ParFile))
                return null;

            //Load PAR File and create amplitude
            using (StreamReader reader = new StreamReader(ParFile))
            {
                List<double> amplitudes = new List<double>();
                while (!reader.EndOfStream)
                {
                    // Each line holds one amplitude parsed with invariant culture, so a decimal
                    // point is expected regardless of locale. A line that fails to parse throws
                    // out of this method.
                    amplitudes.Add(double.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture));
                }


                for (int x = 0; x < FitToWidth; x++)
                {
                    try
                    {
                        // Column x reads amplitude index x*1000/FitToWidth, so the file is treated
                        // as 1000 samples spread across the width; with FitToWidth 200, x 50 reads
                        // index 250. An index past the list end throws, is logged, and that column
                        // is skipped.
                        double y = amplitudes[(int)((x * 1000) / FitToWidth)] * FitToHeight;
                        // Two points per column mirror the amplitude around the vertical centre:
                        // with FitToHeight 100 and amplitude 0.2, y is 20 and the points sit at 30
                        // and 70.
                        samplePoints.Add(new Point(x, FitToHeight / 2 - y));
                        samplePoints.Add(new Point(x, FitToHeight / 2 + y));

                    }
                    catch (Exception e)
                    {
                        CyveZoLogger.Instance.LogException(e);
                    }
                }

                reader.Close();
            }
            return samplePoints;
            #endregion
        }
    }
}
