using System.ComponentModel;

namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// Error codes.
/// </summary>
public enum ErrorCodes
{
    /// <summary>Default Value.</summary>
    NotDefinied = 0x0000,

    /// <summary>Remote Fine-Tuning API Current Fitting data missing.</summary>
    [Description("RFT_600")]
    ERR_RFT_CURRENT_FIT_MISSING,

    /// <summary>Remote Fine-Tuning AES Base Key Version missing.</summary>
    [Description("RFT_601")]
    ERR_RFT_BASEKEYVERSION_MISSING,

    /// <summary>Remote Fine-Tuning type missing.</summary>
    [Description("RFT_602")]
    ERR_RFT_TYPE_MISSING,

    /// <summary>Remote Fine-Tuning BTAddress missing.</summary>
    [Description("RFT_603")]
    ERR_RFT_BTAddress_MISSING,

    /// <summary>Remote Fine-Tuning password missing.</summary>
    [Description("RFT_604")]
    ERR_RFT_SESSIONKEY_MISSING,

    /// <summary>Remote Fine-Tuning index missing.</summary>
    [Description("RFT_606")]
    ERR_RFT_INDEX_MISSING,

    /// <summary>Remote Fine-Tuning package missing.</summary>
    [Description("RFT_607")]
    ERR_RFT_PACKAGE_MISSING,

    /// <summary>Remote Fine-Tuning Store ID missing.</summary>
    [Description("RFT_608")]
    ERR_RFT_STOREID_MISSING,

    /// <summary>Remote Fine-Tuning user Session missing.</summary>
    [Description("RFT_609")]
    ERR_RFT_SESSION_MISSING,

    /// <summary>Remote Fine-Tuning Patient ID missing.</summary>
    [Description("RFT_610")]
    ERR_RFT_PATIENTID_MISSING,

    /// <summary>Remote Fine-Tuning ID missing.</summary>
    [Description("RFT_611")]
    ERR_RFT_ID_MISSING,

    /// <summary>Remote Fine-Tuning Package change is not allowed.</summary>
    [Description("RFT_612")]
    ERR_RFT_STATUS_UPDATE_NOT_ALLOWED,

    /// <summary>Remote Fine-Tuning Invalid Status.</summary>
    [Description("RFT_613")]
    ERR_RFT_STATUS_INVALID,

    /// <summary>Remote Fine-Tuning Invalid Package.</summary>
    [Description("RFT_614")]
    ERR_RFT_PACKAGE_INVALID,

    /// <summary>Remote Fine-Tuning Initial package missing.</summary>
    [Description("RFT_615")]
    ERR_RFT_INITIAL_PACKAGE_MISSING,

    /// <summary>Remote Fine-Tuning Input missing.</summary>
    [Description("RFT_616")]
    ERR_RFT_INPUT_MISSING,

    /// <summary>Remote Fine-Tuning Not Found.</summary>
    [Description("RFT_617")]
    ERR_RFT_NOTFOUND,

    /// <summary>Remote Fine-Tuning HIs not matched with package</summary>
    [Description("RFT_619")]
    ERR_RFT_HIS_NOTMATCHED,

    /// <summary>Remote Fine-Tuning update current RFT not allowed</summary>
    [Description("RFT_620")]
    ERR_RFT_UPDATECURRENTRFT_NOT_ALLOWED,

    /// <summary>Remote Fine-Tuning Platfrom version is invalid</summary>
    [Description("RFT_621")]
    ERR_RFT_PLATFORM_VERSION_INVALID ,
    
    /// <summary>The status needs to be delivered to the dispenser.</summary>
    [Description("RFT_622")]
    ERR_RFT_STATUS_REJECT_NOT_ALLOWED,
    
    /// <summary>Remote Fine-Tuning invalid patient is detected in JALLERIX</summary>
    [Description("RFT_623")]
    ERR_RFT_PATIENT_INVALID,

