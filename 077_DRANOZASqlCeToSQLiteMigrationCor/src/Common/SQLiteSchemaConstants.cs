namespace DRANOZA.SqlCeToSQLiteMigration.Core.Common;

public static class SQLiteSchemaConstants
{
    public const string MigrationFileName = "SAData.sql";
    /// <summary>
    /// A wildcard pattern that matches MigrationFileName as well as any file whose name starts with
    /// SAData and ends in .sql, such as SAData_2.sql.
    /// </summary>
    public const string MigrationFilesFilterName = "SAData*.sql";

    public const string PragmaForeignKeysOff = "PRAGMA foreign_keys=OFF";
    public const string PragmaForeignKeysOn = "PRAGMA foreign_keys=ON";
    public const string PragmaJournalModeWal = "PRAGMA journal_mode=WAL;";

    /// <summary>
    /// The missing space between TABLE and [MetaData] is still valid SQL, because the opening
    /// bracket starts a quoted identifier.
    /// </summary>
    public const string CreateTableMetaData = @"
        CREATE TABLE[MetaData] (
            [Version] TEXT NULL COLLATE NOCASE
        );";

    /// <summary>
    /// AUTOINCREMENT on the primary key stops SQLite from reusing the IDs of deleted rows. NOCASE
    /// collation makes comparisons on those text columns ignore the case of ASCII letters.
    /// </summary>
    public const string CreateTableTPatient = @"
        CREATE TABLE [TPatient] (
            [ID] INTEGER NOT NULL,
            [PatientNumber] TEXT COLLATE NOCASE,
            [CreateDate] TEXT,
            [FirstName] TEXT COLLATE NOCASE,
            [LastName] TEXT COLLATE NOCASE,
            [MiddleName] TEXT COLLATE NOCASE,
            [Gender] INTEGER DEFAULT 0,
            [BirthDate] TEXT,
            [Address1] TEXT COLLATE NOCASE,
            [Address2] TEXT COLLATE NOCASE,
            [Address3] TEXT COLLATE NOCASE,
            [Province] TEXT COLLATE NOCASE,
            [PostalCode] TEXT COLLATE NOCASE,
            [City] TEXT COLLATE NOCASE,
            [PhoneHome] TEXT COLLATE NOCASE,
            [PhoneWork] TEXT COLLATE NOCASE,
            [PhoneCell] TEXT COLLATE NOCASE,
            [MedicalHistory] TEXT,
            [InsuranceCompany] TEXT COLLATE NOCASE,
            [InsuranceNumber] TEXT COLLATE NOCASE,
            [Audiologist] TEXT COLLATE NOCASE,
            [Picture] BLOB,
            [Email] TEXT COLLATE NOCASE,
            [Guid] TEXT,
            [NextVisitDate] TEXT,
            CONSTRAINT [PK_TPatient] PRIMARY KEY([ID] AUTOINCREMENT)
        );";

    /// <summary>
    /// TSession references TAudiogram, which is created later in the list. SQLite accepts a foreign
    /// key to a table that does not exist yet and checks the parent table only when rows are
    /// written. The cascade rules mean that deleting or renumbering a patient deletes or updates
    /// that patient's sessions.
    /// </summary>
    public const string CreateTableTSession = @"
        CREATE TABLE [TSession] (
            [ID] INTEGER NOT NULL,
            [PatientID] INTEGER DEFAULT 0,
            [CreateDate] TEXT,
            [LastModifiedDate] TEXT,
            [Name] TEXT COLLATE NOCASE,
            [NotesSubject] TEXT,
            [Notes] TEXT,
            [AudiogramID] INTEGER DEFAULT (-1),
            CONSTRAINT [PK_TSession] PRIMARY KEY([ID] AUTOINCREMENT),
            CONSTRAINT [FK_TSession_TPatient] FOREIGN KEY([PatientID]) REFERENCES [TPatient]([ID]) ON DELETE CASCADE ON UPDATE CASCADE,
            CONSTRAINT [FK_TSession_TAudiogram] FOREIGN KEY([AudiogramID]) REFERENCES [TAudiogram]([ID]) ON DELETE NO ACTION ON UPDATE NO ACTION
        );";

    public const string CreateIndexTSessionPatientID = @"
        CREATE INDEX IDX_TSession_PatientID
            ON TSession ([PatientID]);";

