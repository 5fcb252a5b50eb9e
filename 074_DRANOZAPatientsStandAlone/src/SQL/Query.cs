/*
 * Builds the SQL text and named parameter lists for a store of patients, sessions, audiograms with
 * their curves and curve points, and fitting storage rows. Each static factory returns a new Query
 * holding a command string and a list of name/value pairs. Nothing is executed here: the caller
 * runs Text with Parameters against a connection. Values reach the SQL as bound parameters, while
 * sort clauses come from a fixed switch and multi-row statements number their placeholder names by
 * index. Rows are linked by IDs: a session points to a patient and an audiogram, a curve to an
 * audiogram, a curve point to a curve, and a fitting storage row to a session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Patients.StandAlone.SQL
{
    /// <summary>
    /// Pairs a command text with its named parameters. The factories below fill both, and the
    /// caller binds each (name, value) tuple by its name.
    /// </summary>
    internal class Query
    {
        /// <summary>
        /// Starts as an empty string, so a Query built without a text still has a non-null Text.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Has no initializer, so it stays null for factories that set none, such as GetAllPatients
        /// and CountPatients; a consumer has to treat null as no parameters. Each tuple holds a
        /// parameter name with its leading @ and the value to bind.
        /// </summary>
        public IEnumerable<(string, object)> Parameters
        { get; set; }
        /// <summary>
        /// Returns every patient once, together with the latest change date of their sessions, in
        /// the chosen order.
        /// </summary>
        public static Query GetAllPatients(PatientsSortOrder sortOrder = PatientsSortOrder.Unsorted)
        {
            // Maps the sort order to an ORDER BY expression, and Unsorted or any value not listed
            // falls back to P.ID. The result is pasted into the text rather than bound, which
            // works because each arm is a fixed literal. The last-visit sorts use the session
            // change date, or the patient's creation date when no session exists, so a patient
            // without sessions still sorts by when they were added.
            string sort = sortOrder switch
            {
                PatientsSortOrder.LastNameAscending => "P.LastName",
                PatientsSortOrder.LastNameDescending => "P.LastName DESC",
                PatientsSortOrder.FirstNameAscending => "P.FirstName",
                PatientsSortOrder.FirstNameDescending => "P.FirstName DESC",
                PatientsSortOrder.LastVisitAscending => "COALESCE(S.LastModifiedDate, P.CreateDate)",
                PatientsSortOrder.LastVisitDescending => "COALESCE(S.LastModifiedDate, P.CreateDate) DESC",
                _ => "P.ID"
            };

            // The LEFT OUTER JOIN keeps patients with no sessions. Grouping by every patient
            // column with max(S.LastModifiedDate) folds a patient's many session rows into one,
            // and a patient with no session gets a null LastModifiedDate.
            return new Query()
            {
                Text = $"SELECT DISTINCT P.ID, PatientNumber, P.CreateDate, FirstName, LastName,\n" +
                    @"                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate, max(S.LastModifiedDate) as LastModifiedDate
                    FROM TPatient P LEFT OUTER JOIN TSession S ON P.ID = S.PatientID
                    GROUP BY P.ID, PatientNumber, P.CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate
                    ORDER BY " + sort
            };
        }

        /// <summary>
        /// Same columns, grouping and ordering as GetAllPatients, cut down to one page.
        /// </summary>
        public static Query GetPatientsRange(int limit, int offset, PatientsSortOrder sortOrder = PatientsSortOrder.Unsorted)
        {
            // Matches the switch in GetAllPatients, so a page and the full list use the same
            // ordering.
            string sort = sortOrder switch
            {
                PatientsSortOrder.LastNameAscending => "P.LastName",
                PatientsSortOrder.LastNameDescending => "P.LastName DESC",
                PatientsSortOrder.FirstNameAscending => "P.FirstName",
                PatientsSortOrder.FirstNameDescending => "P.FirstName DESC",
                PatientsSortOrder.LastVisitAscending => "COALESCE(S.LastModifiedDate, P.CreateDate)",
                PatientsSortOrder.LastVisitDescending => "COALESCE(S.LastModifiedDate, P.CreateDate) DESC",
                _ => "P.ID"
            };

            // LIMIT and OFFSET are bound values. Limit 20 with offset 40 skips the first 40
            // grouped patients in sort order and returns at most the next 20, the third page of
            // 20. Paging applies after grouping, so each patient counts once however many sessions
            // they have.
            return new Query()
            {
                Text = $"SELECT DISTINCT P.ID, PatientNumber, P.CreateDate, FirstName, LastName,\n" +
                    @"                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate, max(S.LastModifiedDate) as LastModifiedDate
                    FROM TPatient P LEFT OUTER JOIN TSession S ON P.ID = S.PatientID
                    GROUP BY P.ID, PatientNumber, P.CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate
                    ORDER BY " + sort + @"
                    LIMIT @Limit OFFSET @Offset",
                Parameters = new List<(string, object)>()
                {
                    ("@Limit", limit.DBValue()),
                    ("@Offset", offset.DBValue())
                }
            };
        }

        /// <summary>
        /// Counts rows in TPatient with a non-null ID. Sessions are not joined, so each patient is
        /// counted once, and no parameters are set.
        /// </summary>
        public static Query CountPatients()
        {
            return new Query()
            {
                Text = $"SELECT COUNT(ID) FROM TPatient"
            };
        }

        /// <summary>
        /// Returns all sessions of one patient, with the most recently created first.
        /// </summary>
        public static Query LoadSessions(string patientId)
        {
            return new Query()
            {
                Text = $@"SELECT ID, AudiogramID, PatientID, CreateDate, LastModifiedDate, NotesSubject, Notes
                     FROM TSession
                     WHERE PatientID = @PatientID
                     ORDER BY CreateDate DESC",
                Parameters = new List<(string, object)>() { ("@PatientID", patientId.DBValue()) }
            };
        }

        /// <summary>
        /// Returns every fitting storage row of one session, newest first, including rows marked as
        /// duplicates.
        /// </summary>
        public static Query LoadFittingItems(string sessionId)
        {
            return new Query()
            {
                Text = @"SELECT ID, CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType
                    FROM TFittingStorage
                    WHERE SessionID = @SessionID
                    ORDER BY CreateDate DESC",
                Parameters = new List<(string, object)>() { ("@SessionID", sessionId.DBValue()) }
            };
        }

        /// <summary>
        /// Like LoadFittingItems, but drops rows whose StorageType is one of the five duplicate
        /// kinds, which are the values MarkDuplicateFittingItems writes.
        /// </summary>
        public static Query LoadFittingItemsExcludeDuplicate(string sessionId)
        {
            return new Query()
            {
                Text = @"SELECT ID, CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType
            FROM TFittingStorage
            WHERE SessionId = @SessionId
            AND StorageType NOT IN (@DuplicateLeftFitting, @DuplicateRightFitting, @DuplicateQuestionaire, @DuplicateOther, @DuplicateJournal)
            ORDER BY CreateDate DESC",
                Parameters = new List<(string, object)>()
                {
                    ("@SessionId", sessionId),
                    ("@DuplicateLeftFitting", DataType.DuplicateLeftFitting.DBValue()),
                    ("@DuplicateRightFitting", DataType.DuplicateRightFitting.DBValue()),
                    ("@DuplicateQuestionaire", DataType.DuplicateQuestionaire.DBValue()),
                    ("@DuplicateOther", DataType.DuplicateOther.DBValue()),
                    ("@DuplicateJournal", DataType.DuplicateJournal.DBValue())
                }
            };
        }

        /// <summary>
        /// Re-tags this session's fitting rows as their duplicate kind when their CreateDate
        /// appears more than once among rows whose SessionID is less than the given one. The CASE
        /// maps each of the five kinds to its duplicate kind and leaves any other StorageType
        /// unchanged, including rows already marked, so running it twice gives the same result.
        /// Example: if two such rows share CreateDate T and this session has a LeftFitting row at
        /// T, that row becomes DuplicateLeftFitting, while a row at a date seen only once stays as
        /// it is.
        /// </summary>
        public static Query MarkDuplicateFittingItems(string sessionId)
        {
            return new Query()
            {
                Text = @"UPDATE TFittingStorage
            SET StorageType = CASE 
                WHEN StorageType = @LeftFitting THEN @DuplicateLeftFitting
                WHEN StorageType = @RightFitting THEN @DuplicateRightFitting
                WHEN StorageType = @Questionaire THEN @DuplicateQuestionaire
                WHEN StorageType = @Other THEN @DuplicateOther
                WHEN StorageType = @Journal THEN @DuplicateJournal
                ELSE StorageType
            END
            WHERE SessionID = @SessionID
            AND CreateDate IN (
                SELECT CreateDate
                FROM TFittingStorage
                WHERE SessionID < @SessionID
                GROUP BY CreateDate
                HAVING COUNT(*) > 1
            )",
                Parameters = new List<(string, object)>()
                {
                    ("@SessionID", sessionId.DBValue()),
                    ("@LeftFitting", DataType.LeftFitting.DBValue()),
                    ("@DuplicateLeftFitting", DataType.DuplicateLeftFitting.DBValue()),
                    ("@RightFitting", DataType.RightFitting.DBValue()),
                    ("@DuplicateRightFitting", DataType.DuplicateRightFitting.DBValue()),
                    ("@Questionaire", DataType.Questionaire.DBValue()),
                    ("@DuplicateQuestionaire", DataType.DuplicateQuestionaire.DBValue()),
                    ("@Other", DataType.Other.DBValue()),
                    ("@DuplicateOther", DataType.DuplicateOther.DBValue()),
                    ("@Journal", DataType.Journal.DBValue()),
                    ("@DuplicateJournal", DataType.DuplicateJournal.DBValue())
                }
            };
        }

        /// <summary>
        /// Returns the audiogram ID of one session only if that session belongs to the given
        /// patient. A patient and session pair that does not match yields no rows.
        /// </summary>
        public static Query LoadAudiogramIds(string patientId, string sessionId)
        {
            return new Query()
            {
                Text = $@"SELECT AudiogramID
                     FROM TSession
                     WHERE PatientID = @PatientID AND ID = @SessionID
                     ORDER BY CreateDate DESC",
                Parameters = new List<(string, object)>()
                {
                    (@"@PatientID", patientId.DBValue()), (@"@SessionID", sessionId.DBValue())
                }
            };
        }

        /// <summary>
        /// Loads one audiogram header; its curves and their points come from LoadAudiogramCurves
        /// and LoadAudiogramCurvePoints.
        /// </summary>
        public static Query LoadAudiogram(string audiogramId)
        {
            return new Query()
            {
                Text = $@"SELECT ID, CreateDate
                     FROM TAudiogram
                     WHERE ID = @AudiogramID",
                Parameters = new List<(string, object)>() { ("@AudiogramID", audiogramId.DBValue()) }
            };
        }

        /// <summary>
        /// Returns every curve of an audiogram with its type and ear side. Points are then loaded
        /// per curve ID with LoadAudiogramCurvePoints.
        /// </summary>
        public static Query LoadAudiogramCurves(string audiogramId)
        {
            return new Query()
            {
                Text = $@"SELECT ID, AudiogramID, CurveType, EarSide
                     FROM TCurve
                     WHERE AudiogramID = @AudiogramID",
                Parameters = new List<(string, object)>() { ("@AudiogramID", audiogramId.DBValue()) }
            };
        }

        /// <summary>
        /// Returns the points of one curve with no ORDER BY, so callers cannot rely on frequency
        /// order.
        /// </summary>
        public static Query LoadAudiogramCurvePoints(string curveId)
        {
            return new Query()
            {
                Text = $@"SELECT ID, CurveID, HearingLevel, Frequency, Mask, NoResponse, MaskedPoint
                     FROM TCurvePoint
                     WHERE CurveID = @CurveID",
                Parameters = new List<(string, object)>() { ("@CurveID", curveId.DBValue()) }
            };
        }

        /// <summary>
        /// Fetches one patient by ID. Unlike the list queries there is no grouping, so a patient
        /// with several sessions comes back as one row per session, each with that session's
        /// LastModifiedDate. A patient with no sessions comes back as one row with a null date, and
        /// an unknown ID gives no rows.
        /// </summary>
        public static Query GetPatient(string patientId)
        {
            return new Query()
            {
                Text = @"SELECT P.ID, PatientNumber, P.CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate, S.LastModifiedDate
                    FROM TPatient P LEFT OUTER JOIN TSession S ON P.ID = S.PatientID
                    WHERE P.ID = @PatientID",
                Parameters = new List<(string, object)>() { ("@PatientID", patientId.DBValue()) }
            };
        }

        /// <summary>
        /// Inserts a patient row without an ID column in the list. Gender is cast to int before
        /// conversion, so the column receives the enum's number.
        /// </summary>
        public static Query AddPatient(IPatient patient)
        {
            return new Query()
            {
                Text = @"INSERT INTO TPatient(PatientNumber, CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate)
                    VALUES(@PatientNumber, @CreateDate, @FirstName, @LastName,  
                    @MiddleName, @Gender, @BirthDate, @Address1, @Address2, @Address3,
                    @Province, @PostalCode, @City, @PhoneHome, @PhoneWork, @PhoneCell,
                    @MedicalHistory, @InsuranceCompany, @InsuranceNumber, @Audiologist,
                    @Picture, @Email, @Guid, @NextVisitDate)",
                Parameters = new List<(string, object)>()
                {
                    ("@PatientNumber", patient.PatientNumber.DBValue()), ("@CreateDate", patient.CreateDate.DBValue()),
                    ("@FirstName", patient.FirstName.DBValue()), ("@LastName", patient.LastName.DBValue()),
                    ("@MiddleName", patient.MiddleName.DBValue()), ("@Gender", ((int)patient.Gender).DBValue()),
                    ("@BirthDate", patient.BirthDate.DBValue()), ("@Address1", patient.Address1.DBValue()),
                    ("@Address2", patient.Address2.DBValue()), ("@Address3", patient.Address3.DBValue()),
                    ("@Province", patient.Province.DBValue()), ("@PostalCode", patient.PostalCode.DBValue()),
                    ("@City", patient.City.DBValue()), ("@PhoneHome", patient.PhoneHome.DBValue()),
                    ("@PhoneWork", patient.PhoneWork.DBValue()), ("@PhoneCell", patient.PhoneCell.DBValue()),
                    ("@MedicalHistory", patient.MedicalHistory.DBValue()),
                    ("@InsuranceCompany", patient.InsuranceCompany.DBValue()),
                    ("@InsuranceNumber", patient.InsuranceNumber.DBValue()),
                    ("@Audiologist", patient.Audiologist.DBValue()), ("@Picture", patient.Picture.DBValue()),
                    ("@Email", patient.Email.DBValue()), ("@Guid", patient.Guid.DBValue()),
                    ("@NextVisitDate", patient.NextVisitDate.DBValue())
                }
            };
        }

        /// <summary>
        /// CreateDate is not changed by an update, so the stored creation date is kept.
        /// </summary>
        public static Query UpdatePatient(IPatient patient)
        {
            // Matches the row by PatientId, so an unknown ID updates nothing. PatientNumber and
            // Guid are overwritten with the object's current values along with the other fields.
            return new Query()
            {
                Text = @"UPDATE TPatient SET PatientNumber = @PatientNumber,
                    FirstName = @FirstName, LastName = @LastName,
                    MiddleName =@MiddleName, Gender = @Gender, BirthDate = @BirthDate,
                    Address1 = @Address1, Address2 = @Address2, Address3 = @Address3,
	                Province = @Province, PostalCode = @PostalCode, City = @City, PhoneHome = @PhoneHome,
                    PhoneWork = @PhoneWork, PhoneCell = @PhoneCell,
	                MedicalHistory = @MedicalHistory, InsuranceCompany = @InsuranceCompany,
                    InsuranceNumber = @InsuranceNumber, Audiologist = @Audiologist,
	                Picture = @Picture, Email = @Email, Guid = @Guid, NextVisitDate = @NextVisitDate
                    WHERE ID=@PatientID",
                Parameters = new List<(string, object)>()
                {
                    ("@PatientNumber", patient.PatientNumber.DBValue()),("@FirstName", patient.FirstName.DBValue()),("@LastName", patient.LastName.DBValue()),
                    ("@MiddleName", patient.MiddleName.DBValue()),("@Gender", patient.Gender.DBValue()),("@BirthDate", patient.BirthDate.DBValue()),
                    ("@Address1", patient.Address1.DBValue()),("@Address2", patient.Address2.DBValue()),("@Address3", patient.Address3.DBValue()),("@Province", patient.Province.DBValue()),
                    ("@PostalCode", patient.PostalCode.DBValue()),("@City", patient.City.DBValue()),("@PhoneHome", patient.PhoneHome.DBValue()),("@PhoneWork", patient.PhoneWork.DBValue()),
                    ("@PhoneCell", patient.PhoneCell.DBValue()),("@MedicalHistory", patient.MedicalHistory.DBValue()),("@InsuranceCompany", patient.InsuranceCompany.DBValue()),
                    ("@InsuranceNumber", patient.InsuranceNumber.DBValue()),("@Audiologist", patient.Audiologist.DBValue()),
                    ("@Picture", patient.Picture.DBValue()),("@Email", patient.Email.DBValue()),("@Guid", patient.Guid.DBValue()),("@NextVisitDate", patient.NextVisitDate.DBValue()),
                    ("@PatientID", patient.PatientId.DBValue()),
                }
            };
        }

        /// <summary>
        /// Stamps the audiogram with the local time at the moment the Query is built, not when it
        /// runs.
        /// </summary>
        public static Query AddAudiogram()
        {
            return new Query()
            {
                Text = @"INSERT INTO TAudiogram(CreateDate)
                    VALUES(@CreateDate)",
                Parameters = new List<(string, object)>() { ("@CreateDate", DateTime.Now.DBValue()) }
            };
        }

        /// <summary>
        /// Overload that stores the caller's creation date instead of the current time.
        /// </summary>
        public static Query AddAudiogram(DateTime createDate)
        {
            return new Query()
            {
                Text = @"INSERT INTO TAudiogram(CreateDate)
                    VALUES(@CreateDate)",
                Parameters = new List<(string, object)>() { ("@CreateDate", createDate) }
            };
        }

        /// <summary>
        /// Stores a curve under an audiogram, writing the curve's type enum and the ear side as
        /// their integer values. Its points are inserted separately through AddAudiogramCurvePoints
        /// with the new curve's ID.
        /// </summary>
        public static Query AddAudiogramCurve(string audiogramId, IAudiogramCurve curve, EarSide side)
        {
            return new Query()
            {
                Text = @"INSERT INTO TCurve(AudiogramID, CurveType, EarSide)
                    VALUES(@AudiogramID, @CurveType, @EarSide)",
                Parameters = new List<(string, object)>()
                {
                    ("@AudiogramID", audiogramId.DBValue()),("@CurveType", ((int)curve.Type).DBValue()),("@EarSide", ((int)side).DBValue())
                }
            };
        }

        /// <summary>
        /// Same insert, taking the type and the side already as integers.
        /// </summary>
        public static Query AddAudiogramCurve(string audiogramId, int curveType, int side)
        {
            return new Query()
            {
                Text = @"INSERT INTO TCurve(AudiogramID, CurveType, EarSide)
                    VALUES(@AudiogramID, @CurveType, @EarSide)",
                Parameters = new List<(string, object)>() { ("@AudiogramID", audiogramId.DBValue()), ("@CurveType", curveType.DBValue()), ("@EarSide", side.DBValue()) }
            };
        }

        /// <summary>
        /// Builds one multi-row INSERT that holds all points of a curve.
        /// </summary>
        public static Query AddAudiogramCurvePoints(int curveId, IAudiogramCurve curve)
        {
            // Each point adds one tuple of numbered placeholders, and a comma goes between tuples
            // but not after the last.
            StringBuilder insertString = new StringBuilder();
            List<(string, object)> parameters = new List<(string, object)>();
            for (int i = 0; i < curve.CurvePoints.Count; i++)
            {
                // Example with two points: the text gets (@CurveID, @HearingLevel0, ...,
                // @MaskedPoint0),(@CurveID, @HearingLevel1, ..., @MaskedPoint1), and the list ends
                // with 11 entries, five per point plus one for CurveID.
                insertString.Append($"(@CurveID, @HearingLevel{i}, @Frequency{i}, @Mask{i}, @NoResponse{i}, @MaskedPoint{i})");
                parameters.Add(($"@HearingLevel{i}", curve.CurvePoints[i].Intensity.DBValue()));
                parameters.Add(($"@Frequency{i}", Extensions.DBValueNotNaN(curve.CurvePoints[i].Frequency)));
                // Masking, no-response and masked flags exist only on AudiogramPoint. For any
                // other point type the mask value is null and both flags are stored as 0.
                parameters.Add(($"@Mask{i}", (curve.CurvePoints[i] as AudiogramPoint)?.MaskingIntensity.DBValueNotNaN()));
                parameters.Add(($"@NoResponse{i}", ((curve.CurvePoints[i] as AudiogramPoint)?.IsNoResponse ?? false) ? 1 : 0));
                parameters.Add(($"@MaskedPoint{i}", ((curve.CurvePoints[i] as AudiogramPoint)?.IsMasked ?? false) ? 1 : 0));
                if (i < curve.CurvePoints.Count - 1)
                {
                    insertString.Append(",");
                }
            }
            // @CurveID is shared by every tuple, so it is added once, after the loop. With zero
            // points, no tuple follows VALUES in the text.
            parameters.Add(("@CurveID", curveId.DBValue()));
            return new Query()
            {
                Text = @$"INSERT INTO TCurvePoint(CurveID, HearingLevel, Frequency, Mask, NoResponse, MaskedPoint)
                    VALUES{insertString.ToString()}",
                Parameters = parameters
            };
        }

        /// <summary>
        /// Uses one local timestamp for both creation and last-change date, so a new session orders
        /// by its creation time until UpdateSession changes it.
        /// </summary>
        public static Query AddSession(string patientId, string audiogramId)
        {
            var createDate = DateTime.Now.DBValue();
            return new Query()
            {
                Text = @"INSERT INTO TSession(PatientID, CreateDate, LastModifiedDate, AudiogramID)
                         VALUES(@PatientID, @CreateDate, @LastModifiedDate, @AudiogramID)",
                Parameters = new List<(string, object)>()
                {
                    ("@PatientID", patientId.DBValue()), ("@CreateDate", createDate.DBValue()), ("@LastModifiedDate", createDate.DBValue()), ("@AudiogramID", audiogramId.DBValue())
                }
            };
        }

        /// <summary>
        /// Overload that keeps the given creation and last-change dates instead of the current
        /// time.
        /// </summary>
        public static Query AddSession(string patientId, string audiogramId, DateTime createDate, DateTime lastModifiedDate)
        {
            return new Query()
            {
                Text = @"INSERT INTO TSession(PatientID, CreateDate, LastModifiedDate, AudiogramID)
                         VALUES(@PatientID, @CreateDate, @LastModifiedDate, @AudiogramID)",
                Parameters = new List<(string, object)>()
                {
                    ("@PatientID", patientId.DBValue()), ("@CreateDate", createDate.DBValue()), ("@LastModifiedDate", lastModifiedDate.DBValue()), ("@AudiogramID", audiogramId.DBValue())
                }
            };
        }

        /// <summary>
        /// Picks the session changed most recently. A patient without sessions yields no row.
        /// </summary>
        public static Query GetLatestSession(string patientId)
        {
            return new Query()
            {
                Text = @"SELECT ID, AudiogramID, PatientID, CreateDate, LastModifiedDate, NotesSubject, Notes
                     FROM TSession
                     WHERE PatientID = @PatientID
                     ORDER BY LastModifiedDate DESC
                     LIMIT 1",
                Parameters = new List<(string, object)>() { ("@PatientID", patientId.DBValue()) }
            };
        }

        /// <summary>
        /// The inner JOIN returns only audiograms referenced by this patient's sessions. DISTINCT
        /// lists an audiogram once even when several sessions share it.
        /// </summary>
        public static Query GetAllAudiograms(string patientId)
        {
            return new Query()
            {
                Text = @"SELECT DISTINCT A.ID, A.CreateDate
                     FROM TAudiogram A
                     JOIN TSession S ON A.ID = S.AudiogramID
                     WHERE S.PatientID = @PatientID",
                Parameters = new List<(string, object)>() { ("@PatientID", patientId.DBValue()) }
            };
        }

        /// <summary>
        /// Deletes the patient row by ID; an unknown ID deletes nothing.
        /// </summary>
        public static Query DeletePatient(string patientId) => new Query()
        {
            Text = @$"DELETE FROM TPatient WHERE ID = @PatientID",
            Parameters = new List<(string, object)>() { ("@PatientID", patientId.DBValue()) }
        };

        public static Query DeleteAudiograms(IEnumerable<string> audiogramIds)
        {
            StringBuilder insertString = new StringBuilder();
            List<(string, object)> parameters = new();
            // Count() and ElementAt(i) run on each pass, so the sequence is walked again each
            // time. It must yield the same items in the same order on every enumeration.
            for (int i = 0; i < audiogramIds.Count(); i++)
            {
                insertString.Append($"@AudiogramID{i}");
                parameters.Add(($"@AudiogramID{i}", audiogramIds.ElementAt(i).DBValue()));
                if (i < audiogramIds.Count() - 1)
                {
                    insertString.Append(",");
                }
            }
            return new Query()
            {
                Text = @$"DELETE FROM TAudiogram WHERE ID IN ({insertString})",
                Parameters = parameters
            };
        }

        public static Query DeleteSession(string sessionId) => new Query()
        {
            Text = @$"DELETE FROM TSession WHERE ID = @SessionID",
            Parameters = new List<(string, object)>() { ("@SessionID", sessionId.DBValue()) }
        };

        /// <summary>
        /// Copies fitting storage rows into one session: every row is stored under newSessionId in
        /// place of its own session.
        /// </summary>
        public static Query AddFittingStorage(List<TFittingStorage> fittingStorages, int newSessionId)
        {
            StringBuilder insertString = new StringBuilder();
            List<(string, object)> parameters = new();
            for (int i = 0; i < fittingStorages.Count; i++)
            {
                insertString.Append($"(@CreateDate{i}, @FittingStorageValue{i}, @DisplayString{i}, @SessionID{i}, @StorageType{i})");
                parameters.Add(($"@CreateDate{i}", fittingStorages[i].CreateDate.DBValue()));
                // FittingStorageValue is held as Base64 text and stored as the decoded bytes. Text
                // that is not valid Base64 makes Convert.FromBase64String throw a FormatException
                // before any Query is returned.
                parameters.Add(($"@FittingStorageValue{i}", Convert.FromBase64String(fittingStorages[i].FittingStorageValue).DBValue()));
                parameters.Add(($"@DisplayString{i}", fittingStorages[i].DisplayString.DBValue()));
                parameters.Add(($"@SessionID{i}", newSessionId.DBValue()));
                parameters.Add(($"@StorageType{i}", fittingStorages[i].StorageType.DBValue()));
                if (i < fittingStorages.Count - 1)
                {
                    insertString.Append(",");
                }
            }
            return new Query()
            {
                Text = @$"INSERT INTO TFittingStorage(CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType)
                    VALUES{insertString}",
                Parameters = parameters
            };
        }

        /// <summary>
        /// Inserts fitting items, each under its own SessionId, writing Data, Display and DataType
        /// into the storage columns. Placeholders are numbered per item as in AddFittingStorage.
        /// </summary>
        public static Query AddFittingItems(IEnumerable<StandAloneFittingItem> fittingItems)
        {
            StringBuilder insertString = new StringBuilder();
            List<(string, object)> parameters = new();
            // Count() and ElementAt(i) are evaluated on each pass and for each property, so a
            // lazily built sequence is enumerated many times and must stay stable.
            for (int i = 0; i < fittingItems.Count(); i++)
            {
                insertString.Append($"(@CreateDate{i}, @FittingStorageValue{i}, @DisplayString{i}, @SessionID{i}, @StorageType{i})");
                parameters.Add(($"@CreateDate{i}", fittingItems.ElementAt(i).CreateDate.DBValue()));
                parameters.Add(($"@FittingStorageValue{i}", fittingItems.ElementAt(i).Data.DBValue()));
                parameters.Add(($"@DisplayString{i}", fittingItems.ElementAt(i).Display.DBValue()));
                parameters.Add(($"@SessionID{i}", fittingItems.ElementAt(i).SessionId.DBValue()));
                parameters.Add(($"@StorageType{i}", fittingItems.ElementAt(i).DataType.DBValue()));
                if (i < fittingItems.Count() - 1)
                {
                    insertString.Append(",");
                }
            }
            return new Query()
            {
                Text = @$"INSERT INTO TFittingStorage(CreateDate, FittingStorageValue, DisplayString, SessionID, StorageType)
                    VALUES{insertString}",
                Parameters = parameters
            };
        }

        /// <summary>
        /// Removes every fitting row of the session, duplicate-marked rows included.
        /// </summary>
        public static Query DeleteFittingStorages(int sessionId) => new Query()
        {
            Text = @$"DELETE FROM TFittingStorage WHERE SessionID = @SessionID",
            Parameters = new List<(string, object)>() { ("@SessionID", sessionId.DBValue()) }
        };

        /// <summary>
        /// Clears a curve's points. Running it before DeleteAudiogramCurve leaves no points holding
        /// the removed CurveID.
        /// </summary>
        public static Query DeleteAudiogramCurvePoints(int curveId) => new Query()
        {
            Text = @$"DELETE FROM TCurvePoint WHERE CurveID = @CurveID",
            Parameters = new List<(string, object)>() { ("@CurveID", curveId.DBValue()) }
        };

        public static Query DeleteAudiogramCurve(int curveId) => new Query()
        {
            Text = @$"DELETE FROM TCurve WHERE ID = @CurveID",
            Parameters = new List<(string, object)>() { ("@CurveID", curveId.DBValue()) }
        };

        public static Query DeleteFittingItems(IEnumerable<FittingItem> fittingItems)
        {
            StringBuilder insertString = new StringBuilder();
            List<(string, object)> parameters = new();
            // Select is lazy, so each Count() and ElementAt(i) call in the loop re-runs the
            // projection over fittingItems.
            IEnumerable<int> fittingItemIdx = fittingItems.Select(f => f.Id);
            for (int i = 0; i < fittingItemIdx.Count(); i++)
            {
                insertString.Append($"@ID{i}");
                parameters.Add(($"@ID{i}", fittingItemIdx.ElementAt(i).DBValue()));
                if (i < fittingItemIdx.Count() - 1)
                {
                    insertString.Append(",");
                }
            }
            return new Query()
            {
                Text = @$"DELETE FROM TFittingStorage WHERE ID IN ({insertString})",
                Parameters = parameters
            };
        }

        /// <summary>
        /// Points a session at another audiogram and sets LastModifiedDate to the local time when
        /// the Query is built. That date is what GetLatestSession and the last-visit sorts read.
        /// The audiogram ID comes first in the arguments and the session ID second.
        /// </summary>
        public static Query UpdateSession(string audiogramId, string id)
        {
            return new Query()
            {
                Text = @"UPDATE TSession SET AudiogramID = @AudiogramID, LastModifiedDate = @LastModifiedDate
                    WHERE ID = @ID",
                Parameters = new List<(string, object)>()
                {
                    ("@AudiogramID", audiogramId.DBValue()), ("@LastModifiedDate", DateTime.Now.DBValue()), ("@ID", id.DBValue())
                }
            };
        }

        /// <summary>
        /// Matches patients whose first or last name contains the term anywhere, because it is
        /// wrapped in % on both sides. Any % or _ inside the term keeps its LIKE meaning, since it
        /// is not escaped. Rows are grouped per patient as in GetAllPatients, and there is no ORDER
        /// BY.
        /// </summary>
        public static Query GetPatients(string searchTerm) => new Query()
        {
            Text = @"SELECT DISTINCT P.ID, PatientNumber, P.CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate, max(S.LastModifiedDate) as LastModifiedDate
                    FROM TPatient P LEFT OUTER JOIN TSession S ON P.ID = S.PatientID
                    WHERE P.FirstName LIKE @SearchTerm OR P.LastName LIKE @SearchTerm
                    GROUP BY P.ID, PatientNumber, P.CreateDate, FirstName, LastName,
                    MiddleName, Gender, BirthDate, Address1, Address2, Address3,
	                Province, PostalCode, City, PhoneHome, PhoneWork, PhoneCell,
	                MedicalHistory, InsuranceCompany, InsuranceNumber, Audiologist,
	                Picture, Email, Guid, NextVisitDate",
            Parameters = new List<(string, object)>() { ("@SearchTerm", $"%{searchTerm.DBValue()}%") }
        };
    }
}
