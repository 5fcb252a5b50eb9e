/*
 * Loads and saves per-brand, per-version evaluation records as one AES-encrypted JSON file. The
 * deserialized model lives in a field that both operations share. Loading decrypts the file,
 * deserializes it with a contract resolver built from the same password and salt, and then finds
 * or creates the requested item. Saving serializes that shared model, encrypts it and writes it.
 * Around the write it clears the file's hidden and read-only attributes, then sets them again.
 */
using Newtonsoft.Json;
using CyveZo.Fuse3.Evaluation.Interfaces;
using CyveZo.Fuse3.Evaluation.Interfaces.Models;
using CyveZo.Fuse3.Evaluation.Models;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.Json;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Text;

namespace CyveZo.Fuse3.Evaluation;

public class EvaluationService : IEvaluationService
{
    readonly ICyveZoLogger _CyveZoLogger;
    readonly ICyveZoAesEncryption _CyveZoAesEncryption;

    /// <summary>
    /// Persists across calls, so a save writes whatever the last load built, including items it
    /// added; a failed load leaves the previous value in place.
    /// </summary>
    IEvaluationModel? _EvaluationModel;

    public EvaluationService(ICyveZoLogger? cyvezoLogger = null)
    {
        // The null-forgiving assignment lets the logger stay null; both uses go through ?. so
        // logging is simply skipped then.
        _CyveZoLogger = cyvezoLogger!;
        _CyveZoAesEncryption = new CyveZoAesEncryption();
    }

    public async Task<IEvaluationItemModel?> LoadEvaluationModel(string path, byte[] password, byte[] salt, string brand, string version)
    {
        IEvaluationItemModel? result = null;

        if (File.Exists(path))
        {
            try
            {
                var encrypted = await File.ReadAllBytesAsync(path);
                var encoding = Encoding.UTF8;
                var decryted = await _CyveZoAesEncryption.DecryptAsync(encrypted, password, salt);
                var json = encoding.GetString(decryted);
                _EvaluationModel = JsonConvert.DeserializeObject<EvaluationModel>(json, CreateJsonSettings(password, salt));
            }
            catch (Exception e)
            {
                _CyveZoLogger?.LogException(e);
            }

            // Runs after the catch so a failed decrypt or parse, or a null deserialization result,
            // still leaves an empty model to search and add to.
            InitializeEvaluationModel();
            result = _EvaluationModel!.FindEvaluationItem(brand, version);
        }
        else
        {
            InitializeEvaluationModel();
        }

        // Just in case it doesn't exist
        if (result is null)
        {
            // A missing file, an unreadable one, or no case-insensitive match for brand and
            // version all end here with a fresh item (launch count 0, use time zero, start date
            // now) added to the shared model, so a later save stores it.
            result = new EvaluationItemModel() { Brand = brand, Version = version };
            _EvaluationModel!.EvaluationItemCollection.Add(result);
        }

        return result;
    }

    /// <summary>
    /// Saving before any load writes an empty collection; errors are logged and swallowed, so the
    /// caller is not told of failure.
    /// </summary>
    public async Task SaveEvaluationModel(string path, byte[] password, byte[] salt)
    {
        InitializeEvaluationModel();

        try
        {
            // The password and salt feed both the property resolver and the whole-file encryption,
            // so loading needs the same pair.
            var json = JsonConvert.SerializeObject(_EvaluationModel, CreateJsonSettings(password, salt));
            var encrypted = await _CyveZoAesEncryption.EncryptAsync(Encoding.UTF8.GetBytes(json), password, salt);

            if (File.Exists(path))
            {
                // Unhide and unlock file permissions so we can write it
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.Hidden & ~FileAttributes.ReadOnly);
            }

            await File.WriteAllBytesAsync(path, encrypted);

            if (File.Exists(path))
            {
                // Hide this so nobody will mess with it
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden | FileAttributes.ReadOnly);
            }
        }
        catch (Exception e)
        {
            _CyveZoLogger?.LogException(e);
        }
    }

    /// <summary>
    /// Also repairs a model whose collection deserialized as null.
    /// </summary>
    private void InitializeEvaluationModel()
    {
        _EvaluationModel ??= new EvaluationModel();
        _EvaluationModel.EvaluationItemCollection ??= new List<IEvaluationItemModel>();
    }

    /// <summary>
    /// A new settings object per call binds the resolver to the given password and salt.
    /// </summary>
    private JsonSerializerSettings CreateJsonSettings(byte[] password, byte[] salt) => new()
    {
        Formatting = Formatting.Indented,
        ContractResolver = new EncryptedStringPropertyResolver(password, salt)
    };
}
