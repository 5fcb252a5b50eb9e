/*
 * Wraps a Sound for WPF data binding. It exposes dimension values looked up through the shared
 * MultiMedia instance, a recommendation flag checked against the session's left and right active
 * products, and a waveform outline read from the .par file beside the sound file. Points is built
 * on its first read and then cached. UpdatePoints clears that cache and raises a change so
 * bindings read it again, and Refresh does the same for IsRecommended. FitToWidth and FitToHeight
 * should be set before Points is read, because GetPoints scales by them.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.MultiMediaSounds;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Adds UI functionality to the Sound base class. This wrapper inherits Sound.
    /// </summary>
    public class MediaWrapper : Sound, INotifyPropertyChanged
    {
        private PointCollection _Points;

        public bool IsRecommended
        {
            get
            {
                // True when the current program environment of either the left or the right
                // product appears in Environments.
                return EnvironmentMatches(Session.Instance.ActiveProductLeft) || EnvironmentMatches(Session.Instance.ActiveProductRight);
            }
        }

        public SoundDimensionValue Intensity
        {
            get
            {
                return GetValue(SoundDimensionEnum.SoundIntensity);
            }
        }

        public SoundDimensionValue Frequency
        {
            get
            {
                return GetValue(SoundDimensionEnum.SoundFrequency);
            }
        }

        public SoundDimensionValue Category
        {
            get
            {
                return GetValue(SoundDimensionEnum.SoundCategory);
            }
        }

        public PointCollection Points
        {
            get
            {
                // GetPoints returns null when there is no .par file, so the cache stays null and
                // the file is checked again on every read until it exists.
                if (this._Points == null)
                {
                    this._Points = this.GetPoints();
                }
                return this._Points;
            }
        }

        /// <summary>
        /// Return path to the equivalent .par file for a given .wav file.
        /// </summary>
        public string ParFile
        {
            get
            {
                // Swaps the text after the last dot for "par", e.g. "sounds/rain.wav" gives
                // "sounds/rain.par".
                return base.FilePath.Substring(0, base.FilePath.LastIndexOf('.')) + ".par";
            }
        }
        public int Length { get; set; }

        public double FitToHeight { get; set; }
        public double FitToWidth { get; set; }

        public MediaWrapper()
        {
        }

        public MediaWrapper(Sound sound) : this()
        {
            // Uses reflection to copy the value of each public instance property of the source's
            // runtime type onto this wrapper, so the wrapper starts with the sound's data.
            foreach (PropertyInfo property in sound.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                property.SetValue(this, property.GetValue(sound, null), null);
            }
        }

        public void Refresh()
        {
            // Only IsRecommended is raised, because it depends on session state that can change
            // without this object changing.
            NotifyChange("IsRecommended");
        }

        private bool EnvironmentMatches(ActiveProduct product)
        {
            // A missing link anywhere in the product, program or environment chain counts as no
            // match.
            if (product == null || product.CurrentProgram == null || product.CurrentProgram.Environment == null)
                return false;

            if (base.Environments != null)
            {
                // The outer lambda ignores e, so this is true whenever Environments is non-empty
                // and contains the environment's string form.
                return base.Environments.Exists(e => this.Environments.Exists(j => j == product.CurrentProgram.Environment.ToString() ));
            }
            return false;
        }

        /// <summary>
        /// Return set of points in a list of Point objects. These points form the visual representation
        /// of the wav file; it's modulating sinus curve (positive and negative) is derived from this set.
        /// </summary>
        private PointCollection GetPoints()
        {
            PointCollection points = new PointCollection();

            // A missing file gives null, not an empty collection.
            if (!File.Exists(this.ParFile))
            {
                return null;
            }

            using (StreamReader parFile = new StreamReader(ParFile))
            {
                List<double> list = new List<double>();
                while (!parFile.EndOfStream)
                {
                    // Each line must hold one number in invariant format, with a dot as the
                    // decimal sign. A line that fails to parse throws out of this method.
                    list.Add(double.Parse(parFile.ReadLine(), CultureInfo.InvariantCulture));
                }
                for (int x = 0; x < this.FitToWidth; x++)
                {
                    try
                    {
                        // Maps column x onto 1000 sample slots, truncated. With FitToWidth 500,
                        // x=3 reads index 6. If the file has fewer lines than the index, the
                        // exception is handled below and that column is skipped.
                        double y = list[(int)((x) * 1000 / FitToWidth)] * FitToHeight;
                        // WPF y grows downward, so the two points mirror the amplitude above and
                        // below the vertical centre.
                        points.Add(new Point(x, FitToHeight / 2 - y));
                        points.Add(new Point(x, FitToHeight / 2 + y));
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                }
                parFile.Close();
            }
            return points;
        }

        public SoundDimensionValue GetValue(SoundDimensionEnum sd)
        {
            SoundDimensionValue sdValue = null;
            try
            {
                SoundDimension dimension = MultiMedia.MultiMediaInstance.GetDimensionById(sd);
                // Dimensions and DimensionValues are parallel lists: the value id for sd sits at
                // the same position as sd.
                var sdIndex = base.Dimensions.IndexOf(sd);
                if (sdIndex >= 0)
                {
                    SoundDimensionValueEnum dimensionValueId = (SoundDimensionValueEnum)base.DimensionValues[sdIndex];
                    sdValue = dimension.GetDimensionValueById(dimensionValueId);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            // Null when the sound lacks this dimension or a lookup throws.
            return sdValue;
        }

        public void UpdatePoints()
        {
            // Dropping the cache makes the next read of Points rebuild it with the current file
            // and fit sizes.
            _Points = null;
            NotifyChange("Points");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
