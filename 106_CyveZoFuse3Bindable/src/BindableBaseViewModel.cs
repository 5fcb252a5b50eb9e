/*
 * Base view model that stores property values, raises change notifications and keeps at most one
 * validation message per property name. Setters call SetProperty, which assigns the value, runs an
 * optional callback and raises PropertyChanged. It then passes the new value to ValidateAsync,
 * which runs Validate on a task. Validate compares the validator's result with the stored message
 * under a lock, updates the dictionary and raises ErrorsChanged only when the message differs.
 * GetErrors and HasErrors read that dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Bindable
{
	public abstract class BindableBaseViewModel : Interfaces.IBindableBaseViewModel
	{      
        /// <summary>
        /// Guards reads and writes of the error dictionary, which ValidateAsync reaches from a
        /// thread-pool task.
        /// </summary>
        readonly object _ValidationLock;
        readonly IDictionary<string, string> _ErrorsDictionary;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public IDictionary<string, string> ErrorsDictionary
        {
            get
            {
                lock (_ValidationLock)
                {
                    return _ErrorsDictionary;
                }
            }
        }
        /// <summary>
        /// True once any property has a non-null message; Validate removes entries rather than
        /// storing null, so this is normally the same as having any entry.
        /// </summary>
        public bool HasErrors => ErrorsDictionary.Any(kv => kv.Value != null);

        protected BindableBaseViewModel()
		{
			_ErrorsDictionary = new Dictionary<string, string>();
			_ValidationLock = new object();
		}

        protected virtual bool SetProperty<T>(ref T storage, T value, Func<T, string> validationFunc = null, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, null, validationFunc, propertyName);
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, Func<T, string> validationFunc = null, [CallerMemberName] string propertyName = null)
		{
			// An equal value returns false before any callback, event or validation runs.
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return false;
			}

			storage = value;

            // The callback runs before PropertyChanged, so handlers already see any state it
            // updates.
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);

            if(validationFunc != null)
                ValidateAsync(storage, validationFunc, propertyName).Await();

			return true;
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			PropertyChanged?.Invoke(this, args);
		}

        protected void RaiseErrorsChanged([CallerMemberName] string propertyName = null)
        {
            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs args)
        {
            ErrorsChanged?.Invoke(this, args);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null for blank names and for names with no entry; otherwise it returns a
            // one-element list.
            if (string.IsNullOrWhiteSpace(propertyName) || !ErrorsDictionary.ContainsKey(propertyName))
                return null;

            return new List<string>() { ErrorsDictionary[propertyName] };
        }

        protected virtual Task ValidateAsync<T>(T value, Func<T, string> validationFunc, [CallerMemberName] string propertyName = null)
        {
            return Task.Run(() => Validate(value, validationFunc, propertyName));
        }

        protected virtual void Validate<T>(T value, Func<T, string> validationFunc, [CallerMemberName] string propertyName = null)
        {
            lock (_ValidationLock)
            {
                string newError = validationFunc?.Invoke(value);
                // A missing key counts as no error, the same as a null message.
                string oldError = ErrorsDictionary.ContainsKey(propertyName) ? ErrorsDictionary[propertyName] : null;

                if (newError != oldError)
                {
                    // For example, if the old message is "Required" and the validator now returns
                    // null, the entry is removed and ErrorsChanged fires.
                    if (newError == null && oldError != null)
                    {
                        ErrorsDictionary.Remove(propertyName);
                        RaiseErrorsChanged(propertyName);
                        return;
                    }

                    if (newError != null)
                    {
                        if (oldError == null)
                        {
                            // Add is used here because the key is known to be absent, as oldError
                            // was null.
                            ErrorsDictionary.Add(propertyName, newError);
                            RaiseErrorsChanged(propertyName);
                            return;
                        }
                        else
                        {
                            ErrorsDictionary[propertyName] = newError;
                            // ErrorsChanged is raised while the lock is still held, so handlers
                            // run before another validation can proceed.
                            RaiseErrorsChanged(propertyName);
                        }
                    }
                }
            }
        }
    }
}
