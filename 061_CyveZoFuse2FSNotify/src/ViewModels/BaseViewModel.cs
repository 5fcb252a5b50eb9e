using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FSNotify.ViewModels
{
    /// <summary>
    /// Base ViewModel for the <see cref="FSNotify"/> Library.
    /// See <see cref="INotifyPropertyChanged"/> and <see cref="IDisposable"/> for more information.
    /// </summary>
    public class BaseViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Whether this view model has been disposed.
        /// </summary>
        protected bool IsDisposed { get; private set; }
        /// <summary>
        /// <see cref="IStringServiceManager"/> for this view model.
        /// </summary>
        public IStringServiceManager StringServiceManager { get; private set; }
        /// <summary>
        /// A <see cref="Dictionary{T, T}"/> of sting ids and their <see cref="ObjectName"/>.
        /// This can be bound to properties to show localised, translated strings.
        /// </summary>
        public Dictionary<string, ObjectName> Strings { get; private set; }
        /// <summary>
        /// Adds the strings to the <see cref="Strings"/> <see cref="Dictionary{T, T}"/> from the <paramref name="constantClass"/>.
        /// This will update all localised strings for all languages.
        /// </summary>
        /// <param name="constantClass">The constant class to add strings from.</param>
        public void AddStrings(Type constantClass)
        {
            if (constantClass == null || StringServiceManager == null)
                return;

            // Only public fields are read, and each must be static, since GetValue(null) throws
            // for an instance field.
            foreach (var fi in constantClass.GetFields().Where(fi => fi != null))
            {
                var id = fi.GetValue(null);

                // The key is the field name, not the id value, and Add throws on a duplicate key,
                // so adding the same class twice or two classes with a shared field name fails.
                // Fields holding null are skipped.
                if (id != null)
                    Strings.Add(fi.Name, StringServiceManager.GetString(id as string));
            }

            // The dictionary raises no change events of its own, so bindings re-read it only from
            // this one notification after all entries are in.
            RaisePropertyChanged(nameof(Strings));
        }
        /// <summary>
        /// Gets all localised, translated, <see cref="ObjectName"/>, for the <paramref name="stringId"/>.
        /// </summary>
        /// <param name="stringId">The string id to get all localised, translated, <see cref="ObjectName"/> for.</param>
        /// <returns>All localised, translated, <see cref="ObjectName"/> for the <paramref name="stringId"/>.</returns>
        public ObjectName GetString(string stringId)
        {
            return (!string.IsNullOrEmpty(stringId) && StringServiceManager != null) ? StringServiceManager.GetString(stringId) : null;
        }
        /// <summary>
        /// Notifies all property changed, by calling <see cref="BindableBase.RaisePropertyChanged(string)"/> for <see cref="Strings"/>.
        /// </summary>
        protected virtual void OnLanguageChanged()
        {
            // Entries are not fetched again; bindings re-read the same ObjectName values, which
            // per AddStrings cover all languages.
            RaisePropertyChanged(nameof(Strings));
        }

        #region Construction / Destruction

        /// <summary>
        /// Creates a new instance of <see cref="BaseViewModel"/>.
        /// </summary>
        /// <param name="stringService"></param>
        public BaseViewModel(IStringServiceManager stringService)
        {
            StringServiceManager = stringService;

            // A null service is allowed; AddStrings then adds nothing, GetString returns null and
            // language changes are never seen.
            if (StringServiceManager != null)
                StringServiceManager.AfterLanguageChange += OnAfterLanguageChange;

            Strings = new Dictionary<string, ObjectName>();
        }
        /// <summary>
        /// Forwards the call to <see cref="OnLanguageChanged()"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/>.</param>
        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            OnLanguageChanged();
        }

        /// <summary>
        /// The dispose method that releases all resources by this <see cref="BaseViewModel"/>.
        /// </summary>
        /// <param name="disposing">Whether to call this by directly calling into this or via the <see cref="Finalize()"/>,</param>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // On the finalizer path the service and dictionary are left alone, as they may already
            // be finalized.
            if (disposing)
            {
                // The event keeps this instance reachable from the service, so it must be unhooked
                // to stop updates and allow collection.
                if (StringServiceManager != null)
                    StringServiceManager.AfterLanguageChange -= OnAfterLanguageChange;

                Strings.Clear();
            }

            IsDisposed = true;
        }
        /// <summary>
        /// Calls <see cref="Dispose(bool)"/> with argument <see langword="true"/>, i.e. it disposed this object directly,
        /// and calls <see cref="System.GC.SuppressFinalize(object)"/> for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Destructor for the <see cref="BaseViewModel"/> class calling <see cref="Dispose(bool)"/>.
        /// </summary>
        /// <remarks>This calls <see cref="Dispose()"/> with argument <see langword="false"/>, i.e. it did not call this method directly.</remarks>
        ~BaseViewModel()
        {
            Dispose(false);
        }

        #endregion Construction / Destruction
    }
}
