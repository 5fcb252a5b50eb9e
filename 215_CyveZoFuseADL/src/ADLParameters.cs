using System;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.ADL
{
    /// <summary>
    /// Collection of ADLParameter accessible by its ID or/and external reference ID
    /// </summary>
    public class ADLParameters : ObservableDictionary<string, ADLParameter>, IDisposable
    {
        /// <summary>
        /// Create a local copy (shallow) of the ADLParameters object
        /// </summary>
        /// <param name="outParams">outto be copied into</param>
        public void Clone(ADLParameters outParams)
        {
            // The target is emptied first; each item is cloned and stored under the clone's ID, so
            // duplicate IDs throw on Add.
            outParams.Clear();
			foreach (var item in Values)
			{
				var clone = item.Clone();
				outParams.Add(clone.ID, clone);
			}
		}

        #region IDisposable Members

        /// <summary>
        /// Perform Garbage collection to remove instances of Layouts and ADLParamter
        /// </summary>
		public void Dispose()
        {
            // Each parameter is disposed before the dictionary is cleared, so the instances must
            // not be used afterwards.
            foreach (ADLParameter adlParms in this.Values)
            {
                adlParms.Dispose();
            }
            Clear();
        }

        #endregion
    }

    /// <summary>
    /// Class containing an single parameter of ADLParameters to prepare data to generate ADL Report Custom Screen
    /// </summary>    
    public class ADLParameter : Feature, IDisposable
    {
        private int _YMin;
        private int _YMax;
        private ClassifierHandleTypes _Classifiers;
        /// <summary>
        /// Constructor of ADLParamter
        /// </summary>
        public ADLParameter()
        {
            ADLDataPoints = new ADLDataPoints();
            // Defaults give a 0 to 100 range in 4 ticks, which fixes the 25-unit step UpdateYRange
            // keeps when it widens the range.
            this.YMin = 0;
            this.YMax = 100;
            this.YTicks = 4;
        }

        /// <summary>
        /// Gets or sets the ADLDataPoints
        /// </summary>
        public ADLDataPoints ADLDataPoints 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets X Label of ADLParamter
        /// </summary>
		public ObjectName XLabel 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets Y Label of ADLParamter
        /// </summary>
        public ObjectName YLabel 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the YTicks value of ADLParamter
        /// </summary>
        public int YTicks 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets flag to indicate if the ADL parameter is per Preset
        /// </summary>
        public bool IsPerPreset 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets ratatoskIntervalsID
        /// </summary>
		public string RatatoskIntervalsID 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Gets or sets YMin value
        /// </summary>
        public int YMin 
        {
            get
            {
                return _YMin;
            }
            set
            {
                _YMin = value;
                NotifyChange("YMin");
            }
        }

        /// <summary>
        /// Gets or sets YMax value
        /// </summary>
        public int YMax
        {
            get
            {
                return _YMax;
            }
            set
            {
                _YMax = value;
                NotifyChange("YMax");
            }
        }

        public ClassifierHandleTypes ClassifierHandleType
        {
            get
            {
                return _Classifiers;
            }
            set
            {
                _Classifiers = value;
            }
        }
        /// <summary>
        /// True only for the per-preset use time, volume level and switch count IDs.
        /// </summary>
        public bool HasProgramRelatedID
        {
            get
            {
                switch (ID) 
                {
                    case "ADLUseTimePerPreset":
                    case "ADLMeanVolumeControlLevelPerPreset": 
                    case "ADLNumberOfPresetSwitchesPerPreset":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool HasValidADLParameterID
        {
            get
            {
                switch (ID) 
                {
                    case "ADLHistogramOnClassifiedEnvironmentP1":
                    case "ADLHistogramOnClassifiedEnvironmentP2":
                    case "ADLHistogramOnClassifiedEnvironmentP3":
                    case "ADLHistogramOnClassifiedEnvironmentP4":
                    case "ADLHistogramOnTime":
                    case "ADLNumberOfDeviceBoots":
                    case "ADLNumberOfPresetSwitches":
                    case "ADLNumberOfPresetSwitchesPerPreset":
                    case "ADLTotalUseTime":
                    case "ADLUseTimePerPreset":
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// These IDs are the ones ADLClassifierConverters merges into five classes.
        /// </summary>
        public bool HasClassifierHandlesAffectedID
        {
            get
            {
                switch (ID) 
                {
                    case "ADLHistogramOnClassifiedEnvironmentP1":
                    case "ADLHistogramOnClassifiedEnvironmentP2":
                    case "ADLHistogramOnClassifiedEnvironmentP3":
                    case "ADLHistogramOnClassifiedEnvironmentP4":
                    case "ADLMeanVolumeControlLevelPerEnvironmentPreset1":
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Widens YMin and YMax only when a point falls outside them; a range that already fits is
        /// left alone.
        /// </summary>
        public void UpdateYRange()
        {
            int maxY = 0;
            int minY = 0;
            foreach (ADLDataPoint dataPoint in ADLDataPoints)
            {
                // Because of the else, a value above maxY is never checked against minY; both
                // start at 0, so 0 always lies within the found range.
                if (dataPoint.YValue > maxY)
                {
                    maxY = dataPoint.YValue;
                }
                else if (dataPoint.YValue < minY)
                {
                    minY = dataPoint.YValue;
                }
            }
            if (maxY > YMax || minY < YMin)
            {
                if (maxY < YMax)
                    maxY = YMax;
                if (minY > YMin)
                    minY = YMin;
                // YTicks of zero, or a range smaller than YTicks, gives a zero divisor and throws
                // DivideByZeroException.
                int majorYIncrement = (YMax - YMin) / YTicks;
                // Rounds the span up to a whole number of ticks times the step. With 0..100, 4
                // ticks and a maximum of 130: step 25, 130/4/25 = 1, (1+1)*25*4 = 200.
                maxY = ((maxY - minY) / YTicks / majorYIncrement + 1) * majorYIncrement * YTicks;
                // When values span zero, the axis is made symmetric: a maximum of 200 gives a
                // minimum of -200.
                if(maxY > 0 && minY < 0)
                    minY = maxY * -1;
                YMax = maxY;
                YMin = minY;
            }
        }

        /// <summary>
        /// Returns a copy (shallow) of the parameter
        /// </summary>
        /// <returns></returns>
        public ADLParameter Clone()
        {
			// Support.Utils.CloneInstance makes the copy; Dispose on a clone clears its
			// ADLDataPoints list.
			return Support.Utils.CloneInstance(this) as ADLParameter;
        }

        #region IDisposable Members

        /// <summary>
        /// Perform Garbage collection to remove instances of Layouts and ADLParamter, Also calls its base dispose method
        /// </summary>
        public new void Dispose()
        {
            // ADLDataPoints is null afterwards, so methods reading the points fail on a disposed
            // parameter.
            if (ADLDataPoints != null)
            {
                ADLDataPoints.Clear();
                ADLDataPoints = null;
            }
            base.Dispose();
        }

        #endregion
    }
}
