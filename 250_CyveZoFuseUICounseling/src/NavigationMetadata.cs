/*
 * Checks and holds the three values one navigation needs: a type, a destination page and a
 * container control. Any missing argument is rejected with an exception whose text comes from the
 * string service. The values are exposed only through getters, so they cannot change after
 * construction.
 */
namespace CyveZo.Fuse.UI.Counseling
{
	using CyveZo.Fuse.Domain;
	using CyveZo.Fuse.Support;
	using System;
	using System.Text;
	using System.Windows.Controls;

	public class NavigationMetadata
	{
		private Type _Type;
		private Page _Destination;
		private ContentControl _Container;

		public NavigationMetadata(Type type, Page destination,
										ContentControl container, Library.StringService.IStringServiceManager strManager)
		{
			if (null == type)
			{
				// The looked-up text is used as a format string, and the parameter's name fills
				// its single placeholder.
				Common.ObjectName actionName = strManager.GetString(LocaleStrings.BadParameter);
				string msg = string.Format(actionName.StringValue, "type");
				throw new Exception(msg);
			}

			if (null == container)
			{
				Common.ObjectName actionName = strManager.GetString(LocaleStrings.BadParameter);
				string msg = string.Format(actionName.StringValue, "container");
				throw new Exception(msg);
			}

			// Destination may be null only when the container's runtime type derives from Window.
			// IsSubclassOf is strict, so a container whose type is exactly Window still needs a
			// destination.
			if (!container.GetType().IsSubclassOf(typeof(System.Windows.Window))
											&& null == destination)
			{
				Common.ObjectName actionName = strManager.GetString(LocaleStrings.BadParameter);
				string msg = string.Format(actionName.StringValue, "destination");
				throw new Exception(msg);
			}

			this._Type = type;
			this._Destination = destination;
			this._Container = container;
		}
		private class LocaleStrings
		{
			/// <summary>
			/// This is the key passed to the string service for the bad-parameter message; all
			/// three argument checks share it.
			/// </summary>
			public const string BadParameter = "2012";
		}

		public Type Type { get { return this._Type; } }

		public Page Destination { get { return this._Destination; } }

		public ContentControl Container { get { return this._Container; } }
	}
}
