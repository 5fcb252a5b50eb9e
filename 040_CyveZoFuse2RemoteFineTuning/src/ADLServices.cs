/*
 * Fetches a patient's ADL records from the cloud and hands them to subscribers of ADLChanged.
 * GetADL gets a list of records for the given instruments, then loads each record's details,
 * unpacks its package contents and fills one ADLData per record through PreparePackageData. Each
 * path out of GetADL, whether success, no instruments, no list or an exception, ends in exactly
 * one ADLChanged raise. The failure paths go through Notify, which sends a single placeholder
 * item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Implemented interface for ADL Services
    /// </summary>
    public sealed class ADLServices : IADLServices, IDisposable
    {
        /// <summary>
        /// Raised once per GetADL call, either with the built ADLData list or with Notify's single
        /// placeholder.
        /// </summary>
        public event EventHandler<ADLEventArgs> ADLChanged;

        public ADLServices()
        {
        }

        /// <summary>
        /// Gets the ADL Data of the given hearing instruments and raises <see cref="ADLChanged"/>.
        /// </summary>
        /// <param name="count">The number of ADL items to fetch.</param>
        /// <param name="fittingSessionTokenRight">The fitting session token of the right instrument.</param>
        /// <param name="fittingSessionTokenLeft">The fitting session token of the left instrument.</param>
        /// <param name="patientID">The patient identifier.</param>
        /// <param name="algoPackage">The algo package.</param>
        [RequiresInternet]
        public async Task GetADL(int count, FittingSessionToken fittingSessionTokenRight, FittingSessionToken fittingSessionTokenLeft, string patientID, AlgoPackage algoPackage)
        {
            // Any exception below, including a bad Base64 payload in PreparePackageData, drops
            // every item collected so far and leads to Notify.
            try
            {
                // A null token gives a null model, so a single-instrument fitting passes one null
                // model on to the cloud calls.
                HearingInstrumentDataModel? hiModelRight = fittingSessionTokenRight?.ToHearingInstrumentDataModel();
                HearingInstrumentDataModel? hiModelLeft = fittingSessionTokenLeft?.ToHearingInstrumentDataModel();

                if (hiModelRight == null && hiModelLeft == null)
                {
                    Notify();
                    return;
                }


                List<ADLDataModel> adlList = new List<ADLDataModel>();

                // ConfigureAwait(true) resumes on the captured context, so ADLChanged is raised on
                // the caller's context, such as a UI thread.
                List<ADLDataModel> adlListForCount = await CloudAgent.GetADLListForCountAsync(hiModelRight, hiModelLeft, count, patientID).ConfigureAwait(true);
                adlList = adlListForCount;

                ADLEventArgs eventArgs = new();
                eventArgs.BinauralADLItems = new List<ADLData>();

                // A null list is the no-connection case; an empty list instead raises ADLChanged
                // with an empty item list.
                if (adlList != null)
                {
                    foreach (ADLDataModel adlItem in adlList)
                    {
                        // Records whose details come back null are left out, so the event can hold
                        // fewer items than the list.
                        ADLDataModel? adlDetails = await CloudAgent.GetADLDetailsAsync(adlItem.ADLId).ConfigureAwait(true);
                        if (adlDetails is not null)
                        {
                            RemoteContentPackage package = new();
                            package.DeSerializeData(adlDetails.ADLPackage);

                            // The received date comes from the list entry, not from the details.
                            // Side is left unset so PreparePackageData can set it.
                            ADLData binauralData = new ADLData { ReceivedDate = adlItem.ReceivedDate }; ;
                            foreach (RemoteContentPackageData packageData in package.PackageContents)
                            {
                                PreparePackageData(hiModelRight, hiModelLeft, binauralData, packageData, algoPackage);
                            }

                            eventArgs.BinauralADLItems.Add(binauralData);
                        }
                    }
                    // Raised only after all details are awaited, so subscribers get the whole
                    // batch at once.
                    RaiseADLChanged(this, eventArgs);
                }
                else
                {
                    // could not connect to cloud, so notify with an empty item
                    Notify();
                }
            }
            catch (ServiceException se)
            {
                Notify();
                se.LogException();
            }
            catch (Exception ex)
            {
                Notify();
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Raises the ADL changed event.
        /// </summary>
        /// <param name="sender">The sender, usually "this".</param>
        /// <param name="e">The <see cref="ADLEventArgs" /> instance containing the event data.</param>
        private void RaiseADLChanged(object sender, ADLEventArgs e)
        {
            // With no subscribers, nothing happens and the data is dropped.
            ADLChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Builds the failure result: one ADLData with Side None and no properties, rather than an
        /// empty list.
        /// </summary>
        private void Notify()
        {
            ADLEventArgs eventArgs = new();
            ADLData binauralData = new ADLData { Side = EarSide.None };
            eventArgs.BinauralADLItems = new List<ADLData>();
            eventArgs.BinauralADLItems.Add(binauralData);
            RaiseADLChanged(this, eventArgs);
        }

        /// <summary>
        /// Called once per package entry for the same ADLData, so Side builds up across calls.
        /// </summary>
        private void PreparePackageData(HearingInstrumentDataModel? hiModelRight, HearingInstrumentDataModel? hiModelLeft, ADLData binauralData, RemoteContentPackageData packageData, AlgoPackage algoPackage)
        {
            var payload = packageData.PayLoadContent;
            // An entry that deserializes to null is skipped and leaves binauralData unchanged.
            var data = Serializer.Deserialize<ADLPackageDataModel>(packageData.PayLoadContent);
            if (data == null)
            {
                return;
            }

            var rawBytes = Convert.FromBase64String(data.ADLRawData);
            var properties = ADLHelper.GetADLPropertiesFromRawBytes(rawBytes, algoPackage, true);

            EarSide side = EarSide.None;
            // The left instrument is checked first, so if both instruments have the same HIID, the
            // entry goes to the left side.
            if (hiModelLeft != null && packageData.HearingInstrumentID == hiModelLeft.HIID)
            {
                // here AdlData is updated with Left hearing aid packageData updated details.
                side = EarSide.Left;
                binauralData.LeftProperties = properties;
                // The whole array is replaced, so its length is whatever the payload holds rather
                // than the seven slots from the constructor.
                binauralData.LeftEnvironmentIds = data.ProgramEnvironmentIds;
            }
            else if (hiModelRight != null && packageData.HearingInstrumentID == hiModelRight.HIID)
            {
                // here AdlData is updated with Right hearing aid packageData updated details.
                side = EarSide.Right;
                binauralData.RightProperties = properties;
                binauralData.RightEnvironmentIds = data.ProgramEnvironmentIds;
            }

            // Example: a left entry sets Side to Left, and the next call then sets Both. When Side
            // is already Both, it takes this call's side instead.
            if (binauralData.Side == EarSide.Left || binauralData.Side == EarSide.Right)
            {
                binauralData.Side = EarSide.Both;
            }
            else
            {
                binauralData.Side = side;
            }
        }

        public void Dispose()
        {
        }
    }
}
