/*
 * Item is a dependency object with a name, an id, a list of ItemValue choices and a SelectedValue
 * dependency property that bindings can target. Name and the SelectedValue wrapper raise
 * PropertyChanged; Id and Values do not.
 */
using System.ComponentModel;
using System.Windows;

namespace CyveZo.Fuse.Library.Services
{
	public class Item : DependencyObject, INotifyPropertyChanged
	{
        /// <summary>
        /// Registered without metadata, so the default is null and there is no change callback.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(ItemValue), typeof(Item));

        public event PropertyChangedEventHandler PropertyChanged;

        private string name;

		public Item()
		{
            // Values starts as an empty list so callers can add to it at once; Name stays null.
            Values = new ItemValues();
		}

		public Item(string itemName): this()
		{
			name = itemName;
		}

        public Item(string id, string itemName)
            : this(itemName)
        {
            Id = id;
        }


        public ItemValues Values
        {
            get;
            set;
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
                NotifyPropertyChanged("Name");
			}
		}

        public ItemValue SelectedValue
        {
            get { return (ItemValue)GetValue(SelectedValueProperty); }
            // Only this wrapper raises PropertyChanged; a binding or a direct SetValue on
            // SelectedValueProperty changes the value silently.
            set { SetValue(SelectedValueProperty, value);
            NotifyPropertyChanged("SelectedValue");
            }
        }
		public override string ToString()
		{
			// Null for an Item built with the parameterless constructor.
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
