namespace CyveZo.Ratatosk
{
    /// <summary>
    /// How a certificate is signed; stored in the top bits of the certificate's first word. A new certificate has the default, Sha256Rsa512.
    /// </summary>
    public enum SigningAlgorithms : ushort
    {
        Sha256Rsa512 = 0,
        Sha512RsaPss4096 = 1,
        Rsa = 2,
    }
}
