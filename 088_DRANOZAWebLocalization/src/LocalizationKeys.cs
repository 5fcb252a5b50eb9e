namespace DRANOZA.Web.Localization;

/// <summary>
/// The localization keys of the form-factor names ProductExtensions shows; each key is its own
/// name, so with no resource for it the key itself is shown.
/// </summary>
public static class LocalizationKeys
{
    public const string BTEFormFactorShort = nameof(BTEFormFactorShort);
    public const string BatterySliverFormFactorShort = nameof(BatterySliverFormFactorShort);
    public const string BimodalBAHAFormFactorShort = nameof(BimodalBAHAFormFactorShort);
    public const string BimodalKansoFormFactorShort = nameof(BimodalKansoFormFactorShort);
    public const string BimodalNucleusFormFactorShort = nameof(BimodalNucleusFormFactorShort);
    public const string CICFormFactorShort = nameof(CICFormFactorShort);
    public const string CROSFormFactorShort = nameof(CROSFormFactorShort);
    public const string HeadPhoneFormFactorShort = nameof(HeadPhoneFormFactorShort);
    public const string LTEFormFactorShort = nameof(LTEFormFactorShort);
    public const string OpenEarFormFactor = nameof(OpenEarFormFactor);
    public const string OpenEarRectFormFactor = nameof(OpenEarRectFormFactor);
    public const string PhoneFormFactor = nameof(PhoneFormFactor);
    public const string RICFormFactor = nameof(RICFormFactor);
    public const string RIEFormFactor = nameof(RIEFormFactor);
    public const string RIEXImplantFormFactor = nameof(RIEXImplantFormFactor);
    public const string RechargeableFormFactor = nameof(RechargeableFormFactor);
}
