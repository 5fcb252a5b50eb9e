/*
 * Tracks which patient screen mode is active and derives footer, Save and Fit visibility from it
 * for binding.
 */
using CyveZo.Fuse2.UICommon.Interfaces;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Patient.Models;

public class PatientContext : BindableBase, IPatientContext
{
    public bool IsPatientProfile
    {
        get => _IsPatientProfile;

        set
        {
            SetProperty(ref _IsPatientProfile, value);
            // Each mode setter applies its visibility set even when assigned false, and it does
            // not clear the other mode flags, so the last mode assigned wins. Profile mode shows
            // the footer and Fit; data logging shows the footer and Save.
            IsFooterVisible = true;
            IsSaveVisible = false;
            IsFitVisible = true;
        }
    }
    public bool IsDataLoggingOrTimeLine
    {
        get => _IsDataLoggingOrTimeLine;

        set
        {
            SetProperty(ref _IsDataLoggingOrTimeLine, value);
            IsFooterVisible = true;
            IsSaveVisible = true;
            IsFitVisible = false;
        }
    }
    public bool IsInSitu
    {
        get => _IsInSitu;

        set
        {
            SetProperty(ref _IsInSitu, value);
            // In-situ mode hides the footer and both buttons.
            IsFooterVisible = false;
            IsSaveVisible = false;
            IsFitVisible = false;
        }
    }
    public bool IsFooterVisible
    {
        get => _IsFooterVisible;
        set => SetProperty(ref _IsFooterVisible, value);
    }
    public bool IsSaveVisible
    {
        get => _IsSaveVisible;
        set => SetProperty(ref _IsSaveVisible, value);
    }
    public bool IsFitVisible
    {
        get => _IsFitVisible;
        set => SetProperty(ref _IsFitVisible, value);
    }
    private bool _IsPatientProfile;
    private bool _IsDataLoggingOrTimeLine;
    private bool _IsInSitu;
    private bool _IsFooterVisible;
    private bool _IsSaveVisible;
    private bool _IsFitVisible;
}
