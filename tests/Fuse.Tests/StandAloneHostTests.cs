using System;
using System.IO;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Hosts.Common;
using CyveZo.Fuse.StandaloneDomain;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.StandaloneDomain.DataStorage;
using CyveZo.Fuse.Support;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class StandAloneHostTests
    {
        [Fact]
        public void TheStandAloneDatabaseStoresAPatientsAudiogramAndFittingAndReadsThemBack()
        {
            // 231's StandAloneHost takes the session (225's Session, which needs WPF), so its save and load are followed
            // through the code; what they do with the stand-alone domain (244) runs here, in their steps. The program's
            // start (ConfigMan from the shipped settings), and the database installed from the schema 244 ships.
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            Assert.NotNull(ConfigMan.Instance);
            string folder = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(folder, "SADataDB.sdf")))
            {
                db.Open();
                using (var create = db.CreateCommand())
                {
                    create.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SADataDB.sql"));
                    create.ExecuteNonQuery();
                }
            }
            StandaloneManager.ResetConnectionString(folder);

            // OpenHost: the database is there at the version the code expects.
            Assert.True(StandaloneManager.DatabaseExists());
            Assert.Equal(StandaloneManager.RequiredVersion, StandaloneManager.GetDatabaseVersion());

            // A new patient added to the patients listed becomes the current one.
            Assert.Empty(SADomain.Instance.PatientList);
            var patient = new SAPatient { FirstName = "Ada", LastName = "Lovelace", IsNewPatient = true };
            patient.Save();
            Assert.Same(patient, SADomain.Instance.CurrentPatient);

            // SaveAudiograms: a session of today with a new audiogram holding the left threshold.
            DateTime stamp = DateTime.Now;
            patient.CreateSession().LastModifiedDate = stamp;
            SAAudiogram audiogram = patient.CurrentSession.CreateAudiogram(stamp, false);
            patient.CurrentAudiogram = audiogram;
            patient.Save();
            var threshold = new SAAudiogramCurve { CurveType = (int)CurveTypes.AirConduction, EarSide = (int)EarSide.LEFT_EAR };
            audiogram.Curves.Add(threshold);
            threshold.CurvePoints.Add(new SAAudiogramCurvePoint { Frequency = 1000, HearingLevel = 45 });

            // SaveAction: the left fitting, compressed, in a storage item of the session tied to the audiogram.
            SAStorageItem item = patient.CurrentSession.CreateItem(HostObjectTypes.FittingData_Left, stamp);
            item.AudiogramID = audiogram.ID;
            item.FittingStorageValue = HostsCommon.GZIPObjectToByteArray("<Product ID=\"P1\" />");
            item.LastModifiedDate = stamp;
            patient.LastVisitDate = patient.CurrentSession.LastModifiedDate = stamp;
            patient.Save();
            Assert.False(patient.IsDirty);

            // Load at the next start: a fresh read of the database gives the patient, the latest audiogram's threshold
            // and the latest left fitting.
            StandaloneManager.ResetConnectionString(folder);
            SAPatient stored = SAPatient.GetPatients().Single(p => p.LastName == "Lovelace");
            Assert.NotSame(patient, stored);
            Assert.Equal("Ada", stored.FirstName);
            SAAudiogramCurve curve = stored.GetLatestAudiogram().GetCurve(CurveTypes.AirConduction, EarSide.LEFT_EAR);
            Assert.Equal(45, curve.CurvePoints.Single(p => p.Frequency == 1000).HearingLevel);
            SAStorageItem fitting = stored.GetLatestItem(HostObjectTypes.FittingData_Left);
            Assert.Equal("<Product ID=\"P1\" />", HostsCommon.GZipByteArrayToObject(fitting.FittingStorageValue.ToArray()));
            Assert.Null(stored.GetLatestItem(HostObjectTypes.FittingData_Right));
        }

        [Fact]
        public void StoredHostDataReadsBackAsAStringAndNoOtherTypeIsMadeFromIt()
        {
            // The hosts store their objects' XML as a string (231's and 242's saves); stored bytes of another type are
            // refused rather than made into an object of that type.
            Assert.Equal("<Product ID=\"P1\" />", HostsCommon.GZipByteArrayToObject(HostsCommon.GZIPObjectToByteArray("<Product ID=\"P1\" />")));
            byte[] stored = HostsCommon.GZIPObjectToByteArray(new System.Collections.Generic.List<string> { "<Product ID=\"P1\" />" });
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => HostsCommon.GZipByteArrayToObject(stored));
        }

        [Fact]
        public void AnExportedPatientIsImportedAsANewPatientWithItsAudiogramAndFitting()
        {
            // 253's stand-alone control (a WPF type, followed through the code) exports the patients chosen into 244's
            // export set, written as XML, and imports each patient row of such a file as a new patient it saves.
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            Assert.NotNull(ConfigMan.Instance);
            string folder = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(folder, "SADataDB.sdf")))
            {
                db.Open();
                using (var create = db.CreateCommand())
                {
                    create.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SADataDB.sql"));
                    create.ExecuteNonQuery();
                }
            }
            StandaloneManager.ResetConnectionString(folder);
            try
            {
                var patient = new SAPatient { FirstName = "Grace", LastName = "Hopper", IsNewPatient = true };
                patient.Save();
                DateTime stamp = DateTime.Now;
                patient.CreateSession().LastModifiedDate = stamp;
                SAAudiogram audiogram = patient.CurrentSession.CreateAudiogram(stamp, false);
                var threshold = new SAAudiogramCurve { CurveType = (int)CurveTypes.AirConduction, EarSide = (int)EarSide.LEFT_EAR };
                audiogram.Curves.Add(threshold);
                threshold.CurvePoints.Add(new SAAudiogramCurvePoint { Frequency = 1000, HearingLevel = 45 });
                SAStorageItem item = patient.CurrentSession.CreateItem(HostObjectTypes.FittingData_Left, stamp);
                item.FittingStorageValue = HostsCommon.GZIPObjectToByteArray("<Product ID=\"P1\" />");
                item.LastModifiedDate = stamp;
                patient.Save();

                // Export (the control's ExportPatients, then the export dialog's WriteXml); import (ReadXml, each row).
                var exported = new dsSADataUpdated();
                patient.ConvertToDS(ref exported);
                string file = Path.Combine(folder, "export.xml");
                exported.WriteXml(file);
                var read = new dsSADataUpdated();
                read.ReadXml(file);
                SAPatient imported = SAPatient.ConvertDStoSAPatient(read.TPatient.Rows.Cast<dsSADataUpdated.TPatientRow>().Single(), read);
                imported.Save(true);

                // Read afresh: two patients of the name, the imported one under its own ID with the threshold and fitting.
                StandaloneManager.ResetConnectionString(folder);
                SAPatient copy = SAPatient.GetPatients().Single(p => p.LastName == "Hopper" && p.ID != patient.ID);
                Assert.Equal("Grace", copy.FirstName);
                SAAudiogramCurve curve = copy.GetLatestAudiogram().GetCurve(CurveTypes.AirConduction, EarSide.LEFT_EAR);
                Assert.Equal(45, curve.CurvePoints.Single(p => p.Frequency == 1000).HearingLevel);
                SAStorageItem fitting = copy.GetLatestItem(HostObjectTypes.FittingData_Left);
                Assert.Equal("<Product ID=\"P1\" />", HostsCommon.GZipByteArrayToObject(fitting.FittingStorageValue.ToArray()));
            }
            finally
            {
                // The domain keeps its patient list for the process; the other stand-alone test starts from an empty one.
                SADomain.Instance.PatientList.Clear();
                SADomain.Instance.CurrentPatient = null;
            }
        }
    }
}
