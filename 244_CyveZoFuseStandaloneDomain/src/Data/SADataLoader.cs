/*
 * Stores and loads standalone records in a SQL Server Compact database through one shared LINQ to
 * SQL data context, picking each record's table from its runtime type. Inserts, updates and
 * deletes go through that table and are then submitted. The context's change tracking drives
 * HasChanges, and ReloadData uses it to write tracked original values back through reflection. The
 * read methods return filtered sequences from the context's tables. Each instance subscribes to
 * the domain's shrink and close events when it is built, to compact the database file or close the
 * open connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Support;
using System.Data.SqlServerCe;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    internal class SADataLoader
    {
        private SADataLoader()
        {
            SADomain.ShrinkInvoked += OnShrinkInvoked;
            SADomain.CloseInvoked += OnCloseInvoked;
        }

        public static SADataLoader Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Replaces the shared loader with a new one, which picks up SADataContext.Instance as it
        /// stands at that moment.
        /// </summary>
        internal static void ReSetInstance()
        {
            _Instance = new SADataLoader();
        }

        /// <summary>
        /// This initializer runs when the loader is built, so the loader keeps whichever context
        /// instance existed then.
        /// </summary>
        private SADataContext _DB = SADataContext.Instance;
        private static SADataLoader _Instance = new SADataLoader();
        
        /// <summary>
        /// With bSubmit false the insert is only queued, and a later SubmitChanges on the same
        /// context writes it, for example to batch several AddData calls into one submit.
        /// </summary>
        public void AddData(IStandaloneRecord data, Boolean bSubmit = true)
        {
            if (null == data)
            {
                return;
            }
            ITable table = GetTable(data);
            if (table != null)
            {
                table.InsertOnSubmit(data);
                if (bSubmit)
                    _DB.SubmitChanges();
            }
        }
      
        public void UpdateData(IStandaloneRecord data)
        {            
            if (null == data)
            {
                return;
            }
            // A record counts as changed when it is new (ID <= 0) or has tracked modified members.
            // SubmitChanges writes every pending change in the context, and for a patient, Reload
            // is called on every other patient in the domain list first.
            if (HasChanges(data))
            {
                if (data is SAPatient)
                    SADomain.Instance.PatientList.Where(p => p.ID != data.ID).ToList().ForEach(p => p.Reload());                    
                _DB.SubmitChanges();
            }
        }

        public void DeleteData(IStandaloneRecord data)
        {
            if (null == data)
            {
                return;
            }
            ITable table = GetTable(data);
            if (table != null)
            {
                //CE001000500 [SC DB Not Specified] Exception is thrown on delete of audiogram symbol
                if (table.GetOriginalEntityState(data) != null)
                {
                    table.DeleteOnSubmit(data);
                    _DB.SubmitChanges();
                }
            }
        }

        public void ReloadData(IStandaloneRecord data)
        {
            if (null == data)
            {
                return;
            }

            // if we have unsubmitted changes, revert them to the original value
            if (HasChanges(data))
            {
                // Only members reported by GetModifiedMembers are reset, each through the public
                // property of the same name; a member with no such property keeps its current
                // value. A new record with nothing modified passes HasChanges but has nothing to
                // revert.
                ITable table = GetTable(data);
                ModifiedMemberInfo[] members =  (table != null) ? table.GetModifiedMembers(data) : null;
                if (members != null)
                {
                    Type type = data.GetType();
                    foreach (ModifiedMemberInfo info in members)
                    {
                        PropertyInfo prop = type.GetProperty(info.Member.Name);
                        if (prop != null)
                        {
                            prop.SetValue(data, info.OriginalValue, null);
                        }
                    }
                }
            }
        }
        
        internal Boolean HasChanges(IStandaloneRecord data)
        {
            if (null == data)
            {
                throw new ArgumentNullException("data");
            }
            ITable table = GetTable(data);
            ModifiedMemberInfo[] members = (table != null) ? table.GetModifiedMembers(data) : null;
            Boolean bHasChanges = (members != null) ? members.Any() : false;

            // For example, a record with ID 0 reports changes even with no modified members, and a
            // record with ID 5 reports them only if at least one member is modified.
            return data.ID <= 0 || bHasChanges;
        }

        internal Boolean HasChanges(IStandaloneRecord data, String property)
        {
            if (null == data)
            {
                throw new ArgumentNullException("data");
            }
            if (String.IsNullOrEmpty(property))
            {
                throw new ArgumentException("The 'property' parameter cannot be null or empty.");
            }

            ITable table = GetTable(data);
            ModifiedMemberInfo[] members = (table != null) ? table.GetModifiedMembers(data) : null;
            if (members == null) return false;
            // Matches on the mapped member name, so the property "Name" gives true only when the
            // Name member itself is modified.
            return members.Any(p => p.Member.Name == property);            
        }
        
        private ITable GetTable(IStandaloneRecord data)
        {
            if (null == data)
            {
                throw new ArgumentNullException("data");
            }
            Type type = data.GetType();
            return GetTable(type);            
        }

        private ITable GetTable(Type type)
        {
            if (null == type)
            {
                throw new ArgumentNullException("type");
            }
            return _DB.GetTable(type);
        }

        public IStandaloneRecord GetData(Type type, int id)
        {
            IStandaloneRecord result = null;
            try
            {
                ITable table = GetTable(type);
                if (table != null)
                {
                    // Returns null when no row has the id, and also when the lookup throws, after
                    // the exception has been passed to ExceptionHandler.
                    result = table.OfType<IStandaloneRecord>().
                        FirstOrDefault(i => i.ID == id);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        public IEnumerable<ISASessionItem> GetSessionItems(Type type, SASession session)
        {
            IEnumerable<ISASessionItem> items = null;

            // Returns null rather than an empty sequence when no table is found; otherwise the
            // filter on session.ID runs only when the caller enumerates the result.
            ITable table = GetTable(type);
            if (table != null)
            {
                items = table.OfType<ISASessionItem>().
                    Where(s => s.SessionID == session.ID);
            }

            return items;
        }

        // Standalone Table doesn't keep patients sorted so this function cannot return sorted list.
        public IEnumerable<SAPatient> GetPatients()
        {
            return _DB.Patients;
        }

        public IEnumerable<SASession> GetSessions(SAPatient patient)
        {
            if (null == patient)
            {
                // A null patient gives an empty list instead of a query; otherwise sessions come
                // back ordered by CreateDate, earliest first.
                return new List<SASession>();
            }

            return _DB.Sessions.OfType<ISAPatientItem>()
                .Where(s => s.PatientID == patient.ID)
                .OrderBy(s=>s.CreateDate)
                .Cast<SASession>();
        }

        public IEnumerable<SAAudiogram> GetAudiograms(SASession session)
        {
            return GetSessionItems(typeof(SAAudiogram), session).Cast<SAAudiogram>();
        }

        public IEnumerable<SAStorageItem> GetItems(SASession  session)
        {
            // ToList runs the query at once, whereas GetAudiograms returns a sequence that stays
            // deferred until it is enumerated.
            return GetSessionItems(typeof(SAStorageItem), session).Cast<SAStorageItem>().ToList();
        }

        public IEnumerable<SAAudiogramCurve> GetAudiogramCurves(SAAudiogram audiogram)
        {
            return _DB.AudiogramCurves.OfType<ISAAudiogramItem>()
                .Where(ac => ac.AudiogramID == audiogram.ID)
                .Cast<SAAudiogramCurve>();
        }

        public IEnumerable<SAAudiogramCurvePoint> GetCurvePoints(SAAudiogramCurve curve)
        {
            return _DB.AudiogramCurvePoints.OfType<ISACurveItem>()
                .Where(p => p.CurveID == curve.ID)
                .Cast<SAAudiogramCurvePoint>();            
        }

        private void OnShrinkInvoked(object sender, EventArgs e)
        {
            try
            {
                // Shrink reclaims empty space in the database file; any error is passed to
                // ExceptionHandler rather than thrown to whoever raised the event.
                var engine = new SqlCeEngine(StandaloneManager.ConnectionString);
                engine.Shrink();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void OnCloseInvoked(object sender, EventArgs e)
        {
            // The connection is closed only when it is open, so a repeated close request does
            // nothing.
            if (_DB!=null && _DB.Connection.State == System.Data.ConnectionState.Open)
            {
                _DB.Connection.Close();
            }
        }
    }
}
