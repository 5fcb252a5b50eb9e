/*
 * Holds a label, value and tooltip fixed at construction. Because the setters are private, it
 * needs no change notification after it is built.
 */
using Prism.Mvvm;

using CyveZo.Fuse2.UICommon;

namespace TargetAndResponseViewer.ViewModels;

public class InformationViewModel : BaseViewModel
{
    public string Label { get; private set; }

    public string Value { get; private set; }

    public string Tooltip { get; private set; }

    public InformationViewModel(string label, string value, string tooltip)
    { 
        this.Label = label;
        this.Value = value;
        this.Tooltip = tooltip;
    }
}
