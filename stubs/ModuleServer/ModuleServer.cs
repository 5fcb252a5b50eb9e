// Stand-in for the Noah office system's module server COM library (the ModuleServer type library),
// which only a Noah installation has: the module server a fitting module opens through the Noah
// COM helper (FUSENOAHHOSTLib) and the actions it stores. Only the members 231's NoahHost calls:
// the current user's initials, the current client's record, the registered modules, and an
// action's fields (ActionClass keeps what it is given).
using System;
using System.Collections.Generic;

namespace ModuleServer
{
    /// <summary>
    /// The Noah module server a module opens.
    /// </summary>
    public interface ModuleServer
    {
        User CurrentUser { get; }
        Client CurrentClient { get; }
        Modules Modules { get; }
    }

    /// <summary>
    /// The Noah user logged on.
    /// </summary>
    public interface User
    {
        string Initials { get; }
    }

    /// <summary>
    /// The client (patient) open in Noah.
    /// </summary>
    public interface Client
    {
        DateTime BirthDate { get; }
        string CreatedBy { get; }
        string Number { get; }
        string FirstName { get; }
        string MiddleName { get; }
        string LastName { get; }
        string Address1 { get; }
        string Address2 { get; }
        string City { get; }
        string Province { get; }
        string PostalCode { get; }
        short Gender { get; }
    }

    /// <summary>
    /// The modules registered with Noah (1-based, as the COM collection).
    /// </summary>
    public interface Modules
    {
        int Count { get; }
        Module this[int index] { get; }
    }

    /// <summary>
    /// A registered module.
    /// </summary>
    public interface Module
    {
        int ModuleID { get; }
        string Name { get; }
    }

    /// <summary>
    /// An action's data type: its code (what is stored) and format (its version).
    /// </summary>
    public interface DataType
    {
        int Code { get; set; }
        short Format { get; set; }
    }

    /// <summary>
    /// An action (a stored measurement or fitting) of the open session.
    /// </summary>
    public interface Action
    {
        DateTime ActionGroup { get; set; }
        DateTime CreateDate { get; set; }
        DateTime LastModifiedDate { get; set; }
        DataType DataType { get; }
        string Description { get; set; }
        object PublicData { get; set; }
        object PrivateData { get; set; }
        string UserInitials { get; set; }
    }

    /// <summary>
    /// A new action, as the type library's creatable class: it keeps what it is given.
    /// </summary>
    public class ActionClass : Action
    {
        private sealed class ActionDataType : DataType
        {
            public int Code { get; set; }
            public short Format { get; set; }
        }

        private readonly DataType _DataType = new ActionDataType();

        public DateTime ActionGroup { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DataType DataType => _DataType;
        public string Description { get; set; }
        public object PublicData { get; set; }
        public object PrivateData { get; set; }
        public string UserInitials { get; set; }
    }
}
