/*
 * View model for a chart that has one TsgChartSide per ear and switches between the DbSpl and Hl
 * curve views. Setting CurveView pushes the new view to the left side and then the right, makes
 * each side refresh its audiogram, and then raises a property change. Setting the current value
 * does nothing. The sides are supplied at construction and disposed along with the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using IServiceManager=CyveZo.Fuse.Library.StringService.IStringServiceManager;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.ViewModels
{
    public class TsgChartViewModel : ViewModelBase
    {
        #region Fields

        private UserControl _View;
        private CurveViews _CurveView;
        /// <summary>
        /// Holds both ear keys after construction, so the Left and Right getters always find their
        /// entries.
        /// </summary>
        private readonly Dictionary<EarSide, TsgChartSide> _Sides = new Dictionary<EarSide, TsgChartSide>();
        private ArgumentValidator _Validator = new ArgumentValidator();

        #endregion

        #region "Constructor"

        public TsgChartViewModel(IServiceManager manager, TsgChartSide leftSide, TsgChartSide rightSide) : 
            base(manager)
        {
            // Both sides go through the validator before they are stored.
            _Validator.VerifyParamsNonNull(leftSide, rightSide);
            _Sides[EarSide.LEFT_EAR] = leftSide;
            _Sides[EarSide.RIGHT_EAR] = rightSide;
        }

        #endregion

        #region "Properties"

        public UserControl View
        { 
            get { return _View; } 
            set
            {
                _View = value;
                RaisePropertyChanged(() => View);   
            }
        }

        public TsgChartSide Left
        {
            get { return _Sides == null ? null : _Sides[EarSide.LEFT_EAR]; }
        }

        public TsgChartSide Right
        {
            get { return _Sides == null ? null : _Sides[EarSide.RIGHT_EAR]; }
        }

        /// <summary>
        /// Starts as DbSpl, the enum's default value, so assigning DbSpl first sends nothing to the
        /// sides.
        /// </summary>
        public CurveViews CurveView
        {
            get { return _CurveView; }
            set { SetCurveView(value); }
        }

        #endregion

        #region "CurveView Enum"

        public enum CurveViews
        {
            DbSpl,
            Hl
        }

        #endregion

        #region "Helper Methods"

        /// <summary>
        /// The equality check stops redundant refreshes and notifications. _CurveView is updated
        /// before the sides are refreshed, so each side receives the new value.
        /// </summary>
        protected void SetCurveView(CurveViews newView)
        {
            if (newView != _CurveView && _Sides != null)
            {
                _CurveView = newView;
                UpdateSideView(EarSide.LEFT_EAR);
                UpdateSideView(EarSide.RIGHT_EAR);

                RaisePropertyChanged(() => CurveView);
            }
        }

        /// <summary>
        /// A side receives the view before RefreshAudiogram is called on it; missing or null sides
        /// are skipped.
        /// </summary>
        protected void UpdateSideView(EarSide side)
        {
            if (_Sides != null && _Sides.ContainsKey(side) && _Sides[side] != null)
            {
                _Sides[side].CurveView = _CurveView;
                _Sides[side].RefreshAudiogram();
            }
        }

        #endregion

        #region "IDisposable"

        /// <summary>
        /// Disposes each non-null side, then drops the validator and view references.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            if (_Sides != null)
            {
                foreach (var side in _Sides.Values)
                {
                    if (side != null)
                    {
                        side.Dispose();
                    }
                }
            }

            _Validator = null;
            _View = null;
        }

        #endregion

        #region "Local String IDs"
        /// <summary>
        /// Keys for the string service; their text is not defined here.
        /// </summary>
        public static class LocalStringIDs
        {
            public const string DbSpl = "1889";
            public const string CurveView = "3367";
        }
        #endregion
   }
}
