namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A hash function (SHA-2, SHA-3, MD5, Davies-Meyer) over a buffer.
    /// </summary>
    public interface ICryptoService
    {
        byte[] ComputeHash(byte[] buffer);
    }

    /// <summary>
    /// The MD5 hash function.
    /// </summary>
    public interface IMd5CryptoService : ICryptoService
    {
    }
}
