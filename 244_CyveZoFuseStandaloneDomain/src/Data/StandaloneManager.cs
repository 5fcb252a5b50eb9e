/*
 * Keeps the connection string for a SQL Server Compact database, reads its schema version,
 * upgrades it inside one transaction, and copies client records from an OLE DB source into that
 * database. The connection string is built from the "StandaloneDatabasePath" preference and the
 * configured file name when the type is first used. Only ResetConnectionString rebuilds it, and
 * that method also resets the SADataContext and SADataLoader instances. Migration reads every
 * CLIENT row into a queue. For each client it loads that client's sessions and newest audiogram
 * with its curves, then saves them in a per-client transaction, skipping a patient number that
 * already exists. Problems go into an error list, and MigrationProgressChanged reports the
 * percentage done.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Text;
using CyveZo.Fuse.StandaloneDomain.Properties;
using System.Linq;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
   public static class StandaloneManager
   {
      private static Settings _Settings = Settings.Default;
      /// <summary>
      /// Built once, during static initialization. Example: a preference folder D and a configured
      /// file name F give "Data Source=D\F; Persist Security Info=False;". A later change to the
      /// preference has no effect until ResetConnectionString runs.
      /// </summary>
      private static string _ConnectionString = String.Format(CultureInfo.InvariantCulture, "Data Source={0}; Persist Security Info=False;", Path.Combine(ConfigMan.Instance.GetAppPreference("StandaloneDatabasePath"), _Settings.DatabaseFilename));
      /// <summary>
      /// Kept as text and parsed on each read of RequiredVersion, so a malformed setting throws
      /// from that getter rather than at startup.
      /// </summary>
      private static string _RequiredVersion = _Settings.RequiredVersion;
      private static string _UpgradeFile = _Settings.UpgradeFile;

      /// <summary>
      /// Raised with a null sender and an integer percentage between 0 and 100, once per migrated
      /// or skipped client.
      /// </summary>
      public static event EventHandler<ProgressEventArgs> MigrationProgressChanged;

      public static string ConnectionString
      {
         get
         {
            return _ConnectionString;
         }
      }
      
      /// <summary>
      /// Returns a new Version on every call; a string such as "2.1.0" compares by its numeric
      /// parts, not as text.
      /// </summary>
      public static Version RequiredVersion
      {
         get
         {
            return new Version(_RequiredVersion);
         }
      }

      /// <summary>
      /// Passing null or an empty string falls back to the "StandaloneDatabasePath" preference;
      /// otherwise the given folder is joined with the configured file name. The two instances are
      /// reset only after the new string is stored.
      /// </summary>
      public static void ResetConnectionString(string databasePath = null)
      {
         string path = string.IsNullOrEmpty(databasePath) ? ConfigMan.Instance.GetAppPreference("StandaloneDatabasePath") : databasePath;
         _ConnectionString = String.Format(CultureInfo.InvariantCulture, "Data Source={0}; Persist Security Info=False;", Path.Combine(path, _Settings.DatabaseFilename));
         SADataContext.ReSetInstance();
         SADataLoader.ReSetInstance();
      }

      /// <summary>
      /// Delegates to the shared SADataContext instance, so the answer follows whichever connection
      /// that instance was created with.
      /// </summary>
      public static bool DatabaseExists()
      {
         return SADataContext.Instance.DatabaseExists();
      }

      /// <summary>
      /// Returns null when MetaData has no rows. Only the first row is read, and its text must
      /// parse as a Version or the constructor throws. Errors opening the file or running the query
      /// propagate to the caller.
      /// </summary>
      public static Version GetDatabaseVersion()
      {
         Version result = null;
         string sql = "SELECT Version FROM MetaData;";

         using (SqlCeConnection conn = new SqlCeConnection(_ConnectionString))
         {
            conn.Open();
            using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
            {
               // The reader is not in a using block, so the finally below is what closes it when
               // Read or the Version parse throws.
               SqlCeDataReader reader = cmd.ExecuteReader();
               try
               {
                  if (reader.Read())
                  {
                     result = new Version(reader.GetString(0));
                  }
               }
               finally
               {
                  reader.Close();
               }
            }
         }
         return result;
      }

      /// <summary>
      /// The whole upgrade runs on one connection and one transaction. The work is committed only
      /// when StandaloneUpgradeManager.Upgrade returns true; false rolls everything back and
      /// returns false. An exception rolls back as well and is then thrown again to the caller.
      /// </summary>
      public static bool UpgradeDatabase()
      {
         bool result = false;

         using (SqlCeConnection conn = new SqlCeConnection(_ConnectionString))
         {
            conn.Open();

            SqlCeTransaction transaction = conn.BeginTransaction();
            try
            {
               StandaloneUpgradeManager upgradeManager = new StandaloneUpgradeManager();
               if (upgradeManager.Upgrade(conn))
               {
                  transaction.Commit();
                  result = true;
               }
               else
               {
                  transaction.Rollback();
                  result = false;
               }
            }
            catch (Exception exc)
            {
               transaction.Rollback();
               throw exc;
            }
         }
         return result;
      }

      /// <summary>
      /// errors is assigned before anything else, so callers get a list on every path, including
      /// the early returns. A missing directory produces a single message and no connection is
      /// opened. Otherwise the configured OLE DB connection string gets "Data Source=" plus the
      /// directory appended and stays open for the whole run.
      /// </summary>
      public static void MigrateParadoxData(string databasePath, out List<string> errors)
      {
         errors = new List<string>();

         if (!Directory.Exists(databasePath))
         {
            string errorStr = GetErrorString(StringIDs.BadDirectory, "The directory {0} does not exist.");
            errors.Add(String.Format(CultureInfo.InvariantCulture, errorStr, databasePath));
            return;
         }

         using (OleDbConnection oleDbConnection = new OleDbConnection(String.Format(CultureInfo.InvariantCulture, "{0};Data Source={1}", _Settings.ParadoxConnectionString, databasePath)))
         {
            oleDbConnection.Open();

            ParadoxClients clients = new ParadoxClients();
            clients.Load(oleDbConnection);
            // With no CLIENT rows the method returns with an empty error list and no progress
            // events.
            if (clients.Count <= 0)
            {
               return;
            }
            // Captured before the loop because Dequeue shrinks clients.Count, and the percentage
            // must be measured against the starting total.
            int currClientCount = clients.Count;

            // Kept as a float so the division below is done in floating point. With integers, 1 /
            // 3 would give 0 before the multiplication by 100.
            float fm_migrate = 0;


            while (clients.Count > 0)
            {
               // Each client gets a fresh data context and its own transaction. A failure while
               // saving one client therefore cannot leave rows from an earlier, committed client
               // half-written.
               using (SADataContext cosmoDataContext = new SADataContext() )
               {
                  SqlCeConnection sqlCeConnection = cosmoDataContext.Connection as SqlCeConnection;
                  if (sqlCeConnection != null)
                  {
                     if (sqlCeConnection.State != System.Data.ConnectionState.Open)
                     {
                        sqlCeConnection.Open();
                     }
                     // Dequeued only after the connection is ready, so the catch below can name
                     // this client in its message.
                     ParadoxClient client = clients.Dequeue();
                     cosmoDataContext.Transaction = sqlCeConnection.BeginTransaction();
                     try
                     {                        
                        // Sessions and audiograms are read inside the transaction block, so an
                        // error while reading them is reported and rethrown like a save error.
                        client.Load(oleDbConnection);
                        // Duplicates are detected by patient number only. A skipped client adds a
                        // message but still counts toward progress, so the percentage reaches 100
                        // when every queued client has been handled.
                        if (!client.Exists(cosmoDataContext))
                        {
                           client.Save(cosmoDataContext);
                        }
                        else
                        {                           
                           string errorStr = GetErrorString(StringIDs.SkippingClient, "Skipping client {0} {1} - a patient with client number {2} already exists.");
                           errors.Add(String.Format(CultureInfo.InvariantCulture, errorStr, client.Initials, client.LastName, client.ClientNR));
                        }

                        // The prefix increment counts this client before dividing. Example with 4
                        // clients: the third one gives 3 / 4 * 100 = 75. The cast truncates, so 1
                        // of 3 gives 33.
                        int percentDone = (int)((++fm_migrate) / currClientCount * 100);
                        if (currClientCount > 10)
                        {
                           if (percentDone % 1 == 0)
                           {
                              InvokeMigrationProgess(percentDone);
                           }
                        }
                        else
                        {
                           InvokeMigrationProgess(percentDone);
                        }

                        // Progress is raised before the commit, so a listener sees a client
                        // counted slightly before its rows are committed.
                        cosmoDataContext.Transaction.Commit();
                     }
                     catch (Exception exc)
                     {
                        // Rolls back only this client, records its initials, last name, number and
                        // the exception text, then rethrows. Remaining queued clients are not
                        // migrated. Earlier commits stay in place, and the using blocks dispose
                        // the data context and the OLE DB connection.
                        cosmoDataContext.Transaction.Rollback();
                        string errorStr = GetErrorString(StringIDs.MigrateError, "Error migrating data for {0} {1} (client number = {2}).The error message was: {3}");
                        errors.Add(String.Format(CultureInfo.InvariantCulture, errorStr, client.Initials, client.LastName, client.ClientNR, exc.Message));
                        throw exc;
                     }
                     sqlCeConnection.Close();
                  }
               }
            }
            oleDbConnection.Close();
         }
      }

      /// <summary>
      /// Looks up a localized template by ID and falls back to the built-in English text when the
      /// lookup returns null or an empty value. Callers pass the result to String.Format, so a
      /// localized template must keep the same {0}..{n} placeholders or formatting throws.
      /// </summary>
      private static string GetErrorString(string stringID, string defaultString)
      {
         string result = defaultString;

         ObjectName sn = ConfigMan.Instance.StrServiceManager.GetString(stringID);
         if ((sn != null) && (!String.IsNullOrEmpty(sn.StringValue)))
         {
            result = sn.StringValue;
         }
         return result;
      }

      /// <summary>
      /// Builds the event arguments even when nobody is subscribed, then raises the event only if a
      /// handler is attached.
      /// </summary>
      private static void InvokeMigrationProgess(int percentDone)
      {
         ProgressEventArgs pea = new ProgressEventArgs(percentDone);
         if (MigrationProgressChanged != null)
         {
            MigrationProgressChanged(null, pea);
         }
      }

      /// <summary>
      /// Audiograms of one client. Load keeps at most one entry, the newest by Date, and then loads
      /// that audiogram's curves.
      /// </summary>
      private class ParadoxAudiograms : Collection<ParadoxAudiogram>
      {
         /// <summary>
         /// A null or closed connection leaves the collection unchanged instead of throwing. The
         /// query embeds the integer ID directly, for example WHERE (CLIENT_ID = 42).
         /// </summary>
         public void Load(OleDbConnection connection, int clientID)
         {
            if (connection == null)
            {
               return;
            }
            if (connection.State != System.Data.ConnectionState.Open)
            {
               return;
            }

            string cmdText = String.Format(CultureInfo.InvariantCulture,
                                                          "SELECT * FROM [AUDIGRAM] WHERE ({0} = {1})",
                                                          AudiogramFields.ClientID, 
                                                          clientID);
            OleDbCommand cmd = new OleDbCommand(cmdText, connection);
            cmd.CommandType = System.Data.CommandType.Text;
            using (OleDbDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
            {
               Clear();
               Collection<ParadoxAudiogram> tempCollection = new Collection<ParadoxAudiogram>();

               while (reader.Read())
               {
                  ParadoxAudiogram audiogram = new ParadoxAudiogram();

                  GetAudiogramData(reader, ref audiogram);

                  tempCollection.Add(audiogram);
               }
               // OrderByDescending is a stable sort, so when two audiograms share the newest date,
               // the one read first wins. With no rows, FirstOrDefault gives null and the
               // collection stays empty after Clear.
               ParadoxAudiogram audiogram2 = tempCollection.OrderByDescending(n => n.Date).FirstOrDefault();
               if (audiogram2 != null)
               {
                  Add(audiogram2);

                  // Only the kept audiogram gets its curves loaded. The query runs on the same
                  // connection while this reader is still open.
                  audiogram2.Curves.Load(connection, audiogram2.AudiogramID);
               }
            }
         }

         /// <summary>
         /// Reads only the ID and date columns; the other AUDIGRAM columns listed in
         /// AudiogramFields are not copied here.
         /// </summary>
         private static void GetAudiogramData(OleDbDataReader reader, ref ParadoxAudiogram audiogram)
         {
            audiogram.AudiogramID = reader.GetInt32Field(AudiogramFields.AudiogramID);
            audiogram.Date = reader.GetDateTimeField(AudiogramFields.Date);
         }
      }

      /// <summary>
      /// One audiogram as read from the source: its ID, date and the filtered curves that
      /// ParadoxCurves.Load keeps.
      /// </summary>
      private class ParadoxAudiogram
      {
         private ParadoxCurves curves;

         public int AudiogramID;
         public DateTime Date;

         public ParadoxAudiogram()
         {
            this.curves = new ParadoxCurves();
         }

         public ParadoxCurves Curves
         {
            get { return this.curves; }
         }

         /// <summary>
         /// The source date becomes both the creation and last-modified date. The session ID is
         /// supplied by ParadoxClient.Save, which picks the patient's latest session.
         /// </summary>
         public SAAudiogram ToSAAudiogram(int sessionID)
         {

            SAAudiogram audiogram = new SAAudiogram();
            audiogram.SessionID = sessionID;
            audiogram.CreateDate = Date;
            audiogram.LastModifiedDate = Date;

            return audiogram;
         }
      }

      /// <summary>
      /// A queue, so migration handles clients in the order the reader returned them, and Count
      /// shows how many are still waiting.
      /// </summary>
      private class ParadoxClients : Queue<ParadoxClient>
      {
         /// <summary>
         /// Reads every CLIENT row in one pass. Sessions and audiograms are not loaded here;
         /// MigrateParadoxData calls ParadoxClient.Load for each client just before saving it.
         /// </summary>
         public void Load(OleDbConnection connection)
         {
            if (connection == null)
            {
               return;
            }
            if (connection.State != System.Data.ConnectionState.Open)
            {
               return;
            }

            OleDbCommand cmd = new OleDbCommand("SELECT * FROM CLIENT", connection);
            cmd.CommandType = System.Data.CommandType.Text;
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
               while (reader.Read())
               {
                  ParadoxClient client = new ParadoxClient();

                  GetClientData(reader, ref client);

                  Enqueue(client);
               }
            }
         }

         private static void GetClientData(OleDbDataReader reader, ref ParadoxClient client)
         {
            client.ClientID = reader.GetInt32Field(ClientFields.ClientID);
            client.ClientNR = reader.GetStringField(ClientFields.ClientNR);
            client.RegistrationDate = reader.GetDateTimeField(ClientFields.RegistrationDate);
            client.LastName = reader.GetStringField(ClientFields.LastName);
            client.Initials = reader.GetStringField(ClientFields.Initials);
            client.BirthDate = reader.GetDateTimeField(ClientFields.BirthDate);
            client.Sex = reader.GetStringField(ClientFields.Sex);
            client.Address = reader.GetStringField(ClientFields.Address);
            client.PostalCode = reader.GetStringField(ClientFields.PostalCode);
            client.City = reader.GetStringField(ClientFields.City);
            client.PhoneNr1 = reader.GetStringField(ClientFields.PhoneNr1);
            client.PhoneNr2 = reader.GetStringField(ClientFields.PhoneNr2);
            client.Prescriptor = reader.GetStringField(ClientFields.Prescriptor);
            client.NextVisit = reader.GetDateTimeField(ClientFields.NextVisit);
            client.InsurCompany = reader.GetStringField(ClientFields.InsurCompany);
            client.InsurNR = reader.GetStringField(ClientFields.InsurNR);
            // The medical history column is read through GetValueField and turned into text with
            // ToString, not through GetStringField like the other text columns.
            client.MedHistory = reader.GetValueField(ClientFields.MedHistory).ToString();
            client.NoahClient = reader.GetStringField(ClientFields.NoahClient);
            client.LockedBy = reader.GetStringField(ClientFields.LockedBy);
         }
      }

      /// <summary>
      /// One source client plus its sessions and audiograms. Save writes them into the data context
      /// in the order that lets each child row use its parent's ID.
      /// </summary>
      private class ParadoxClient
      {
         private ParadoxSessions sessions;
         private ParadoxAudiograms audiograms;

         public ParadoxClient()
         {
            this.sessions = new ParadoxSessions();
            this.audiograms = new ParadoxAudiograms();
         }

         public int ClientID
         {
            get;
            set;
         }
         public string ClientNR
         {
            get;
            set;
         }
         public DateTime RegistrationDate
         {
            get;
            set;
         }
         public string LastName
         {
            get;
            set;
         }
         public string Initials
         {
            get;
            set;
         }
         public DateTime BirthDate
         {
            get;
            set;
         }
         public string Sex
         {
            get;
            set;
         }
         public string Address
         {
            get;
            set;
         }
         public string PostalCode
         {
            get;
            set;
         }
         public string City
         {
            get;
            set;
         }
         public string PhoneNr1
         {
            get;
            set;
         }
         public string PhoneNr2
         {
            get;
            set;
         }
         public string Prescriptor
         {
            get;
            set;
         }
         public DateTime NextVisit
         {
            get;
            set;
         }
         public string InsurCompany
         {
            get;
            set;
         }
         public string InsurNR
         {
            get;
            set;
         }
         public string MedHistory
         {
            get;
            set;
         }
         public string NoahClient
         {
            get;
            set;
         }
         public string LockedBy
         {
            get;
            set;
         }

         public ParadoxSessions Sessions
         {
            get { return this.sessions; }
         }

         public ParadoxAudiograms Audiograms
         {
            get { return this.audiograms; }
         }

         /// <summary>
         /// Like the collection loaders, it returns silently on a null or closed connection,
         /// leaving sessions and audiograms empty. A client saved after such a call gets a patient
         /// row only.
         /// </summary>
         public void Load(OleDbConnection connection)
         {
            if (connection == null)
            {
               return;
            }
            if (connection.State != System.Data.ConnectionState.Open)
            {
               return;
            }

            this.sessions.Load(connection, this.ClientID);
            this.audiograms.Load(connection, this.ClientID);
         }

         /// <summary>
         /// The patient is submitted before its sessions so that cosmoPatient.ID, read after
         /// SubmitChanges, can be written into each session. Each session is submitted on its own.
         /// A null data context makes the method do nothing.
         /// </summary>
         public void Save(SADataContext dataContext)
         {
            if (dataContext == null)
            {
               return;
            }

            SAPatient cosmoPatient = this.ToSAPatient();
            dataContext.Patients.InsertOnSubmit(cosmoPatient);
            dataContext.SubmitChanges();

            foreach (ParadoxSession session in this.sessions)
            {
               SASession cosmoSession = session.ToSASession(cosmoPatient.ID);
               dataContext.Sessions.InsertOnSubmit(cosmoSession);
               dataContext.SubmitChanges();
            }

            // The audiogram is attached to the patient's session with the latest CreateDate. If
            // the client has an audiogram but no sessions, First throws InvalidOperationException,
            // and MigrateParadoxData rolls back and rethrows it.
            if (this.Audiograms.Count > 0)
            {
               SASession lastSession = dataContext.Sessions.Where(n => n.PatientID == cosmoPatient.ID).OrderByDescending(n => n.CreateDate).First();
               ParadoxAudiogram paradoxAudiogram = this.Audiograms[0];
               SAAudiogram cosmoAudiogram = paradoxAudiogram.ToSAAudiogram(lastSession.ID);
               dataContext.Audiograms.InsertOnSubmit(cosmoAudiogram);
               dataContext.SubmitChanges();

               // Each kept source curve can become up to two stored curves: one built from its
               // unmasked points and one from its masked points. Each curve row is submitted
               // before its points so the points can use cosmoUnmaskedCurve.ID or
               // cosmoMaskedCurve.ID. The points are then submitted together.
               foreach (ParadoxCurve paradoxCurve in paradoxAudiogram.Curves)
               {
                  if (paradoxCurve != null)
                  {
                     ParadoxCurve paradoxUnmaskedCurve = paradoxCurve.ToUnmaskedCurve();
                     if (paradoxUnmaskedCurve != null)
                     {
                        SAAudiogramCurve cosmoUnmaskedCurve = paradoxUnmaskedCurve.ToSAAudiogramCurve(cosmoAudiogram.ID, false);
                        dataContext.AudiogramCurves.InsertOnSubmit(cosmoUnmaskedCurve);
                        dataContext.SubmitChanges();
                        foreach (ParadoxCurvePoint paradoxCurvePoint in paradoxUnmaskedCurve.CurvePoints)
                        {
                           SAAudiogramCurvePoint cosmoUnmaskedCurvePoint = paradoxCurvePoint.ToSAAudiogramCurvePoint(cosmoUnmaskedCurve.ID);
                           dataContext.AudiogramCurvePoints.InsertOnSubmit(cosmoUnmaskedCurvePoint);
                        }
                        dataContext.SubmitChanges();
                     }
                     ParadoxCurve paradoxMaskedCurve = paradoxCurve.ToMaskedCurve();
                     if (paradoxMaskedCurve != null)
                     {
                        SAAudiogramCurve cosmoMaskedCurve = paradoxMaskedCurve.ToSAAudiogramCurve(cosmoAudiogram.ID, true);
                        dataContext.AudiogramCurves.InsertOnSubmit(cosmoMaskedCurve);
                        dataContext.SubmitChanges();
                        foreach (ParadoxCurvePoint paradoxCurvePoint in paradoxMaskedCurve.CurvePoints)
                        {
                           SAAudiogramCurvePoint cosmoMaskedCurvePoint = paradoxCurvePoint.ToSAAudiogramCurvePoint(cosmoMaskedCurve.ID);
                           dataContext.AudiogramCurvePoints.InsertOnSubmit(cosmoMaskedCurvePoint);
                        }
                        dataContext.SubmitChanges();
                     }
                  }
               }
            }
         }

         /// <summary>
         /// Matches the stored PatientNumber against this client's ClientNR. All matching patients
         /// are fetched with ToList and then counted.
         /// </summary>
         public bool Exists(SADataContext dataContext)
         {
            return dataContext.Patients.Where(patient => patient.PatientNumber == this.ClientNR).ToList<SAPatient>().Count > 0;
         }

         /// <summary>
         /// "M" maps to 0 and "F" to 1. Any other value, including null (a null string reaches the
         /// default branch), throws InvalidCastException. The throw surfaces from ToSAPatient and
         /// so from Save.
         /// </summary>
         private Int16 GetGender()
         {
            Int16 result = 0;

            switch (this.Sex)
            {
               case FASex.Male:
                  result = 0;
                  break;
               case FASex.Female:
                  result = 1;
                  break;
               default:
                  throw new InvalidCastException(String.Format(CultureInfo.InvariantCulture, "{0} is not a valid gender.", this.Sex));
            }
            return result;
         }

         /// <summary>
         /// Initials go into FirstName, the first phone number into PhoneHome, the second into
         /// PhoneWork, and Prescriptor into Audiologist. ClientID, NoahClient and LockedBy are not
         /// copied to the patient.
         /// </summary>
         public SAPatient ToSAPatient()
         {
            SAPatient ap = new SAPatient();
            
            ap.PatientNumber = this.ClientNR;
            ap.CreateDate = this.RegistrationDate;
            ap.FirstName = this.Initials;
            ap.LastName = this.LastName;
            ap.Gender = this.GetGender();
            ap.BirthDate = this.BirthDate;
            ap.Address1 = this.Address;
            ap.PostalCode = this.PostalCode;
            ap.City = this.City;
            ap.PhoneHome = this.PhoneNr1;
            ap.PhoneWork = this.PhoneNr2;
            ap.NextVisitDate = this.NextVisit;
            ap.InsuranceCompany = this.InsurCompany;
            ap.InsuranceNumber = this.InsurNR;
            ap.Audiologist = this.Prescriptor;
            ap.MedicalHistory = this.MedHistory;

            return ap;
         }

         private static class FASex
         {
            public const string Male = "M";
            public const string Female = "F";
         }
      }

      /// <summary>
      /// Curves of one audiogram. Load keeps at most four: one air and one bone curve for each ear.
      /// </summary>
      private class ParadoxCurves : Collection<ParadoxCurve>
      {
         public void Load(OleDbConnection connection, int audiogramID)
         {
            if (connection == null)
            {
               return;
            }
            if (connection.State != System.Data.ConnectionState.Open)
            {
               return;
            }

            string cmdText = String.Format(CultureInfo.InvariantCulture,
                                                          "SELECT * FROM [CURVE] WHERE ({0}={1})",
                                                          CurveFields.AudiogramID, 
                                                          audiogramID);
            
            OleDbCommand cmd = new OleDbCommand(cmdText, connection);
            cmd.CommandType = System.Data.CommandType.Text;
            // All rows are buffered first and the reader is closed before the selection below
            // runs.
            List<ParadoxCurve> tempCurves = new List<ParadoxCurve>();

            using (OleDbDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
            {
               while (reader.Read())
               {
                  ParadoxCurve curve = new ParadoxCurve();
                  GetCurveData(reader, ref curve);

                  tempCurves.Add(curve);
               }
            }
            ParadoxCurve intrumentalLeftCurve = null;
            ParadoxCurve intrumentalBoneLeftCurve = null;
            ParadoxCurve instrumentalRightCurve = null;
            ParadoxCurve instrumentalBoneRightCurve = null;

            // Walking by descending CurveID with "take only if still empty" keeps the highest ID
            // per ear and type. Example: left air curves with IDs 5 and 9 keep 9. Curves whose ear
            // or type code matches no constant are ignored.
            foreach (var curve in tempCurves.OrderByDescending(n => n.CurveID))
            {
               switch (curve.EarSide)
               {
                  case FAEarSides.Left:
                     switch (curve.CurveType)
                     {
                        case FACurveTypes.AirConduction:
                           if (intrumentalLeftCurve == null)
                           {
                              intrumentalLeftCurve = curve;
                           }
                           break;
                        case FACurveTypes.BoneConduction:
                           if (intrumentalBoneLeftCurve == null)
                           {
                              intrumentalBoneLeftCurve = curve;
                           }
                           break;
                     }
                     break;
                  case FAEarSides.Right:
                     switch (curve.CurveType)
                     {
                        case FACurveTypes.AirConduction:
                           if (instrumentalRightCurve == null)
                           {
                              instrumentalRightCurve = curve;
                           }
                           break;
                        case FACurveTypes.BoneConduction:
                           if (instrumentalBoneRightCurve == null)
                           {
                              instrumentalBoneRightCurve = curve;
                           }
                           break;
                     }
                     break;
               }
            }
            // Added in a fixed order: left air, left bone, right air, right bone. Any slot that
            // found no curve is skipped.
            if (intrumentalLeftCurve != null)
            {
               Add(intrumentalLeftCurve);
            }
            if (intrumentalBoneLeftCurve != null)
            {
               Add(intrumentalBoneLeftCurve);
            }
            if (instrumentalRightCurve != null)
            {
               Add(instrumentalRightCurve);
            }
            if (instrumentalBoneRightCurve != null)
            {
               Add(instrumentalBoneRightCurve);
            }
         }

         /// <summary>
         /// Reads slots 1 through 13. Each column name is built by replacing '#' with the slot
         /// number, for example POINT_DBHL_3. A slot whose dBHL value equals -32768 adds no point,
         /// so a curve can hold from 0 to 13 points.
         /// </summary>
         private static void GetCurveData(OleDbDataReader reader, ref ParadoxCurve curve)
         {
            curve.CurveID = reader.GetInt32Field(CurveFields.CurveID);
            curve.AudiogramID = reader.GetInt32Field(CurveFields.AudiogramID);
            curve.Date = reader.GetDateTimeField(CurveFields.Date);
            curve.CurveType = reader.GetStringField(CurveFields.CurveType);
            curve.EarSide = reader.GetStringField(CurveFields.EarSide);
            curve.SessionID = reader.GetInt32Field(CurveFields.SessionID);
            for (int i = 1; i < 14; i++)
            {
               string iStr = i.ToString(CultureInfo.InvariantCulture);

               int pointDBHL = reader.GetInt32Field(CurveFields.PointDBHL.Replace("#", iStr));

               int pointFreq = reader.GetInt32Field(CurveFields.PointFreq.Replace("#", iStr));

               bool pointMask = reader.GetBooleanField(CurveFields.PointMask.Replace("#", iStr));

               if (-32768 != pointDBHL)
               {
                  ParadoxCurvePoint point = new ParadoxCurvePoint();
                  point.PointDBHL = pointDBHL;
                  point.PointFreq = pointFreq;
                  point.PointMask = pointMask;

                  curve.CurvePoints.Add(point);
               }
            }
         }
      }

      /// <summary>
      /// One source curve. Its points can mix masked and unmasked entries; ToUnmaskedCurve and
      /// ToMaskedCurve split them into separate curves for saving.
      /// </summary>
      private class ParadoxCurve
      {
         private ParadoxCurvePoints curvePoints;

         public int CurveID;
         public int AudiogramID;
         public DateTime Date;
         public string CurveType;
         public string EarSide;
         public int SessionID;

         public ParadoxCurve()
         {
            this.curvePoints = new ParadoxCurvePoints();
         }

         public ParadoxCurvePoints CurvePoints
         {
            get { return this.curvePoints; }
         }

         /// <summary>
         /// Air conduction gives 1 unmasked or 2 masked; bone conduction gives 3 or 4. Any other
         /// type code throws InvalidCastException.
         /// </summary>
         private int GetCurveType(bool masked)
         {
            int result = 0;
            switch (this.CurveType)
            {
               case FACurveTypes.AirConduction:
                  result = masked ? 2 : 1;
                  break;
               case FACurveTypes.BoneConduction:
                  result = masked ? 4 : 3;
                  break;
               default:
                  throw new InvalidCastException(String.Format(CultureInfo.InvariantCulture, "{0} is not a valid curve type.", this.CurveType));
            }
            return result;
         }

         /// <summary>
         /// "L" gives 1 and "R" gives 2. Any other value, including null, throws
         /// InvalidCastException.
         /// </summary>
         private Int32 GetEarSide()
         {
            Int32 result = 0;

            switch (this.EarSide)
            {
               case FAEarSides.Left:
                  result = 1;
                  break;
               case FAEarSides.Right:
                  result = 2;
                  break;
               default:
                  throw new InvalidCastException(String.Format(CultureInfo.InvariantCulture, "{0} is not a valid ear side.", this.EarSide));
            }
            return result;
         }

         /// <summary>
         /// Returns null when there are no unmasked points, which Save uses to skip the curve.
         /// Otherwise it copies the header fields and the unmasked points sorted by ascending
         /// frequency. The point objects themselves are the same instances, not copies.
         /// </summary>
         public ParadoxCurve ToUnmaskedCurve()
         {
            ParadoxCurve curve = null;
            List<ParadoxCurvePoint> unmaskedPoints = this.CurvePoints.Where(u => !u.PointMask).OrderBy(u => u.PointFreq).ToList<ParadoxCurvePoint>();
            if (unmaskedPoints.Count > 0)
            {
               curve = new ParadoxCurve();
               curve.CurveID = this.CurveID;
               curve.AudiogramID = this.AudiogramID;
               curve.Date = this.Date;
               curve.CurveType = this.CurveType;
               curve.EarSide = this.EarSide;
               curve.SessionID = this.SessionID;
               foreach (ParadoxCurvePoint point in unmaskedPoints)
               {
                  curve.CurvePoints.Add(point);
               }
            }
            return curve;
         }

         /// <summary>
         /// Same as ToUnmaskedCurve but keeps only the points whose PointMask is true.
         /// </summary>
         public ParadoxCurve ToMaskedCurve()
         {
            ParadoxCurve curve = null;
            List<ParadoxCurvePoint> unmaskedPoints = this.CurvePoints.Where(u => u.PointMask).OrderBy(u => u.PointFreq).ToList<ParadoxCurvePoint>();
            if (unmaskedPoints.Count > 0)
            {
               curve = new ParadoxCurve();
               curve.CurveID = this.CurveID;
               curve.AudiogramID = this.AudiogramID;
               curve.Date = this.Date;
               curve.CurveType = this.CurveType;
               curve.EarSide = this.EarSide;
               curve.SessionID = this.SessionID;
               foreach (ParadoxCurvePoint point in unmaskedPoints)
               {
                  curve.CurvePoints.Add(point);
               }
            }
            return curve;
         }

         /// <summary>
         /// Only the parent audiogram ID and the two numeric codes are set. An unknown type or ear
         /// code throws here, inside the client's transaction.
         /// </summary>
         public SAAudiogramCurve ToSAAudiogramCurve(int audiogramID, bool masked)
         {
            SAAudiogramCurve ac = new SAAudiogramCurve();
            ac.AudiogramID = audiogramID;
            ac.CurveType= GetCurveType(masked);
            ac.EarSide = GetEarSide();

            return ac;
         }
      }

      /// <summary>
      /// A typed collection used only to hold a curve's points.
      /// </summary>
      private class ParadoxCurvePoints : Collection<ParadoxCurvePoint>
      {

      }

      /// <summary>
      /// A single measurement: hearing level, frequency and whether it was masked. These map one to
      /// one onto the stored point.
      /// </summary>
      private class ParadoxCurvePoint
      {
         public int PointDBHL;
         public int PointFreq;
         public bool PointMask;

         public SAAudiogramCurvePoint ToSAAudiogramCurvePoint(int curveID)
         {
            SAAudiogramCurvePoint cosmoPoint = new SAAudiogramCurvePoint();
            cosmoPoint.CurveID = curveID;
            cosmoPoint.HearingLevel = PointDBHL;
            cosmoPoint.Frequency = PointFreq;
            cosmoPoint.MaskedPoint = PointMask;

            return cosmoPoint;
         }
      }

      /// <summary>
      /// Sessions of one client. Load clears the collection, then adds every SESSION row whose
      /// SessionFields.ClientNR column equals the clientID passed in.
      /// </summary>
      private class ParadoxSessions : Collection<ParadoxSession>
      {
         /// <summary>
         /// A null or closed connection returns without clearing, so any sessions already in the
         /// collection stay.
         /// </summary>
         public void Load(OleDbConnection connection, int clientID)
         {
            if (connection == null)
            {
               return;
            }
            if (connection.State != System.Data.ConnectionState.Open)
            {
               return;
            }

            string cmdText = String.Format(CultureInfo.InvariantCulture,
                                                          "SELECT * FROM [SESSION] WHERE ({0} = {1})",
                                                          SessionFields.ClientNR, 
                                                          clientID);
            OleDbCommand cmd = new OleDbCommand(cmdText, connection);
            cmd.CommandType = System.Data.CommandType.Text;
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
               Clear();
               while (reader.Read())
               {
                  ParadoxSession session = new ParadoxSession();

                  GetSessionData(reader, ref session);

                  Add(session);
               }
            }
         }

         /// <summary>
         /// Only the date, user, short description and remarks columns are read.
         /// </summary>
         private static void GetSessionData(OleDbDataReader reader, ref ParadoxSession session)
         {
            session.SessionDate = reader.GetDateTimeField(SessionFields.SessionDate);
            session.UserID = reader.GetStringField(SessionFields.UserID);
            session.ShortDescription = reader.GetStringField(SessionFields.ShortDescription);
            session.Remarks = reader.GetStringField(SessionFields.Remarks);
         }

      }

      private class ParadoxSession
      {
         public DateTime SessionDate;
         public string UserID;
         public string ShortDescription;
         public string Remarks;

         /// <summary>
         /// Notes become three newline-terminated lines: the session date formatted with the
         /// current culture, the user ID, and the remarks. A null user or remarks appends nothing,
         /// leaving an empty line. The short description becomes the session name, and the session
         /// date fills both the created and modified dates.
         /// </summary>
         public SASession ToSASession(int patientID)
         {
            StringBuilder notes = new StringBuilder();
            notes.AppendFormat(CultureInfo.CurrentCulture, "{0}\n", this.SessionDate);
            notes.Append(this.UserID).Append("\n");
            notes.Append(this.Remarks).Append("\n");

            SASession session = new SASession();            
            session.PatientID = patientID;
            session.CreateDate = this.SessionDate;
            session.LastModifiedDate = this.SessionDate;
            session.Name = this.ShortDescription;
            session.Notes = notes.ToString();

            return session;
         }
      }

      /// <summary>
      /// Column names for the AUDIGRAM table. In this file only AudiogramID, ClientID and Date are
      /// read.
      /// </summary>
      private static class AudiogramFields
      {
         public const string AudiogramID = "AUDIOGRAM_ID";
         public const string ClientID = "CLIENT_ID";
         public const string Date = "DATE";
         public const string UclToneRight = "UCL_TONE_RIGHT";
         public const string UclSpeechRight = "UCL_SPCH_RIGHT";
         public const string UclNoise2KRight = "UCL_NOISE_2K_RIGHT";
         public const string UclNoise3KRight = "UCL_NOISE_3K_RIGHT";
         public const string UclNoise4KRight = "UCL_NOISE_4K_RIGHT";
         public const string UclToneLeft = "UCL_TONE_LEFT";
         public const string UclSpeechLeft = "UCL_SPCH_LEFT";
         public const string UclNoise2KLeft = "UCL_NOISE_2K_LEFT";
         public const string UclNoise3KLeft = "UCL_NOISE_2K_LEFT";
         public const string UclNoise4KLeft = "UCL_NOISE_2K_LEFT";
         public const string SessionID = "SESSION_ID";
      }

      /// <summary>
      /// Column names of the CLIENT table, each read by ParadoxClients.GetClientData.
      /// </summary>
      private static class ClientFields
      {
         public const string ClientID = "CLIENT_ID";
         public const string ClientNR = "CLIENT_NR";
         public const string RegistrationDate = "REGISTRATION_DATE";
         public const string LastName = "LAST_NAME";
         public const string Initials = "INITIALS";
         public const string BirthDate = "BIRTH_DATE";
         public const string Sex = "SEX";
         public const string Address = "ADDRESS";
         public const string PostalCode = "POSTAL_CODE";
         public const string City = "CITY";
         public const string PhoneNr1 = "PHONE_NR_1";
         public const string PhoneNr2 = "PHONE_NR_2";
         public const string Prescriptor = "PRESCRIPTOR";
         public const string NextVisit = "NEXT_VISIT";
         public const string InsurCompany = "INSUR_COMPANY";
         public const string InsurNR = "INSUR_NR";
         public const string MedHistory = "MED_HISTORY";
         public const string NoahClient = "NOAH_CLIENT";
         public const string LockedBy = "LOCKED_BY";
      }

      /// <summary>
      /// Column names for the CURVE table. The '#' in the point columns is replaced by a slot
      /// number from 1 to 13 in GetCurveData.
      /// </summary>
      private static class CurveFields
      {
         public const string CurveID = "CURVE_ID";
         public const string AudiogramID = "AUDIOGRAM_ID";
         public const string Date = "DATE";
         public const string CurveType = "CURVE_TYPE";
         public const string EarSide = "EAR_SIDE";
         public const string PointDBHL = "POINT_DBHL_#";
         public const string PointFreq = "POINT_FREQ_#";
         public const string PointMask = "POINT_MASK_#";
         public const string PointBoundReached = "POINT_BOUND_REACHED_#";
         public const string SessionID = "SESSION_ID";
      }

      /// <summary>
      /// Curve type codes as stored in CURVE_TYPE; they are compared as strings, not numbers.
      /// </summary>
      private static class FACurveTypes
      {
         public const string AirConduction = "0";
         public const string BoneConduction = "1";
      }

      /// <summary>
      /// Ear codes as stored in EAR_SIDE. They are matched exactly, so lowercase values fall to the
      /// throwing default in GetEarSide.
      /// </summary>
      private static class FAEarSides
      {
         public const string Left = "L";
         public const string Right = "R";
      }

      /// <summary>
      /// Column names for the SESSION table used by ParadoxSessions.
      /// </summary>
      private static class SessionFields
      {
         public const string SessionID = "SESSION_ID";
         public const string ClientNR = "CLIENT_NR";
         public const string SessionDate = "SESSION_DATE";
         public const string UserID = "USER_ID";
         public const string ShortDescription = "SHORT_DESCRIPTION";
         public const string Remarks = "REMARKS";
      }

      /// <summary>
      /// IDs passed to GetErrorString to look up localized message templates; each call also
      /// supplies its own English fallback.
      /// </summary>
      private static class StringIDs
      {
         public const string BadDirectory = "1960";
         public const string SkippingClient = "1961";
         public const string MigrateError = "1962";
         public const string DatabaseUpgradeError = "1963";
      }
   }
}
