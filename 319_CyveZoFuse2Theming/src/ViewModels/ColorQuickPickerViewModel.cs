/*
 * Holds the brand colour entries a quick-pick popup shows as StringResourceViewModel items. It
 * also exposes mouse-enter, leave and selection commands that the host assigns, since nothing here
 * sets or calls them. Initialize registers the nested string IDs, and Dispose releases the brand
 * colour list, both only once per initialization.
 */
using System;
using System.Collections.ObjectModel;
using CyveZo.Fuse2.Controls.Extended.WPF.Helper;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System.Windows.Input;

namespace CyveZo.Fuse2.Theming.ViewModels
{
    public class ColorQuickPickerViewModel
         : BaseViewModel
    {
        private ObservableCollection<StringResourceViewModel> _BrandColorsViewModels;
        public ObservableCollection<StringResourceViewModel> BrandColorsViewModels
        {
            get
            {
                return _BrandColorsViewModels;
            }

            set
            {
                SetProperty(ref _BrandColorsViewModels, value);
            }
        }

        public ICommand ColorSelectionMouseEnterCommand { get; set; }

        public ICommand ColorSelectionLeaveEnterCommand { get; set; }

        public ICommand ColorSelectionSelectedCommand { get; set; }

        public ColorQuickPickerViewModel() : base(null, null)
        {
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                IsInitialized = true;
            }
        }

        /// <summary>
        /// The guard means a second call, or a call before Initialize, does nothing. After
        /// base.Dispose, the brand colour collection is passed to DisposeLists inside a one-item
        /// collection expression.
        /// </summary>
        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                DisposeLists([BrandColorsViewModels]);
                   
                IsInitialized = false;
            }
        }

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> BrandColors = new Tuple<string, ObjectName>(nameof(BrandColors), new ObjectName(-1, "Brand Colors"));
        }
    }
}
