/*
 * Declares operations that write data from an input path to an output path, either a typed model
 * or raw bytes. Matching operations read a path back into a model or bytes, with null possible.
 */
using System.Reflection;

namespace DRANOZA.Steganography.Interfaces;

public interface IImageEncryptionService
{
    Task<bool> EncryptAsync<T>(string                  inputPath,
                               string                  outputPath,
                               T                       model,
                               Assembly? assemly = null);
    
    Task<bool> EncryptAsync(string                  inputPath,
                            string                  outputPath,
                            byte[]                  bytes,
                            Assembly? assemly = null);
    
    Task<T?> DecryptAsync<T>(string        path,
                             Assembly assemly = null);
    
    Task<byte[]?> DecryptAsync(string        path,
                               Assembly assemly = null);
}
