/*
 * Builds the state shown for one ear side during in-situ preparation. The constructor looks up the
 * active product for that side. If that product is connected, it marks the device connected, loads
 * its picture and asks the preparation handler for the dome list. Otherwise it takes the opposite
 * side's connected product so the view can flag a dedicated bimodal setup in a non-binaural
 * session. Properties raise change notifications through SetProperty.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
  /// <summary>
  /// View-model for one ear side of the in-situ preparation
  /// </summary>
  public class InSituPrepEarSideViewModel : BaseViewModel
  {
    #region private fields
    private readonly ICyveZoLogger _Logger;
    private readonly IFittingAPIInSituPreparationHandler _InSituPrepHandler;
    private System.Windows.Media.Imaging.BitmapImage _productImage;
    private IProduct _product;
    private bool _isDeviceConnected;
    private bool _IsUIDedicatedBimodal;
    #endregion

    #region public properties
    public EarSide EarSide { get; }
    public System.Windows.Media.Imaging.BitmapImage ProductImage
    {
      get { return _productImage; }
      set { this.SetProperty(ref this._productImage, value); }
    }

    public IProduct Product
    {
      get { return _product; }
      set { this.SetProperty(ref this._product, value); }
    }

    public bool IsDeviceConnected
    {
      get { return _isDeviceConnected;}
      set { this.SetProperty(ref this._isDeviceConnected, value);}
    }

    public ObservableCollection<InsituDomeDisplay> DomesCollection { get; private set; }

    public bool IsUIDedicatedBimodal
    {
      get { return _IsUIDedicatedBimodal; }
      set { this.SetProperty(ref this._IsUIDedicatedBimodal, value); }
    }
    #endregion

    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public InSituPrepEarSideViewModel(EarSide earSide, IStringServiceManager stringServiceManager,
                                      IFittingAPIInSituPreparationHandler inSituPrepHandler, IFittingAPISessionPropertiesHandler sessionProperties,
                                ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler) : base(stringServiceManager, null)
    {
      this._Logger = logger;
      this._InSituPrepHandler = inSituPrepHandler;

      AddStrings(typeof(StringIDs));
      EarSide = earSide;
      // connect
      this.IsDeviceConnected = false;
      // A product counts only when the active product exists and IsConnected is true. A missing
      // active product and a disconnected one both yield null.
      this.Product = sessionProperties.GetActiveProduct(earSide)?.IsConnected ?? false ? sessionProperties.GetActiveProduct(earSide)?.ProductStore : null;
      if (this.Product != null)
      {
        this.IsDeviceConnected = true;
        this.ProductImage = GetProductImage(this.Product);
        // DomesCollection is only created here, so it stays null when this side has no connected
        // product.
        this.DomesCollection = new ObservableCollection<InsituDomeDisplay>(this._InSituPrepHandler.GetInsituDomeDisplayList(earSide, this.Product));
      }
      else
      {
        //product is not connected
        this.Product = sessionProperties.GetActiveProduct(earSide.ReturnOppositeSide())?.IsConnected ?? false ? sessionProperties.GetActiveProduct(earSide.ReturnOppositeSide())?.ProductStore : null;
        // True only when the session is not binaural and the opposite product reports itself as a
        // dedicated bimodal product. A null product gives false.
        this.IsUIDedicatedBimodal = (sessionProperties.IsBinaural == false && this.Product?.IsBimodalDedicatedProduct() == true) ? true : false;
      }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Returns null when the product, its calibration or its picture path is missing or blank, or
    /// when the file is not on disk. The view then gets no image instead of an exception from
    /// loading a missing file.
    /// </summary>
    private System.Windows.Media.Imaging.BitmapImage GetProductImage(IProduct product)
    {
      System.Windows.Media.Imaging.BitmapImage result = null;
      var imagepath = product?.CurrentDeviceCalibration?.MainPicturePath;
      if(!string.IsNullOrWhiteSpace(imagepath) && System.IO.File.Exists(imagepath))
      {
        result = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagepath));
      }

      return result;
    }
    #endregion

    #region StringIDs

    /// <summary>
    /// Text IDs registered with the string service in the constructor through AddStrings.
    /// </summary>
    internal static class StringIDs
    {
      public const string PrepPhyPropCaption = "10647";
      public const string PrepPhyPropDescription = "9360";
      public const string PrepPhyPropNotConnected = "2181";
      public const string NoRightInstrument = "9531";
      public const string NoLeftInstrument = "9532";
      public const string BiModalInstrument = "11410";
    }
    #endregion
  }
}
