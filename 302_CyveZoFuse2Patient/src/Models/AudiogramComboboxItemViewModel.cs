/*
 * Wraps one audiogram as a combobox item and builds a display string from its creation date.
 */
using System;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Patient.Models;
public class AudiogramComboboxItemViewModel : BindableBase
{
    private ObjectName _CreationDateDisplay;
    private IAudiogram _Audiogram;

    public ObjectName CreationDateDisplay
    {
        get => _CreationDateDisplay;
        private set => SetProperty(ref _CreationDateDisplay, value);
    }

    public IAudiogram Audiogram
    {
        get => _Audiogram;
        private set => SetProperty(ref _Audiogram, value);
    }

    public AudiogramComboboxItemViewModel(IAudiogram audiogram)
    {
        if (audiogram is not null)
        {
            Audiogram = audiogram;
            DateTimeOffset creationDate = Audiogram.CreationDate;
            // The date is converted to a uint value and back, then shifted by the original offset;
            // .DateTime drops the offset, and ToString formats it in the current culture. With a
            // null audiogram, both properties stay null.
            var nonRFTDate = creationDate.ToUInt32().ToDateTimeOffset().Add(creationDate.Offset).DateTime;
            CreationDateDisplay = new ObjectName(-1, nonRFTDate.ToString());
        }
    }
}
