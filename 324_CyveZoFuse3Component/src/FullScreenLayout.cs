/*
 * Wraps a header view model and a footer view model, both passed in by the caller, and forwards
 * setup and lookup calls to them. The header is configured by setting its properties directly.
 * Footer items go through the footer view model, with a boolean that tells the primary footer
 * (false) from the secondary footer (true). A negative index appends the items, and any other
 * index inserts them at that position.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;

using Prism.Mvvm;

using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;

using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Component
{
    public class FullScreenLayout : BindableBase, IFullScreenLayout, IDisposable
    {
        #region Properties

        public IMaterialHeaderViewModel HeaderViewModel { get; }

        public IFooterViewModel FooterViewModel { get; }

        #endregion Properties

        #region Constructors

        public FullScreenLayout(IMaterialHeaderViewModel headerViewModel, 
                                IFooterViewModel footerViewModel)
        {
            HeaderViewModel = headerViewModel;
            FooterViewModel = footerViewModel;
        }

        #endregion Constructors

        /// <summary>
        /// Empty here, so disposing releases nothing; because it is virtual, derived classes can
        /// add their own cleanup.
        /// </summary>
        protected virtual void Dispose(Boolean isDisposing)
        {
        }
        
        #region IFullScreenLayout Members

		/// <summary>
		/// Overwrites all four header properties on every call, and the automation id falls back to
		/// an empty string.
		/// </summary>
		public void InitializeHeader(ObjectName title, ICommand closeCommand, ObjectName toolTip, String closeButtonAutomationId = "")
		{
            HeaderViewModel.Title = title;
            HeaderViewModel.CloseCommand = closeCommand;
            HeaderViewModel.CloseButtonToolTip = toolTip;
            HeaderViewModel.CloseButtonAutomationId = closeButtonAutomationId;
        }
		
		public void InitializePrimaryFooter(IEnumerable<IBindableUIElementViewModel> footerItems, Int32 insertIndex = -1)
		{
			// With the default -1 or any negative index the items are appended; 0 inserts them
			// before the existing items.
			if (insertIndex >= 0)
            {
                FooterViewModel.InsertFooterItems(footerItems, insertIndex, false);
            }
            else
            {
                FooterViewModel.AddFooterItems(footerItems, false);
            }
		}
		
		public void InitializeSecondaryFooter(IEnumerable<IBindableUIElementViewModel> footerItems, Int32 insertIndex = -1)
		{
			if (insertIndex >= 0)
            {
                FooterViewModel.InsertFooterItems(footerItems, insertIndex, true);
            }
            else
            {
                FooterViewModel.AddFooterItems(footerItems, true);
            }
		}
		
		public IBindableUIElementViewModel GetFooterItem(String itemId, Boolean isSecondary = false)
		{
			return FooterViewModel.GetFooterItem(itemId, isSecondary);
		}

        #endregion IFullScreenLayout Members

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Follows the standard dispose pattern, so the object is not finalized after it has
            // been disposed explicitly.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
