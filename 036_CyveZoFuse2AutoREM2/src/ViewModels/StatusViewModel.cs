/*
 * Holds a progress state and an optional message for binding, each set through SetProperty.
 * Initialize and Dispose are guarded by IsInitialized, so repeat calls do nothing. Clear returns
 * both properties to their empty values.
 */
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class StatusViewModel : BaseViewModel
    {
        #region private members

        private ProgressStates _Status;
        private ObjectName _Message;

        #endregion

        #region public properties

        public ProgressStates Status
        {
            get
            {
                return _Status;
            }

            set
            {
                SetProperty(ref _Status, value);
            }
        }

        public ObjectName Message
        {
            get
            {
                return _Message;
            }
            set
            {
                SetProperty(ref _Message, value);
            }
        }

        #endregion

        #region ctor

        public StatusViewModel() : base()
        {

        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Only the first call after construction or after Dispose reaches the base Initialize.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                // The flag is cleared before the base dispose runs, so a second Dispose does
                // nothing.
                IsInitialized = false;
                base.Dispose();
            }
        }

        #endregion IDisposable

        #region public methods

        /// <summary>
        /// Resets the state to ProgressStates.None and drops the message.
        /// </summary>
        public void Clear()
        {
            Status = ProgressStates.None;
            Message = null;
        }

        #endregion
    }
}
