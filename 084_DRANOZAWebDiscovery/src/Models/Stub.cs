/*
 * Builds random mock device entities from the product catalog for stub builds. Both public methods
 * look up families by name and pick products. Each product becomes a HearingDevice with a random
 * serial, side and fitted date, wrapped in a DeviceEntity that has a fixed or random error, or
 * none. All randomness comes from RandomNumberGenerator, so each call gives different output.
 * Catalog lookups block on the task's Result.
 */
#nullable enable
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System.Security.Cryptography;

namespace DRANOZA.Web.Discovery.Models;

public static class Stub
{
    /// <summary>
    /// Generate a list of mock devices for testing discovery and fitting flows when using the Stubs build target
    /// </summary>
    public static List<IDeviceEntity> GetSingleDeviceEntities(IProductCatalog productCatalog, IStringLocalizer<FittingLanguage> lang)
    {
        // Four entities from a single family with fixed error types. Charging and BootRequired are
        // among the types DeviceDetail keeps hidden.
        List<IDeviceEntity> devices = new List<IDeviceEntity>();

        // Blocks on the catalog task, and First throws if the lookup returns no family.
        var vivia = productCatalog.GetFamilies(null, null, "CyveZo Vivia").Result.First();
        var customVivia = GetHearingDevice(vivia.Products.FirstOrDefault(x => x.ModelName == "VI960S-DRWC"));
        var os = GetHearingDevice(vivia.Products.FirstOrDefault(x => x.GetAidType() == AidTypes.OpenFit));
        var custom = GetHearingDevice(vivia.Products.FirstOrDefault(x => x.IsCustom()));
        // Takes the family's first product, whatever its kind.
        var rite = GetHearingDevice(vivia.Products.FirstOrDefault());

        devices.Add(new DeviceEntity(customVivia, _UsePushToSelect) {Error = GenerateDeviceError(customVivia, lang, ErrorType.ReceiverChanged)});
        devices.Add(new DeviceEntity(os, _UsePushToSelect) {Error = GenerateDeviceError(os, lang, ErrorType.BootRequired)});
        devices.Add(new DeviceEntity(custom, _UsePushToSelect) {Error = GenerateDeviceError(custom, lang, ErrorType.Charging)});
        devices.Add(new DeviceEntity(rite, _UsePushToSelect) {Error = GenerateDeviceError(rite, lang, ErrorType.BootRequired)});

        return devices;
    }

    /// <summary>
    /// Generate a list of mock devices for testing the discovery flows when using the Stubs build target
    /// </summary>
    public static List<IDeviceEntity> GetStubDiscoveredDevices(IProductCatalog productCatalog, IStringLocalizer<FittingLanguage> lang)
    {
        List<IDeviceEntity> discoveredItems = new List<IDeviceEntity>();
        string[] families = new[]
        {
            "CyveZo OMNIA", "CyveZo NEXIA", "CyveZo Vivia", "CyveZo Key", "CyveZo ONE", "CyveZo Nexia CROS Transmitter", "CyveZo LiNX Quattro", "CyveZo Vivia CROS Transmitter", "CyveZo LiNX 3D"
        };

        foreach (string family in families)
        {
            var familiesResult = productCatalog.GetFamilies(null, null, family).Result;
            // Values run from 0 to 5. A 3 or 5 (two chances in six) adds two pairs for this
            // family; anything else adds three single devices.
            int randomNumber = RandomNumberGenerator.GetInt32(0, 6);
            if (randomNumber == 3 || randomNumber == 5)
            {
                AddDevicePair(familiesResult, discoveredItems, lang);
            }
            else
            {
                AddSingleDevice(familiesResult, discoveredItems, lang);
            }
        }

        return discoveredItems;
    }


    private static void AddSingleDevice(IEnumerable<Family> families_, List<IDeviceEntity> discoveredItems, IStringLocalizer<FittingLanguage> lang)
    {
        // Each pass draws a fresh random product from the families.
        for (int i = 0;
             i < 3;
             i++)
        {
            discoveredItems.Add(GetDeviceEntity(GetHearingDevice(GetProduct(families_)), lang));
        }
    }

    private static void AddDevicePair(IEnumerable<Family> families_, List<IDeviceEntity> discoveredItems, IStringLocalizer<FittingLanguage> lang)
    {
        for (int i = 0;
             i < 2;
             i++)
        {
            // The right device is a deep clone of the left, so both share one product. Only the
            // serial and the side are changed afterwards.
            var leftHearingDevice = GetHearingDevice(GetProduct(families_));
            leftHearingDevice.Side = EarSide.Left;

            var rightHearingDevice = leftHearingDevice.DeepClone();
            // The serial is drawn independently, from the same range that GetHearingDevice uses.
            rightHearingDevice.SerialNumber = GetRandomInt64(10000000008, 19999999999).ToString();
            rightHearingDevice.Side = EarSide.Right;

            // The two entities go into the list as one pair entry.
            discoveredItems.Add(new DeviceEntityPair(GetDeviceEntity(leftHearingDevice, lang), GetDeviceEntity(rightHearingDevice, lang), true));
        }
    }

    private static DeviceEntity GetDeviceEntity(HearingDevice hearingDevice, IStringLocalizer<FittingLanguage> lang)
    {
        var error = GenerateDeviceError(hearingDevice, lang);

        // Discovered devices pass false here, whereas the fixed list in GetSingleDeviceEntities
        // passes _UsePushToSelect.
        return new DeviceEntity(hearingDevice, false) {Error = error};
    }

    private static bool _UsePushToSelect = true;

