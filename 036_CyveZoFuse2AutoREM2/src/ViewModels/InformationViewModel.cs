/*
 * Holds the state an information panel shows: a message, a probe tube message and its visibility,
 * an image type, an expanded flag, and one probe tube animation view model per ear side.
 * Initialize registers the run-time string IDs, creates the left and right animation view models
 * and expands the panel, but only when the instance is not yet initialized. Dispose clears the
 * shown state, runs the base Dispose and resets IsInitialized, so a later Initialize runs again.
 * Assigning RegionContext to an initialized instance runs Dispose and then Initialize around the
 * assignment.
 */
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class InformationViewModel : BaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>
    {
        #region RunTimeStringIDs
        /// <summary>
        /// Initialize passes this type itself to AddStrings to register these string IDs.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string HideInformation = "7774";
            public static readonly string ShowInformation = "7775";

            public static readonly string CROS = "10974";
        }

        /// <summary>
        /// Each entry pairs a key named like the matching RunTimeStringIDs field with a default
        /// ObjectName whose id is -1 and whose text is English.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> HideInformation = new Tuple<string, ObjectName>("HideInformation", new ObjectName(-1, "Hide Information"));
            public static readonly Tuple<string, ObjectName> ShowInformation = new Tuple<string, ObjectName>("ShowInformation", new ObjectName(-1, "Show Information"));

            public static readonly Tuple<string, ObjectName> CROS = new Tuple<string, ObjectName>("CROS", new ObjectName(-1, "CROS"));
        }
        #endregion


        private AutoREMRegionContextViewModel _RegionContext;
        private ObjectName _Message;

        private ObjectName _ProbeTubeMessage;
        private bool _IsProbeTubeMessageVisible;

        private ImageTypes _ImageType;

        private bool _IsExpanded;

        private bool _IsLeftProbeTubeAnimationAvailable;
        private bool _IsRightProbeTubeAnimationAvailable;

        private ProbeTubeAnimationViewModel _LeftProbeTubeAnimationViewModel;
        private ProbeTubeAnimationViewModel _RightProbeTubeAnimationViewModel;

        public AutoREMRegionContextViewModel RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                // This is read before Dispose because Dispose sets IsInitialized to false, and a
                // later read would then skip the re-initialization.
                bool isInitialized = IsInitialized;

                // Dispose runs Clear, so changing the context on an initialized instance also
                // resets the message, the probe tube message and the image type. On an
                // uninitialized instance the value is only stored.
                if (isInitialized)
                    Dispose();

                SetProperty(ref _RegionContext, value);

                if (isInitialized)
                    Initialize();
            }
        }

        public ObjectName Message
        {
            get { return _Message; }
            set { SetProperty(ref _Message, value); }
        }
        public ObjectName ProbeTubeMessage
        {
            get { return _ProbeTubeMessage; }
            set { SetProperty(ref _ProbeTubeMessage, value); }
        }

        public bool IsProbeTubeMessageVisible
        {
            get
            {
                return _IsProbeTubeMessageVisible;
            }

            set { SetProperty(ref _IsProbeTubeMessageVisible, value); }
        }

        public ImageTypes ImageType
        {
            get { return _ImageType; }
            set { SetProperty(ref _ImageType, value); }
        }

        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set { SetProperty(ref _IsExpanded, value); }
        }

        public bool IsLeftProbeTubeAnimationAvailable
        {
            get
            {
                return _IsLeftProbeTubeAnimationAvailable;
            }
            set { SetProperty(ref _IsLeftProbeTubeAnimationAvailable, value); }
        }

        public bool IsRightProbeTubeAnimationAvailable
        {
            get
            {
                return _IsRightProbeTubeAnimationAvailable;
            }
            set { SetProperty(ref _IsRightProbeTubeAnimationAvailable, value); }
        }

        public ProbeTubeAnimationViewModel LeftProbeTubeAnimationViewModel
        {
            get
            {
                return _LeftProbeTubeAnimationViewModel;
            }
            set { SetProperty(ref _LeftProbeTubeAnimationViewModel, value); }
        }

        public ProbeTubeAnimationViewModel RightProbeTubeAnimationViewModel
        {
            get
            {
                return _RightProbeTubeAnimationViewModel;
            }
            set { SetProperty(ref _RightProbeTubeAnimationViewModel, value); }
        }

        public InformationViewModel()
        {
        }


        /// <summary>
        /// Unlike the parameterless constructor, this one passes the string service manager to the
        /// base and sets ImageType to Undefined.
        /// </summary>
        public InformationViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager)
        {
            ImageType = ImageTypes.Undefined;
        }

        public override void Initialize()
        {
            // Repeated calls do nothing until Dispose resets the flag. IsInitialized is set only
            // after both animation view models exist.
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                // Each run of Initialize after Dispose creates new animation view models for both
                // ears.
                LeftProbeTubeAnimationViewModel = new ProbeTubeAnimationViewModel(EarSide.Left, StringService);
                RightProbeTubeAnimationViewModel = new ProbeTubeAnimationViewModel(EarSide.Right, StringService);

                // The panel starts expanded on every initialization.
                IsExpanded = true;

                IsInitialized = true;
            }
        }


        public override void Dispose()
        {
            // Clear runs before the base Dispose, and the flag is reset last.
            Clear();
            base.Dispose();
            IsInitialized = false;
        }

        /// <summary>
        /// Resets the image, both messages and the probe tube message visibility. It leaves
        /// IsExpanded, the animation availability flags and the animation view models unchanged.
        /// </summary>
        public void Clear()
        {
            ImageType = ImageTypes.Undefined;

            Message = null;

            ProbeTubeMessage = null;
            IsProbeTubeMessageVisible = false;
        }
    }
}
