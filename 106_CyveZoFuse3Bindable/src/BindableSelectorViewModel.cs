/*
 * Keeps a single selected item of T and validates each assignment against the ItemsSource of the
 * items control base. Null is always accepted; a non-null item that is not found in ItemsSource
 * gets an error message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableSelectorViewModel<T> : BindableItemsControlViewModel<T>, IBindableSelectorViewModel<T>
    {
        private readonly Func<T, string> _SelectedItemValidationFunction;

        private T _SelectedItem;

        public T SelectedItem
        {
            get { return _SelectedItem; }
            set { SetProperty(ref _SelectedItem, value, _SelectedItemValidationFunction); }
        }

        protected internal BindableSelectorViewModel()
        {
            // Bound once here so every set reuses the same delegate instead of creating a new one.
            _SelectedItemValidationFunction = ValidateSelectedItem;
        }

        private string ValidateSelectedItem(T value)
        {
            string errorMessage = null;

            if (value != null)
            {
                bool bExist = false;
                // The cast assumes ItemsSource is a Collection<T>. If ItemsSource is null or of
                // another type, the exception is swallowed and bExist stays false, so any non-null
                // item is reported as missing.
                try
                {
                    for (int i = 0; i < ((Collection<T>)ItemsSource).Count; i++)
                    {
                        T item = ((Collection<T>)ItemsSource)[i];
                        // Casting to object gives reference equality, so an equal but separate
                        // copy fails. Value types are compared by value instead.
                        if (typeof(T).IsValueType ? EqualityComparer<T>.Default.Equals(item, value) : (object)item == (object)value)
                        {
                            bExist = true;
                            break;
                        }
                    }
                }
                catch
                {
                }
                if (!bExist)
                {
                    errorMessage = "SelectedItem must be exist in ItemsSource or be null";
                }
            }

            return errorMessage;
        }
    }
}