    private static DeviceError? GenerateDeviceError(HearingDevice hearingDevice, IStringLocalizer<FittingLanguage> lang, ErrorType? errorType = null)
    {
        // When no type is given, 0, 4 and 8 (three chances in ten) leave the device without an
        // error.
        int errorChance = RandomNumberGenerator.GetInt32(0, 10);
        if (!errorType.HasValue && errorChance % 4 == 0)
        {
            //Leave some devices without an error
            return null;
        }

        //Randomly select an error to show 
        if (!errorType.HasValue)
        {
            // Casts a value from 0 to 7 to ErrorType.
            errorType = (ErrorType) RandomNumberGenerator.GetInt32(0, 8);
        }
        
        // LoadErrorMessages gives null for a type it does not map, or for a receiver error on a
        // product without a detectable receiver. In that case the device gets no error.
        var errorMessages = LoadErrorMessages(errorType.Value, hearingDevice.Product, lang);
        // The final constructor flag is false only for WrongSideReceiver and ReceiverChanged.
        return errorMessages is null ? null : new DeviceError(errorType.Value, hearingDevice.Side, errorMessages.Value.Title, errorMessages.Value.Message,
            errorType is not (ErrorType.WrongSideReceiver or ErrorType.ReceiverChanged));
    }

    private static HearingDevice GetHearingDevice(Product product)
    {
        // rnd runs from 0 to 9. 0, 3, 6 and 9 give Left; 2, 4 and 8 give Right. 1, 5 and 7 give
        // Left when the product supports a detectable receiver, and None otherwise.
        var rnd = RandomNumberGenerator.GetInt32(0, 10);

        var Side = rnd % 3 == 0 ? EarSide.Left
            : rnd % 2 == 0 ? EarSide.Right
            : product.SupportsDetectableReceiver() ? rnd > 0 ? EarSide.Left : EarSide.Right
            : EarSide.None;
        // With the same rnd, the Left and Right cases get a date 1 to 7 days back. 1, 5 and 7 get
        // MinValue, which the FittedSide check below turns into EarSide.None.
        var fitted = (rnd % 3 == 0 ? DateTimeOffset.Now.AddDays(-RandomNumberGenerator.GetInt32(1, 8))
            : rnd % 2 == 0 ? DateTimeOffset.Now.AddDays(-RandomNumberGenerator.GetInt32(1, 8))
            : DateTimeOffset.MinValue);

        var hearingDevice = new HearingDevice
        {
            Product = product,
            SerialNumber = GetRandomInt64(10000000008, 19999999999).ToString(),
            Side = Side,
            DateModified = fitted,
            FittedSide = fitted == DateTimeOffset.MinValue ? EarSide.None : Side,
            DetectableReceiverData = null
        };

        // Receiver data is attached only for products that support a detectable receiver. Its side
        // follows Side, and any value other than Left maps to Right.
        hearingDevice.DetectableReceiverData = product.SupportsDetectableReceiver() ? new DetectableReceiverData()
        {
            CurrentReceiver = new ReceiverData()
            {
                ReceiverType = (ReceiverType)5,
                PowerLevel = (PowerLevel)3,
                Side = Side == EarSide.Left ? TransducerSide.Left : TransducerSide.Right,
            },
            ReceiverStatus = new ReceiverStatus()
            {
                IsReceiverAttached = true,
                IsCRCValid = true
            }

        } : null;

        return hearingDevice;
    }
    
    private static Product GetProduct(IEnumerable<Family> families_)
    {
        // Picks a random family, then a random product from it. GetInt32 throws when there are no
        // families or no products, because the upper bound would then be 0.
        List<Product> products = families_.ElementAt(RandomNumberGenerator.GetInt32(0, families_.Count())).Products;
        return products.ElementAt(RandomNumberGenerator.GetInt32(0, products.Count));
    }

    private static long GetRandomInt64(long minInclusive, long maxExclusive)
    {
        // An empty or inverted range is rejected before any bytes are drawn.
        if (minInclusive >= maxExclusive)
        {
            throw new ArgumentOutOfRangeException(nameof(minInclusive), "minInclusive must be less than maxExclusive.");
        }

        // For serials, 19999999999 minus 10000000008 gives a range of 9999999991.
        var range = (ulong) (maxExclusive - minInclusive);

        Span<byte> bytes = stackalloc byte[8];
        RandomNumberGenerator.Fill(bytes);

        var unsignedRandom = BitConverter.ToUInt64(bytes);

        // Reducing the random 64-bit value modulo the range gives 0 to range minus 1. The result
        // therefore stays below maxExclusive.
        var reducedUnsigned = unsignedRandom % range;

        return minInclusive + (long) reducedUnsigned;
    }

    #region ErrorMessages

    /// <summary>
    /// Maps an error type to a localized title and message, where a null part means that text is
    /// absent. Receiver-related types map only for products that support a detectable receiver.
    /// Every other case returns null, so the caller creates no error.
    /// </summary>
    private static (string? Title, string? Message)? LoadErrorMessages(ErrorType type, Product product, IStringLocalizer<FittingLanguage> lang) => type switch
    {
        ErrorType.BootRequired => (Title: lang["10642"], Message: lang["9734"]),
        ErrorType.Charging => (Title: null, Message: lang["9898"]),
        ErrorType.IncompatibleReceiver when product.SupportsDetectableReceiver() => (Title: lang["10590"], Message: lang["10691"]),
        ErrorType.ReceiverChanged when product.SupportsDetectableReceiver() => (Title: lang["10482"], Message: null),
        ErrorType.ReceiverNotDetected when product.SupportsDetectableReceiver() => (Title: lang["10385"], Message: lang["10420"]),
        ErrorType.WrongSideReceiver when product.SupportsDetectableReceiver() => (Title: lang["10471"], Message: lang["10477"]),
        _ => null
    };
    #endregion
}
