/*
 * Prompt that presents fine-tuning feedback, taking its ratings and comparison from a
 * RemoteFineTuningRatingsViewModel.
 */
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.Patient.ViewModels.TimeLine
{
    public class FeedbackPromptViewModel : BasePromptViewModel
    {
        #region Private Fields

        private RemoteFineTuningRatingsViewModel _RatingsViewModel;

        #endregion

        #region Public Properties

        public RemoteFineTuningRatingsViewModel RatingsViewModel
        {
            get { return _RatingsViewModel; }
            set
            {
                // A changed value becomes the base ViewModel, which refreshes the package flag,
                // and its Ratings and RatingsComparison are copied. A null value falls back to
                // NotApplicable for both.
                if (SetProperty(ref _RatingsViewModel, value))
                {
                    ViewModel = _RatingsViewModel;
                    Ratings = _RatingsViewModel?.Ratings ?? Support.FeedbackRating.NotApplicable;
                    RatingsComparison = _RatingsViewModel?.RatingsComparison ?? Support.FeedbackRatingsComparison.NotApplicable;
                }
            }
        }

        #endregion

        #region Constructors

        public FeedbackPromptViewModel(TimeLineViewModel timelineViewModel, string patientName, RemoteFineTuningRatingsViewModel ratingsViewModel)
            : base(timelineViewModel, patientName)
        {
            // Assigned through the setter so the copying runs; a null argument keeps the base
            // defaults, which are also NotApplicable.
            RatingsViewModel = ratingsViewModel;
        }

        #endregion
    }
}
