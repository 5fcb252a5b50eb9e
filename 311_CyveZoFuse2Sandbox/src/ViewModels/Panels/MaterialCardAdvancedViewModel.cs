/*
 * Offers a two-item segmented control that switches a child MaterialCardViewModel between Simple
 * and Advanced modes. Initialize registers the design-time strings, initializes the child card,
 * and then builds the segments. Building ends by selecting the segment that matches the card's
 * current mode, or the first segment, and running the selection command, so MaterialCardMode and
 * the card start out in step. Later selections go through MaterialCardModeChanged, which stores
 * the chosen mode and forwards it to the card. MaterialCardViewModel must be assigned before
 * Initialize for the card to be initialized and synced; Dispose also disposes it.
 */
using Prism.Commands;
using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class MaterialCardAdvancedViewModel : BaseViewModel
    {
        /// <summary>
        /// Segment captions, each pairing a key with an ObjectName built with -1; AddStrings
        /// registers the whole class by its type.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Simple = new Tuple<string, ObjectName>("Simple", new ObjectName(-1, "Simple"));
            public static readonly Tuple<string, ObjectName> Advanced = new Tuple<string, ObjectName>("Advanced", new ObjectName(-1, "Advanced"));
        }

        /// <summary>
        /// Creates the segmented control and its items; assigned only in the constructor.
        /// </summary>
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        private IObjectSegmentedControlViewModel _MaterialCardModeSegments;
        public IObjectSegmentedControlViewModel MaterialCardModeSegments
        {
            get => _MaterialCardModeSegments;
            private set => SetProperty(ref _MaterialCardModeSegments, value);
        }

        /// <summary>
        /// Holds the mode of the selected segment and is written only by MaterialCardModeChanged.
        /// </summary>
        private MaterialCardModes _MaterialCardMode;
        public MaterialCardModes MaterialCardMode
        {
            get => _MaterialCardMode;
            private set => SetProperty(ref _MaterialCardMode, value);
        }

        /// <summary>
        /// Initialize and CreateSegments read this once, so a card assigned after Initialize is
        /// neither initialized nor synced until the next selection change.
        /// </summary>
        private MaterialCardViewModel _MaterialCardViewModel;
        public MaterialCardViewModel MaterialCardViewModel
        {
            get => _MaterialCardViewModel;
            set => SetProperty(ref _MaterialCardViewModel, value);
        }

        public MaterialCardAdvancedViewModel(IControlsExtendedFactory controlsExtendedFactory)
            : base(null, null)
        {
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        public override void Initialize()
        {
            // The guard makes repeated calls do nothing; Dispose clears IsInitialized, so a later
            // Initialize runs the full setup again.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(DesignTimeStringIDs));

                // The child runs its own Initialize first, which applies its stored mode; the
                // segment sync below then applies the mode on top of that.
                MaterialCardViewModel?.Initialize();

                CreateSegments();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            // Only an initialized instance is torn down; the base is disposed before the child
            // card.
            if (IsInitialized)
            {
                base.Dispose();

                MaterialCardViewModel?.Dispose();

                IsInitialized = false;
            }
        }

        /// <summary>
        /// Handler for SelectionChangedCommand; it reads Content directly, so it expects a non-null
        /// segment.
        /// </summary>
        private void MaterialCardModeChanged(ISegmentedItemViewModel<MaterialCardModes> materialCardMode)
        {
            MaterialCardMode = materialCardMode.Content;
            MaterialCardViewModel?.UpdateMaterialCardMode(MaterialCardMode);
        }

        private void CreateSegments()
        {
            MaterialCardModeSegments = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
            // Wiring the command here sends both user selections and the explicit Execute at the
            // end of this method through MaterialCardModeChanged.
            MaterialCardModeSegments.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<MaterialCardModes>>(MaterialCardModeChanged);

            var simpleSegment = _ControlsExtendedFactory.CreateSegmentedItemViewModel<MaterialCardModes>();
            simpleSegment.DisplayContent = DesignTimeStringIDs.Simple.Item2;
            simpleSegment.Content = MaterialCardModes.Simple;
            // Simple is marked selected when it is created, as the default choice.
            simpleSegment.IsSelected = true;

            MaterialCardModeSegments.AddItem(simpleSegment);

            var advancedsegment = _ControlsExtendedFactory.CreateSegmentedItemViewModel<MaterialCardModes>();
            advancedsegment.DisplayContent = DesignTimeStringIDs.Advanced.Item2;
            advancedsegment.Content = MaterialCardModes.Advanced;

            MaterialCardModeSegments.AddItem(advancedsegment);

            // Finds the segment whose Content equals the card's current mode; for example, a card
            // in Advanced mode matches the second segment.
            ISegmentedItemViewModel<MaterialCardModes> materialCardMode = null;

            if (MaterialCardViewModel != null)
            {
                foreach (ISegmentedItemViewModel<MaterialCardModes> segment in MaterialCardModeSegments.ItemsSource)
                {
                    if (segment != null && segment.Content == MaterialCardViewModel.MaterialCardMode)
                    {
                        materialCardMode = segment;
                        break;
                    }
                }
            }

            // Falls back to the first item when there is no card or no match; the as-cast gives
            // null for an item of another type, and the selection below is then skipped.
            materialCardMode ??= MaterialCardModeSegments.ItemsSource[0] as ISegmentedItemViewModel<MaterialCardModes>;

            if (materialCardMode != null)
            {
                materialCardMode.IsSelected = true;

                // Running the command explicitly syncs MaterialCardMode and the card at startup,
                // even though the user has made no selection.
                if (MaterialCardModeSegments.SelectionChangedCommand != null &&
                    MaterialCardModeSegments.SelectionChangedCommand.CanExecute(materialCardMode))
                {
                    MaterialCardModeSegments.SelectionChangedCommand.Execute(materialCardMode);
                }
            }

        }
    }
}
