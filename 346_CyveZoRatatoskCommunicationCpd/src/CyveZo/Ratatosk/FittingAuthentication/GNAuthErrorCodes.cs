namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// The public status of a fitting authentication, one for each library code that
    /// NibelungJALVIVIKMappers maps, and ResultUnknown for any other.
    /// </summary>
    public enum GNAuthErrorCodes
    {
        NoError = 0,
        NoLocalRole = 1,
        GenericFailure = 2,
        HiidMismatch = 3,
        InvalidData = 4,
        InvalidState = 5,
        InvalidLength = 6,
        InvalidParameter = 7,
        InvalidSignature = 8,
        InvalidCertificate = 9,
        CertificateExpired = 10,
        InvalidToken = 11,
        TokenExpired = 12,
        TokenMismatch = 13,
        KeyNotFound = 14,
        KeyVersionMismatch = 15,
        DecryptionFailed = 16,
        EncryptionFailed = 17,
        MicFailure = 18,
        Timeout = 19,
        Busy = 20,
        NotSupported = 21,
        NotAuthenticated = 22,
        AlreadyAuthenticated = 23,
        SessionNotFound = 24,
        InvalidCredential = 25,
        AccessDenied = 26,
        OutOfMemory = 27,
        RetryOnNewConnection = 28,
        RetryAfterRebootSameConnection = 29,
        RetryOnNewConnectionReasonInvalidToken = 30,
        RetryAfterReboot = 31,
        RetryOnNewConnect = 32,
        RetryAfterRebootAndTokenRetrieve = 33,
        RetryTokenRetrieve = 34,
        RetryBootOrUseToken = 35,
        RetryBlockConnection = 36,
        ShortedCable = 37,
        LeftDKTokeNotExpired = 38,
        ResultUnknown = 39
    }
}
