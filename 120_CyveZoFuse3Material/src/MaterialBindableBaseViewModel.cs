/*
 * Base for bindable view models that stores property values, raises PropertyChanged, and keeps one
 * validation message per property name for INotifyDataErrorInfo. A derived setter calls
 * SetProperty, which writes the backing field, runs an optional callback, raises PropertyChanged
 * and then, when a validator is given, runs Validate on the thread pool through ValidateAsync.
 * Validate updates the shared Errors dictionary under a lock and raises ErrorsChanged for the
 * property whenever its entry is added, replaced or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Material
{
    public abstract class MaterialBindableBaseViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private readonly object _ValidationLock;

        /// <summary>
        /// Maps a property name to its current message; Validate only adds entries with a non-null
        /// message and removes the entry once the message turns null.
        /// </summary>
        public Dictionary<string, string> Errors { get; private set; }

        public bool HasErrors
        {
            // True while at least one property holds a non-null message.
            get { return Errors.Any(kv => kv.Value != null); }
        }

        protected MaterialBindableBaseViewModel()
        {
            Errors = new Dictionary<string, string>();
            _ValidationLock = new object();
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Func<T, string> validationFunc = null, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, null, validationFunc, propertyName);
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, Func<T, string> validationFunc = null, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without raising events or validating, so reassigning the
            // same value never revalidates the property.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            else
            {              
                // We need to set the value before raising the OnPropertyChanged event ('RaisePropertyChanged(propertyName)' down below!),
                // so that any INotifyPropertyChanged-'observer' reads the new value immediately,
                // in case he/she/it was listening/'snooping' for a specific property change...
                storage = value;
                // The callback runs after the store and before PropertyChanged, so it sees the new
                // value and listeners already see its side effects.
                onChanged?.Invoke();
                RaisePropertyChanged(propertyName);

                // Without a validator, any existing message for the property is left as it is;
                // with one, validation runs against the freshly stored value.
                if (validationFunc != null)
                    ValidateAsync(storage, validationFunc, propertyName).Await();

                return true;
            }
        }
        
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        protected void RaiseErrorsChanged([CallerMemberName] string propertyName = null)
        {
            this.OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs args)
        {
            ErrorsChanged?.Invoke(this, args);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null for a blank or unknown name, otherwise a one-item list holding the
            // stored message.
            return !string.IsNullOrWhiteSpace(propertyName)
                && Errors.ContainsKey(propertyName)
                ? new List<string>() { Errors[propertyName] }
                : null;
        }

        protected virtual Task ValidateAsync<T>(T value, Func<T, string> validationFunc, [CallerMemberName] string propertyName = null)
        {
            // Validate runs on a thread-pool thread, so ErrorsChanged handlers are raised on that
            // thread too.
            return Task.Run(() => Validate(value, validationFunc, propertyName));
        }

        protected virtual void Validate<T>(T value, Func<T, string> validationFunc, [CallerMemberName] string propertyName = null)
        {
            // The lock keeps concurrent validations from interleaving their reads and writes of
            // the shared Errors dictionary.
            lock (_ValidationLock)
            {
                // A missing validator yields a null message, which clears any stored one.
                var error = validationFunc != null ? validationFunc(value) : null;
                var oldError = Errors.ContainsKey(propertyName) ? Errors[propertyName] : null;

                // No event is raised when both old and new message are null; a replaced message
                // raises ErrorsChanged even if its text is unchanged.
                if (error == null && oldError != null)
                {
                    Errors.Remove(propertyName);
                    RaiseErrorsChanged(propertyName);
                }
                else if (error != null)
                {
                    if (oldError == null)
                    {
                        Errors.Add(propertyName, error);
                        RaiseErrorsChanged(propertyName);
                    }
                    else
                    {
                        Errors[propertyName] = error;
                        RaiseErrorsChanged(propertyName);
                    }
                }
            }
        }
    }
}
