/*
 * Builds a full-screen layout whose main content is a sectioned layout, to which per-ear
 * interaction content is added as sections. Each call to AddInteractionContentForSide appends one
 * section tagged with the ear side. That section sits on the right or left half of the material
 * columns, or across the full columns for any other side. The layout creates the sectioned content
 * and disposes it before its base.
 */
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using System.Windows;
using Unity;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Configuration;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// A custom full screen layout for audiogram selection layouts that handle two ears.
    /// </summary>
    public class AudiogramSelectionLayout : FullScreenLayout, IAudiogramSelectionLayout
    {
        #region Properties

        /// <inheritdoc />
        public ISectionedLayout MainContent { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AudiogramSelectionLayout"/> class.
        /// </summary>
        /// <param name="headerViewModel">The layouts header view model</param>
        /// <param name="footerViewModel">The layouts footer view model</param>
        public AudiogramSelectionLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel) : base(headerViewModel, footerViewModel)
        {
            // Created in the constructor and never reassigned, so sections can be added right
            // after construction.
            MainContent = new SectionedLayout();
        }
        #endregion

        #region Methods

        /// <inheritdoc />
        public void AddInteractionContentForSide(IObjectItemsViewModel itemsViewModel, EarSide side)
        {
            // Full columns are the fallback for any side value other than Right or Left.
            MaterialColumns sectionMaterialColumns = MaterialColumnConstants.FullMaterialColumns;
            if (side == EarSide.Right)
            {
                sectionMaterialColumns = MaterialColumnConstants.RightHalfSkipMiddleMaterialColumns;
            }
            else if (side == EarSide.Left)
            {
                sectionMaterialColumns = MaterialColumnConstants.LeftHalfSkipMiddleMaterialColumns;
            }
            // Every call adds a new section, so two calls for the same side give two sections with
            // the same tag.
            MainContent.AddSection(new SectionItem() { Tag = side, MaterialColumns = sectionMaterialColumns, Content = itemsViewModel });
        }
        #endregion

        #region Disposal
        /// <inheritdoc/>
        protected override void Dispose(bool isDisposing)
        {
            MainContent?.Dispose();
            base.Dispose(isDisposing);
        }
        #endregion
    }
}
