/*
 * Serializable remote service request. The parameterless constructor leaves every member at its
 * default, with both lists null. The full constructor copies the texts and the questionnaire,
 * builds Settings from the two ear arguments and leaves IsApplied false.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.PatientDataSerializable.Interfaces;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable
{
    [Serializable]
    public class RemoteServiceRequestModelSerializable : IRemoteServiceRequestModelSerializable
    {
        public string Id { get; set; }

        public string PatientMsg { get; set; }

        public string MessageTitle { get; set; }

        public bool IsApplied { get; set; }

        public List<QuestionnaireModelSerializable> Questionnaire { get; set; }

        public List<RemoteSettingModelSerializable> Settings { get; set; }

        public RemoteServiceRequestModelSerializable() { }

        public RemoteServiceRequestModelSerializable(string id, string messageTitle, string patientMsg,
            List<QuestionnaireModelSerializable> questionnaire, RemoteSettingModelSerializable rightEarSettings, RemoteSettingModelSerializable leftEarSettings)
        {
            Id = id;
            MessageTitle = messageTitle;
            PatientMsg = patientMsg;
            Questionnaire = questionnaire;
            // Settings is always created here, so with both ears null it is an empty list rather
            // than null. The right ear is added first; if only the left ear is given, it sits at
            // index 0.
            Settings = new List<RemoteSettingModelSerializable>();
            if (rightEarSettings != null) Settings.Add(rightEarSettings);
            if (leftEarSettings != null) Settings.Add(leftEarSettings);
        }
    }
}
