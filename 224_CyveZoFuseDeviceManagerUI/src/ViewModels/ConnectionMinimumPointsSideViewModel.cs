/*
 * Chart view model for one ear side of the minimum-points connection step. It keeps the session
 * and side given to its constructor. Initialize, which has to be called separately, turns that
 * side's session audiogram into the SessionCurve series. The remaining dependency properties
 * control chart display and are not set here.
 */
using System;
using System.Windows;

using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ConnectionMinimumPointsSideViewModel 
        : ConnectionBaseViewModel
    {

        #region Dependency Properties

        /// <summary>
        /// Registered without metadata, so it starts at Visibility.Visible, the enum's default
        /// value.
        /// </summary>
        public static readonly DependencyProperty ChartCrosshairsVisibilityProperty =
            DependencyProperty.Register("ChartCrosshairsVisibility", typeof(Visibility), typeof(ConnectionMinimumPointsSideViewModel));

        public Visibility ChartCrosshairsVisibility
        {
            get { return (Visibility)GetValue(ChartCrosshairsVisibilityProperty); }
            set { SetValue(ChartCrosshairsVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to true, unlike IsChartNordic below, which starts at false.
        /// </summary>
        public static readonly DependencyProperty IsChartEnabledProperty =
            DependencyProperty.Register("IsChartEnabled", typeof(Boolean), typeof(ConnectionMinimumPointsSideViewModel), new PropertyMetadata(true));

        public Boolean IsChartEnabled
        {
            get { return (Boolean)GetValue(IsChartEnabledProperty); }
            set { SetValue(IsChartEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsChartNordicProperty =
            DependencyProperty.Register("IsChartNordic", typeof(Boolean), typeof(ConnectionMinimumPointsSideViewModel));

        public Boolean IsChartNordic
        {
            get { return (Boolean)GetValue(IsChartNordicProperty); }
            set { SetValue(IsChartNordicProperty, value); }
        }

        public static readonly DependencyProperty SessionCurveProperty =
            DependencyProperty.Register("SessionCurve", typeof(SeriesPoints), typeof(ConnectionMinimumPointsSideViewModel));

        public SeriesPoints SessionCurve
        {
            get { return (SeriesPoints)GetValue(SessionCurveProperty); }
            set { SetValue(SessionCurveProperty, value); }
        }
        #endregion

        #region Fields

        private EarSide _Side;
        private ISession _Session;
        #endregion

        #region Ctors and initalize code

        /// <summary>
        /// Only stores the arguments; nothing is read from the session until Initialize runs.
        /// </summary>
        public ConnectionMinimumPointsSideViewModel(ISession session, EarSide side)
        {
            _Side = side;
            _Session = session;
        }
        #endregion

        #region Public Functions
        public void Initialize()
        {
            // Looks up the audiogram for the stored side; when it is null, SessionCurve is left as
            // it was, which is null on a first call.
            Audiogram sessionAudiogram = this._Session.Audiograms[this._Side];
            if (sessionAudiogram != null)
            {
                // Builds the series from the air-conduction data only, with bottom alignment; the
                // true flag and the null last argument are fixed values here.
                SessionCurve =
                    ChartingHelper.CreateSeriesPointsBasedOnSysCurve(sessionAudiogram.AirConduction, true,
                        DrawingAlignment.Bottom, null);
            }
        }
        #endregion
    }
}
