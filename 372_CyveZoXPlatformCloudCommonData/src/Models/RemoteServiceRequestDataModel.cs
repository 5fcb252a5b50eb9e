/*
 * Data carriers for remote service requests and their questionnaires. A questionnaire holds a
 * language and its questions, each question holds its answers and a selection mode, and each
 * answer carries a text, numeric or yes/no value together with its AnswerType. A request bundles
 * its status, visibility, package string, messages, hearing instruments, one package-type entry
 * per instrument, patient and dispenser names, and a status history of RSRAuditHistory entries.
 * The collection wrapper exposes its list as a property. None of these types contain logic.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RSRQuestionnaireInfo
    {
        public string LanguageId { get; set; }
        public List<RSRQuestionnaireQuestionInfo> Questions { get; set; }
    }

    public class RSRQuestionnaireQuestionInfo
    {
        public string TitleId { get; set; }
        public string DetailsId { get; set; }
        public List<RSRQuestionnaireQuestionAnswerInfo> Answers { get; set; }
        /// <summary>
        /// MultipleChoice is 1 and AllThatApply is 2, so a default zero matches neither.
        /// </summary>
        public RSRQuestionnaireQuestionType QuestionType { get; set; }
    }

    public class RSRQuestionnaireQuestionAnswerInfo
    {
        public string TextualAnswerId { get; set; }
        /// <summary>
        /// NumericAnswer and YesNoAnswer are nullable, and null means the value is not set.
        /// </summary>
        public float? NumericAnswer { get; set; }
        public bool? YesNoAnswer { get; set; }
        public RSRQuestionnaireQuestionAnswerType AnswerType { get; set; }
        public string TextualAnswerFallback { get; set; }
        public bool IsSelectedAnswer { get; set; }
        public string IconId { get; set; }
        /// <summary>
        /// A free-text field kept separate from TextualAnswerId and TextualAnswerFallback.
        /// </summary>
        public string OtherAnswer { get; set; }
    }

    public class RemoteServiceRequestDataModel
    {
        public string RSRID { get; set; }
        public RSRStatus RSRStatus { get; set; }
        public RSRVisibilityStatus RSRVisibilityStatus { get; set; }
        public string RSRPackage { get; set; }
        public string DispenserMsg { get; set; }
        public string CloseReason { get; set; }
        public string InternalComments { get; set; }
        public DateTimeOffset ReceivedDate { get; set; }
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
        public List<RSRPackageTypeModel> RSRPackageTypes { get; set; }
        public string AutoReplyMsg { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The patient is identified by both an integer ID and a GUID string.
        /// </summary>
        public int JALLERIXPatientID { get; set; }
        public string JALLERIXPatientGUID { get; set; }
        public bool IsNoahPatient { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }

        public string DispenserFirstName { get; set; }
        public string DispenserLastName { get; set; }
        public List<RSRAuditHistory> StatusChangeHistory { get; set; }
    }

    public class RemoteServiceRequestDataModelCollection
    {
        /// <summary>
        /// Unlike the fine-tuning and firmware wrappers, this collection uses an auto-property
        /// instead of a public field.
        /// </summary>
        public List<RemoteServiceRequestDataModel> RSRs { get; set; }
    }

    /// <summary>
    /// Pairs a RemotePackageDataTypeRSR with the HIID and BTAddress strings it applies to.
    /// </summary>
    public class RSRPackageTypeModel
    {
        public RemotePackageDataTypeRSR RSRType { get; set; }
        public string HIID { get; set; }
        public string BTAddress { get; set; }
    }

    /// <summary>
    /// Each entry records one RSRStatus with the time of the change and who made it.
    /// </summary>
    public class RSRAuditHistory
    {
        public RSRStatus RSRStatus { get; set; }
        public DateTimeOffset StatusChangeDate { get; set; }
        public string ModifiedUserFirstName { get; set; }
        public string ModifiedUserLastName { get; set; }
    }
}
