/*
 * Bindable selection state: the left and right products, a pinned ear side and a power-level
 * display flag, each raising change notifications through Prism's BindableBase.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Common;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.UICommon
{
    public class ProductSelection : Prism.Mvvm.BindableBase
    {
        private Product _LeftProduct;

        public Product LeftProduct
        {
            get
            {
                return _LeftProduct;
            }
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the current one, so assigning the same product again notifies nobody.
                SetProperty(ref _LeftProduct, value);
            }
        }

        private Product _RightProduct;

        public Product RightProduct
        {
            get
            {
                return _RightProduct;
            }
            set
            {
                SetProperty(ref _RightProduct, value);
            }
        }

        private EarSide _PinnedSide;

        public EarSide PinnedSide
        {
            get
            {
                return _PinnedSide;
            }
            set
            {
                SetProperty(ref _PinnedSide, value);
            }
        }

        /// <summary>
        /// Starts as true, so power levels show until this is set otherwise.
        /// </summary>
        private bool _ShowPowerLevels = true;

        public bool ShowPowerLevels
        {
            get
            {
                return _ShowPowerLevels;
            }
            set
            {
                SetProperty(ref _ShowPowerLevels, value);
            }
        }
    }
}
