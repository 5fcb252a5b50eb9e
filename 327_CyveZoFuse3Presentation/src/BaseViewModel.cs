/*
 * Base view model that forwards all string lookups to an inner string service view model, tracks
 * loading and initialization flags, and takes part in the dialog lifecycle. When the inner string
 * service refreshes, it raises PropertyChanged for Strings so bindings reread it. OnDialogOpened
 * copies the dialog id, context and title from the parameters, then runs Initialize and
 * InitializeAsync if IsInitialized is false. RaiseRequestClose moves itself to the UI thread, lets
 * a matching dialog content close first, then closes through the dialog service or the
 * RequestClose event.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Prism.Ioc;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces.Events;
using CyveZo.Fuse3.Collections;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse3.Presentation
{
    public class BaseViewModel : BindableBase, IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
    {
        #region Fields

        /// <summary>
        /// Stays null when the parameterless constructor is used; every forwarding member then
        /// returns null or false, or does nothing.
        /// </summary>
        readonly IStringServiceViewModel                        _StringServiceViewModel;
        bool                                                    _IsDisposed;
        /// <summary>
        /// Set only while OnDialogOpened assigns DialogContext, so the setter does not call
        /// OnDialogOpened again from inside it.
        /// </summary>
        bool                                                    _IsIgnoreDialogContextChanged;
        /// <summary>
        /// Filled lazily by TryGetDispatcher and kept for later calls.
        /// </summary>
        IDispatcher                                             _Dispatcher;
        object                                                  _Title;
        object                                                  _DialogContext;
        bool                                                    _IsBlurBackgroundVisible;
        public event EventHandler<RequestCloseEventArgs>        RequestClose;

        #endregion Fields

        #region IStringServiceViewModel Props

        public IStringServiceManager StringService => _StringServiceViewModel?.StringService;
        public ICyveZoDialogService CyveZoDialogService { get; }

        #endregion IStringServiceViewModel Props

        #region IBaseViewModel

        public IDispatcher Dispatcher => TryGetDispatcher();

        public IBindableHash<ObjectName> Strings => _StringServiceViewModel?.Strings;



        /// <summary>
        /// Reads and writes the inner service's refresh callback; writes are dropped when there is
        /// no inner service.
        /// </summary>
        public Action RefreshStrings
        {
            get => _StringServiceViewModel?.RefreshStrings;
            set { if (_StringServiceViewModel is not null) _StringServiceViewModel.RefreshStrings = value; }
        }

        public bool             IsInitialized           { get; set;     }
        public bool             IsInitializedAsync      { get; set;     }

        public object           Title                   { get => _Title;           set => SetProperty( ref _Title, value );          }

        public object           DialogContext
        {
            get => _DialogContext;
            set
            {
                SetProperty( ref _DialogContext, value );
                // dialog content can be changed without call OnDialogOpened
                // in this case viewmodel still can call Close dialog method
                // it check the content implemented Dialog aware interface
                if(DialogContext is ICyveZoDialogAware cyveZoDialogAwareContext && !_IsIgnoreDialogContextChanged)
                {
                    // Adopts the new content's parameters, so this view model takes its DialogId
                    // and can close the same dialog even without its own OnDialogOpened call.
                    OnDialogOpened( cyveZoDialogAwareContext.DialogParameters ).Await();
                }
            }
        }
        public bool             IsBlurBackgroundVisible { get => _IsBlurBackgroundVisible; set => SetProperty( ref _IsBlurBackgroundVisible, value );          }

        public string           DialogId                { get; private set;     }
        public IDialogParameters DialogParameters       { get; private set;     }

        bool _IsLoading = true;     // default is true until init is completed
        /// <summary>
        /// IsLoadingOrLoadingAsync is computed, so its change is raised by hand each time either
        /// flag is set.
        /// </summary>
        public bool             IsLoading               { get => _IsLoading; set { SetProperty( ref _IsLoading, value ); RaisePropertyChanged(nameof(IsLoadingOrLoadingAsync)); } }

        bool _IsLoadingAsync = true;// default is true until async init is completed
        public bool             IsLoadingAsync          { get => _IsLoadingAsync; set { SetProperty( ref _IsLoadingAsync, value ); RaisePropertyChanged(nameof(IsLoadingOrLoadingAsync)); } }

        /// <summary>
        /// Stays true until both flags are false; for example IsLoading false and IsLoadingAsync
        /// true still gives true.
        /// </summary>
        public bool IsLoadingOrLoadingAsync             { get => _IsLoading || _IsLoadingAsync; }

        #endregion IBaseViewModel


        #region Constructor / Destructor

        public BaseViewModel()
        {
        }

        public BaseViewModel( IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService = null )
        {
            // Wraps the manager in its own StringServiceViewModel and points its refresh callback
            // at this view model's Strings notification.
            _StringServiceViewModel = new StringServiceViewModel( stringServiceManager )
            {
                RefreshStrings  = () => RaisePropertyChanged(nameof(Strings))
            };
            CyveZoDialogService = cyvezoDialogService;
        }

        public BaseViewModel( IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService = null )
        {
            // set as IStringServiceViewModel, IStringServiceManager properties refeference to this one
            _StringServiceViewModel                 = stringServiceViewModel;
            // Replaces any refresh callback already on the passed instance, so a shared instance
            // notifies only the view model built last.
            if(_StringServiceViewModel is not null) _StringServiceViewModel.RefreshStrings  = () => RaisePropertyChanged(nameof(Strings));
            CyveZoDialogService                    = cyvezoDialogService;
        }

        /// <summary>
        /// Resolves the dispatcher from the Prism container at most once per success; a failed
        /// resolve is swallowed and returns null, and the next call tries again because the field
        /// stays null.
        /// </summary>
        IDispatcher TryGetDispatcher()
        {
            if ( _Dispatcher == null )
            {
                try
                {
                    _Dispatcher = ContainerLocator.Container.Resolve<IDispatcher>();
                }
                catch ( Exception ) { }
            }

            return _Dispatcher;

        }


        /// <summary>
        /// Runs its body once; later calls find _IsDisposed set and do nothing.
        /// </summary>
        protected virtual void  Dispose( bool disposing)
        {
            if ( !_IsDisposed )
            {
                if ( disposing )
                {
                    if(_StringServiceViewModel is not null)
                    {
                        // The callback is cleared before disposal so the inner service can no
                        // longer raise PropertyChanged on this view model.
                        _StringServiceViewModel.RefreshStrings  = null;
                        ((IDisposable)_StringServiceViewModel).Dispose();
                    }
                    IsInitialized       = false;
                    IsInitializedAsync  = false;
                }

                _IsDisposed                  = true;
            }
        }


        #endregion Constructor / Destructor

        /// <summary>
        /// Runs this action on UI thread.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="dispatcherPriority">Priority</param>
        protected Task RunOnUIThread( Action action, DispatcherPriority dispatcherPriority = DispatcherPriority.Normal )
        {
            // With no dispatcher the action is not run and an already completed task is returned.
            return Dispatcher?.BeginInvoke( action, dispatcherPriority ) ?? Task.CompletedTask;
        }


        /// <summary>
        /// Called when [initialized].
        /// </summary>
        public virtual void Initialize()                    { }
        /// <summary>
        /// Completes at once; derived classes override it for async setup.
        /// </summary>
        public virtual Task InitializeAsync()               { return Task.FromResult<object>(null); }

        /// <summary>
        /// Registers a string constants class.
        /// </summary>
        /// <param name="constantClass"></param>
        public void AddStrings(Type constantClass)          => _StringServiceViewModel?.AddStrings(constantClass);

        /// <summary>
        /// Clears all strings.
        /// </summary>
        public void ClearStrings()                          => _StringServiceViewModel?.ClearStrings();

        /// <summary>
        /// Returns null when there is no inner string service.
        /// </summary>
        public string GetPhysicalString(string stringId)    => _StringServiceViewModel?.GetPhysicalString( stringId );

        public ObjectName GetString(string stringId)        => _StringServiceViewModel?.GetString( stringId );

        /// <summary>
        /// Unregisters a string constants class.
        /// </summary>
        /// <param name="constantClass"></param>
        public void RemoveStrings(Type constantClass)       => _StringServiceViewModel?.RemoveStrings( constantClass );

        /// <summary>
        /// Updates the cached/registered string with the supplied value.
        /// </summary>
        /// <param name="stringId"></param>
        /// <param name="value"></param>
        public bool UpdateString(string stringId, string value)
                                                            => _StringServiceViewModel?.UpdateString( stringId, value ) ?? false;

        /// <summary>
        /// Returns false when there is no inner string service, the same as UpdateString.
        /// </summary>
        public bool UpdateStringTranslation(string stringId, string value)
                                                            => _StringServiceViewModel?.UpdateStringTranslation( stringId, value ) ?? false;

        /// <summary>
        /// Passes true so managed parts are released, then skips finalization.
        /// </summary>
        public void             Dispose()                           { Dispose( true ); GC.SuppressFinalize( this ); }

        /// <summary>
        /// Allows closing by default; derived classes override it to refuse.
        /// </summary>
        public virtual Task<bool>   CanCloseDialog()                            { return Task.FromResult( true ); }
        public virtual Task         OnDialogClosed()                            { return Task.CompletedTask; }
        public virtual async Task   OnDialogOpened( IDialogParameters parameters )   
        { 
            if(parameters is not null)
            {
                DialogParameters = parameters;
                // Only keys that are present overwrite the current values; a missing DialogId,
                // context or title leaves the old one.
                var tmpDialogId = parameters.SafeTryGetValue<string>( "DialogId", out var parsed ); if(parsed) DialogId = tmpDialogId;
                var tmpContext = parameters.SafeTryGetValue<object>( "DialogContext", out parsed ); if(parsed) 
                {
                    // The flag is raised around the assignment so the DialogContext setter does
                    // not treat this as new content and re-enter OnDialogOpened.
                    _IsIgnoreDialogContextChanged = true;
                    DialogContext = tmpContext; 
                    _IsIgnoreDialogContextChanged = false;
                }
                // Title is read as an ObjectName, not as a plain string.
                var tmpTitle = parameters.SafeTryGetValue<ObjectName>( "Title", out parsed ); if(parsed) Title = tmpTitle;
            }
            // The synchronous Initialize runs before the awaited InitializeAsync.
            if ( !IsInitialized ) 
            {
                Initialize(); 
                await InitializeAsync(); 
            }
        }

        /// <summary>
        /// The own dialog service takes precedence. The passed object is used only when it is an
        /// ICyveZoDialogService.
        /// </summary>
        public virtual async Task RaiseRequestClose( IDialogResult dialogResult = null, object cyvezoDialogService = null )
        {
            // CheckAccess false means the caller is off the UI thread, so the call is posted again
            // at Render priority; with no dispatcher the comparison is false and the method runs
            // in place.
            if (Dispatcher?.CheckAccess() == false)
            {
                await Dispatcher.BeginInvoke( () => RaiseRequestClose( dialogResult, cyvezoDialogService ).Await(), DispatcherPriority.Render );
            }
            else
            {
                // only the dialog view model has a valid dialog service
                var resDialogService = CyveZoDialogService ?? cyvezoDialogService as ICyveZoDialogService;
                // The result is updated with DialogParameters before the content or the service
                // receive it.
                dialogResult.UpdateDialogResult( DialogParameters );

                // first allow the dialog content to make ResultParameters
                if ( DialogContext is ICyveZoDialogAware aware && aware.DialogId == DialogId )
                {
                    // The content gets the resolved service, so content without a service of its
                    // own can still close through this one.
                    await aware.RaiseRequestClose( dialogResult, resDialogService );
                }

                // The test uses the own service, not the resolved one; when only the passed
                // service exists, the RequestClose event is raised instead.
                if ( CyveZoDialogService != null )
                {
                    // apply result parameters to dialog parameters what raise close
                    await CyveZoDialogService.ActualRaiseRequestCloseDialogAsync( DialogId, dialogResult, RequestClose );
                }
                else
                {

                    RequestClose?.Invoke( this, new RequestCloseEventArgs( dialogResult ) );
                }
            }
        }

        /// <summary>
        /// Unlike RaiseRequestClose, this method does not notify the dialog content, and the target
        /// id is given by the caller.
        /// </summary>
        public async Task RaiseRequestCloseDialog( IDialogResult dialogResult, string dialogId )
        {
            if (Dispatcher?.CheckAccess() == false)
            {
                await Dispatcher.BeginInvoke( () => RaiseRequestCloseDialog( dialogResult, dialogId ).Await(), DispatcherPriority.Render );
            }
            else
            {
                dialogResult.UpdateDialogResult( DialogParameters );
                // With a service, any dialog id is closed; without one, the event is raised only
                // when the id matches this view model's DialogId.
                if ( CyveZoDialogService != null ) await CyveZoDialogService.RaiseRequestCloseDialogAsync( dialogId, dialogResult );
                else if ( dialogId == DialogId ) RequestClose?.Invoke( this, new RequestCloseEventArgs( dialogResult ) );
            }
        }

        /// <summary>
        /// Default hook that does nothing; derived classes override it to react once the dialog is
        /// shown.
        /// </summary>
        public virtual Task OnDialogShown()
        {
            return Task.CompletedTask;
        }
    }
}
