/*
 * Carries a remote service request: its id, title, patient message, applied flag, questionnaire
 * and per-ear settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Shared.Common
{
    public class RemoteServiceRequestModel
    {
        public string Id { get; set; }

        public string PatientMsg { get; set; }

        public string MessageTitle { get; set; }

        public bool IsApplied { get; set; }

        public ICollection<IQuestionnaireModel> Questionnaire { get; set; }

        public ICollection<IRemoteSettingModel> Settings { get; set; }

        /// <summary>
        /// The parameterless constructor leaves both collections null and IsApplied false.
        /// </summary>
        public RemoteServiceRequestModel()
        {

        }

        /// <summary>
        /// The questionnaire arrives as an ObservableCollection and is stored as the ICollection
        /// passed in; IsApplied stays false.
        /// </summary>
        public RemoteServiceRequestModel(string id,
            string messageTitle,
            string patientMsg,
            ObservableCollection<IQuestionnaireModel> questionnaire,
            IRemoteSettingModel rightEarSettings,
            IRemoteSettingModel leftEarSettings)
        {
            this.Id = id;
            this.MessageTitle = messageTitle;
            this.PatientMsg = patientMsg;
            this.Questionnaire = questionnaire;
            // Settings always starts as a new list that holds right then left, skipping null
            // sides. It may be empty, and when both sides are given, index 0 is the right ear.
            this.Settings = new List<IRemoteSettingModel>();
            if (rightEarSettings is not null)
                this.Settings.Add(rightEarSettings);
            if (leftEarSettings is not null)
                this.Settings.Add(leftEarSettings);
        }

    }
}
