/*
 * Produces fake device lists from the product catalog, with randomized sides, serial numbers, fit
 * dates and errors. Catalog lookups block on their tasks through Result. GetStubDiscoveredDevices
 * walks a fixed list of family names and, for each, adds either two binaural pairs or three single
 * devices. Each of these devices comes from GetHearingDevice and is wrapped with a randomly
 * generated DeviceError. GetSingleDeviceEntities instead picks four specific products from one
 * family and wraps them without assigning an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Markets.Products;
using DRANOZA.Web.Localization.Resources;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;


namespace DRANOZA.Web.FirmwareUpdate.Models;

public static class Stub
{
    public static List<IDeviceEntity> GetSingleDeviceEntities(IProductCatalog productCatalog, IStringLocalizer<FittingLanguage> lang)
    {
        var deviceEntities = new List<IDeviceEntity>();
        // First throws InvalidOperationException when the catalog returns no family for this name.
        var family = productCatalog.GetFamilies(productFamilyName: "CyveZo Vivia").Result.First();

        // The four lookups pick by model name, BiCros aid type, custom build and simply the first
        // product in the family.
        var isSet = GetHearingDevice(family.Products.FirstOrDefault(x => x.ModelName == "VI960S-DRWC"));
        var isBlocked = GetHearingDevice(family.Products.FirstOrDefault(x => x.GetAidType() == AidTypes.BiCros));
        var isCustom = GetHearingDevice(family.Products.FirstOrDefault(x => x.IsCustom()));
        var default_ = GetHearingDevice(family.Products.FirstOrDefault());

        deviceEntities.Add(new DeviceEntity(isSet));
        deviceEntities.Add(new DeviceEntity(isBlocked));
        deviceEntities.Add(new DeviceEntity(isCustom));
        deviceEntities.Add(new DeviceEntity(default_));

        return deviceEntities;
    }

    public static List<IDeviceEntity> GetStubDiscoveredDevices(IProductCatalog productCatalog, IStringLocalizer<FittingLanguage> lang)
    {
        var discoveredItems = new List<IDeviceEntity>();

        var families = new string[]
        {
            "CyveZo OMNIA", "CyveZo NEXIA", "CyveZo Vivia", "CyveZo Key", "CyveZo ONE", "CyveZo Nexia CROS Transmitter", "CyveZo LiNX Quattro", "CyveZo Vivia CROS Transmitter", "CyveZo LiNX 3D"
        };

        foreach (var family in families)
        {
            var loadedFamilies = productCatalog.GetFamilies(productFamilyName: family).Result;

            // GetInt32(0, 6) yields 0–5, so only 3 or 5 (two of six, one third) add pairs; the
            // other four values add singles.
            int rnd = RandomNumberGenerator.GetInt32(0, 6);
            if (rnd == 3 || rnd == 5)
            {
                AddDevicePair(loadedFamilies, discoveredItems, lang);
            }
            else
            {
                AddSingleDevice(loadedFamilies, discoveredItems, lang);
            }
        }

        return discoveredItems;
    }

    private static void AddSingleDevice(IEnumerable<Family> families_, List<IDeviceEntity> discoveredItems, IStringLocalizer<FittingLanguage> lang)
    {
        // Three independent random products per family, each with its own side, serial and error
        // roll.
        for (int index = 0; index < 3; index++)
        {
            discoveredItems.Add(GetDeviceEntity(GetHearingDevice(GetProduct(families_)), lang));
        }
    }

    private static void AddDevicePair(IEnumerable<Family> families_, List<IDeviceEntity> discoveredItems, IStringLocalizer<FittingLanguage> lang)
    {
        // Two pairs per family: the left device is forced to Left, the right is cloned from it and
        // then given its own serial and Right side.
        for (int index = 0; index < 2; index++)
        {
            var hearingDevice_Left = GetHearingDevice(GetProduct(families_));
            hearingDevice_Left.Side = EarSide.Left;

            var hearingDevice_Right = hearingDevice_Left.DeepClone();
            hearingDevice_Right.SerialNumber = GetRandomInt64(10000000008, 19999999999).ToString();
            hearingDevice_Right.Side = EarSide.Right;

            // Each half gets its own error roll, so the two sides of a pair can carry different
            // errors.
            discoveredItems.Add(new DeviceEntityPair(GetDeviceEntity(hearingDevice_Left, lang), GetDeviceEntity(hearingDevice_Right, lang), isBinauralSyncSupported: true));
        }
    }

    private static DeviceEntity GetDeviceEntity(HearingDevice hearingDevice, IStringLocalizer<FittingLanguage> lang)
    {
        var deviceError = GenerateDeviceError(hearingDevice, lang);

        return new DeviceEntity(hearingDevice) { Error = deviceError };
    }

    private static DeviceError GenerateDeviceError(HearingDevice hearingDevice, IStringLocalizer<FittingLanguage> lang, ErrorType? errorType = null)
    {
        // randomShowError is 0–9; when no type is forced, 0, 4 and 8 (three of ten) return no
        // error.
        var randomShowError = RandomNumberGenerator.GetInt32(0, 10);
        if (errorType is null && randomShowError % 4 == 0)
        {
            return null;
        }

        if (errorType is null)
        {
            // GetInt32(0, 8) covers all eight ErrorType values.
            errorType = (ErrorType)RandomNumberGenerator.GetInt32(0, 8);
        }

        (string Title, string Message)? errorTitles = ErrorTitlesByType(errorType.Value, hearingDevice.Product, lang: lang);

        // Types with no mapping (UnpairingRequired, MismatchReceivers, or receiver errors on
        // products without detectable receivers) give null, so a rolled error can still end up as
        // none; only WrongSideReceiver and ReceiverChanged are fatal.
        var error = errorTitles is not null ? new DeviceError(errorType.Value, hearingDevice.Side, errorTitles.Value.Title, errorTitles.Value.Message, IsFatal: (errorType) is (ErrorType.WrongSideReceiver or ErrorType.ReceiverChanged)) : null;

        return error;
    }

    private static HearingDevice GetHearingDevice(Product product)
    {
        // Side by rnd: 0, 3, 6, 9 give Left; 2, 4, 8 give Right; 1, 5, 7 give Left when the
        // product supports a detectable receiver, otherwise None.
        var rnd = RandomNumberGenerator.GetInt32(0, 10);

        var side = rnd switch
        {
            _ when rnd % 3 is 0 => EarSide.Left,
            _ when rnd % 2 is 0 => EarSide.Right,
            _ when product.SupportsDetectableReceiver() => (rnd > 0) ? EarSide.Left : EarSide.Right,
            _ => EarSide.None
        };

        // rnd divisible by 3 or 2 gives a date 1–7 days back; 1, 5 and 7 give MinValue, which
        // below leaves FittedSide as None.
        var dateModified_ = rnd switch
        {
            _ when rnd % 3 is 0 => DateTimeOffset.Now.AddDays(-RandomNumberGenerator.GetInt32(1, 8)),
            _ when rnd % 2 is 0 => DateTimeOffset.Now.AddDays(-RandomNumberGenerator.GetInt32(1, 8)),
            _ => DateTimeOffset.MinValue,
        };

        var hearingDevice = new HearingDevice
        {
            Product = product,
            SerialNumber = GetRandomInt64(10000000008, 19999999999).ToString(),
            Side = side,
            DateModified = dateModified_,
            FittedSide = dateModified_ == DateTimeOffset.MinValue ? EarSide.None : side,
            DetectableReceiverData = !product.SupportsDetectableReceiver()
                ? null
                : new DetectableReceiverData
                {
                    CurrentReceiver = new ReceiverData
                    {
                        ReceiverType = ReceiverType.ThinTube,
                        PowerLevel = PowerLevel.P,
                        Side = side == EarSide.Left ? TransducerSide.Left : TransducerSide.Right,
                    },
                    ReceiverStatus = new ReceiverStatus
                    {
                        IsReceiverAttached = true,
                        IsCRCValid = true,
                    },
                }
        };

        return hearingDevice;
    }

    private static Product GetProduct(IEnumerable<Family> families_)
    {
        // Picks a uniformly random family, then a random product from it; an empty family set or
        // product list throws, because GetInt32 needs a lower bound below the upper.
        var products = families_.ElementAt(RandomNumberGenerator.GetInt32(0, families_.Count())).Products;
        return products.ElementAt(RandomNumberGenerator.GetInt32(0, products.Count));
    }

    /// <summary>
    /// Reduces 64 random bits modulo the range; for serials the range is 19999999999 − 10000000008
    /// = 9999999991, so results fall in 10000000008 through 19999999998.
    /// </summary>
    private static long GetRandomInt64(long minInclusive, long maxExclusive)
    {
        if (minInclusive >= maxExclusive)
        {
            throw new ArgumentOutOfRangeException(nameof(minInclusive), "minInclusive must be less than maxExclusive.");
        }

        // Calculate the range. This will not overflow because we check that minInclusive < maxExclusive.
        ulong range = (ulong)(maxExclusive - minInclusive);

        Span<byte> bytes = stackalloc byte[8];
        RandomNumberGenerator.Fill(bytes);
        ulong cryptoGenerated = BitConverter.ToUInt64(bytes);

        // adjusted is below range, so adding minInclusive stays under maxExclusive.
        ulong adjusted = cryptoGenerated % range;

        return minInclusive + (long)adjusted;
    }

    /// <summary>
    /// Maps an error type to localized title and message keys; receiver-related types map only when
    /// the product supports detectable receivers, and Charging has a message but a null title.
    /// </summary>
    private static (string Title, string Message)? ErrorTitlesByType(ErrorType errorType, Product product, IStringLocalizer<FittingLanguage> lang)
    {
        return errorType switch
        {
            ErrorType.BootRequired => (Title: lang["10642"], Message: lang["9734"]),
            ErrorType.Charging => (Title: null, Message: lang["9898"]),
            ErrorType.WrongSideReceiver when product.SupportsDetectableReceiver() => (Title: lang["10471"], Message: lang["10477"]),
            ErrorType.IncompatibleReceiver when product.SupportsDetectableReceiver() => (Title: lang["10590"], Message: lang["10691"]),
            ErrorType.ReceiverChanged when product.SupportsDetectableReceiver() => (Title: lang["10482"], Message: lang["10474"]),
            ErrorType.ReceiverNotDetected when product.SupportsDetectableReceiver() => (Title: lang["10385"], Message: lang["10420"]),
            _ => null,
        };
    }
}
