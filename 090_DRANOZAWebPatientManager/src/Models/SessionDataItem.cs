/*
 * Collects one session's fitting items and audiograms into per-ear values for display. The
 * constructor takes the session date from the first fitting item and the audiogram date from the
 * left audiogram, or the right one if there is no left. InitializeAsync then parses the left,
 * right and other fitting items. InitializeProducts must run after it, because it looks up catalog
 * products using IDs from that parsed data. Derived properties read the parsed values and give
 * empty strings or false when data is absent.
 */
using DRANOZA.Markets.Products;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using DRANOZA.ProductCatalog.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.PatientManager.Models;

public class SessionDataItem
{
    /// <summary>
    /// Kept only so that InitializeProducts can resolve products after parsing.
    /// </summary>
    private IProductCatalog _ProductCatalog;

    public IEnumerable<FittingItem> FittingItems { get; }

    public Product? LeftProduct { get; set; }
    public Product? RightProduct { get; set; }
    public FittingData? LeftFittedProduct { get; set; }
    public FittingData? RightFittedProduct { get; set; }
    public OtherData? OtherFittingData { get; set; }
    public Audiograms? Audiograms { get; }
    public DateTime CreateDate { get; }
    public DateTimeOffset AudiogramCreateDate { get; }

    /// <summary>
    /// Config and firmware exist only on FittedProductData, so any other FittingData subtype, or no
    /// data, yields an empty string.
    /// </summary>
    public string LeftConfig => (LeftFittedProduct as FittedProductData)?.CurrentConfig ?? string.Empty;
    public string RightConfig => (RightFittedProduct as FittedProductData)?.CurrentConfig ?? string.Empty;
    public string LeftSerialNumber => LeftFittedProduct?.SerialNumber?.ToString() ?? string.Empty;
    public string RightSerialNumber => RightFittedProduct?.SerialNumber?.ToString() ?? string.Empty;
    public string LeftFirmwareVersion => (LeftFittedProduct as FittedProductData)?.FirmwareVersion ?? string.Empty;
    public string RightFirmwareVersion => (RightFittedProduct as FittedProductData)?.FirmwareVersion ?? string.Empty;

    /// <summary>
    /// Stays false until InitializeProducts, or a caller using the setters, provides at least one
    /// product.
    /// </summary>
    public bool IsValid => LeftProduct != null || RightProduct != null;

    /// <summary>
    /// Both conditions must hold: a transmitter mode on an ear counts only in a CROS
    /// fitting.
    /// </summary>
    public bool IsRightTransmitter
        => this.OtherFittingData is { FittingType: FittingTypes.CROS }
           && this.OtherFittingData?.RightCrosBiCrosMode == CrosBiCrosModes.Transmitter;

    public bool IsLeftTransmitter
        => this.OtherFittingData is { FittingType: FittingTypes.CROS }
           && this.OtherFittingData?.LeftCrosBiCrosMode == CrosBiCrosModes.Transmitter;

    /// <summary>
    /// Taken from the first fitting item only, so it is empty when the sequence has no items.
    /// </summary>
    public string SessionId => FittingItems.FirstOrDefault()?.SessionId.ToString() ?? string.Empty;
    
    public bool IsRightFlexDevice =>  RightFittedProduct?.IsFlexDevice ?? false;
    public bool IsLeftFlexDevice => LeftFittedProduct?.IsFlexDevice ?? false;
    
    public SessionDataItem(IEnumerable<FittingItem> fittingItems, Audiograms? audiograms, IProductCatalog productCatalog)
    {
        this.FittingItems = fittingItems;
        // Left is preferred; the right audiogram is used only when the left lookup yields null,
        // and MinValue marks that neither exists.
        var audiogram = audiograms?[EarSide.Left] ?? audiograms?[EarSide.Right];
        AudiogramCreateDate = audiogram?.CreationDate ?? DateTimeOffset.MinValue;
        this._ProductCatalog = productCatalog;
        // With no fitting items, MinValue stands in, so an empty session still gets a comparable
        // date.
        this.CreateDate = fittingItems.FirstOrDefault()?.CreateDate ?? DateTime.MinValue;
        this.Audiograms = audiograms;
    }

    public async Task InitializeAsync()
    {
        // Only the first item of each DataType is parsed, so any duplicates of the same type are
        // ignored.
        var fittingItem = FittingItems.FirstOrDefault(f => f.DataType == DataType.LeftFitting);
        if (fittingItem is not null)
            this.LeftFittedProduct = await fittingItem.GetParsedData();
        fittingItem = FittingItems.FirstOrDefault(f => f.DataType == DataType.RightFitting);
        if (fittingItem is not null)
            this.RightFittedProduct = await fittingItem.GetParsedData();
        fittingItem = FittingItems.FirstOrDefault(f => f.DataType == DataType.Other);
        if (fittingItem is not null)
            this.OtherFittingData = await fittingItem.GetParsedData() as OtherData;
    }

    public void InitializeProducts()
    {
        // Does nothing for an ear whose fitted data is null, which is the case if InitializeAsync
        // has not completed. CustomerCode falls back to 0 when the data is not FittedProductData.
        if (LeftFittedProduct?.ID != null)
            LeftProduct = this._ProductCatalog.GetProduct(LeftFittedProduct.ID, (LeftFittedProduct as FittedProductData)?.CustomerCode ?? 0);
        
        if (RightFittedProduct?.ID != null)
            RightProduct = this._ProductCatalog.GetProduct(RightFittedProduct.ID, (RightFittedProduct as FittedProductData)?.CustomerCode ?? 0);
    }
}
