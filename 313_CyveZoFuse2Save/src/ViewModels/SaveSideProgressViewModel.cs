/*
 * Builds and updates the save-progress panel for one ear. CreateProgressContent starts a fresh
 * item list with a title row for Side, in the Waiting state. It then adds one row in the Progress
 * state for each save kind whose flag is set, and keeps those rows in fields. UpdateProgress later
 * looks up a row by save kind, sets its state and swaps its caption to the finished wording when
 * the state is Good. Side must be set before CreateProgressContent, and Initialize registers the
 * string ids that GetString resolves.
 */
using System;
using System.Windows;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.ViewModels
{
    /// <summary>
    /// View model for the Save progress
    /// </summary>
    public class SaveSideProgressViewModel : BaseViewModel, ISaveSideProgressViewModel
    {
        #region Fields

        /// <summary>
        /// Each row field is assigned only when its flag is present in a CreateProgressContent
        /// call. A later call without that flag does not clear it, and a row that was never created
        /// stays null, so UpdateProgress does nothing for it.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> _DatabaseSaveProgress;
        private IBindableContentControlViewModel<ILayoutViewModel> _InstrumentSaveProgress;
        private IBindableContentControlViewModel<ILayoutViewModel> _CloudSaveProgress;

        private readonly IStatemachinePresentationFactory _PresentationFactory;
        /// <summary>
        /// Replaced with a new container on every CreateProgressContent call.
        /// </summary>
        private IObjectItemsViewModel _UserInteractionContent;

        #endregion Fields

        #region Properties

        /// <inheritdoc />
        public EarSide Side { get; set; }

        #endregion Properties

        #region Construction and Destruction

        public SaveSideProgressViewModel(IStatemachinePresentationFactory presentationFactory,
                                         IStringServiceManager stringService)
            :base(stringService, null)
        {
            _PresentationFactory = presentationFactory;
        }

        #endregion Construction and Destruction

        #region Method handling

        /// <summary>
        /// Creates a layout of the requested type, sets its title and puts the progress state enum
        /// itself in the thumbnail, then wraps it in a bindable content control.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> GetSaveProgress(ObjectName title, 
                                                                                   ProgressStates progressState = ProgressStates.Progress,
                                                                                   LayoutTypes layoutTypes = LayoutTypes.Information)
        {
            var progressThumbnail = _PresentationFactory.CreateLayoutViewModel(layoutTypes);

            progressThumbnail.Title.Text = title;
            progressThumbnail.Thumbnail.Content = progressState;

            var progressThumbnailViewModel = _PresentationFactory.CreateBindableContentControlViewModel(progressThumbnail, false);

            return progressThumbnailViewModel;
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();

            // Registers the ids declared in RuntimeStrings with the base view model; GetString is
            // later called with these same ids.
            AddStrings(typeof(RuntimeStrings));
        }

        /// <summary>
        /// Create the save progress content
        /// </summary>
        /// <param name="saveProgressType">Save Progress Type(ies).</param>
        /// <returns>New content</returns>
        public IObjectItemsViewModel CreateProgressContent(SaveProgressTypes saveProgressType)
        {
            _UserInteractionContent = _PresentationFactory.CreateObjectItemsViewModel();
            _UserInteractionContent.Spacing = MaterialAllSizes.Size3;

            var rightTitle = GetString(RuntimeStrings.RightInstrument);
            var leftTitle = GetString(RuntimeStrings.LeftInstrument);

            // Only EarSide.Left gets the left caption; every other value of Side gets the right
            // caption.
            var sideText = Side == EarSide.Left ? leftTitle : rightTitle;
            // The header row uses the Title layout and the Waiting state, unlike the save-kind
            // rows, which use Information and Progress.
            _UserInteractionContent.AddContent(GetSaveProgress(sideText, ProgressStates.Waiting, LayoutTypes.Title));

            AddSaveTypeProgressContent(saveProgressType);

            return _UserInteractionContent;
        }

        /// <inheritdoc />
        public void UpdateProgress(SaveProgressTypes progress, ProgressStates progressState)
        {
            IBindableContentControlViewModel<ILayoutViewModel> saveProgress;
            string text;
            // Picks the stored row and the caption id for one save kind. For example, (Cloud,
            // Good) selects _CloudSaveProgress with UploadedToCloud, while (Cloud, Progress) keeps
            // UploadToCloud.
            switch (progress)
            {
                case SaveProgressTypes.Database:
                    {
                        saveProgress = _DatabaseSaveProgress;
                        // The caption switches to the past-tense text only for Good; every
                        // other state keeps the present-tense text.
                        text = progressState == ProgressStates.Good ? RuntimeStrings.SavedToDatabase 
                                                                        : RuntimeStrings.SaveToDatabase;
                        break;
                    }
                case SaveProgressTypes.Instrument:
                    {
                        saveProgress = _InstrumentSaveProgress;
                        text = progressState == ProgressStates.Good ? RuntimeStrings.SavedToInstrument 
                                                                        : RuntimeStrings.SaveToInstrument;
                        break;
                    }
                case SaveProgressTypes.Cloud:
                    {
                        saveProgress = _CloudSaveProgress;
                        text = progressState == ProgressStates.Good
                            ? RuntimeStrings.UploadedToCloud
                            : RuntimeStrings.UploadToCloud;
                        break;
                    }
                default:
                    // Only the three single values match a case; a combined value such as
                    // Database|Instrument also ends up here.
                    throw new InvalidOperationException("The given progress is not supported by this method");
            }

            // A row that was never created, because its flag was absent when the content was
            // built, is skipped without error.
            if (saveProgress?.Content != null)
            {
                saveProgress.Content.Thumbnail.Content = progressState;
                saveProgress.Content.Title.Text = GetString(text);
            }
        }

        /// <summary>
        /// Create the progress content and add it to the existing content
        /// </summary>
        private void AddSaveTypeProgressContent(SaveProgressTypes saveProgressType)
        {
            // Each flag is checked on its own, so several rows can be added. They always appear in
            // the order Database, Instrument, Cloud; for example, Cloud|Database gives the header,
            // then Database, then Cloud.
            if (saveProgressType.HasFlag(SaveProgressTypes.Database))
            {
                _DatabaseSaveProgress = GetSaveProgress(GetString(RuntimeStrings.SaveToDatabase), ProgressStates.Progress, LayoutTypes.Information);
                _UserInteractionContent.AddContent(_DatabaseSaveProgress);
            }

            if (saveProgressType.HasFlag(SaveProgressTypes.Instrument))
            {
                _InstrumentSaveProgress = GetSaveProgress(GetString(RuntimeStrings.SaveToInstrument), ProgressStates.Progress, LayoutTypes.Information);
                _UserInteractionContent.AddContent(_InstrumentSaveProgress);
            }

            if (saveProgressType.HasFlag(SaveProgressTypes.Cloud))
            {
                _CloudSaveProgress = GetSaveProgress(GetString(RuntimeStrings.UploadToCloud), ProgressStates.Progress, LayoutTypes.Information);
                _UserInteractionContent.AddContent(_CloudSaveProgress);
            }
        }

        /// <summary>
        /// string ids
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// Right instrument string
            /// </summary>
            public const string RightInstrument = "7560";

            /// <summary>
            /// Left instrument string
            /// </summary>
            public const string LeftInstrument = "7561";

            /// <summary>
            /// Save to database string
            /// </summary>
            public const string SaveToDatabase = "7641";

            /// <summary>
            /// Saved to database string
            /// </summary>
            public const string SavedToDatabase = "8354";

            /// <summary>
            /// Save to instrument string
            /// </summary>
            public const string SaveToInstrument = "7642";

            /// <summary>
            /// Upload to cloud string
            /// </summary>
            public const string UploadToCloud = "9817";

            /// <summary>
            /// Uploaded to cloud string
            /// </summary>
            public const string UploadedToCloud = "9818";

            /// <summary>
            /// Saved to instrument string
            /// </summary>
            public const string SavedToInstrument = "8355";
        }

        #endregion Method handling
    }
}
