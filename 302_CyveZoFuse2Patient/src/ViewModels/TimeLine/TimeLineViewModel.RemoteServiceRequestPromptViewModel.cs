/*
 * Prompt for a remote service request that builds a mixed Questionnaire list for display. In
 * order, the list may hold the FeedbackRating, the FeedbackRatingsComparison, a label and text
 * pair for the patient's message, and one label and text pair per question with a selected answer.
 * The request's package is deserialized on a background task. When that finishes, the list is
 * filled on the captured UI context, and IsLoading covers the wait.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using System.Reflection;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Patient.ViewModels.TimeLine
{
    public class RemoteServiceRequestPromptViewModel : BasePromptViewModel
    {
        #region Private Constants

        /// <summary>
        /// Name of the answer property read by reflection; answer types that lack it add nothing.
        /// </summary>
        private const string AnswerStringValueProperty = "TextualAnswerFallback";

        #endregion

        #region Private Fields

        private ObservableCollection<object> _Questionnaire;
        private RemoteServiceRequestViewModel _RsrViewModel;
        private bool _IsLoading;

        #endregion

        #region Public Properties

        public ObservableCollection<object> Questionnaire
        {
            get { return _Questionnaire; }
            set { SetProperty(ref _Questionnaire, value); }
        }

        public RemoteServiceRequestViewModel RsrViewModel
        {
            get { return _RsrViewModel; }
            set
            {
                if (SetProperty(ref _RsrViewModel, value))
                {
                    // A changed request also becomes the base ViewModel, and its entries are
                    // appended to Questionnaire.
                    ViewModel = _RsrViewModel;
                    UpdateQuestionnaire();
                }
            }
        }
        public bool IsLoading
        {
            get { return _IsLoading; }
            set { SetProperty(ref _IsLoading, value); }
        }
        #endregion

        #region Constructors

        public RemoteServiceRequestPromptViewModel(TimeLineViewModel timelineViewModel, string patientName, RemoteServiceRequestViewModel rsrViewModel, RemoteFineTuningRatingsViewModel ratingsViewModel)
            : base(timelineViewModel, patientName)
        {
            // Questionnaire is still null here, so the UpdateQuestionnaire call made by the setter
            // returns at once; the request's entries are added after deserialization.
            RsrViewModel = rsrViewModel;
            Ratings = ratingsViewModel?.Ratings ?? FeedbackRating.NotApplicable;
            RatingsComparison = ratingsViewModel?.RatingsComparison ?? FeedbackRatingsComparison.NotApplicable;
            Questionnaire = new ObservableCollection<object>();

            // The comparison is shown only together with a rating, never on its own.
            if (Ratings != FeedbackRating.NotApplicable)
            {
                Questionnaire.Add(Ratings);

                if (RatingsComparison != FeedbackRatingsComparison.NotApplicable)
                {
                    Questionnaire.Add(RatingsComparison);
                }
            }

            if (RsrViewModel != null)
            {
                IsLoading = true;
                // FromCurrentSynchronizationContext needs a synchronization context, so this
                // constructor must run on a thread that has one, such as the UI thread.
                Task.Run(async () =>
                {
                    var result = await RsrViewModel.DeserializePackageAsync().ConfigureAwait(false);
                    return result;

                }).ContinueWith(t =>
                {
                    // The continuation runs whether deserialization succeeded or faulted, so
                    // IsLoading is cleared in both cases.
                    IsLoading = false;
                    UpdateQuestionnaire();
                }, TaskScheduler.FromCurrentSynchronizationContext());

            }

        }

        #endregion

        /// <summary>
        /// Appends to the existing collection without clearing it, and returns early while
        /// Questionnaire is null.
        /// </summary>
        private void UpdateQuestionnaire()
        {
            if (Questionnaire == null)
            {
                return;
            }

            IsLoading = true;

            if (!string.IsNullOrEmpty(RsrViewModel?.PatientMsg))
            {
                ObjectName name = GetString(RunTimeStringIDs.PatientMessage);
                ObjectName value = new ObjectName(-1, RsrViewModel.PatientMsg);
                Questionnaire.Add(new System.Tuple<ObjectName, ObjectName>(name, value));
            }
            
            // ToList copies the questions first. A question contributes only when it has a
            // selected answer with non-empty fallback text, and its QuestionTitleId becomes the
            // label.
            RsrViewModel?.Questionnaire?.ToList().ForEach(item =>
            {
                // If several answers are marked as selected, only the first one counts.
                var answer = item?.QuestionAnswerList?.FirstOrDefault(i => i.IsSelectedAnswer);
                if (answer != null)
                {
                    // GetProperties returns the public properties of the runtime type, so the
                    // lookup depends on the concrete answer class.
                    var answerStringValuePropertyInfo = answer.GetType().GetProperties().FirstOrDefault(x => x.Name == AnswerStringValueProperty);

                    if (answerStringValuePropertyInfo != null)
                    {
                        var stringValue = answerStringValuePropertyInfo.GetValue(answer)?.ToString();

                        if (!string.IsNullOrEmpty(stringValue))
                        {
                            ObjectName name = new ObjectName(-1, item.QuestionTitleId);
                            ObjectName value = new ObjectName(-1, stringValue);
                            Questionnaire.Add(new System.Tuple<ObjectName, ObjectName>(name, value));
                        }
                    }
                }
            });
            
            IsLoading = false;
        }
    }
}
