/*
 * Holds a reconfiguration screen's header, footer and two sectioned content areas, and places
 * per-ear content into columns. The upper area shows the right and left connection views, with an
 * optional middle column between them. The lower area shows user interaction content, either as
 * one full-width Both section or as right and left halves. InitializeUpperContent and a non-empty
 * AddUserIteractionContentsCollection clear their area first, while AddUserIteractionContents
 * appends. Dispose releases both areas on the WPF dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using Prism.Mvvm;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
    public class ReconfigurationLayout : BindableBase, IReconfigurationLayout
    {
        public IMaterialHeaderViewModel HeaderViewModel { get; }
        public IFooterViewModel FooterViewModel { get; }

        public ISectionedLayout UpperContentLayout { get; }
        public ISectionedLayout LowerContentLayout { get; }

        public ReconfigurationLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel)
        {
            HeaderViewModel = headerViewModel;
            FooterViewModel = footerViewModel;

            // Both areas are created here and owned by this instance, which disposes them.
            UpperContentLayout = new SectionedLayout();
            LowerContentLayout = new SectionedLayout();
        }

        /// <summary>
        /// Called with true from Dispose, either directly or through the dispatcher.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            UpperContentLayout?.Dispose();
            LowerContentLayout?.Dispose();
        }

        public void InitializeHeader(ObjectName title, ICommand closeCommand, ObjectName toolTip)
        {
            HeaderViewModel.Title = title;
            HeaderViewModel.CloseCommand = closeCommand;
            HeaderViewModel.CloseButtonToolTip = toolTip;
        }

        public void InitializeFooter(IList<IBindableUIElementViewModel> footerItems)
        {
            FooterViewModel.AddFooterItems(footerItems, false);
        }

        public void InitializeUpperContent(ISideContentProvider upperSideContentProvider)
        {
            // Cleared first so that repeated calls replace the sections instead of stacking them.
            UpperContentLayout.ClearSections();

            // The right-ear view takes the left-half columns and the left-ear view the right-half
            // ones; both skip the middle column.
            SectionItem rightSectionItem = new SectionItem { Content = upperSideContentProvider.RightConnectionSideViewModel, MaterialColumns = MaterialColumnConstants.LeftHalfSkipMiddleMaterialColumns };
            SectionItem leftSectionItem = new SectionItem { Content = upperSideContentProvider.LeftConnectionSideViewModel, MaterialColumns = MaterialColumnConstants.RightHalfSkipMiddleMaterialColumns };

            // With middle content, both sides switch to half-with-middle columns and sections are
            // added right, middle, left; otherwise only right and left are added.
            if (upperSideContentProvider.ItemsViewModel.HasContent())
            {
                rightSectionItem.MaterialColumns = MaterialColumnConstants.HalfWithMiddleMaterialColumns;
                leftSectionItem.MaterialColumns = MaterialColumnConstants.HalfWithMiddleMaterialColumns;

                var middleSectionitem = new SectionItem { Content = upperSideContentProvider.ItemsViewModel, MaterialColumns = MaterialColumnConstants.MiddleMaterialColumns, ShowShadow = false, MaterialThicknesses = MaterialThicknessesConstants.EmptyMaterialCardMaterialThicknessesPaddings };
                UpperContentLayout.AddSection(rightSectionItem);
                UpperContentLayout.AddSection(middleSectionitem);
                UpperContentLayout.AddSection(leftSectionItem);
            }
            else
            {
                UpperContentLayout.AddSection(rightSectionItem);
                UpperContentLayout.AddSection(leftSectionItem);
            }
        }

        public void AddUserIteractionContents(IDictionary<EarSide, CyveZo.Fuse3.Component.Interfaces.IObjectItemsViewModel> userInteractionContents)
        {
            // A Both entry takes the full width, and any Right or Left entries in the same
            // dictionary are ignored.
            if (userInteractionContents.ContainsKey(EarSide.Both))
            {
                SectionItem bothSectionItem = new SectionItem { Tag = EarSide.Both, Content = userInteractionContents[EarSide.Both], MaterialColumns = MaterialColumnConstants.FullMaterialColumns };
                LowerContentLayout.AddSection(bothSectionItem);
            }
            else
            {
                // Both halves are always added, even without content, so the columns keep their
                // places; for example, a dictionary with only Left gives an empty right section
                // and a filled left one.
                SectionItem rightSectionItem = new SectionItem { Tag = EarSide.Right, MaterialColumns = MaterialColumnConstants.LeftHalfSkipMiddleMaterialColumns };
                if (userInteractionContents.ContainsKey(EarSide.Right))
                {
                    rightSectionItem.Content = userInteractionContents[EarSide.Right];
                }

                LowerContentLayout.AddSection(rightSectionItem);

                SectionItem leftSectionItem = new SectionItem { Tag = EarSide.Left, MaterialColumns = MaterialColumnConstants.RightHalfSkipMiddleMaterialColumns };
                if (userInteractionContents.ContainsKey(EarSide.Left))
                {
                    leftSectionItem.Content = userInteractionContents[EarSide.Left];
                }

                LowerContentLayout.AddSection(leftSectionItem);
            }
        }

        public void AddUserIteractionContentsCollection(IList<IDictionary<EarSide, IObjectItemsViewModel>> userInteractionContents)
        {
            // A null or empty collection leaves the current sections as they are; otherwise they
            // are cleared and each dictionary adds its sections in order.
            if (userInteractionContents != null && userInteractionContents.Count > 0)
            {
                LowerContentLayout.ClearSections();

                foreach (IDictionary<EarSide, IObjectItemsViewModel> userInteractionContent in userInteractionContents)
                {
                    AddUserIteractionContents(userInteractionContent);
                }
            }
        }

        public void Dispose()
        {
            // With no current application or dispatcher, the areas are not disposed here, but
            // finalization is still suppressed.
            if (Application.Current?.Dispatcher != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    Dispose(true);
                }
                else
                {
                    // Off the UI thread, disposal is queued at Send priority and this method
                    // returns before it runs.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => { Dispose(true); }));
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
