/*
 * Reads and updates remote service requests through static CloudAgent calls, and turns a
 * serialized request package into questionnaire, settings and patient-message models. The cloud
 * methods do not rethrow. They return a tuple whose first item is true only when an
 * InternetConnectionException was caught, while the payload keeps its default value of null or
 * false on any failure. The status update also returns the ServiceException it caught.
 * DeserializePackage sends each package entry, by its RsrType, to private helpers. These
 * deserialize the entry's payload string and use the EnvironmentMapper to resolve program
 * environments and feature string IDs. No state is kept between calls.
 */
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Exceptions;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using RSRStatus = CyveZo.XPlatform.CloudCommonData.RSRStatus;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    public sealed class RemoteServiceRequestServices : IRemoteServiceRequestServices
    {
        /// <summary>
        /// Passed as the first logger argument on the trace lines written before and after the
        /// cloud call.
        /// </summary>
        private const string IXDETOR_TAG = "IXDETOR";

        #region IRemoteServiceRequestServices Members

        /// <summary>
        /// For SmartFit
        /// Gets all available remote service requests for specified hearing instruments to the given patient from the cloud service.
        /// </summary>
        /// <param name="patientId">Patient ID</param>
        /// <param name="modelRight">right HI</param>
        /// <param name="modelLeft">left HI</param>
        /// <returns>A list of model objects</returns>
        [RequiresInternet]
        public async Task<Tuple<bool, List<RemoteServiceRequestDataModel>>> GetAllRemoteServiceRequests(string patientId, HearingInstrumentDataModel modelRight, HearingInstrumentDataModel modelLeft)
        {
            CyveZoLogger.Instance.Log("Calling GetAllRemoteServiceRequests", Category.Debug);
            // Stays null unless the agent call completes.
            List<RemoteServiceRequestDataModel> rsrs = null;
            bool isInternetLost = false;
            try
            {
                rsrs = await CloudAgent.GetAllRemoteServiceRequestsForGivenHIsAsync(patientId, modelRight, modelLeft).ConfigureAwait(true);
                CyveZoLogger.Instance.Log("GetAllRemoteServiceRequests Succedded", Category.Debug);
            }
            catch (InternetConnectionException)
            {
                isInternetLost = true;
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
            }
            // For example, the result is (true, null) when offline, (false, null) after a service
            // error, and (false, list) on success.
            return new Tuple<bool, List<RemoteServiceRequestDataModel>>(isInternetLost, rsrs);
        }

        /// <summary>
        /// For SF-App
        /// Gets all available remote service requests to the given patient from the cloud service.
        /// </summary>
        /// <param name="patientId">Patient ID</param>
        /// <returns>A list of model objects</returns>
        [RequiresInternet]
        public async Task<Tuple<bool, List<RemoteServiceRequestDataModel>>> GetAllRemoteServiceRequests(string patientId)
        {
            CyveZoLogger.Instance.Log("Calling GetAllRemoteServiceRequests", Category.Debug);
            List<RemoteServiceRequestDataModel> rsrs = null;
            bool isInternetLost = false;
            try
            {
                CyveZoLogger.Instance.Log(IXDETOR_TAG, $"JALLERIX => Cloud: GetAllRemoteServiceRequestsForPatient({patientId})", Category.Debug);
                rsrs = await CloudAgent.GetAllRemoteServiceRequestsForPatient(patientId).ConfigureAwait(true);
                // The null-conditional with `?? 0` logs a count of 0 when the agent returns null.
                CyveZoLogger.Instance.Log(IXDETOR_TAG, $"JALLERIX <= Cloud: GetAllRemoteServiceRequestsForPatient({patientId}). Returned rsrs: {rsrs?.Count ?? 0}", Category.Debug);
            }
            catch (InternetConnectionException)
            {
                isInternetLost = true;
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
            }
            return new Tuple<bool, List<RemoteServiceRequestDataModel>>(isInternetLost, rsrs);
        }

        /// <summary>
        /// Gets a single remote service request using its identifier from the cloud service.
        /// </summary>
        /// <param name="rsrId">Remote service request ID</param>
        /// <returns>A RemoteServiceRequestDataModel object</returns>
        [RequiresInternet]
        public async Task<Tuple<bool, RemoteServiceRequestDataModel>> GetRemoteServiceRequestDetail(string rsrId)
        {
            CyveZoLogger.Instance.Log("Calling GetRemoteServiceRequestDetail", Category.Debug);
            // Stays null on any failure, so a null second item with a false flag means the request
            // could not be read for a reason other than connectivity.
            RemoteServiceRequestDataModel rsr = null;
            bool isInternetLost = false;
            try
            {
                rsr = await CloudAgent.GetRemoteServiceRequestDetailAsync(rsrId).ConfigureAwait(true);
                CyveZoLogger.Instance.Log("GetRemoteServiceRequestDetail Succedded", Category.Debug);
            }
            catch (InternetConnectionException)
            {
                isInternetLost = true;
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
            }

            return new Tuple<bool, RemoteServiceRequestDataModel>(isInternetLost, rsr);
        }

        /// <summary>
        /// Updates status of a remote service request.
        /// </summary>
        /// <param name="rsr">Remote service request</param>
        /// <returns>A boolean value denoting if the status was updated or not</returns>
        [RequiresInternet]
        public async Task<Tuple<bool, bool, CyveZo.XPlatform.Helpers.ServiceException>> UpdateRemoteServiceRequestStatus(RemoteServiceRequestDataModel rsr)
        {
            CyveZoLogger.Instance.Log("Calling RemoteServiceRequestDataModel", Category.Debug);
            // Stays false unless the agent call returns, so false can mean either a failed call or
            // a status the agent did not update.
            bool result = false;
            bool isInternetLost = false;
            CyveZo.XPlatform.Helpers.ServiceException serviceException = null;
            try
            {
                result = await CloudAgent.UpdateRemoteServiceRequestStatusAsync(rsr).ConfigureAwait(true);
                CyveZoLogger.Instance.Log("RemoteServiceRequestDataModel Succedded", Category.Debug);
            }
            catch (InternetConnectionException)
            {
                isInternetLost = true;
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
                // The exception is kept so the caller can inspect the service failure. Other
                // non-connectivity errors yield (false, false, null).
                serviceException = sex;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
            }
            // For example, the result is (true, false, null) when offline, (false, false, sex)
            // after a service error, and (false, result, null) on success.
            return new Tuple<bool, bool, CyveZo.XPlatform.Helpers.ServiceException>(isInternetLost, result, serviceException);
        }

        /// <summary>
        /// Converts a String package into a Remote Service Request model
        /// </summary>
        /// <param name="package">String package</param>
        /// <returns>A RemoteServiceRequestModel object</returns>
        public RemoteServiceRequestModel DeserializePackage(string package, EnvironmentMapper envMapper)
        {
            CyveZoLogger.Instance.Log("Calling DeserializePackage", Category.Debug);
            // A non-null model is returned even for a null, empty or whitespace package; in that
            // case Questionnaire and Settings are not assigned here.
            RemoteServiceRequestModel result = new RemoteServiceRequestModel();
            if (!string.IsNullOrWhiteSpace(package))
            {
                RemoteServicePackage rsrPackage = new RemoteServicePackage();
                // Fills PackageContents from the package string, and the entries are read in list
                // order below.
                rsrPackage.DeSerializeData(package);

                List<IQuestionnaireModel> questionnaire = new List<IQuestionnaireModel>();
                List<IRemoteSettingModel> settings = new List<IRemoteSettingModel>();

                // A null PackageContents skips the loop, and the model still gets empty
                // questionnaire and settings lists.
                rsrPackage.PackageContents?.ForEach(p =>
                {
                    if (p.RsrType == XPlatform.CloudCommonData.RemotePackageDataTypeRSR.RSRQuestionaire)
                    {
                        // Each entry is cast to AssignmentData. An entry of another type throws
                        // InvalidCastException, which nothing in this method catches.
                        InitializeQuestionnaireSource(questionnaire, ((AssignmentData)p).PayLoadContent);
                    }
                    else if (p.RsrType == XPlatform.CloudCommonData.RemotePackageDataTypeRSR.RSRSettings)
                    {
                        InitializeSettingsSource(settings, ((AssignmentData)p).PayLoadContent, envMapper);
                    }
                    else if (p.RsrType == XPlatform.CloudCommonData.RemotePackageDataTypeRSR.RSRMessage)
                    {
                        // Each message entry overwrites the previous one, so only the last message
                        // in the package is kept.
                        result.PatientMsg = ((AssignmentData)p).PayLoadContent;
                    }
                });

                // Both lists are assigned even when empty, so callers can iterate them without a
                // null check.
                result.Questionnaire = questionnaire;
                result.Settings = settings;
            }
            CyveZoLogger.Instance.Log("DeserializePackage Succedded", Category.Debug);
            return result;
        }

        #endregion

        /// <summary>
        /// Get list of cloud service request list
        /// </summary>
        /// <param name="fromDate">Start timestamp</param>
        /// <param name="toDate">End timestamp</param>
        /// <param name="rsrStatus">RSRStatus</param>
        [RequiresInternet]
        public async Task<Tuple<bool, List<RemoteServiceRequestDataModel>>> GetRSRList(DateTimeOffset fromDate, DateTimeOffset toDate, RSRStatus rsrStatus)
        {
            List<RemoteServiceRequestDataModel> rsrlist = null;
            bool isInternetLost = false;
            try
            {
                // The date range and status are passed straight to the agent, and the errors are
                // reported the same way as in the other list queries.
                rsrlist = await CloudAgent.GetAllRemoteServiceRequestsAsync(fromDate, toDate, rsrStatus).ConfigureAwait(true);
            }
            catch (InternetConnectionException)
            {
                isInternetLost = true;
            }
            catch (CyveZo.XPlatform.Helpers.ServiceException sex)
            {
                sex.LogException();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
            }

            return new Tuple<bool, List<RemoteServiceRequestDataModel>>(isInternetLost, rsrlist);
        }
        /// <summary>
        /// Deserializes one hearing-instrument settings payload and appends a single
        /// RemoteSettingModel for its side. An empty or failing payload adds nothing.
        /// </summary>
        private static void InitializeSettingsSource(List<IRemoteSettingModel> settings, string package, EnvironmentMapper envMapper)
        {
            if (!string.IsNullOrWhiteSpace(package))
            {
                try
                {
                    var item = Serializer.Deserialize<AppHISettingModel>(package);
                    if (item != null)
                    {
                        // The Programs collection is used without being created here, so the model
                        // must provide it.
                        var hi = new RemoteSettingModel { Side = item.Side };
                        item.Programs?.ForEach(program =>
                        {
                            // Programs whose Features list is null or empty are skipped. For
                            // example, three programs where one has no features give two
                            // ProgramModels.
                            if (program.Features?.Any() == true)
                            {
                                // The environment is looked up by the program index cast to int
                                // together with the side, and the features are mapped through the
                                // same mapper.
                                hi.Programs.Add(new ProgramModel
                                {
                                    Environment = envMapper.FindEnvironment((int)program.ProgramIndex, hi.Side),
                                    ProgramIndex = program.ProgramIndex,
                                    GainOffsets = program.GainOffsets,
                                    Features = InitializeFeaturesList(program.Features, envMapper)
                                });
                            }
                        });

                        // The model is added only after every program has been mapped, so an
                        // exception part-way through leaves no partial entry in the list.
                        settings.Add(hi);
                    }
                }
                catch (Exception ex)
                {
                    // Any deserialization or mapping exception is logged and swallowed, so one bad
                    // payload does not stop the other package entries.
                    CyveZoLogger.Instance.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Copies each feature's ID and value and adds the string ID resolved by the mapper; a null
        /// list gives an empty collection.
        /// </summary>
        private static ICollection<IFeatureModel> InitializeFeaturesList(List<AppProgramFeatureModel> features, EnvironmentMapper envMapper)
        {
            List<IFeatureModel> result = new List<IFeatureModel>();
            features?.ForEach(feature =>
            {
                result.Add(new FeatureModel
                {
                    FeatureId = feature.FeatureId,
                    FeatureStringId = envMapper.FindFeature(feature.FeatureId),
                    Value = feature.FeatureValue
                });
            });
            return result;
        }
        /// <summary>
        /// Appends one QuestionnaireModel per question in payload order. Questions added before an
        /// exception stay in the list, because each is added inside the loop.
        /// </summary>
        private static void InitializeQuestionnaireSource(List<IQuestionnaireModel> questionnaire, string package)
        {
            if (!string.IsNullOrWhiteSpace(package))
            {
                try
                {
                    var item = Serializer.Deserialize<RSRQuestionnaireInfo>(package);
                    item?.Questions?.ForEach(question =>
                    {
                        questionnaire.Add(new QuestionnaireModel
                        {
                            QuestionTitleId = question.TitleId,
                            QuestionAnswerList = InitializeAnswersList(question.QuestionType, question.Answers)
                        });
                    });
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
            }
        }

        /// <summary>
        /// An answers list that is null makes the Count check throw, and the caller's catch logs
        /// it. An empty list gives an empty collection.
        /// </summary>
        private static ICollection<IAnswerModel> InitializeAnswersList(RSRQuestionnaireQuestionType questionType, List<RSRQuestionnaireQuestionAnswerInfo> answers)
        {
            List<IAnswerModel> result = new List<IAnswerModel>();
            if (answers.Count > 0)
            {
                foreach (RSRQuestionnaireQuestionAnswerInfo answer in answers)
                {
                    // Answer types not listed below add nothing.
                    switch (answer.AnswerType)
                    {
                        case RSRQuestionnaireQuestionAnswerType.Text:
                            {
                                // Text answers are kept only for AllThatApply (multiple selection)
                                // or MultipleChoice (single selection) questions; for any other
                                // question type they are dropped.
                                if (questionType == RSRQuestionnaireQuestionType.AllThatApply)
                                {
                                    result.Add(new MultipleSelectionAnswerModel(answer.TextualAnswerFallback, answer.IsSelectedAnswer));
                                }
                                else if (questionType == RSRQuestionnaireQuestionType.MultipleChoice)
                                {
                                    result.Add(new SingleSelectionAnswerModel(answer.TextualAnswerFallback, answer.IsSelectedAnswer));
                                }
                                break;
                            }
                        case RSRQuestionnaireQuestionAnswerType.Numeric:
                            {
                                result.Add(new NumericAnswerModel(answer.NumericAnswer, answer.IsSelectedAnswer));
                                break;
                            }
                        case RSRQuestionnaireQuestionAnswerType.YesNo:
                            {
                                result.Add(new YesNoAnswerModel(answer.YesNoAnswer, answer.IsSelectedAnswer));
                                break;
                            }
                        case RSRQuestionnaireQuestionAnswerType.LongText:
                            {
                                result.Add(new LongTextAnswerModel(answer.TextualAnswerFallback, answer.IsSelectedAnswer));
                                break;
                            }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
