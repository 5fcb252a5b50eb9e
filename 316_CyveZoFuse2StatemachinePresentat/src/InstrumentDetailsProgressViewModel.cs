/*
 * A plain settable data holder for one instrument's progress view: thumbnail state, model, form
 * factor, receiver, and the serial-number and firmware labels with their values.
 */
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class InstrumentDetailsProgressViewModel
{
    public ProgressStates Thumbnail { get; set; }

    public string ModelName { get; set; }

    public ObjectName Formfactor { get; set; }

    public ObjectName Receiver { get; set; }

    public ObjectName SerialNumberLabel { get; set; }

    public string SerialNumber { get; set; }

    public ObjectName FirmwareVersionLabel { get; set; }

    public string FirmwareVersion { get; set; }
}
