// Stand-in for the Noah office system's module API client library (SharedLib models): the records
// the fitting program passes to and reads from the module API, with the members it uses.
using System;

namespace SharedLib.Models
{
    /// <summary>
    /// A stored piece of a session: its data format and code, description and data.
    /// </summary>
    public class Action
    {
        public int ActionId { get; set; }

        public DateTime CreateDate { get; set; }

        public DataType DataType { get; set; }

        public string Description { get; set; }

        public byte[] PublicData { get; set; }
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
    }

    public class DataType
    {
        public short Format { get; set; }

        public short Code { get; set; }
    }

    public class ActionCategory { }

    public class ActionConverter { }

    public class Patient { }

    public class Session { }

    public class User { }

    public class Manufacturer { }

    public class ManufacturerSetup { }

    public class ModuleCategory { }

    public class NoahProperties { }

    public class LaunchInfo { }

    public class PatientSetup { }

    public class SetPatientByInfoResponse { }

    /// <summary>
    /// A command sent to or answered by a measurement module's IMC server.
    /// </summary>
    public class IMCServerCommand { }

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
