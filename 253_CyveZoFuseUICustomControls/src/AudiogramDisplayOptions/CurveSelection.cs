/*
 * Tracks one selectable curve option across a set of curve-to-chart relations, pushing its
 * selected state to every relation and raising property-change notifications. The constructor
 * keeps the caller's list as the live relations and snapshots it, so charts added later receive
 * copies of those starting relations, while RemoveChart drops live relations by chart name.
 * Enabled state is worked out at construction from whether any relation's curve exists, and
 * selection is forced false while disabled. The public methods first verify that the relation list
 * and its entries are non-null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomControls.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramDisplayOptions {
    public class CurveSelection : INotifyPropertyChanged {
        /// <summary>
        /// Key-value store to cache argument objects used during active PropertyChange events, stored using their respective Property Name.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _ArgsCache = new Dictionary<string, PropertyChangedEventArgs>();

        protected const InputLevels _InputLevel = InputLevels.Undefined;

        /// <summary>
        /// The caller's list object itself is held, so AddChart and RemoveChart change that same
        /// list.
        /// </summary>
        private readonly IList<CurveChartRelation> _Relations;

        /// <summary>
        /// Frozen at construction and never changed, so AddChart always copies from the starting
        /// set, not from relations already added for other charts.
        /// </summary>
        private readonly IList<CurveChartRelation> _OriginalRelations;

        private bool _IsEnabled;

        private bool _IsSelected;

        private ObjectName _OptionName;

        public bool IsEnabled {
            get {
                return _IsEnabled;
            }
            set {
                _IsEnabled = value;
                NotifyChange(PropertyNameKeys.IsEnabled);
            }
        }

        public bool IsSelected {
            get {
                return _IsSelected;
            }
            set {
                // Setting true while IsEnabled is false stores false; SetDisplay then runs before
                // the notification, so listeners see the curves already updated.
                _IsSelected = value && IsEnabled;
                SetDisplay();
                NotifyChange(PropertyNameKeys.IsSelected);
            }
        }

        public ObjectName OptionName {
            get {
                return _OptionName;
            }
            set {
                _OptionName = value;
                NotifyChange(PropertyNameKeys.OptionName);
            }
        }

        public int RelationsCount {
            get {
                return _Relations.Count;
            }
        }

        public CurveSelection(IList<CurveChartRelation> relations) {
            _Relations = relations;
            _OriginalRelations = new List<CurveChartRelation>(_Relations);

            // Must run before SetDisplay and SetEnabled, which call into every relation.
            VerifyOrThrow();

            SetDisplay();
            SetEnabled();
        }

        public void RemoveChart(IAudiogramCtrl chart) {
            VerifyOrThrow();
            VerifyOrThrow(chart);

            var toRemove = new List<CurveChartRelation>();
            foreach (CurveChartRelation rt in _Relations) {
                if (rt != null) {
                    if (chart.Name == rt.ChartName) {
                        toRemove.Add(rt);
                    }
                }
            }
            // Removal is deferred until the scan ends, because removing from _Relations inside its
            // own foreach would invalidate the enumeration.
            toRemove.ForEach(rt => _Relations.Remove(rt));
        }

        public void AddChart(IAudiogramCtrl chart, bool split) {
            VerifyOrThrow();
            VerifyOrThrow(chart);

            foreach (CurveChartRelation rl in _OriginalRelations) {
                if (rl != null) {
                    // With split, only relations whose ear side matches the chart are copied; for
                    // example, two originals, one per ear, yield one copy. Without split, every
                    // non-null original is copied.
                    if (rl.AudiogramEarSide == chart.InputAudiogramEarside || !split) {
                        _Relations.Add(rl.CopyForChart(chart));
                    }
                }
            }
        }

        public void SetDisplay() {
            VerifyOrThrow();

            _Relations.ToList().ForEach(cr => cr.SetDisplay(_IsSelected));
        }

        protected void SetEnabled() {
            VerifyOrThrow();

            // ORs into the field, so an empty list leaves it false and a true value is never
            // cleared; writing the field directly raises no IsEnabled notification.
            _Relations.ToList().ForEach(cr => _IsEnabled |= cr.DoesCurveExist());
        }

        protected void VerifyOrThrow() {
            VerifyOrThrow(_Relations);

            _Relations.ToList().ForEach(cr => VerifyOrThrow(cr));
        }

        protected static void VerifyOrThrow<T>(T arg) where T : class {
            if (arg == null) {
                throw new ArgumentNullException("argument", "Invalid null argument passed to CurveSelection method.");
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to handle addition of PropertyChangedEventArgs to cache keyed-store and notify about the event.
        /// </summary>
        /// <param name="propertyName">Name of the Property that changed, to be used as Key in cache.</param>
        protected void NotifyChange(string propertyName) {
            // One args object per property name is created on first use and reused for every later
            // notification.
            if(!_ArgsCache.ContainsKey(propertyName)) {
                _ArgsCache[propertyName] = new PropertyChangedEventArgs(propertyName);
            }
            NotifyChange(_ArgsCache[propertyName]);
        }

        private void NotifyChange(PropertyChangedEventArgs e) {
            // With no subscribers the change is simply not reported.
            if(PropertyChanged != null) {
                PropertyChanged(this, e);
            }
        }
        #endregion

        #region Nested types

        /// <summary>
        /// Property change notification keys constants holder.
        /// </summary>
        public static class PropertyNameKeys {
            public const string Audiograms    = "Audiograms",
                                IsEnabled     = "IsEnabled",
                                IsSelected    = "IsSelected",
                                OptionName    = "OptionName";
        }
        #endregion
    }
}
