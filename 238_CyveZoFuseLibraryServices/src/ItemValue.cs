/*
 * ItemValue is a named choice with an optional id, and an Item lists its choices in an observable
 * ItemValues collection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyveZo.Fuse.Library.Services
{
	public class ItemValues : ObservableCollection<ItemValue>
	{
		public ItemValues()
			: base()
		{

		}
	}
	public class ItemValue : INotifyPropertyChanged
	{
		private string name;

        public event PropertyChangedEventHandler PropertyChanged;

		public ItemValue(string valueName)
		{
			name = valueName;
		}

        
		public ItemValue(string id, string valueName)
			: this(valueName)
		{
			Id = id;
		}

		public string Id
		{
			get;
			set;
		}
		
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
                // Only Name raises PropertyChanged; changing Id is silent.
                NotifyPropertyChanged("Name");
			}
		}

		public override string ToString()
		{
			// Returns the name as given, so ValueName may be null.
			return name;
		}

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
	}
}
