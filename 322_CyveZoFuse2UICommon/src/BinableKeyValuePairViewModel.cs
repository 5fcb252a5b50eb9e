using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.UICommon
{
	/// <summary>
	/// Since Key and Value in KeyValuePair<,> are readonly this class enables one to bind against these properties in WPF.
	/// </summary>
	/// <typeparam name="T">Type of the Key</typeparam>
	/// <typeparam name="U">Type of the Value</typeparam>
    public class BinableKeyValuePairViewModel<T, U> : BindableBase
	{
		/// <summary>
		/// The key is fixed at construction and raises no change notification; only Value notifies
		/// bindings.
		/// </summary>
		public T Key => _Key;

        private readonly T _Key;
		public U Value
		{
			get => _Value;
			set => SetProperty(ref _Value, value);
        }

		private U _Value;

		public BinableKeyValuePairViewModel(T key = default, U value = default)
		{
			_Key = key;
			_Value = value;
		}

		public override string ToString()
		{
			// A null Key or Value adds an empty string, so a pair with both null prints as a
			// single space.
			return Key?.ToString() + " " + Value?.ToString();
		}
	}
}
