/*
 * Holds the state of a progress dialog as dependency properties: progress value, title, window
 * title, flags and size. It stores the caller's work, progress and completion delegates. At run
 * time it chains its own handlers onto the caller's, so each report updates TitleText and Progress
 * and completion closes the window. StartAsync hands the delegates, the argument and the canClose
 * flag to AsyncManager.Run. In design mode it fills in sample values instead, and Dispose removes
 * its handlers from the stored delegates before the base disposal.
 */
namespace CyveZo.Fuse.UI.ProgressControl.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;

    public partial class ProgressViewModel : BaseViewModel
    {
        #region Design-time StringID Tuples
        /// <summary>
        /// Sample strings for the designer. Item1 matches the TitleText property name, and Item2 is
        /// the ObjectName shown in its place.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TitleText =
                new Tuple<string, ObjectName>("TitleText", new ObjectName(-1,
                    "Im Doing Something Special...I'll finish when I'm ready"));
        }

        /// <summary>
        /// The run-time string ids the view binds by key: none, as the callers give the title.
        /// </summary>
        internal static class RunTimeStringIDs
        {
        }
        #endregion

        /// <summary>
        /// Upper bound for Progress; the progress handler cuts any higher report down to this
        /// value.
        /// </summary>
        private double PROGRESS_COMPLETE = 100;

        #region Dependency Properties

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(ProgressViewModel));

        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register("TitleText", typeof(ObjectName), typeof(ProgressViewModel));

        /// <summary>
        /// WindowTitle reads "Progress" until a caller sets another value.
        /// </summary>
        public static readonly DependencyProperty WindowTitleeProperty = DependencyProperty.Register("WindowTitle",
            typeof(string), typeof(ProgressViewModel), new PropertyMetadata("Progress"));

        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressViewModel));

        public static readonly DependencyProperty IsHiddenWithNoProgressProperty =
            DependencyProperty.Register("IsHiddenWithNoProgress", typeof(bool), typeof(ProgressViewModel));

        /// <summary>
        /// The 600 by 150 defaults apply until ProgressDialog's SetWidthAndHeight writes new sizes.
        /// </summary>
        public static readonly DependencyProperty ControlWidthProperty = DependencyProperty.Register("ControlWidth",
            typeof(double), typeof(ProgressViewModel), new PropertyMetadata(600.0));

        public static readonly DependencyProperty ControlHeightProperty = DependencyProperty.Register("ControlHeight",
            typeof(double), typeof(ProgressViewModel), new PropertyMetadata(150.0));

        #endregion Dependency Properties

        #region Properites

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }


        public ObjectName TitleText
        {
            get => (ObjectName)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }


        public string WindowTitle
        {
            get => (string)GetValue(WindowTitleeProperty);
            set => SetValue(WindowTitleeProperty, value);
        }


        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }


        public bool IsHiddenWithNoProgress
        {
            get => (bool)GetValue(IsHiddenWithNoProgressProperty);
            set => SetValue(IsHiddenWithNoProgressProperty, value);
        }


        public double ControlWidth
        {
            get => (double)GetValue(ControlWidthProperty);
            set => SetValue(ControlWidthProperty, value);
        }


        public double ControlHeight
        {
            get => (double)GetValue(ControlHeightProperty);
            set => SetValue(ControlHeightProperty, value);
        }

        #endregion Properites

        /// <summary>
        /// The caller's delegates and argument are held here until StartAsync. At run time the
        /// progress and completion fields are extended with this class's handlers.
        /// </summary>
        private DoWorkEventHandler _Work;

        private ProgressChangedEventHandler _ProgressChanged;

        private FuseWorkerCompletedEventHandler _ProgressCompleted;

        private object _Argument;

        private bool _CanClose;

        #region Constructors

        /// <summary>
        /// Both shorter constructors end in the full one with no argument and canClose true; the
        /// parameterless one also passes null delegates.
        /// </summary>
        public ProgressViewModel() : this(null, null, null)
        {
        }

        public ProgressViewModel(DoWorkEventHandler work, ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted) : this(work, progressChanged, progressCompleted, null,
            true)
        {
        }

        public ProgressViewModel(DoWorkEventHandler work,
            ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted,
            object argument, bool canClose)
        {
            _Work = work;
            _ProgressChanged = progressChanged;
            _ProgressCompleted = progressCompleted;
            _Argument = argument;
            _CanClose = canClose;

            // Only one branch runs. The designer gets sample values and never hooks handlers, so a
            // StartAsync call there would pass the caller's delegates unchanged.
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();
        }


        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

            // Combining makes a new delegate and stores it back in the field. StartAsync passes
            // that delegate on, so the caller's handler and this one both receive each report.
            // Without a caller handler, the field holds this handler alone.
            _ProgressChanged += ProgressViewModel_ProgressChanged;

            // The completion handler is chained the same way. It closes the window whether or not
            // the caller supplied a completion handler.
            _ProgressCompleted += ProgressViewModel_ProgressCompleted;
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            Progress = 48.6;
            TitleText = DesignTimeStringIDs.TitleText.Item2;
            IsHiddenWithNoProgress = false;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The progress and completion delegates already include this class's handlers at run time,
        /// so reports and completion reach this view model as well as the caller.
        /// </summary>
        public void StartAsync()
        {
            AsyncManager.Run(_Work, _ProgressChanged, _ProgressCompleted, _Argument, _CanClose);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Each report replaces TitleText from UserState and copies the percentage into Progress,
        /// capped at 100: a report of 130 sets Progress to 100, and one of 45 sets 45. A UserState
        /// that is neither an ObjectName nor a string sets TitleText to null.
        /// </summary>
        private void ProgressViewModel_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            TitleText = GetObjectName(e.UserState);
            double temp = e.ProgressPercentage;
            if (temp > PROGRESS_COMPLETE)
            {
                temp = PROGRESS_COMPLETE;
            }

            Progress = temp;
        }

        private void ProgressViewModel_ProgressCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            CloseWindow(null);
        }

        /// <summary>
        /// An ObjectName is returned as is, and a string is wrapped in a new ObjectName with only
        /// StringValue set. Null or any other type gives null.
        /// </summary>
        private ObjectName GetObjectName(object txtObject)
        {
            ObjectName objName = null;
            if (txtObject is ObjectName)
                objName = (ObjectName)txtObject;
            else if (txtObject is string objString)
            {
                objName = new ObjectName {StringValue = objString};
            }

            return objName;
        }

        #endregion Private Methods

        #region Disposeable Pattern

        /// <summary>
        /// Unhooks this class's handlers from the stored delegates before the base disposal.
        /// ProgressDialog calls this when its window closes.
        /// </summary>
        public void Dispose()
        {
            DisposeGenericProgressEvents();
            base.Dispose();
        }

        private void DisposeGenericProgressEvents()
        {
            // Removal builds a new delegate without this class's handler and stores it back,
            // leaving the caller's handler in place. The null check skips the removal when nothing
            // is stored.
            if (_ProgressChanged != null) _ProgressChanged -= ProgressViewModel_ProgressChanged;

            if (_ProgressCompleted != null) _ProgressCompleted -= ProgressViewModel_ProgressCompleted;
        }

        #endregion
    }
}
