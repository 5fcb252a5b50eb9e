/*
 * Holds a SysCurve alongside an IRatatoskProperty given at construction, and reports changes
 * through a callback. SetSysCurve replaces Curve, and RefreshListeners re-runs the unsubscribe and
 * subscribe steps. Both then invoke PropertyChangedHandler if one is assigned. ConvertToSysCurve
 * turns a Ratatosk.Numeric.Curve into a SysCurve, and Dispose runs the unsubscribe step once.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic
{
    
        public class RatatoskPropertyModeler : IDisposable
        {
            #region "Properties"

            /// <summary>
            /// Only SetSysCurve changes this value; it starts as null.
            /// </summary>
            public SysCurve Curve { get; private set; }
            /// <summary>
            /// Called with no arguments after every SetSysCurve and RefreshListeners; a null value
            /// just skips the notification.
            /// </summary>
            public Action PropertyChangedHandler { get; set; }

            #endregion

            #region "Constructors"

            public RatatoskPropertyModeler(IRatatoskProperty outputCurve)
            {
                if (outputCurve == null)
                {
                    throw new ArgumentNullException("Constructor arguments to FeatureModeler cannot be null.");
                }

                _OutputCurve = outputCurve;
                SubscribeToProperty();
            }

            /// <summary>
            /// Returns null for null or for any object that is not a Ratatosk.Numeric.Curve.
            /// Otherwise the curve's pairs are converted with ToCurvePairs into a new SysCurve.
            /// </summary>
            private static SysCurve ConvertToSysCurve(object curvesObject)
            {
                var curve = curvesObject as Ratatosk.Numeric.Curve;
                return (curve != null ? new SysCurve(curve.Pairs.ToCurvePairs()) : null);
            }

            #endregion

            #region "Subscription Handling"

            /// <summary>
            /// Notifies the handler even though Curve is not changed here.
            /// </summary>
            public void RefreshListeners()
            {
                UnsubscribeFromProperty();
                SubscribeToProperty();
                NotifyPropertyChangedHandler();
            }

            /// <summary>
            /// Null is accepted and still triggers a notification, and an unchanged value is not
            /// filtered out.
            /// </summary>
            public void SetSysCurve(SysCurve newCurve)
            {
                Curve = newCurve;
                NotifyPropertyChangedHandler();
            }

            private void SubscribeToProperty()
            {

            }

            private void UnsubscribeFromProperty()
            {

            }

            private void NotifyPropertyChangedHandler()
            {
                if (PropertyChangedHandler != null)
                {
                    PropertyChangedHandler();
                }
            }

            #endregion

            #region "IDisposable"
            private readonly IRatatoskProperty _OutputCurve;
            private bool _IsDisposed;

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Dispose() always passes true; the flag turns later calls into no-ops.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!_IsDisposed)
                {
                    if (disposing)
                    {
                        ReleaseManagedResources();
                    }

                    _IsDisposed = true;
                }
            }

            private void ReleaseManagedResources()
            {
                UnsubscribeFromProperty();
            }
            #endregion
        }
    }
