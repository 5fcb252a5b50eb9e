// Stand-in for the Noah office system's module API client library (SharedLib models): the records
// the fitting program passes to and reads from the module API, with the members it uses.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedLib.Models
{
    /// <summary>
    /// A stored piece of a session: its data format and code, description and data.
    /// </summary>
    public class Action
    {
        public int Id { get; set; }

        public int ModuleId { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public DateTime ActionGroup { get; set; }

        public DataType DataType { get; set; }

        public string Description { get; set; }

        public bool Hidden { get; set; }

        internal byte[] PublicData { get; set; }

        internal byte[] PrivateData { get; set; }

        public Task<byte[]> GetPublicData() => Task.FromResult(PublicData);

        public Task<byte[]> GetPrivateData() => Task.FromResult(PrivateData);
    }

    /// <summary>
    /// An action the module asks the office system to store.
    /// </summary>
    public class NewAction
    {
        public DateTime? ActionGroup { get; set; }

        public DataType DataType { get; set; }

        public string Description { get; set; }

        public byte[] PublicData { get; set; }

        public byte[] PrivateData { get; set; }

        public bool Hidden { get; set; }

        public FastView FastView { get; set; }

        /// <summary>
        /// The ids of the actions this one was made from (a fitting refers to its audiogram).
        /// </summary>
        public int[] ReferencedActions { get; set; }
    }

    /// <summary>
    /// A printable view of an action (the clinician's report) stored beside it.
    /// </summary>
    public class FastView
    {
        public FastViewDataFormat Format { get; set; }

        public byte[] Data { get; set; }
    }

    public enum FastViewDataFormat
    {
        PDF
    }

    public class DataType
    {
        public short Format { get; set; }

        public short Code { get; set; }
    }

    public class ActionCategory { }

    public class ActionConverter { }

    /// <summary>
    /// The patient open in the office system.
    /// </summary>
    public class Patient
    {
        public int Id { get; set; }

        public Guid Guid { get; set; }

        public string Number { get; set; }

        public string CreatedBy { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public DateTime BirthDate { get; set; }

        /// <summary>
        /// 1 male, 2 female.
        /// </summary>
        public int Gender { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string Address3 { get; set; }

        public string City { get; set; }

        public string Province { get; set; }

        public string PostalCode { get; set; }

        public string HomeTelephone { get; set; }

        public string WorkTelephone { get; set; }

        public string MobileTelephone { get; set; }

        public string Email { get; set; }
    }

    /// <summary>
    /// A visit of the patient, with the actions stored in it.
    /// </summary>
    public class Session
    {
        public int Id { get; set; }

        public DateTime CreateDate { get; set; }

        public List<Action> Actions { get; set; } = new List<Action>();
    }

    public class User { }

    public class Manufacturer { }

    public class ManufacturerSetup { }

    public class ModuleCategory
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The office system's limits; a null size means no limit is known.
    /// </summary>
    public class NoahProperties
    {
        public int? MaxSmallBlobSize { get; set; }

        public int? MaxBigBlobSize { get; set; }
    }

    /// <summary>
    /// How the module was started: with the action the user opened, if any.
    /// </summary>
    public class LaunchInfo
    {
        public int? ActionId { get; set; }
    }

    public class PatientSetup { }

    public class SetPatientByInfoResponse
    {
        public SwitchPatientRes Result { get; set; }

        public int PatientId { get; set; }
    }

    public enum SwitchPatientRes
    {
        Done,
        Failed
    }

    /// <summary>
    /// A command sent to or answered by a measurement module's IMC server: the command's number, a
    /// scalar argument (Info), a structured one (Data, or its JSON) and the server's result code.
    /// </summary>
    public class IMCServerCommand
    {
        public int CommandID { get; set; }

        public int Info { get; set; }

        public object Data { get; set; }

        public string DataJson { get; set; }

        public int Result { get; set; }

        public string UniqueID { get; set; }
    }

    /// <summary>
    /// What the office system tells the module.
    /// </summary>
    public enum NotificationType
    {
        ActionAdded,
        ActionModified,
        ActionClosed,
        PatientChanged,
        PatientSwitchRequest,
        DisconnectRequest,
        ConnectedToModule,
        CloseIMC,
        IMCDataReady,
        IMCServerReady,
        IMCCommandReceived,
        IMCStop
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotificationType Notification { get; set; }

        public int ModuleId { get; set; }

        public int SessionId { get; set; }

        public int ActionId { get; set; }

        /// <summary>
        /// The callback the office system waits for ("CanSwitchPatient", "AcceptToDisconnect"), if any.
        /// </summary>
        public string ICallbackHandlerRequest { get; set; }

        /// <summary>
        /// The data an IMC server sends with an IMC notification, serialized (SharedLib.Helpers reads it).
        /// </summary>
        public string CmdData { get; set; }
    }

    /// <summary>
    /// An error the module API reports: the office system's error kind and message and the HTTP
    /// answer it came with.
    /// </summary>
    public class ModuleApiException : Exception
    {
        public NoahExceptionType NoahError { get; set; }

        public string ErrorMessage { get; set; }

        public int StatusCode { get; set; }

        public string StatusCodeName { get; set; }

        public string Content { get; set; }

        public long ContentLength { get; set; }

        public string ContentType { get; set; }

        public override string Message => ErrorMessage ?? base.Message;
    }
}
