/*
 * Sets the contract shared by view models: initialization flags with sync and async variants,
 * loading state, navigation hooks held as delegates, and a bindable table of strings looked up by
 * id. It extends IDisposable, and DisposeLists takes params IList values so one call can release
 * several collections.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System;
    using System.Collections;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using CyveZo.Fuse3.Collections;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.XPlatform.Common;

    public interface IBaseViewModel : IDisposable
    {
        bool CanModify { get; set; }

        /// <summary>
        /// ContinueNavigation and IsNavigationVetoed are settable delegates, so the owner can swap
        /// the callback or veto check at run time; both are null until assigned.
        /// </summary>
        Action<bool> ContinueNavigation { get; set; }

        bool IsInDesignMode { get; }

        bool IsInitialized { get; set; }

        bool IsInitializedAsync { get; set; }

        bool IsLoading { get; set; }

        bool IsLoadingAsync { get; set; }

        Func<bool> IsNavigationVetoed { get; set; }

        IBindableHash<ObjectName> Strings { get; }

        IStringServiceManager StringService { get; set; }

        void AddStrings(Type constantClass);

        void ClearStrings();

        void DisposeList(IList list);

        void DisposeLists(params IList[] lists);

        string GetPhysicalString(string stringId);

        ObjectName GetString(params object[] args);

        ObjectName GetString(string stringId);

        void Initialize();

        Task InitializeAsync();

        void RaiseCanExecuteChanged(params ICommand[] command);

        void RemoveStrings(Type constantClass);

        bool UpdateString(string stringId, string value);
    }
}