    /// <summary>Remote Fine-Tuning patient is not having the HIs</summary>
    [Description("RFT_624")]
    ERR_RFT_PATIENT_HIs_NOTFOUND,

    /// <summary>Remote Fine-Tuning patient's HIs are not matched with fitting package HIs</summary>
    [Description("RFT_625")]
    ERR_RFT_PATIENT_HIs_DONOTMATCH_FITING,

    /// <summary>Remote Fine-Tuning patient id is invalid</summary>
    [Description("RFT_626")]
    ERR_RFT_FSWPATIENTID_INVALID,

    /// <summary>Remote Fine-Tuning package has an invalid HI</summary>
    [Description("RFT_627")]
    ERR_RFT_PACKAGE_INVALID_HI,

    /// <summary>Remote Fine-Tuning patient guid is invalid</summary>
    [Description("RFT_628")]
    ERR_RFT_FSWPATIENTGUID_INVALID,

    /// <summary>Remote Fine-Tuning session is invalid</summary>
    [Description("RFT_629")]
    ERR_RFT_SESSION_INVALID,

    /// <summary>RSR package missing.</summary>
    [Description("RSR_500")]
    ERR_RSR_PACKAGE_NULL,

    /// <summary>RSR ID missing.</summary>
    [Description("RSR_501")]
    ERR_RSR_ID_NULL,

    /// <summary>RSR Status missing.</summary>
    [Description("RSR_502")]
    ERR_RSR_STATUS_NULL,

    /// <summary>RSR package invalid.</summary>
    [Description("RSR_504")]
    ERR_RSR_PACKAGE_INVALID,

    /// <summary>RSR null.</summary>
    [Description("RSR_505")]
    ERR_RSR_NULL,

    /// <summary>RSR details not found.</summary>
    [Description("RSR_506")]
    ERR_RSR_DETAILS_NOT_FOUND,

    /// <summary>RSR Invalid From Date.</summary>
    [Description("RSR_507")]
    ERR_RSR_FROMDATE_INVALID,

    /// <summary>RSR Invalid To Date.</summary>
    [Description("RSR_508")]
    ERR_RSR_TODATE_INVALID,

    /// <summary>RSR Invalid Date Range.</summary>
    [Description("RSR_509")]
    ERR_RSR_DATERANGE_INVALID,

    /// <summary>RSR Invalid patient.</summary>
    [Description("RSR_510")]
    ERR_RSR_PATIENT_INVALID,

    /// <summary>User id is invalid.</summary>
    [Description("SEC_01")]
    ERR_SEC_USER_INVALID,

    /// <summary>User is not active.</summary>
    [Description("SEC_02")]
    ERR_SEC_USER_INACTIVE,

    /// <summary>User is locked.</summary>
    [Description("SEC_03")]
    ERR_SEC_USER_LOCKED,

    /// <summary>User privacy is not accepted.</summary>
    [Description("SEC_04")]
    ERR_SEC_USER_PRIVACY,

    /// <summary>User not having proper authority.</summary>
    [Description("SEC_05")]
    ERR_SEC_NOT_AUTHORIZED,

    /// <summary>Store license has expired.</summary>
    [Description("SEC_06")]
    ERR_SEC_EXPIRED_LICENSE,

    /// <summary>Store license has revoked.</summary>
    [Description("SEC_07")]
    ERR_SEC_REVOKED_LICENSE,

    /// <summary>Access is forbidden.</summary>
    [Description("SEC_08")]
    ERR_SEC_ACCESS_FORBIDDEN,

    /// <summary>Trusted Bond failed for HI.</summary>
    [Description("SEC_09")]
    ERR_SEC_TRUSTED_BOND_FAILED_FOR_HI,

    /// <summary>Invalid partner token.</summary>
    [Description("SEC_10")]
    ERR_SEC_PARTNER_TOKEN_INVALID,

    /// <summary>Trusted partner cannot login as user.</summary>
    [Description("SEC_11")]
    ERR_SEC_PARTNER_USER_LOGIN_NOT_ALLOWED,
}
