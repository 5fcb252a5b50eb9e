/*
 * Arranges a full-screen state-machine view into an upper and a lower sectioned layout, each split
 * into ear-side columns. The upper layout is built in two steps: PrepareUpperSideContent creates
 * two half-width sections, then InitializeUpperContent fills them from a side content provider and
 * may insert a shared middle column. The lower layout holds user-interaction contents, either one
 * full-width section or left, optional middle and right sections. Sections are tagged crosswise:
 * the left-half section carries EarSide.Right and the right-half one EarSide.Left, and every
 * lookup by tag relies on that.
 */
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class StateMachineScreenLayout : FullScreenLayout, IStateMachineScreenLayout
    {
        public ISectionedLayout UpperContentLayout { get; }
        public ISectionedLayout LowerContentLayout { get; }

        public StateMachineScreenLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel)
            : base(headerViewModel, footerViewModel)
        {
            // Both layouts exist from construction onward, so the Prepare and Add methods use them
            // without null checks.
            this.UpperContentLayout = new SectionedLayout();
            this.LowerContentLayout = new SectionedLayout();
        }

        protected override void Dispose(bool isDisposing)
        {
            // Both layouts are disposed on the application dispatcher; if that dispatcher is null,
            // neither is disposed.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                this.UpperContentLayout?.Dispose();
                this.LowerContentLayout?.Dispose();
            });
        }

        public void PrepareUpperSideContent()
        {
            // Clearing first lets the method be called repeatedly without piling up sections.
            UpperContentLayout.ClearSections();

            // The left-half section is tagged Right and the right-half one Left;
            // InitializeUpperContent finds them by these tags.
            SectionItem leftSection = new SectionItem() { Tag = EarSide.Right, MaterialColumns = MaterialColumnConstants.LeftHalfSkipMiddleMaterialColumns };
            SectionItem rightSection = new SectionItem() { Tag = EarSide.Left, MaterialColumns = MaterialColumnConstants.RightHalfSkipMiddleMaterialColumns };

            UpperContentLayout.AddSection(leftSection);
            UpperContentLayout.AddSection(rightSection);
        }

        public void InitializeUpperContent(ISideContentProvider upperSideContentProvider)
        {
            // Lookups by tag succeed only after PrepareUpperSideContent; a missing section is
            // skipped, not created.
            var leftSection = UpperContentLayout.Sections.FirstOrDefault(x => (EarSide)x.Tag == EarSide.Right);
            if (leftSection != null)
            {
                leftSection.Content = upperSideContentProvider.RightConnectionSideViewModel;
            }

            var rightSection = UpperContentLayout.Sections.FirstOrDefault(x => (EarSide)x.Tag == EarSide.Left);
            if (rightSection != null)
            {
                rightSection.Content = upperSideContentProvider.LeftConnectionSideViewModel;
            }

            // Add the shared contents (between the two sides) to the middle section
            bool hasItems = upperSideContentProvider.ItemsViewModel.HasContent();
            bool hasSnackBar = upperSideContentProvider.CenterSnackBar != null;

            // A middle column is added when the provider has items or a center snackbar; both
            // halves then switch to the half-with-middle columns to make room.
            if (hasItems || hasSnackBar)
            {
                if (leftSection != null)
                {
                    leftSection.MaterialColumns = MaterialColumnConstants.HalfWithMiddleMaterialColumns;
                }
                if (rightSection != null)
                {
                    rightSection.MaterialColumns = MaterialColumnConstants.HalfWithMiddleMaterialColumns;
                }

                if (hasSnackBar)
                {
                    // Top alignment is set whenever a snackbar exists, even when the items take
                    // the middle slot instead.
                    upperSideContentProvider.CenterSnackBar.VerticalAlignment = VerticalAlignment.Top;
                }

                // Items take precedence: with both present the middle shows the items and is
                // vertically centered; with only a snackbar it shows the snackbar, not centered.
                SectionItem middleSection = new SectionItem()
                {
                    Tag = EarSide.Both,
                    Content = hasItems ? upperSideContentProvider.ItemsViewModel : upperSideContentProvider.CenterSnackBar,
                    MaterialColumns = MaterialColumnConstants.MiddleMaterialColumns,
                    ShowShadow = upperSideContentProvider.ShowShadowOnItems,
                    IsVerticallyCentered = hasItems,
                };

                // A shadowed middle uses breakpoint-based padding; an unshadowed one gets the
                // empty-card thicknesses instead.
                if (middleSection.ShowShadow)
                {
                    middleSection.IsPaddingBasedOfBreakpoint = true;
                }
                else
                {
                    middleSection.MaterialThicknesses = MaterialThicknessesConstants.EmptyMaterialCardMaterialThicknessesPaddings;
                }

                // Index 1 puts the middle between the two halves added by PrepareUpperSideContent.
                UpperContentLayout.Sections.Insert(1, middleSection);
            }
        }
        /// <summary>
        /// An entry keyed Both becomes one full-width section appended to whatever is already
        /// there; any other entry clears the lower layout and rebuilds it as left, optional middle
        /// and right sections.
        /// </summary>
        public void AddUserIteractionContents(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide == null)
            {
                return;
            }

            if (interactionContentsPerSide.ContainsKey(EarSide.Both))
            {
                SectionItem section = new SectionItem()
                {
                    Tag = EarSide.Both,
                    Content = interactionContentsPerSide[EarSide.Both],
                    MaterialColumns = MaterialColumnConstants.FullMaterialColumns,
                    IsPaddingBasedOfBreakpoint = interactionContentsPerSide.HasPadding
                };

                LowerContentLayout.AddSection(section);
                return;
            }

            LowerContentLayout.ClearSections();

            MaterialColumns left;
            MaterialColumns right;

            bool hasMiddle = false;
            // A middle column appears only when Right, Left and None are all present: keys Right
            // and Left alone give two skip-middle halves, while Right, Left and None give three
            // sections, the middle filled from None but tagged Both.
            if (interactionContentsPerSide.ContainsKey(EarSide.Right) &&
                interactionContentsPerSide.ContainsKey(EarSide.Left) &&
                interactionContentsPerSide.ContainsKey(EarSide.None))
            {
                left = MaterialColumnConstants.HalfWithMiddleMaterialColumns;
                right = MaterialColumnConstants.HalfWithMiddleMaterialColumns;
                hasMiddle = true;
            }
            else
            {
                left = MaterialColumnConstants.LeftHalfSkipMiddleMaterialColumns;
                right = MaterialColumnConstants.RightHalfSkipMiddleMaterialColumns;
            }

            // LEFT
            SectionItem sectionItem = new SectionItem()
            {
                Tag = EarSide.Right,
                MaterialColumns = left,
                IsPaddingBasedOfBreakpoint = interactionContentsPerSide.HasPadding,
                IsVerticallyCentered = interactionContentsPerSide.IsVerticallyCentered,
            };

            // Without a Right entry the left section is still added, with no content; the right
            // section is handled the same way for Left.
            if (interactionContentsPerSide.ContainsKey(EarSide.Right))
            {
                sectionItem.Content = interactionContentsPerSide[EarSide.Right];
            }
            LowerContentLayout.AddSection(sectionItem);

            // MIDDLE
            if (hasMiddle)
            {
                sectionItem = new SectionItem()
                {
                    Tag = EarSide.Both,
                    MaterialColumns = MaterialColumnConstants.MiddleMaterialColumns,
                    ShowShadow = false,
                    Content = interactionContentsPerSide[EarSide.None],
                    IsPaddingBasedOfBreakpoint = false,
                };

                LowerContentLayout.AddSection(sectionItem);
            }

            // RIGHT
            sectionItem = new SectionItem()
            {
                Tag = EarSide.Left,
                MaterialColumns = right,
                IsPaddingBasedOfBreakpoint = interactionContentsPerSide.HasPadding
            };
            // Unlike the left section, the right one does not take IsVerticallyCentered from the
            // entry; it is not set here.
            if (interactionContentsPerSide.ContainsKey(EarSide.Left))
            {
                sectionItem.Content = interactionContentsPerSide[EarSide.Left];
            }

            LowerContentLayout.AddSection(sectionItem);
        }

        /// <summary>
        /// Appends a full-width Both section with no content and without clearing, so it adds to
        /// any sections already present.
        /// </summary>
        public void PrepareLowerContent()
        {
            SectionItem section = new SectionItem()
            {
                Tag = EarSide.Both,
                MaterialColumns = MaterialColumnConstants.FullMaterialColumns,
                IsPaddingBasedOfBreakpoint = true,
            };

            LowerContentLayout.AddSection(section);
        }


        /// <summary>
        /// Null or empty input leaves the lower layout untouched. Otherwise the layout is cleared
        /// and entries are applied in order; since each non-Both entry clears again, the result
        /// holds the last non-Both entry's sections followed by any Both entries after it.
        /// </summary>
        public void AddUserIteractionContentsCollection(IList<IInteractionContentPerSide> userInteractionContents)
        {
            if (userInteractionContents != null && userInteractionContents.Count > 0)
            {
                LowerContentLayout.ClearSections();

                foreach (IInteractionContentPerSide interactionContent in userInteractionContents)
                {
                    AddUserIteractionContents(interactionContent);
                }
            }
        }
    }
}
