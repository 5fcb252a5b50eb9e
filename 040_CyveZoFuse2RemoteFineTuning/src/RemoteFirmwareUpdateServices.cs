/*
 * Wraps the static CloudAgent calls that fetch remote firmware update entries, released firmware,
 * release notes and hearing-instrument details from the cloud. Each query method awaits one
 * CloudAgent call and hands back its result unchanged, except that release notes are copied into
 * an RFUNotesModel. On any failure the method logs the exception and rethrows it with `throw;`, so
 * callers still receive the original exception and stack trace. The class keeps no state between
 * calls, and Dispose does nothing.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    public sealed class RemoteFirmwareUpdateServices : IRemoteFirmwareUpdateServices
    {
        /// <summary>
        /// Passed as the first logger argument on the trace lines written before and after the
        /// cloud call, which sets them apart from the untagged debug lines.
        /// </summary>
        const string IXDETOR_TAG = "IXDETOR";

        #region IRemoteFirmwareUpdateServices Members
        /// <summary>
        /// Gets the RFUs and headset FW version present in cloud in future 
        /// </summary>
        /// <param name="patientId">Patient ID</param>
        /// <param name="modelRight">right HI</param>
        /// <param name="modelLeft">left HI</param>
        [RequiresInternet]
        public async Task<List<RemoteFirmwareUpdateDataModel>> GetAllRFUs(string patientId, HearingInstrumentDataModel modelRight, HearingInstrumentDataModel modelLeft)
        {
            CyveZoLogger.Instance.Log("Calling GetAllRFUs", Category.Debug);
            // Both catch blocks rethrow, so the return below runs only on success; a null returned
            // here therefore comes from the cloud agent itself.
            List<RemoteFirmwareUpdateDataModel> hearingInstrumentDataModels = null;
            try
            {
                CyveZoLogger.Instance.Log(IXDETOR_TAG, "JALLERIX => Cloud. CloudAgent.GetRFUListAsync", Category.Debug);
                // ConfigureAwait(true) resumes on the captured synchronization context, so the
                // caller's continuation runs where the call started.
                hearingInstrumentDataModels = await CloudAgent.GetRFUListAsync(patientId, modelRight, modelLeft).ConfigureAwait(true);
                // The null-conditional with `?? 0` logs a count of 0 rather than throwing when the
                // agent returns a null list.
                CyveZoLogger.Instance.Log(IXDETOR_TAG, $"JALLERIX <= Cloud. CloudAgent.GetRFUListAsync. Rfus returned: {hearingInstrumentDataModels?.Count ?? 0}", Category.Debug);
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                // ServiceException is logged through its own LogException, and every other
                // exception goes through the logger's LogXPlatformException; `throw;` then
                // rethrows without resetting the stack trace.
                sex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return hearingInstrumentDataModels;
        }

        /// <summary>
        /// Get all FW present in cloud
        /// </summary>
        /// <param name="releaseDate">This field will be used for filtering out released FW.</param>
        [RequiresInternet]
        public async Task<List<FirmwareModel>> GetRFUList(DateTimeOffset releaseDate)
        {
            List<FirmwareModel> firmwareModels = null;
            try
            {
                // The date is passed straight to the agent; this method applies no filtering of
                // its own.
                firmwareModels = await CloudAgent.GetAllReleasedFirmwaresAsync(releaseDate).ConfigureAwait(true);
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return firmwareModels;
        }


        /// <summary>
        /// Gets Clouds RFU release notes
        /// </summary>
        /// <param name="languageCode">preffred language code</param>
        /// <param name="firmwareVersion">FW Version</param>
        /// <returns>Returns release notes model</returns>
        [RequiresInternet]
        public async Task<RFUNotesModel> GetRFUReleaseNotesAsync(string languageCode, int firmwareVersion)
        {
            RFUNotesModel rfuNotes = null;
            try
            {
                RFUReleaseNotesDataModel rfu = await CloudAgent.GetRFUReleaseNotesAsync(languageCode, firmwareVersion).ConfigureAwait(true);
                // If the agent returns null, this line throws a NullReferenceException, which the
                // general catch below logs and rethrows.
                rfuNotes = new RFUNotesModel(rfu.LanguageCode, rfu.MarketingInfo, rfu.Version);
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
                throw;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return rfuNotes;
        }

        /// <summary>
        /// This would return hi(right/left independent) details from cloud
        /// </summary>
        /// <returns>Returns Device details - asynchronously</returns>
        [RequiresInternet]
        public async Task<HearingInstrumentDataModelCollection> GetCloudHIDataModelCollection(List<HearingInstrumentDataModel> hiModels)
        {
            HearingInstrumentDataModelCollection cloudHIModels = null;
            // FirstOrDefault takes only the first model for each side, so any further models with
            // the same EarSide are ignored.
            HearingInstrumentDataModel leftHi = hiModels.FirstOrDefault(hidm => hidm.EarSide == EarSide.Left);
            HearingInstrumentDataModel rightHi = hiModels.FirstOrDefault(hidm => hidm.EarSide == EarSide.Right);
            // When neither side is present, no cloud call is made and the method returns null.
            if (leftHi != null || rightHi != null)
            {
                try
                {
                    // A missing side is sent as a null ID and a null address, so a single
                    // instrument can be queried alone.
                    cloudHIModels = await CloudAgent.GetHIDetailsAsync(rightHi?.HIID, rightHi?.BTAddress, leftHi?.HIID, leftHi?.BTAddress).ConfigureAwait(true);
                }
                catch (CyveZo.XPlatform.Helpers.ServiceException sex)
                {
                    sex.LogException();
                    throw;
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogXPlatformException(ex);
                    throw;
                }
            }
            return cloudHIModels;
        }

        /// <summary>
        /// Gets the HI Details from Cloud for both Left and Right HIs.
        /// </summary>
        /// <param name="rightModel">Right HI details</param>
        /// <param name="leftModel">Left HI details</param>
        /// <returns>Returns Device details - asynchronously</returns>
        [RequiresInternet]
        public async Task<HearingInstrumentDataModelCollection> GetHICloudDetailsAsync(HearingInstrumentDataModel rightModel, HearingInstrumentDataModel leftModel)
        {
            HearingInstrumentDataModelCollection result = null;
            try
            {
                result = await CloudAgent.GetHIDetailsAsync(rightModel?.HIID, rightModel?.BTAddress, leftModel?.HIID, leftModel?.BTAddress).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {

        }
        #endregion
    }
}
