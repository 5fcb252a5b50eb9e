/*
 * A base view model for Prism views and dialogs that combines change notification carrying old and
 * new values, a per-instance string table, INotifyDataErrorInfo validation and dialog open and
 * close handling. Types passed to AddStrings are recorded so Dispose can remove them again, and
 * validation keeps a list of messages per property name and raises ErrorsChanged as that list
 * changes. When a dialog opens, DialogId, DialogContext and Title are read from its parameters,
 * then Initialize and InitializeAsync run whenever IsInitialized is false. Closing moves onto the
 * dispatcher thread, closes a nested dialog-aware context that has the same DialogId, then closes
 * this dialog through the dialog service or RequestClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Collections;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces.Events;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon;

public class BaseViewModel : 
    BindableBase, IBaseViewModel, IDisposable, ILazyInitializable, INavigationVetoHolder, INotifyDataErrorInfo, 
    ICyveZoDialogAware, ILoading
{
    #region Fields
    private readonly ViewModelString _ViewModelString;
    /// <summary>
    /// Maps a property name to its distinct messages. AddError always puts a message into a new
    /// list, so a key that exists means HasErrors is true.
    /// </summary>
    private readonly Dictionary<string, List<string>> _ErrorDictionary;
    /// <summary>
    /// Types given to AddStrings, in call order and with repeats, so Dispose can remove each one.
    /// RemoveStrings(Type) does not take a type off this list.
    /// </summary>
    private readonly List<Type> _StringIDTypes;
    /// <summary>
    /// Set while OnDialogOpened assigns DialogContext, so that the setter does not call
    /// OnDialogOpened again.
    /// </summary>
    private bool _IsIgnoreDialogContextChanged;
    private IDispatcher _Dispatcher;
    private bool _CanModify = true;
    private object _Title;
    private object _DialogContext;
    private bool _IsBlurBackgroundVisible;
    /// <summary>
    /// Both loading flags start true, so IsLoadingOrLoadingAsync stays true until both are cleared.
    /// </summary>
    private bool _IsLoading = true;
    private bool _IsLoadingAsync = true;
    #endregion

    #region Constructor
    public BaseViewModel(IStringServiceManager stringServiceManager = null, ICyveZoDialogService cyvezoDialogService = null)
    {
        // _ViewModelString is still null here, so the setter skips the assignment. The manager
        // takes effect through the ViewModelString constructor on the next line.
        StringService = stringServiceManager;
        CyveZoDialogService = cyvezoDialogService;
        _ViewModelString = new ViewModelString(stringServiceManager);
        _StringIDTypes = [];
        _ErrorDictionary = [];
    }
    #endregion

    public event EventHandler<RequestCloseEventArgs> RequestClose;

    #region Properties
    /// <summary>
    /// Reads the default value of the design-mode metadata. That value is true in a designer, and
    /// anything other than a bool gives false.
    /// </summary>
    public bool IsInDesignMode => DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue as bool? ?? false;
    public bool IsInitialized { get; set; }
    public bool IsInitializedAsync { get; set; }
    public ICyveZoDialogService CyveZoDialogService { get; }
    public IStringServiceManager StringService
    {
        get => _ViewModelString?.StringService;
        set
        {
            if (_ViewModelString != null && _ViewModelString.StringService != value)
            {
                _ViewModelString.StringService = value;
            }
        }
    }
    public IDispatcher Dispatcher => TryGetDispatcher();
    public IBindableHash<ObjectName> Strings => _ViewModelString?.Strings;
    public Action<bool> ContinueNavigation { get; set; }
    /// <summary>
    /// The default delegate never vetoes navigation.
    /// </summary>
    public Func<bool> IsNavigationVetoed { get; set; } = () => false;

    public bool CanModify
    {
        get => _CanModify;
        set => SetProperty(ref _CanModify, value);
    }
    public object Title
    {
        get => _Title;
        set => SetProperty(ref _Title, value);
    }
    public object DialogContext
    {
        get => _DialogContext;
        set
        {
            SetProperty(ref _DialogContext, value);
            // This check runs even when SetProperty found the value unchanged. Any dialog-aware
            // context set from outside therefore makes this view model open with that context's
            // DialogParameters.
            if (DialogContext is ICyveZoDialogAware cyvezoDialogAwareViewModel
                && !_IsIgnoreDialogContextChanged)
            {
                OnDialogOpened(cyvezoDialogAwareViewModel.DialogParameters).Await();
            }
        }
    }
    public bool IsBlurBackgroundVisible
    {
        get => _IsBlurBackgroundVisible;
        set => SetProperty(ref _IsBlurBackgroundVisible, value);
    }
    public virtual bool IsLoading
    {
        get => _IsLoading;
        set
        {
            // IsLoadingOrLoadingAsync is raised after every set, even when SetProperty returned
            // false.
            SetProperty(ref _IsLoading, value);
            RaisePropertyChanged(nameof(IsLoadingOrLoadingAsync));
        }
    }
    public virtual bool IsLoadingAsync
    {
        get => _IsLoadingAsync;
        set
        {
            SetProperty(ref _IsLoadingAsync, value);
            RaisePropertyChanged(nameof(IsLoadingOrLoadingAsync));
        }
    }
    public bool IsLoadingOrLoadingAsync => _IsLoading || _IsLoadingAsync;
    #endregion

    #region Public
    public virtual void Initialize()
    {
    }
    public virtual Task InitializeAsync()
    {
        return Task.FromResult<object>(null);
    }
    /// <summary>
    /// Equal values return false and raise nothing. Otherwise the new value is stored first, and
    /// handlers then get PropertyValueChangedEventArgs carrying both old and new values.
    /// </summary>
    protected override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value))
        {
            return false;
        }

        var oldValue = storage;
        storage = value;

        RaisePropertyValueChanged(oldValue, value, propertyName);

        return true;
    }
    /// <summary>
    /// The property named by an expression (() => Property), as SetProperty with its name.
    /// </summary>
    protected bool SetProperty<T>(ref T storage, T value, System.Linq.Expressions.Expression<Func<T>> property) =>
        SetProperty(ref storage, value, ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
    protected void RaisePropertyValueChanged<T>(T oldValue, T newValue, [CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(new PropertyValueChangedEventArgs<T>(propertyName, oldValue, newValue));
    }

    #region Strings Management
    /// <summary>
    /// Adding the same type twice lists it twice in _StringIDTypes, so Dispose removes it twice.
    /// </summary>
    public void AddStrings(Type constantClass)
    {
        if (_ViewModelString != null)
        {
            _ViewModelString.AddStrings(constantClass);
            _StringIDTypes.Add(constantClass);
            RaisePropertyChanged(nameof(Strings));
        }
    }
    public void RemoveStrings(Type constantClass)
    {
        if (_ViewModelString != null)
        {
            _ViewModelString.RemoveStrings(constantClass);
            RaisePropertyChanged(nameof(Strings));
        }
    }
    public void ClearStrings()
    {
        if (_ViewModelString != null)
        {
            _ViewModelString.ClearStrings();
            RaisePropertyChanged(nameof(Strings));
        }
    }
    /// <summary>
    /// A single string argument binds to this overload. Two or more arguments, as in
    /// GetString("Id", 1), go to the params overload and straight to StringService.
    /// </summary>
    public ObjectName GetString(string stringId)
    {
        return _ViewModelString?.GetString(stringId);
    }
    public ObjectName GetString(params object[] args)
    {
        return StringService.GetString(args);
    }
    /// <summary>
    /// Gives an empty string when there is no string holder.
    /// </summary>
    public string GetPhysicalString(string stringId)
    {
        return _ViewModelString == null ? string.Empty : _ViewModelString.GetPhysicalString(stringId);
    }
    public bool UpdateString(string stringId, string value)
    {
        return _ViewModelString != null && _ViewModelString.UpdateString(stringId, value);
    }
    /// <summary>
    /// Used by Dispose. It removes every recorded type, raising Strings each time, then empties the
    /// record.
    /// </summary>
    private void RemoveStrings()
    {
        if (_StringIDTypes != null)
        {
            foreach (var constantClass in _StringIDTypes)
            {
                RemoveStrings(constantClass);
            }
            _StringIDTypes.Clear();
        }
    }
    #endregion

    #region Validation   
    /// <summary>
    /// Old messages are dropped and announced before validating, so a view never shows stale
    /// errors. Both checks run even when the attribute check fails, because &amp;= does not
    /// short-circuit. For example, a failed attribute and a passing delegate return false, and only
    /// the attribute messages are stored.
    /// </summary>
    public bool ValidateProperty<TValue>(TValue value, Func<TValue, (bool isValid, IEnumerable<string> errors)> validationDelegate = null, [CallerMemberName] string propertyName = null)
    {
        _ErrorDictionary.Remove(propertyName);
        OnErrorsChanged(propertyName);

        var hasNoAttributeErrors = ValidatePropertyUsingAttributes(value, propertyName);
        var hasNoErrors = hasNoAttributeErrors;

        if (validationDelegate is not null)
        {
            hasNoErrors &= ValidatePropertyUsingDelegate(value, validationDelegate, propertyName);
        }

        return hasNoErrors;
    }
    public bool ValidatePropertyUsingAttributes<TValue>(TValue value, string propertyName)
    {
        bool isValid = true;

        // Only a public instance or static property of the runtime type is searched. An unknown
        // name gives no attributes, so the result is true and no errors are added.
        var allAttributes = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)?.GetCustomAttributes(typeof(ValidationAttribute)) ?? [];

        if (allAttributes.Any())
        {
            var context = new ValidationContext(this) { MemberName = propertyName };
            List<ValidationResult> results = new List<ValidationResult>();

            // TryValidateProperty checks the value against the attributes of the property named in
            // the context and fills results with one entry per failure.
            if (!Validator.TryValidateProperty(value, context, results))
            {
                isValid = false;

                foreach (var propertyAttrValidator in results)
                {
                    // Each attribute's ErrorMessage is treated as a string id and translated
                    // through FormatErrorMessage.
                    AddError(propertyName, FormatErrorMessage(propertyAttrValidator.ErrorMessage));
                }
            }
        }

        return isValid;
    }
    /// <summary>
    /// Falls back to the id itself when there is no string service or the lookup gives an empty
    /// value. For example, an untranslated "Err_Required" is shown as "Err_Required".
    /// </summary>
    private string FormatErrorMessage(string stringId)
    {
        var message = StringService?.GetString(stringId).StringValue;

        if (string.IsNullOrEmpty(message))
        {
            return stringId;
        }

        return message;
    }
    public bool ValidatePropertyUsingDelegate<TValue>(TValue value, Func<TValue, (bool isValid, IEnumerable<string> errors)> validationDelegate, string propertyName)
    {
        var hasNoErrors = true;
        // The errors sequence is read only when isValid is false. A result of true with messages
        // adds nothing.
        var validationResult = validationDelegate(value);
        if (!validationResult.isValid)
        {
            hasNoErrors = false;

            foreach (var error in validationResult.errors)
            {
                AddError(propertyName, error);
            }
        }

        return hasNoErrors;
    }
    public void AddError(string propertyName, string errorMessage)
    {
        // The list is created on the first error for a property.
        if (!_ErrorDictionary.TryGetValue(propertyName, out var valueErrors))
        {
            valueErrors = [];
            _ErrorDictionary[propertyName] = valueErrors;
        }

        // A repeated message is ignored and raises no ErrorsChanged.
        if (!valueErrors.Contains(errorMessage))
        {
            valueErrors.Add(errorMessage);
            OnErrorsChanged(propertyName);
        }
    }
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    protected virtual void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
    /// <summary>
    /// A null or blank name returns the messages of every property, flattened. An unknown name
    /// returns an empty sequence.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
        return string.IsNullOrWhiteSpace(propertyName)
            ? _ErrorDictionary.SelectMany(entry => entry.Value)
            : _ErrorDictionary.TryGetValue(propertyName, out var valueErrors) ? valueErrors : [];
    }
    public bool HasErrors => _ErrorDictionary.Any();
    #endregion

    /// <summary>
    /// Only Prism DelegateCommandBase instances are notified. Other ICommand entries and a null
    /// array are skipped.
    /// </summary>
    public void RaiseCanExecuteChanged(params ICommand[] command)
    {
        if (command is not null)
        {
            for (var i = 0; i < command.Length; i++)
            {
                if (command[i] is DelegateCommandBase delegateCommand)
                {
                    delegateCommand.RaiseCanExecuteChanged();
                }
            }
        }
    }
    public void DisposeLists(params IList[] lists)
    {
        if (lists != null)
        {
            for (var i = 0; i < lists.Length; i++)
            {
                var list = lists[i];
                DisposeList(list);
            }
        }
    }
    /// <summary>
    /// Each IDisposable item is disposed, then the list is emptied. Items that are not disposable
    /// are just removed.
    /// </summary>
    public void DisposeList(IList list)
    {
        if (list != null)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (item is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                item = null;
            }
            list.Clear();
            list = null;
        }
    }
    /// <summary>
    /// ErrorsChanged is not raised when errors are cleared here. Resetting the init flags makes a
    /// later OnDialogOpened run Initialize and InitializeAsync again.
    /// </summary>
    public virtual void Dispose()
    {
        RemoveStrings();
        ClearStrings();
        _ErrorDictionary?.Clear();
        IsInitialized = false;
        IsInitializedAsync = false;
    }
    #endregion

    #region CyveZoDialogAware
    public string DialogId { get; private set; }
    public IDialogParameters DialogParameters { get; private set; }
    public virtual Task<bool> CanCloseDialog()
    {
        return Task.FromResult(true);
    }
    public virtual Task OnDialogClosed()
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// Reads the keys "DialogId", "DialogContext" and "Title". A missing key leaves the current
    /// value, and null parameters go straight to initialization.
    /// </summary>
    public virtual async Task OnDialogOpened(IDialogParameters parameters)
    {
        if (parameters != null)
        {
            DialogParameters = parameters;

            var dialogId = parameters.SafeTryGetValue<string>("DialogId", out var dialogIdExists);
            if (dialogIdExists)
            {
                DialogId = dialogId;
            }

            var dialogContext = parameters.SafeTryGetValue<object>("DialogContext", out var dialogContextExists);
            if (dialogContextExists)
            {
                // The flag stops the DialogContext setter from calling OnDialogOpened with the
                // context's own parameters while this call is still running.
                _IsIgnoreDialogContextChanged = true;

                DialogContext = dialogContext;

                _IsIgnoreDialogContextChanged = false;
            }

            var viewTitle = parameters.SafeTryGetValue<ObjectName>("Title", out var titleExists);
            if (titleExists)
            {
                Title = viewTitle;
            }
        }

        // Initialize runs before InitializeAsync. IsInitialized is never set in this class, so
        // unless a subclass sets it, both run on every open.
        if (!IsInitialized)
        {
            Initialize();
            await InitializeAsync();
        }
    }
    public virtual async Task RaiseRequestClose(IDialogResult dialogResult = null, object cyvezoDialogService = null)
    {
        // From another thread, the call re-posts itself through the dispatcher. With no dispatcher
        // resolved, it runs on the current thread.
        if (Dispatcher?.CheckAccess() == false)
        {
            await Dispatcher.BeginInvoke(() => RaiseRequestClose(dialogResult, cyvezoDialogService).Await());
        }
        else
        {
            // The injected service is preferred, and otherwise the passed object is used if it is
            // an ICyveZoDialogService. This value is only passed on to the nested context, because
            // this dialog's own close below uses CyveZoDialogService.
            var cyvezoDlgService = CyveZoDialogService ?? cyvezoDialogService as ICyveZoDialogService;
            dialogResult.UpdateDialogResult(DialogParameters);

            // if dialog context view model aware, raise request close of it
            if (DialogContext is ICyveZoDialogAware cyvezoDialogAwareViewModel
                && cyvezoDialogAwareViewModel.DialogId == DialogId)
            {
                await cyvezoDialogAwareViewModel.RaiseRequestClose(dialogResult, cyvezoDlgService);
            }

            // raise request close of parent view model
            if (CyveZoDialogService is not null)
            {
                await CyveZoDialogService.ActualRaiseRequestCloseDialogAsync(DialogId, dialogResult, RequestClose);
            }
            else
            {
                RequestClose?.Invoke(this, new RequestCloseEventArgs(dialogResult));
            }
        }
    }
    /// <summary>
    /// Closes a dialog by id. With a dialog service, any id is passed on; without one, RequestClose
    /// is raised only when the id matches this DialogId.
    /// </summary>
    public async Task RaiseRequestCloseDialog(IDialogResult dialogResult, string dialogId)
    {
        if (Dispatcher?.CheckAccess() == false)
        {
            await Dispatcher.BeginInvoke(() => RaiseRequestCloseDialog(dialogResult, dialogId).Await());
        }
        else
        {
            dialogResult.UpdateDialogResult(DialogParameters);

            if (CyveZoDialogService is not null)
            {
                await CyveZoDialogService.RaiseRequestCloseDialogAsync(dialogId, dialogResult);
            }
            else if (dialogId == DialogId)
            {
                RequestClose?.Invoke(this, new RequestCloseEventArgs(dialogResult));
            }
        }
    }

    #endregion
    /// <summary>
    /// The first successful resolve is cached. A failure is swallowed and gives null, so the lookup
    /// is tried again on each later access until it succeeds.
    /// </summary>
    private IDispatcher TryGetDispatcher()
    {
        if (_Dispatcher is null)
        {
            try
            {
                _Dispatcher = ContainerLocator.Container.Resolve<IDispatcher>();
            }
            catch
            {
                // ignored
            }
        }
        return _Dispatcher;
    }
    /// <summary>
    /// Does nothing by default; subclasses can override it to act once the dialog is shown.
    /// </summary>
    public virtual Task OnDialogShown()
    {
        return Task.CompletedTask;
    }
}
