using System;
using System.Security.Cryptography;

namespace CyveZo.Fuse2.UICommon;
/// <summary>
///     Random number generator, cryptographically secure and thread-safe.
/// </summary>
public class RandomCrypto
{
    /// <summary>
    /// max must not be zero, since the modulo would then throw DivideByZeroException. A positive
    /// max gives results from 0 to max - 1.
    /// </summary>
    public int Next(int max)
    {
        // Four bytes are drawn because that is exactly the width of one Int32.
        var bytes = RandomNumberGenerator.GetBytes(4);
        // The result can be negative, so the sign has to be stripped after the modulo.
        var intValue = BitConverter.ToInt32(bytes,0);
        // The remainder keeps the sign of intValue, and Abs folds it into range. For example, -7 %
        // 5 gives -2, which becomes 2.
        return Math.Abs(intValue % max);
    }
}
