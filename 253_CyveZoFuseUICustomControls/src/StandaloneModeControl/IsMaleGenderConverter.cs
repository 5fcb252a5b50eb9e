/*
 * Maps a short gender code to a bool for WPF binding, where 0 gives true, and maps a bool back;
 * Convert stores the current patient, and ConvertBack checks it before returning a code.
 */
using System;
using System.Windows.Data;
using CyveZo.Fuse.StandaloneDomain;

namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
	public class IsMaleGenderConverter : IValueConverter
	{
		private SADomain _saDomain = SADomain.Instance;
		private SAPatient _CurrentPatient;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				_CurrentPatient = null;
				return false;
			}
			_CurrentPatient = _saDomain.CurrentPatient;

			// Any code other than 0, such as 1, yields false.
			if ((short)value == (short)0)
				return true;
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			SAPatient currentPatient = _saDomain.CurrentPatient;
			// A null Convert value clears the stored patient, so this check then passes for any
			// patient.
			if (_CurrentPatient != null && currentPatient != _CurrentPatient)
				return null;

			// Unchecking returns 1, not an unset code: false becomes 1 and true becomes 0.
			if ((bool)value)
				return (short)0;
			return (short)1;
		}
	}
}
