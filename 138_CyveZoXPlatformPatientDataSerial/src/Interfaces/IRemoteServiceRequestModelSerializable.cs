/*
 * Contract for a remote service request: an id, a message title and text for the patient, a
 * questionnaire, per-ear settings and an applied flag.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable.Interfaces
{
    public interface IRemoteServiceRequestModelSerializable
    {
        string Id { get; set; }

        bool IsApplied { get; set; }

        string MessageTitle { get; set; }

        string PatientMsg { get; set; }

        List<QuestionnaireModelSerializable> Questionnaire { get; set; }

        List<RemoteSettingModelSerializable> Settings { get; set; }
    }
}
