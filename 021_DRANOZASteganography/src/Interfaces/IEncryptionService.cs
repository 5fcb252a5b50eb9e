/*
 * Declares asynchronous encrypt and decrypt operations driven by option models. Each reports
 * success as a bool and takes an optional Assembly.
 */
using System.Reflection;

using DRANOZA.Steganography.Models;

namespace DRANOZA.Steganography.Interfaces;

public interface IEncryptionService
{
    Task<bool> DecryptAsync(DecryptOptions     options,
                            Assembly           assemly = null);
    
    Task<bool> EncryptAsync(EncryptOptions options,
                            Assembly assemly = null);
}
