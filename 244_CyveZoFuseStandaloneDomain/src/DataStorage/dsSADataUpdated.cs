using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.StandaloneDomain.DataStorage
{
    /// <summary>
    /// The stand-alone patients' export file (used by the stand-alone control's
    /// export and import, the patient export dialog): one table a stored record (TPatient, TSession, TAudiogram,
    /// TCurve, TCurvePoint, TFittingStorage), its columns the records' mapped columns, written and read as XML.
    /// </summary>
    public class dsSADataUpdated : DataSet
    {
        private static readonly Type[] RecordTypes =
        {
            typeof(SASession), typeof(SAAudiogram), typeof(SAAudiogramCurve), typeof(SAAudiogramCurvePoint), typeof(SAStorageItem)
        };

        public dsSADataUpdated()
        {
            DataSetName = "dsSADataUpdated";
            Tables.Add(new TPatientDataTable());
            foreach (Type type in RecordTypes)
            {
                var table = new DataTable(TableName(type));
                AddColumns(table, type);
                Tables.Add(table);
            }
        }

        public TPatientDataTable TPatient { get { return (TPatientDataTable)Tables["TPatient"]; } }

        public class TPatientDataTable : DataTable
        {
            public TPatientDataTable() : base("TPatient") { AddColumns(this, typeof(SAPatient)); }
            protected override Type GetRowType() { return typeof(TPatientRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TPatientRow(builder); }
        }

        public class TPatientRow : DataRow
        {
            internal TPatientRow(DataRowBuilder builder) : base(builder) { }
            public string FirstName { get { return this["FirstName"] as string; } }
            public string LastName { get { return this["LastName"] as string; } }
        }

        /// <summary>Adds the patient with its sessions, their audiograms (curves and points) and storage items.</summary>
        internal void AddPatient(SAPatient patient)
        {
            AddRow(patient);
            foreach (SASession session in patient.Sessions)
            {
                AddRow(session);
                foreach (SAAudiogram audiogram in session.Audiograms.Where(a => Rows(typeof(SAAudiogram), "ID", a.ID).Count == 0))
                {
                    AddRow(audiogram);
                    foreach (SAAudiogramCurve curve in audiogram.Curves)
                    {
                        AddRow(curve);
                        curve.CurvePoints.ForEach(p => AddRow(p));
                    }
                }
                session.FittingStorages.ForEach(i => AddRow(i));
            }
        }

        /// <summary>
        /// A new (unsaved) patient from the row, with its sessions, audiograms and storage items; saving it stores them
        /// under new IDs.
        /// </summary>
        internal SAPatient ReadPatient(TPatientRow row)
        {
            var patient = new SAPatient() { IsNewPatient = true };
            CopyColumns(row, patient);
            foreach (DataRow sessionRow in Rows(typeof(SASession), "PatientID", row["ID"]))
            {
                SASession session = patient.CreateSession();
                CopyColumns(sessionRow, session);
                DataRow audiogramRow = Rows(typeof(SAAudiogram), "ID", sessionRow["AudiogramID"]).FirstOrDefault();
                if (audiogramRow != null)
                {
                    SAAudiogram audiogram = session.CreateAudiogram(DateTime.Now);
                    CopyColumns(audiogramRow, audiogram);
                    foreach (DataRow curveRow in Rows(typeof(SAAudiogramCurve), "AudiogramID", audiogramRow["ID"]))
                    {
                        var curve = new SAAudiogramCurve();
                        CopyColumns(curveRow, curve);
                        audiogram.Curves.Add(curve);
                        foreach (DataRow pointRow in Rows(typeof(SAAudiogramCurvePoint), "CurveID", curveRow["ID"]))
                        {
                            var point = new SAAudiogramCurvePoint();
                            CopyColumns(pointRow, point);
                            curve.CurvePoints.Add(point);
                        }
                    }
                }
                foreach (DataRow itemRow in Rows(typeof(SAStorageItem), "SessionID", sessionRow["ID"]))
                {
                    SAStorageItem item = session.CreateItem((HostObjectTypes)(int)itemRow["StorageType"], (DateTime)itemRow["CreateDate"]);
                    CopyColumns(itemRow, item);
                }
            }
            return patient;
        }

        private static string TableName(Type type)
        {
            return ((TableAttribute)type.GetCustomAttributes(typeof(TableAttribute), true)[0]).Name;
        }

        private List<DataRow> Rows(Type type, string column, object value)
        {
            return Tables[TableName(type)].Rows.Cast<DataRow>().Where(r => Equals(r[column], value)).ToList();
        }

        private static IEnumerable<KeyValuePair<ColumnAttribute, PropertyInfo>> Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(p => new KeyValuePair<ColumnAttribute, PropertyInfo>((ColumnAttribute)p.GetCustomAttributes(typeof(ColumnAttribute), true).FirstOrDefault(), p))
                .Where(c => c.Key != null);
        }

        private static void AddColumns(DataTable table, Type type)
        {
            foreach (var column in Columns(type))
            {
                Type columnType = column.Value.PropertyType == typeof(Binary) ? typeof(byte[])
                    : Nullable.GetUnderlyingType(column.Value.PropertyType) ?? column.Value.PropertyType;
                table.Columns.Add(column.Key.Name ?? column.Value.Name, columnType);
            }
        }

        private void AddRow(object record)
        {
            DataTable table = Tables[TableName(record.GetType())];
            DataRow row = table.NewRow();
            foreach (var column in Columns(record.GetType()))
            {
                object value = column.Value.GetValue(record);
                if (value is Binary)
                    value = ((Binary)value).ToArray();
                row[column.Key.Name ?? column.Value.Name] = value ?? DBNull.Value;
            }
            table.Rows.Add(row);
        }

        /// <summary>
        /// Copies a row's values into the record, but for its keys (ID and the parent IDs), which the domain sets as it
        /// stores the record.
        /// </summary>
        private static void CopyColumns(DataRow row, object record)
        {
            foreach (var column in Columns(record.GetType()))
            {
                string name = column.Key.Name ?? column.Value.Name;
                if (name.EndsWith("ID") || !row.Table.Columns.Contains(name))
                    continue;
                object value = row[name] == DBNull.Value ? null : row[name];
                if (value is byte[])
                    value = new Binary((byte[])value);
                FieldInfo storage = column.Key.Storage == null ? null
                    : record.GetType().GetField(column.Key.Storage, BindingFlags.NonPublic | BindingFlags.Instance);
                if (storage != null)
                    storage.SetValue(record, value);
                else
                    column.Value.SetValue(record, value);
            }
        }
    }
}
