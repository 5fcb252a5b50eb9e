// Stand-in for Noah 4's .NET module API (Privevex.Noah.Modules) and its IMC interfaces (Privevex.Noah.IMC), the
// office system a fitting module connects to, which can't be had here. The office is kept in this process: its
// patients, their sessions and the actions modules add to them, and its installed modules. A connected module
// works in today's session of the current patient (made on first use); what it adds is stored there and handed
// back through the patient's sessions; the office tells connected modules of each added action. No measurement
// module runs here: a launched IMC module never reports its server ready.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A module's connection to the office system.
    /// </summary>
    public class ModuleAPI
    {
        private static readonly List<Patient> _Patients = new List<Patient>();
        private static readonly List<ModuleAPI> _Connected = new List<ModuleAPI>();
        private static int _NextId = 1;
        private int _ModuleId;

        /// <summary>
        /// The patient the office has open (shared by every connected module).
        /// </summary>
        private static Patient OpenPatient { get; set; }

        /// <summary>
        /// The modules installed in the office.
        /// </summary>
        public static List<Module> InstalledModules { get; } = new List<Module>();

        public EventPublisher EventPublisher { get; } = new EventPublisher();

        public Patient CurrentPatient => OpenPatient;

        public IEnumerable<Module> Modules => InstalledModules;

        /// <summary>
        /// Today's session of the current patient, where the module's actions go.
        /// </summary>
        public Session CurrentSession
        {
            get
            {
                if (OpenPatient == null)
                    return null;
                var session = OpenPatient.Sessions.FirstOrDefault(s => s.CreateDate.Date == DateTime.Today);
                if (session == null)
                {
                    session = new Session(this) { Id = _NextId++, CreateDate = DateTime.Now };
                    OpenPatient.Sessions.Add(session);
                }
                session.Writer = this;
                return session;
            }
        }

        public void Connect(int moduleId, ICallbackHandler callbackHandler)
        {
            _ModuleId = moduleId;
            if (!_Connected.Contains(this))
                _Connected.Add(this);
        }

        public void Disconnect()
        {
            _Connected.Remove(this);
        }

        /// <summary>
        /// How the module was launched: modules started here open no action.
        /// </summary>
        public LaunchInfo GetLaunchInfo() => new LaunchInfo();

        /// <summary>
        /// Opens the patient with the first of the given ids (a new patient with that id if the office has none);
        /// with no ids, the office's open patient, or a new one.
        /// </summary>
        public bool SetPatientByInfo(int[] patientIds, out int patientId)
        {
            Patient patient = null;
            if (patientIds != null && patientIds.Length > 0)
            {
                patient = _Patients.FirstOrDefault(p => p.Id == patientIds[0]);
                if (patient == null)
                    _Patients.Add(patient = new Patient { Id = patientIds[0], Number = patientIds[0].ToString() });
            }
            else
            {
                patient = OpenPatient;
                if (patient == null)
                {
                    var id = _Patients.Count == 0 ? 1 : _Patients.Max(p => p.Id) + 1;
                    _Patients.Add(patient = new Patient { Id = id, Number = id.ToString() });
                }
            }
            var changed = OpenPatient != patient;
            OpenPatient = patient;
            patientId = patient.Id;
            if (changed)
                Publish(new NotifyEventArgs { Notification = NotificationType.CurrentPatientChanged });
            return true;
        }

        /// <summary>
        /// The office's limits: a small blob (a module's private data) up to 64 KB as Noah 4 has it.
        /// </summary>
        public static NoahProperties GetNoahProperties() => new NoahProperties { MaxSmallBlobSize = 65536 };

        internal void Stored(Session session, Action action)
        {
            action.Id = _NextId++;
            action.ModuleId = _ModuleId;
            action.CreateDate = DateTime.Now;
            Publish(new NotifyEventArgs { Notification = NotificationType.ActionAdd, SessionId = session.Id, ActionId = action.Id, ModuleId = _ModuleId });
        }

        private static void Publish(NotifyEventArgs e)
        {
            foreach (var module in _Connected.ToList())
                module.EventPublisher.Raise(e);
        }
    }

    /// <summary>
    /// What a module is asked by the office before it closes it or switches the patient.
    /// </summary>
    public interface ICallbackHandler
    {
        bool AcceptToDisconnect();

        bool CanSwitchPatient();
    }

    public class EventPublisher
    {
        public event EventHandler Notify;

        internal void Raise(NotifyEventArgs e) => Notify?.Invoke(this, e);
    }

    public enum NotificationType
    {
        ActionAdd,
        ActionEdit,
        ActionModify,
        ModuleClosing,
        CurrentPatientChanged
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotificationType Notification { get; set; }

        public int SessionId { get; set; }

        public int ActionId { get; set; }

        public int ModuleId { get; set; }
    }

    public class LaunchInfo
    {
        public Action Action { get; set; }
    }

    public class NoahProperties
    {
        public int MaxSmallBlobSize { get; set; }
    }

    public class Patient
    {
        public int Id { get; set; }

        public string Number { get; set; }

        public string CreatedBy { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public DateTime BirthDate { get; set; }

        public short Gender { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string Province { get; set; }

        public string PostalCode { get; set; }

        public List<Session> Sessions { get; } = new List<Session>();
    }

    public class Session
    {
        internal ModuleAPI Writer;

        internal Session(ModuleAPI writer)
        {
            Actions = new ActionCollection(this);
        }

        public int Id { get; set; }

        public DateTime CreateDate { get; set; }

        public ActionCollection Actions { get; }
    }

    /// <summary>
    /// A session's actions: an action added is stored, numbered and announced.
    /// </summary>
    public class ActionCollection : Collection<Action>
    {
        private readonly Session _Session;

        internal ActionCollection(Session session)
        {
            _Session = session;
        }

        protected override void InsertItem(int index, Action item)
        {
            base.InsertItem(index, item);
            _Session.Writer?.Stored(_Session, item);
        }
    }

    public class DataType
    {
        public short Format { get; set; }

        public short Code { get; set; }
    }

    public class Action
    {
        private byte[] _PublicData;
        private byte[] _PrivateData;

        public int Id { get; set; }

        public int ModuleId { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime ActionGroup { get; set; }

        public DataType DataType { get; set; } = new DataType();

        public string Description { get; set; }

        public int[] ReferencedActions { get; set; }

        public byte[] GetPublicData() => _PublicData;

        public void SetPublicData(byte[] data) => _PublicData = data;

        public byte[] GetPrivateData() => _PrivateData;

        public void SetPrivateData(byte[] data) => _PrivateData = data;

        /// <summary>
        /// The action in another format of its data type. The office converts nothing here: an action is handed
        /// back only in the format it was stored in.
        /// </summary>
        public Action ConvertData(short format)
        {
            if (format != DataType.Format)
                throw new NotSupportedException(string.Format("No conversion of data type {0} from format {1} to {2}.", DataType.Code, DataType.Format, format));
            return this;
        }
    }

    /// <summary>
    /// An installed module; a measurement module runs as an IMC server for the client that launches it.
    /// </summary>
    public class Module
    {
        public int ModuleId { get; set; }

        private Privevex.Noah.IMC.IIMCClient _Client;

        /// <summary>
        /// Keeps the client a measurement module's IMC server reports ready to; no measurement module runs here, so
        /// none reports.
        /// </summary>
        public void LaunchIMCModule(Privevex.Noah.IMC.IIMCClient client)
        {
            _Client = client;
        }

        public void CloseIMC()
        {
            _Client = null;
        }
    }
}

namespace Privevex.Noah.IMC
{
    /// <summary>
    /// The client side of an IMC link: told when the measurement module's server is ready and when it has data.
    /// </summary>
    public interface IIMCClient
    {
        void ServerReady(ref object IIMCServer);

        void DataReady(object data);
    }

    /// <summary>
    /// A measurement module's IMC server.
    /// </summary>
    public interface IIMCServerEx
    {
        void CommandEx(int commandId, int lParam, ref object pvData, ref int pResult);

        void Stop();
    }
}

namespace System.Runtime.Remoting.Lifetime
{
    /// <summary>
    /// .NET Remoting's lease, which .NET 10 does not have: a marshalled object's lifetime, named only.
    /// </summary>
    public interface ILease
    {
    }
}
