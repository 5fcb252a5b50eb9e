/*
 * String keys for named parameters covering launch arguments, patient and product ids, connection,
 * express fit and in-situ flags, shutdown, migration and sign-in state. Each value comes from
 * nameof and equals its field name.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class ParameterName
    {
        public const string LaunchArg = nameof(LaunchArg);
        public const string VersionArg = nameof(VersionArg);
        public const string PatientID = nameof(PatientID);
        public const string RsrID = nameof(RsrID);
        public const string Host = nameof(Host);
        /// <summary>
        /// nameof(Guid) yields "Guid" whether it binds to this field or to System.Guid, since
        /// nameof gives only the final identifier.
        /// </summary>
        public const string Guid = nameof(Guid);
        public const string SelectInstrument = nameof(SelectInstrument);
        public const string LeftProduct = nameof(LeftProduct);
        public const string RightProduct = nameof(RightProduct);
        public const string ConnectionRequested = nameof(ConnectionRequested);
        public const string IsExpressFit = nameof(IsExpressFit);
        public const string InsituRequested = nameof(InsituRequested);
        public const string InsituDone = nameof(InsituDone);
        public const string InsituNotPerformed = nameof(InsituNotPerformed);
        /// <summary>
        /// The field shares its name with the ExpressFitProcess enum; nameof yields
        /// "ExpressFitProcess" whichever it binds to, so the key text is the same.
        /// </summary>
        public const string ExpressFitProcess = nameof(ExpressFitProcess);
        public const string LegacyExitConditions = nameof(LegacyExitConditions);
        public const string InsituCancelled = nameof(InsituCancelled);
        public const string LeftSerialNumber = nameof(LeftSerialNumber);
        public const string RightSerialNumber = nameof(RightSerialNumber);
        public const string SessionActiveProductSideBeforeConnect = nameof(SessionActiveProductSideBeforeConnect);
        public const string StandAloneLegacySavePerformed = nameof(StandAloneLegacySavePerformed);
        public const string ShouldReloadFromHost = nameof(ShouldReloadFromHost);
        public const string ShutdownRequested = nameof(ShutdownRequested);
        public const string AccessoriesRequested = nameof(AccessoriesRequested);
        /// <summary>
        /// These are key names only; the class holds no user name or token values.
        /// </summary>
        public const string Username = nameof(Username);
        public const string Token = nameof(Token);
        public const string IsAuthenticated = nameof(IsAuthenticated);
        public const string MigrationState = nameof(MigrationState);
        public const string IsInSituFromPatient = nameof(IsInSituFromPatient);
    }
}
