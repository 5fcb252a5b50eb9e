using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.ADL
{
    /// <summary>
    /// Observations are keyed and sorted by observation ID, so adding the same ID twice throws.
    /// </summary>
    public class ADLObservations : SortedList<long, ADLObservation>
    {
        public ADLObservations() : base() { }
    }

    /// <summary>
    /// Class containing an observation for an ADL report
    /// </summary>
    public class ADLObservation : IDisposable
    {
        private List<ADLParameter> _ADLParas = new List<ADLParameter>();


        /// <summary>
        /// Constuctor with an input of ObjectName string and a list of parameters
        /// </summary>
        /// <param name="objName">ObjectName string</param>
        /// <param name="lsParas">List of ADLParameter object</param>
        public ADLObservation(long id, ObjectName objName, List<ADLParameter> lsParas)
        {
            ID = id;
            Name = objName;
            // A null list leaves the empty list from the field initializer in place, so lsADLParas
            // is never null until Dispose.
            if (lsParas != null)
                lsADLParas = lsParas;
        }

        /// <summary>
        /// Constuctor with an input of ObjectName string
        /// </summary>
        /// <param name="objName">ObjectName string</param>
        public ADLObservation(long id, ObjectName objName) : this(id, objName, null) { }

        /// <summary>
        /// Constuctor with an input of stringservice manager instance
        /// </summary>
        /// <param name="stringMgr">Instance of StringServiceManager</param>
        public ADLObservation(long id, IStringServiceManager stringMgr) : this(id, stringMgr.GetString(id.ToString(System.Globalization.CultureInfo.InvariantCulture))) { }

        /// <summary>
        /// Constuctor with an input of stringservice manager instance
        /// </summary>
        /// <param name="stringMgr">Instance of StringServiceManager</param>
        /// <param name="lsParas">List of ADLParameter object</param>
        public ADLObservation(long id, IStringServiceManager stringMgr, List<ADLParameter> lsParas) : this(id, stringMgr.GetString(id.ToString(System.Globalization.CultureInfo.InvariantCulture)), lsParas) { }

        /// <summary>
        /// ObservationID
        /// </summary>	
        public long ID
        {
            get;
            set;
        }

        /// <summary>
        /// string for the observation constructed form the ObjectName object and stringservice manager
        /// </summary>	
        public ObjectName Name
        {
            get;
            set;
        }

        /// <summary>
        /// Show a flag if the observation is for a binaural or monaural device.
        /// </summary>	
        public bool IsBinaural
        {
            get;
            set;
        }

        /// <summary>
        /// list of ADLParameter object
        /// </summary>
        public List<ADLParameter> lsADLParas
        {
            get
            {
                return _ADLParas;
            }
            set
            {
                _ADLParas = value;
            }
        }
        /// <summary>
        /// Returns null when there are no parameters; otherwise one parameter whose points sum all
        /// parameters' points by name.
        /// </summary>
        public ADLParameter GetObservationParameter(IStringServiceManager stringMgr)
        {
            if (lsADLParas.Count > 0)
            {
                // The first parameter supplies labels and range settings for the result; only its
                // point list is replaced.
                ADLParameter outParameter = lsADLParas[0].Clone();
                if (outParameter != null)
                {
                    outParameter.ADLDataPoints.Clear();
                    List<ADLDataPoint> points = new List<ADLDataPoint>();
                    foreach (ADLParameter inParameter in lsADLParas)
                    {
                        ADLParameter tmpParameter = inParameter;
                        // Classifier-affected parameters are first merged to the five-class layout
                        // so their point names line up with the others.
                        if (inParameter.HasClassifierHandlesAffectedID)
                        {
                            tmpParameter = ADLClassifierConverters.ConvertADLParameterData(tmpParameter, stringMgr);
                        }     
                        foreach (ADLDataPoint point in tmpParameter.ADLDataPoints)
                        {
                            points.Add(point);
                        }
                    }
                    // Grouping is by display name, not ID, so points from different parameters
                    // with the same name add up into one bar.
                    var grouped = from point in points
                                  group point by point.Name.StringValue into grouping
                                  select grouping;
                    foreach (var grouping in grouped)
                    {
                        List<ADLDataPoint> results = grouping.ToList<ADLDataPoint>();
                        if (results.Count > 0)
                        {
                            // Color, size, ID and name come from the first point in each group; X
                            // and Y values are the group sums.
                            ADLDataPoint newPoint = new ADLDataPoint();
                            newPoint.Color = results[0].Color;
                            newPoint.Height = results[0].Height;
                            newPoint.Width = results[0].Width;
                            newPoint.ID = results[0].ID;
                            newPoint.Name = results[0].Name;
                            foreach (ADLDataPoint point in grouping)
                            {
                                newPoint.XValue += point.XValue;
                                newPoint.YValue += point.YValue;
                            }
                            outParameter.ADLDataPoints.Add(newPoint);
                        }
                    }
                    // Summed values can exceed the first parameter's range, so the Y range is
                    // widened to fit.
                    outParameter.UpdateYRange();
                }
                return outParameter;
            }
            return null;
        }
        /// <summary>
        /// Perform Garbage collection to remove instances of Layouts and ADLParamter
        /// </summary>
        public void Dispose()
        {
            // After Dispose the list is null, so GetObservationParameter must not be called again.
            if (lsADLParas != null)
            {
                foreach (ADLParameter adlParms in lsADLParas)
                {
                    adlParms.Dispose();
                }
                lsADLParas.Clear();
                lsADLParas = null;
            }
        }
    }
}
