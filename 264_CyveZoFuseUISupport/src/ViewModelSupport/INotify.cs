/*
 * Property-change helpers: ChangeProperty stores a value only when the default equality comparer
 * finds it different, NotifyPropertyChanged takes the property name and sender from a lambda such
 * as () => this.Name, and ChangeAndNotifyPropertyChanged chains them, raising the event on change
 * or when forced.
 */
namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq.Expressions;

	public static class INotify
	{
		public static bool ChangeProperty<T>(ref T field, T value)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			field = value;
			return true;
		}

		public static void NotifyPropertyChanged<T>(this PropertyChangedEventHandler propertyChanged, Expression<Func<T>> memberExpression)
		{
			if (memberExpression == null)
			{
				throw new ArgumentNullException("memberExpression");
			}

			var body = memberExpression.Body as MemberExpression;
			if (body == null)
			{
				throw new ArgumentException("Lambda must return a property");
			}

			// Only a member read directly off a captured constant raises the event; any other
			// lambda shape passes these checks but raises nothing.
			var constantExpression = body.Expression as ConstantExpression;
			if (constantExpression != null)
			{
				var sender = Expression.Lambda(constantExpression).Compile().DynamicInvoke();
				if (propertyChanged != null)
				{
					propertyChanged(sender, new PropertyChangedEventArgs(body.Member.Name));
				}
			}
		}

		public static bool ChangeAndNotifyPropertyChanged<T>(this PropertyChangedEventHandler propertyChanged, ref T field, T value, Expression<Func<T>> memberExpression, bool isForced = false)
		{
			if (ChangeProperty(ref field, value) || isForced)
			{
				propertyChanged.NotifyPropertyChanged(memberExpression);
				return true;
			}

			return false;
		}
	}
}
