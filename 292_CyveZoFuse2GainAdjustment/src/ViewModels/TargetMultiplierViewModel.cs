using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels;

/// <summary>
/// Target multiplier view model
/// </summary>
public class TargetMultiplierViewModel : BaseViewModel
{
    /// <summary>
    /// Constructor
    /// </summary>
    public TargetMultiplierViewModel() : base(null)
    {
    }

    /// <summary>
    /// Value of the target multiplier.
    /// </summary>
    public int Value { get => _Value; set => SetProperty(ref _Value, value); }
    /// <summary>
    /// Holds a percentage such as 60 to 110, matched against SelectedValue of the list model.
    /// </summary>
    private int _Value;

    /// <summary>
    /// Automation identification of the target multiplier.
    /// </summary>
    public string AutomationId { get => _AutomationId; set => SetProperty(ref _AutomationId, value); }
    private string _AutomationId;

}
