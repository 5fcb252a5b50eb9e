/*
 * Base class for presentation objects that raise PropertyChanged with event args from a
 * replaceable PropertyChangedArgsCache, whether the property is named by a string or by a lambda
 * selector; RaiseAllPropertiesChanged raises one event per public property of the runtime type.
 */
namespace CyveZo.Fuse.UI.Support
{
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Reflection;
	using CyveZo.Fuse.Common.Reflection;

	///<summary>Abstract presentation base intended for abstract UI presentation layer</summary>
	public abstract class PresentationBase : INotifyPropertyChanged
	{
		public PropertyChangedArgsCache ArgsCache
		{
			get
			{
				return _ArgsCache;
			}
			set
			{
				// Assigning null keeps the current cache, so this setter never leaves _ArgsCache
				// null.
				_ArgsCache = value ?? _ArgsCache;
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected virtual void RaisePropertyChanged<T>(Expression<System.Func<T>> propertySelector)
		{
			RaisePropertyChanged(_ArgsCache.GetArgs(propertySelector));
		}

		protected virtual void RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(_ArgsCache.GetArgs(propertyName));
		}
		private void RaisePropertyChanged(PropertyChangedEventArgs e)
		{
			// The local copy keeps the null check and the call on the same handler list.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		protected void RaiseAllPropertiesChanged()
		{
			foreach (PropertyInfo property in GetType().GetProperties() ?? new PropertyInfo[]{})
			{
				if (property != null)
				{
					RaisePropertyChanged(property.Name);
				}
			}
		}
		private PropertyChangedArgsCache _ArgsCache = new PropertyChangedArgsCache(null);
	}
}
