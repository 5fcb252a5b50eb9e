using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Threading.Tasks;
namespace CyveZo.Fuse2.RemoteFineTuning;

/// <summary>
/// Patient consent services interface.
/// </summary>
public interface IPatientConsentServices
{
    /// <summary>
    /// Downloads the patient consent from the cloud.
    /// </summary>
    /// <param name="patientCloudId">The cloud patient id.</param>
    /// <param name="rightHiid">The right hearing instrument id.</param>
    /// <param name="leftHiid">The left hearing instrument id.</param>
    /// <param name="lastFittedId">The set number of the last applied fitting on the hearing instruments.</param>
    /// <param name="countryCode">ISO country code</param>
    /// <returns>The consent result.</returns>
    Task<ConsentResultModel?> DownloadConsent(string? patientCloudId, string? rightHiid, string? leftHiid, uint lastFittedId, string countryCode, string? firstName = null, string? lastName = null);

    /// <summary>
    /// Submits the patient consent to the cloud with the required parameters.
    /// </summary>
    /// <param name="patientCloudId">The cloud patient ID, empty if none has been assigned to the patient previously</param>
    /// <param name="patient">The patient to submit.</param>
    /// <param name="rightHi">The right hearing instrument.</param>
    /// <param name="leftHi">The left hearing instrument.</param>
    /// <returns>Empty string in case of failure, otherwise the assigned patient's cloudid</returns>
    Task<string?> SubmitConsent(string? patientCloudId, IPatient patient, HearingInstrumentDataModel? rightHi, HearingInstrumentDataModel? leftHi);
    
    /// <summary>
    /// Updates patientconsent details
    /// </summary>
    /// <param name="patientCloudId">The cloud patient cloud id</param>
    /// <param name="email">The patient Email.</param>
    /// <param name="firstname">The patient first name.</param>
    /// <param name="lastname">The patient last name.</param>
    Task<bool> UpdatePatientDetails(string patientCloudId, string email, string firstname, string lastname);
}
