/*
 * Provides the shared state and commands for prompts shown on the timeline, with every action
 * going through a back reference to the owning TimeLineViewModel. Subclasses assign ViewModel,
 * whose setter refreshes IsLatestPackageInstalled from the timeline, and they fill Ratings and
 * RatingsComparison, which start as NotApplicable. Both commands marshal their work onto the
 * dispatcher. One clears the timeline's PromptViewModel, and the other asks the timeline to launch
 * a session for the current ViewModel.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using Prism.Commands;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;

namespace CyveZo.Fuse2.Patient.ViewModels.TimeLine
{
    public class BasePromptViewModel : BaseViewModel
    {
        #region Private Read-only Fields

        /// <summary>
        /// Owner supplied at construction and never replaced; the two launch methods do nothing
        /// when it is null.
        /// </summary>
        private readonly TimeLineViewModel _TimeLineViewModel;

        #endregion

        #region Private Fields

        private IExpanderViewOptimizationViewModel _ViewModel;
        private bool _IsVisible;
        private bool _IsLatestPackageInstalled;
        private string _PatientName;
        private FeedbackRating _Ratings;
        private FeedbackRatingsComparison _RatingsComparison;

        #endregion

        #region Protected Properties

        /// <summary>
        /// Subclasses set this. The package flag is recomputed on every assignment, even when the
        /// value is unchanged, because the setter ignores the result of SetProperty.
        /// </summary>
        protected IExpanderViewOptimizationViewModel ViewModel
        {
            get { return _ViewModel; }
            set
            {
                SetProperty(ref _ViewModel, value);
                UpdateIsLatestPackageInstalled();
            }
        }

        #endregion

        #region Internal Classes

        /// <summary>
        /// String IDs registered through AddStrings in the constructor, so subclasses can look them
        /// up, as RemoteServiceRequestPromptViewModel does with PatientMessage.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string RatingsComparison = "10024";
            public const string NegativeRating = "10031";
            public const string NeutralRating = "10032";
            public const string PositiveRating = "10033";
            public const string CommandsTitle = "10034";
            public const string LaunchSession = "10035";
            public const string LaunchTimeline = "10036";
            public const string PackageNotInstalled = "10059";
            public const string RsrHeader = "10062";
            public const string PatientMessage = "9399";
            public const string MyRating = "10073";
            public const string MyHearing = "10074";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True only when the flag is set and PatientName is non-empty; a null or empty name hides
        /// the prompt whatever was assigned.
        /// </summary>
        public bool IsVisible
        {
            get { return _IsVisible && !string.IsNullOrEmpty(PatientName); }
            set { SetProperty(ref _IsVisible, value); }
        }

        public bool IsLatestPackageInstalled
        {
            get { return _IsLatestPackageInstalled; }
            set { SetProperty(ref _IsLatestPackageInstalled, value); }
        }

        public string PatientName
        {
            get { return _PatientName; }
            set { SetProperty(ref _PatientName, value); }
        }

        public FeedbackRating Ratings
        {
            get { return _Ratings; }
            set { SetProperty(ref _Ratings, value); }
        }

        public FeedbackRatingsComparison RatingsComparison
        {
            get { return _RatingsComparison; }
            set { SetProperty(ref _RatingsComparison, value); }
        }

        public ICommand LaunchTimelineCommand { get; private set; }
        public ICommand LaunchSessionCommand { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The string service is taken from the timeline, or is null when no timeline is passed.
        /// </summary>
        public BasePromptViewModel(TimeLineViewModel timeLineViewModel, string patientName)
            : base(timeLineViewModel?.StringService)
        {
            _TimeLineViewModel = timeLineViewModel;
            _PatientName = patientName;
            _Ratings = FeedbackRating.NotApplicable;
            _RatingsComparison = FeedbackRatingsComparison.NotApplicable;

            AddStrings(typeof(RunTimeStringIDs));

            // DelegateCommand takes a synchronous action, so each command starts its async method
            // through the Await extension instead of awaiting it.
            LaunchTimelineCommand = new DelegateCommand(() => LaunchTimeline().Await());
            LaunchSessionCommand = new DelegateCommand(() => LaunchSession().Await());
        }

        #endregion

        #region Private Methods

        private void UpdateIsLatestPackageInstalled()
        {
            IsLatestPackageInstalled = _TimeLineViewModel.IsLatestPackageInstalled();
        }

        private async Task LaunchTimeline()
        {
            if (_TimeLineViewModel != null)
            {
                // Thread safe for collection.
                await Dispatcher.BeginInvoke(() => { _TimeLineViewModel.PromptViewModel = null; });
            }
        }

        private async Task LaunchSession()
        {
            // Both the owner and a ViewModel assigned by a subclass are required; if either is
            // missing, the command does nothing.
            if (_TimeLineViewModel != null &&
                ViewModel != null)
            {
                // Thread safe for collection.
                await Dispatcher.BeginInvoke(() => { _TimeLineViewModel.LaunchSession(ViewModel).Await(); });
            }
        }

        #endregion
    }
}
