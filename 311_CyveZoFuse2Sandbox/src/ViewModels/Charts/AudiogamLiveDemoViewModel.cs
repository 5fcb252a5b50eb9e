/*
 * View model holding one bool flag, Is, whose setter goes through SetProperty so bindings hear of
 * changes. Initialize and Dispose forward to the base class behind an IsInitialized guard, so a
 * second Initialize or a Dispose before Initialize does nothing.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Charts
{
    public class AudiogamLiveDemoViewModel :BaseViewModel
    {
        #region fields

        bool _Is;

        #endregion

        #region properties

        public bool Is
        {
          get { return _Is; }
          set { SetProperty(ref _Is, value); }
        }

        #endregion

        #region constructors

        public AudiogamLiveDemoViewModel()
            :
            base(null, null)
        {
        }


        #endregion

        #region ICyveZoViewModel interface

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                // Set only after base.Initialize returns, so if that throws the flag stays false
                // and a later call retries.
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }

        #endregion
    }
}
