/*
 * Base for AutoREM view models that adds a three-valued mute state, a property-change event for
 * data binding, and abstract hooks each subclass implements for when a setting becomes active or
 * inactive.
 */
using System.ComponentModel;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    public abstract class AutoREMViewModelBase : BaseViewModel, INotifyPropertyChanged
    {
        public enum MuteState
        {
            Muted,
            NotMuted,
            /// <summary>
            /// NotSet separates "no choice yet" from either real mute choice.
            /// </summary>
            NotSet,
        };
        public event PropertyChangedEventHandler PropertyChanged;
        public abstract void NotifySettingToActive();
        public abstract void NotifySettingToInactive();

        public AutoREMViewModelBase(IStringServiceManager stringService = null, DelegateCommand closeCommand = null)
            : base(stringService, closeCommand)
        {
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
