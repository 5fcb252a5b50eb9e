/*
 * Observable list of Item objects that raises collection-change notifications.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace CyveZo.Fuse.Library.Services
{
	public class Items : ObservableCollection<Item>
	{
		public Items() : base()
		{
		}
	}
}
