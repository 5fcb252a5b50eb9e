/*
 * Wraps an ADLObservation together with its ear side and a side name, and derives two WPF
 * visibilities from it: whether the chart shows, and whether the side label shows.
 */
using System.Collections.Generic;
using System.Windows;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class WinADLObservation
    {
        /// <summary>
        /// Observation IDs for which the side label is collapsed; the constructor fills in four of
        /// them.
        /// </summary>
        readonly List<long> _ObservationWithoutEarside = new List<long>();

        public WinADLObservation(ADLObservation adlObservation, EarSide side, ObjectName onSide)
        {
            AdlObservation = adlObservation;
            Side = side;
            OnSide = onSide;
            _ObservationWithoutEarside.Add(1908);
            _ObservationWithoutEarside.Add(1909);
            _ObservationWithoutEarside.Add(1910);
            _ObservationWithoutEarside.Add(1911);
        }

        public EarSide Side { get; set; }
        public ObjectName OnSide { get; set; }
        public ADLObservation AdlObservation { get; set; }

        /// <summary>
        /// Shows the chart only when the observation has more than one parameter. Hidden keeps the
        /// chart's layout space, unlike Collapsed.
        /// </summary>
        public Visibility ChartVisibility
        {
            get
            {
                if (AdlObservation.lsADLParas.Count > 1)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public Visibility SideVisibility
        {
            get
            {
                // Collapsed removes the side element from layout for the listed IDs.
                // AdlObservation must be set before this is read.
                return _ObservationWithoutEarside.Contains(AdlObservation.ID) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
