/*
 * A navigation view model that passes the name "Color" and the given ISyneNia to its base, and
 * adds only guards so that Initialize and Dispose each take effect once per cycle.
 */
#region Using Directives

using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using NavigationBaseViewModel = CyveZo.Fuse2.Theming.ViewModels.Support.NavigationBaseViewModel;

#endregion

namespace CyveZo.Fuse2.Theming.ViewModels.Colors
{
    /// <summary> </summary>
    public class ColorViewModel : NavigationBaseViewModel
    {
        #region Ctors

        /// <summary> Default constructor. </summary>
        public ColorViewModel() : this(null) { }

        /// <summary> </summary>
        public ColorViewModel(ISyneNia syneNia)
            : base(syneNia, "Color") { }

        #endregion

        #region Methods

        /// <summary> </summary>
        public override void Initialize()
        {
            // A second call while initialized does nothing, and Dispose clears the flag so that
            // initialization can run again.
            if (!IsInitialized)
            {
                base.Initialize();

                IsInitialized = true;
            }
        }

        /// <summary> </summary>
        public override void Dispose()
        {
            // An instance that was never initialized, or is already disposed, skips the base
            // Dispose.
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }

        #endregion
    }
}
