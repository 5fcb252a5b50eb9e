using System;
using System.Collections.Generic;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Header and footer of a full screen view.
    /// </summary>
    public interface IFullScreenLayout : IDisposable
    {
        IMaterialHeaderViewModel HeaderViewModel { get; }
        IFooterViewModel FooterViewModel { get; }
        void InitializeHeader(ObjectName title, ICommand closeCommand, ObjectName toolTip, string closeButtonAutomationId = "");
        void InitializePrimaryFooter(IEnumerable<IBindableUIElementViewModel> footerItems, int insertIndex = -1);
        void InitializeSecondaryFooter(IEnumerable<IBindableUIElementViewModel> footerItems, int insertIndex = -1);
        IBindableUIElementViewModel GetFooterItem(string itemId, bool isSecondary = false);
    }
}
