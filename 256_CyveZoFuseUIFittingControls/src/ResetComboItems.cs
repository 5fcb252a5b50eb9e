/*
 * Holds a bindable list of reset choices and the chosen one, raising PropertyChanged when either
 * is replaced so a bound view refreshes. Each choice pairs an ObjectName with a ResetOptions
 * value.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using System.ComponentModel;

namespace CyveZo.Fuse.UI.FittingControls
{
	public class ResetComboItems : INotifyPropertyChanged
	{
		private ObservableList<ResetComboItem> _Values = new ObservableList<ResetComboItem>();
		public ObservableList<ResetComboItem> Values
		{
			get { return _Values; }
			// Replacing the list always notifies, even when the same instance is assigned again.
			set
			{
				_Values = value;
				NotifyChange(_ValuesArgs);
			}
		}

		private static readonly PropertyChangedEventArgs _ValuesArgs = new PropertyChangedEventArgs("Values");

		private ResetComboItem _SelectedValue;
		public ResetComboItem SelectedValue
		{
			get { return _SelectedValue; }
			set
			{
				// ResetComboItem defines no equality, so this is a reference comparison; an
				// equal-looking new item still notifies.
				if (value != _SelectedValue)
				{
					_SelectedValue = value;
					NotifyChange(SelectedValueArgs);
				}
			}
		}

		public static readonly PropertyChangedEventArgs SelectedValueArgs = new PropertyChangedEventArgs("SelectedValue");

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyChange(PropertyChangedEventArgs e)
		{
			// With no subscribers, the change is silently not announced.
			if (PropertyChanged != null) PropertyChanged(this, e);
		}
	}

	public class ResetComboItem
	{
		public ObjectName Name { get; set; }
		public ResetOptions Option { get; set; }

		public ResetComboItem(ObjectName name, ResetOptions option)
		{
			Name = name;
			Option = option;
		}
	}
}