    public const string CreateTableTFittingStorage = @"
        CREATE TABLE [TFittingStorage] (
            [ID] INTEGER NOT NULL,
            [CreateDate] TEXT NOT NULL,
            [FittingStorageValue] BLOB,
            [DisplayString] TEXT COLLATE NOCASE,
            [SessionID] INTEGER,
            [StorageType] INTEGER,
            CONSTRAINT [PK_TFittingStorage] PRIMARY KEY([ID] AUTOINCREMENT),
            CONSTRAINT [FK_TFittingStorage_TSession] FOREIGN KEY([SessionID]) REFERENCES [TSession]([ID]) ON DELETE CASCADE ON UPDATE CASCADE
        );";

    /// <summary>
    /// No two fitting-storage rows may share the same CreateDate, SessionID and StorageType, so a
    /// duplicate insert fails. Rows with NULL in SessionID or StorageType are never treated as
    /// duplicates, since SQLite treats NULLs as distinct in unique indexes.
    /// </summary>
    public const string CreateUniqueIndexTFittingStorage = @"
        CREATE UNIQUE INDEX [IDX_UK_TFittingStorage] 
            ON [TFittingStorage] ([CreateDate] ASC, [SessionID] ASC, [StorageType] ASC);";

    public const string CreateIndexTFittingStorageSessionID = @"
        CREATE INDEX IDX_TFittingStorage_SessionID
            ON TFittingStorage ([SessionID]);";

    /// <summary>
    /// Created after TSession and TCurve's parent links are declared elsewhere in the list; this
    /// table must exist before TCurve rows that reference it are inserted.
    /// </summary>
    public const string CreateTableTAudiogram = @"
        CREATE TABLE [TAudiogram] (
            [ID] INTEGER NOT NULL,
            [CreateDate] TEXT,
            CONSTRAINT [PK_TAudiogram] PRIMARY KEY([ID] AUTOINCREMENT)
        );";

    public const string CreateTableTCurve = @"
        CREATE TABLE [TCurve] (
            [ID] INTEGER NOT NULL,
            [AudiogramID] INTEGER,
            [CurveType] INTEGER,
            [EarSide] INTEGER,
            CONSTRAINT [PK_TCurve] PRIMARY KEY([ID] AUTOINCREMENT),
            CONSTRAINT [FK_TCurve_TAudiogram] FOREIGN KEY([AudiogramID]) REFERENCES [TAudiogram]([ID]) ON DELETE CASCADE ON UPDATE CASCADE
        );";

    public const string CreateIndexTCurveAudiogramID = @"
        CREATE INDEX IDX_TCurve_AudiogramID
            ON TCurve ([AudiogramID]);";

    /// <summary>
    /// A deleted curve removes its points through ON DELETE CASCADE. Together with the TCurve rule,
    /// deleting an audiogram removes its curves and their points when foreign keys are on.
    /// </summary>
    public const string CreateTableTCurvePoint = @"
        CREATE TABLE [TCurvePoint] (
            [ID] INTEGER NOT NULL,
            [CurveID] INTEGER,
            [HearingLevel] INTEGER,
            [Frequency] INTEGER,
            [Mask] INTEGER,
            [NoResponse] INTEGER NOT NULL DEFAULT 0,
            [MaskedPoint] INTEGER NOT NULL DEFAULT 0,
            CONSTRAINT [PK_CurvePoint] PRIMARY KEY([ID] AUTOINCREMENT),
            CONSTRAINT [FK_TCurvePoint_TCurve] FOREIGN KEY([CurveID]) REFERENCES [TCurve]([ID]) ON DELETE CASCADE ON UPDATE CASCADE
        );";

    public const string CreateIndexTCurvePointCurveID = @"
        CREATE INDEX IDX_TCurvePoint_CurveID
            ON TCurvePoint ([CurveID]);";

    private static readonly string[] _TableCreationCommands =
    [
        PragmaJournalModeWal,
        PragmaForeignKeysOff,

        CreateTableMetaData,
        CreateTableTPatient,
        CreateTableTSession,
        CreateIndexTSessionPatientID,
        CreateTableTFittingStorage,
        CreateUniqueIndexTFittingStorage,
        CreateIndexTFittingStorageSessionID,
        CreateTableTAudiogram,
        CreateTableTCurve,
        CreateIndexTCurveAudiogramID,
        CreateTableTCurvePoint,
        CreateIndexTCurvePointCurveID,

        PragmaForeignKeysOn,
    ];

    /// <summary>
    /// Returns the shared static array itself, not a copy.
    /// </summary>
    public static string[] TableCreationCommands => _TableCreationCommands;
}
