/*
 * Describes one device in the product catalog: identity, driver and firmware data, capability
 * flags, and configuration collections. Most collection getters load themselves on first read
 * through ConfigMan.Instance unless _IsDisposing is set, so merely reading a property can start a
 * load. Static helpers find products and their platform upgrades in ProductCatalog.Instance; for
 * private-label IDs they drop the last dot-separated segment before consulting UpgradesList and
 * add a suffix back afterwards. Turning IsVisible on carries visibility to conversion targets and
 * notifies the catalog. Dispose empties and drops the loaded collections with the flag raised so
 * the getters do not reload them.
 */
namespace CyveZo.Fuse.DomainSupport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Numerics;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using Support;
    using Interfaces;

    /// <summary>
    /// Product class defines a device/product
    /// </summary>
    public class Product : DomainBase, IProduct, IProductFilter, IFilters, IDisposable
    {
        #region ProductCustomPropertyNameKeys class

        /// <summary>
        /// Product property names
        /// </summary>
        public static class ProductPropertyNameKeys
        {
            public const String IsVisible = "IsVisible";
        } 

        #endregion

        /// <summary>
        /// Form-factor text that IsRIEDevice matches exactly, case included.
        /// </summary>
        private const string _RIE = "RIE";
        /// <summary>
        /// Raised only while Dispose runs; each lazy getter skips its load while it is true, so a
        /// null field simply stays null.
        /// </summary>
        private bool _IsDisposing;
        private bool _HasDai;
        /// <summary>
        /// Cache for FirmwareVersion; null until a Driver name has been parsed, and not recomputed
        /// afterwards.
        /// </summary>
        private Version _FirmwareVersion;
        private bool _HasTel;
        private string inEarPicturePath; // Animation Code
        private string domePicturePath; // Animation code
        private string mainPicturePath; // Animation code
        private Animation animation; // Animation code
        /// <summary>
        /// Backing fields for the lazily loaded properties below, where null means not loaded yet.
        /// Some getters create an empty list before calling the loader; others rely on the loader
        /// to assign the field.
        /// </summary>
        private ProductVideoLinks _VideoLinks;
        private List<ProductConversion> _Conversions;
        private List<FittingRangeValue> _ClosedFittingRangeValues;
        private List<FittingRangeValue> _OpenFittingRangeValues;
        private List<FuseAccessory> _SupportedAccessories;
        private List<MarketingFeatureTypeValue> _MarketingFeatures;
        private Specifications _Specifications;
        /// <summary>
        /// Shared by IsVisible and IsVisibleAsConversionTarget; products start out visible.
        /// </summary>
        private bool _IsVisible = true;
        private bool m_NeedBattery;


        /// <summary>
        /// Gives IDs, names and the in-ear and main picture paths empty strings, Animations, CORFIG
        /// and DefaultEnvironments fresh instances, the three BigInteger values and lEV zero, and
        /// leaves Battery and Cable null.
        /// </summary>
        public Product()
        {
            this.ProductID = string.Empty;
            this.Battery = null;
            this.Cable = null;
            this.InEarPicturePath = string.Empty; // Animation Code
            this.MainPicturePath = string.Empty; // Animation Code
            this.Animations = new Animation();
            this.ProductName = string.Empty;
            this.ShellType = ShellType.Unknown;
            this.CORFIG = new HIStyle();
            this.lFF = this.lBR = this.lPP = 0;
            this.lEV = 0;
            this.DefaultEnvironments = new List<String>();
            this.MFISupportLevel = MFISupportLevel.NoSupport;
            this.DisplayMode = ProductSelectionDisplayMode.Visible;
            this.SafeFitMPO = false;
            this.ShouldValidateVent = false;
            this.DisableDaiAutoJump = false;

            // Lazy getters are allowed to load from the start.
            _IsDisposing = false;
        }

        /// <summary>
        /// Runs the parameterless constructor first so every default is in place, then stores the
        /// key and derives AlgoPackage from it.
        /// </summary>
        public Product(String key)
            : this()
        {
            this.ProductID = key;

            InitilaizeItemsWithProductId(key);
        }
        #region Properties (IProduct members)


        /// <summary>
        /// ProductID and ProductName are the only members here marked for data-contract
        /// serialization.
        /// </summary>
        [DataMember]
        public string ProductID { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        public string FamilyName { get; set; }
        public BigInteger lPP { get; set; }
        public BigInteger lFF { get; set; }
        public long lEV { get; set; }
        public BigInteger lBR { get; set; }
        public StringVersion Driver { get; set; }
        public ObjectName Corfig { get; set; }
        public HIStyle CORFIG { get; set; }
        public int MSGGainClampingOffset { get; set; }
        public ShellType ShellType { get; set; }
        public ObjectName Battery { get; set; }
        public ObjectName Cable { get; set; }

        /// <summary>
        /// Derived from bit value 2 of AvailableOptions (6 gives true, 5 gives false); the setter
        /// writes _HasDai, which this getter does not read.
        /// </summary>
        public bool HasDai
        {
            get { return (this.AvailableOptions & 2) > 0; }
            set { _HasDai = value; }
        }

        /// <summary>
        /// Firmware version is defined in Driver property
        /// </summary>
        public Version FirmwareVersion
        {
            // Parses Driver.Name on first read and caches the result. The name is split on '_' and
            // the first part on '.'; the last character of its second dot-part is the algorithm
            // number. With five dot-parts the fourth and fifth give minor and major, with four (or
            // six or more) the third and fourth, with exactly three both stay 0; with two they
            // come from the second and third dot-parts of the second '_' part. Example:
            // "X.Y3.Z.5.8" gives 3.5.8, "X.Y4_Q.6.9" gives 4.6.9.
            get
            {
                if (_FirmwareVersion == null)
                {
                    int algorithmNumber = 0;
                    int psMinorRevision = 0;
                    int psMajorRevision = 0;

                    var driverValue = this.Driver.Name;

                    // An empty name leaves the cache null, so the parse is tried again on the next
                    // read.
                    if (!String.IsNullOrEmpty(driverValue))
                    {
                        string[] driverStrings = driverValue.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

                        if (driverStrings.Length >= 1)
                        {
                            string[] driverStrFirst = driverStrings[0].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                            string algorithmNum = driverStrFirst[1];

                            if (driverStrFirst.Length >= 3)
                            {
                                if (driverStrFirst.Length >= 4)
                                {
                                    if (driverStrFirst.Length == 5)
                                    {
                                        Int32.TryParse(driverStrFirst[3], out psMinorRevision);
                                        Int32.TryParse(driverStrFirst[4], out psMajorRevision);
                                    }
                                    else
                                    {
                                        Int32.TryParse(driverStrFirst[2], out psMinorRevision);
                                        Int32.TryParse(driverStrFirst[3], out psMajorRevision);
                                    }
                                }
                            }
                            else
                            {
                                driverStrFirst = driverStrings[1].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                                if (driverStrFirst.Length >= 3)
                                {
                                    Int32.TryParse(driverStrFirst[1], out psMinorRevision);
                                    Int32.TryParse(driverStrFirst[2], out psMajorRevision);
                                }
                            }

                            // Keeps only the last character, so "Y12" becomes "2"; TryParse leaves
                            // 0 when that character is not a digit.
                            algorithmNum = algorithmNum.Remove(0, algorithmNum.Length - 1);
                            Int32.TryParse(algorithmNum, out algorithmNumber);

                            _FirmwareVersion = new Version(algorithmNumber, psMinorRevision, psMajorRevision);
                        }
                    }
                }

                return _FirmwareVersion;
            }
        }

        /// <summary>
        /// Derived from bit value 4 of AvailableOptions (4 or 6 give true, 3 gives false); the
        /// setter writes only _HasTel.
        /// </summary>
        public bool HasTel
        {
            get { return (this.AvailableOptions & 4) > 0; }
            set { _HasTel = value; }
        }

        /// <summary>
        /// True only for non-custom products with at least one conversion. IsCustom is tested
        /// first, so custom products never trigger the Conversions load.
        /// </summary>
        public bool CanBeReconfigured
        {
            get
            {
                if (!IsCustom && Conversions != null && Conversions.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Indicates if the SafeFIT Maximum Power Output Uncomfortable Loudness target should be used for the Fitting
        /// </summary>
        public bool SafeFitMPO { get; set; }

        /// <summary>
        /// Specifies whether to validate Chick Valve size vs. Program Type (Omni/Sure Hear), applies only to Customs
        /// </summary>
        public bool ShouldValidateVent { get; set; }

        /// <summary>
        /// Each picture and animation setter raises a change notification under a string equal to
        /// its own property name, which must stay in step with that name.
        /// </summary>
        public string InEarPicturePath
        {
            get { return inEarPicturePath; }
            set
            {
                inEarPicturePath = value;
                NotifyChange("InEarPicturePath");
            }
        }

        public string DomePicturePath
        {
            get { return domePicturePath; }
            set
            {
                domePicturePath = value;
                NotifyChange("DomePicturePath");
            }
        }

        public string MainPicturePath
        {
            get { return mainPicturePath; }
            set
            {
                mainPicturePath = value;
                NotifyChange("MainPicturePath");
            }
        }

        public Animation Animations
        {
            get { return animation; }
            set
            {
                animation = value;
                NotifyChange("Animations");
            }
        }

        /// <summary>
        /// Asks ConfigMan.Instance to load links for this product but does not assign the field
        /// itself; if the loader leaves it null, every read calls the loader again.
        /// </summary>
        public ProductVideoLinks VideoLinks
        {
            get
            {
                if (_VideoLinks == null && !_IsDisposing)
                {
                    ConfigMan.Instance.LoadVideoLinks(this);
                }
                return _VideoLinks;
            }
            set { _VideoLinks = value; }
        }

        public int AvailableOptions { get; set; }

        public string DefaultDeviceCalibrationValue { get; set; }

        public string CalibrationStringID { get; set; }

        /// <summary>
        /// Creates the empty list before calling the loader, so a product with no conversions keeps
        /// an empty list and is not reloaded, and a read made during the load sees that list
        /// instead of starting another load.
        /// </summary>
        public List<ProductConversion> Conversions
        {
            get
            {
                if (_Conversions == null && !_IsDisposing)
                {
                    _Conversions = new List<ProductConversion>();
                    ConfigMan.Instance.LoadProductData(this, "Conversions", "Conversions");
                }
                return _Conversions;
            }
            set { _Conversions = value; }
        }

        /// <summary>
        /// The boolean tells the loader which set to fill: true here for closed, false in
        /// OpenFittingRangeValues. The getter does not assign the field, so the load repeats if the
        /// loader sets nothing.
        /// </summary>
        public List<FittingRangeValue> ClosedFittingRangeValues
        {
            get
            {
                if (_ClosedFittingRangeValues == null && !_IsDisposing)
                {
                    ConfigMan.Instance.LoadFittingRangeValues(this, true);
                }
                return _ClosedFittingRangeValues;
            }
            set { _ClosedFittingRangeValues = value; }
        }

        public List<FittingRangeValue> OpenFittingRangeValues
        {
            get
            {
                if (_OpenFittingRangeValues == null && !_IsDisposing)
                {
                    ConfigMan.Instance.LoadFittingRangeValues(this, false);
                }
                return _OpenFittingRangeValues;
            }
            set { _OpenFittingRangeValues = value; }
        }

        /// <summary>
        /// Same pattern as Conversions: the empty list is in place before the loader runs.
        /// </summary>
        public List<FuseAccessory> SupportedAccessories
        {
            get
            {
                if (_SupportedAccessories == null && !_IsDisposing)
                {
                    _SupportedAccessories = new List<FuseAccessory>();
                    ConfigMan.Instance.LoadProductData(this, "SupportedAccessories", "SupportedAccessories");
                }
                return _SupportedAccessories;
            }
            set { _SupportedAccessories = value; }
        }

        public List<MarketingFeatureTypeValue> MarketingFeatures
        {
            get
            {
                // Same pattern as Conversions: the empty list is in place before the loader runs.
                if (this._MarketingFeatures == null && !_IsDisposing)
                {
                    this._MarketingFeatures = new List<MarketingFeatureTypeValue>();
                    ConfigMan.Instance.LoadProductData(this, "MarketingFeatures", "MarketingFeatures");
                }

                return _MarketingFeatures;
            }

            // Private, so within this class only Dispose replaces the list.
            private set
            {
                this._MarketingFeatures = value;
            }
        }

        public int RtgAnsiValue { get; set; }

        public int RtgIecValue { get; set; }

        public string SpecificationFile { get; set; }

        public string SettingsFile { get; set; }

        /// <summary>
        /// Defines if the inSitu tab should be displayed
        /// </summary>
        public bool InSituEnabled { get; set; }
        public bool PediatricSupported { get; set; }

        public bool E2ESupported { get; set; }

        /// <summary>
        /// Determines whether the device calibration value is Open
        /// </summary>
        public bool IsOpenDevice
        {
            // Decided by DefaultDeviceCalibrationValue. "HighPowerOpen" counts only for an RIE
            // form factor whose AlgoPackage has both open and closed RIE setups; the other three
            // open values count for any non-custom (BTE) product; closed, unknown and null values
            // give false. Example: "NormalPowerOpen" on an in-the-ear aid gives false because
            // IsCustom is true.
            get
            {
                string calibration = this.DefaultDeviceCalibrationValue;

                switch (calibration)
                {
                    case "HighPowerOpen":
                        return this.IsRIEDevice && this.HasOpenAndClosedRIEConfigurations;

                    case "LowPowerLowNoiseOpen":
                    case "NormalPowerOpen":
                    case "NormalPowerExtendedBandwidthOpen":
                        return !this.IsCustom;


                    case "HighPowerClosed":
                    case "LowPowerLowNoiseClosed":
                    case "NormalPowerClosed":
                    case "NormalPowerExtendedBandwidthClosed":
                        return false;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Loaded through ConfigMan.Instance.LoadSpecifications on first read; the getter does not
        /// assign the field, so a load that sets nothing repeats on every read.
        /// </summary>
        public Specifications Specifications
        {
            get
            {
                if (this._Specifications == null && !_IsDisposing)
                {
                    ConfigMan.Instance.LoadSpecifications(this);
                }
                return this._Specifications;
            }
            set
            {
                this._Specifications = value;
            }
        }

        public bool NeedBattery
        {
            get
            {
                return this.m_NeedBattery;
            }
            set
            {
                this.m_NeedBattery = value;
            }
        }

        public AidTypes AidType { get; set; }

        public ObjectName FormFactorType { get; set; }

        public bool IsWireless { get; set; }

        /// <summary>
        /// CanBeReconfigured, IsOpenDevice and IsCustomBass3 all branch on this value.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                // Every in-the-ear type is made to the ear.
                return this.AidType != AidTypes.BTE;
            }
        }


        /// <summary>
        /// CustomBass3 won't be populated anywhere other than here. Perhaps in the future, if we need to modularize this further
        /// we can move the below function to a utility class. But for now, I'm openning it up here so that the B3 version
        /// picks it up. If this is not done and B3 code is used then the shortlength hearing instrument will generate errors.
        /// For example, if we open a B3 fitting, and then modify the same fitting this readonly property will correctly return
        /// this value as true.
        /// </summary>
        #region CustomBass3 Hack
        public bool IsCustomBass3
        {
            // True only when the product is custom and its ProductID contains either fixed
            // fragment, ignoring case; an ID containing "phitef13dwa" on an in-the-ear aid
            // qualifies, while the same ID on a BTE does not. An empty ID gives false.
            get
            {
                bool retVar = false;
                string shortProdName = "PhITEF13DWA";
                string mediumProdName = "PhITC312DWA";

                if (this.IsCustom)
                {
                    if (String.IsNullOrEmpty(this.ProductID))
                    {
                        return retVar;
                    }
                    if (this.ProductID.ToUpperInvariant().Contains(shortProdName.ToUpperInvariant()) ||
                        this.ProductID.ToUpperInvariant().Contains(mediumProdName.ToUpperInvariant()))
                    {

                        retVar = true;
                    }
                }
                return retVar;
            }
        }
        #endregion

        public GainHandleSizes GainHandleMax { get; set; }

        public GainHandleSizes GainHandleMid { get; set; }

        public GainHandleSizes GainHandleMin { get; set; }

        public ClassifierHandleTypes ClassifierHandles { get; set; }

        public MFISupportLevel MFISupportLevel { get; set; }

        public bool DisableDaiAutoJump { get; set; }

        public short DefaultProgramCount { get; set; }

        public List<String> DefaultEnvironments { get; set; }

        /// <summary>
        /// Corresponds to the max for program Quantity for Shipping when product has no license
        /// </summary>
        public short MaxProgramCount { get; set; }

        public bool IsPrivateLabel { get; set; }

        public string AlgoPackage { get; set; }

        /// <summary>
        /// Gets or sets the display mode of a product in the product selection
        /// </summary>
        public ProductSelectionDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// (Defualt=false) Indicates if this device was replaced by an upgrade and should not be used
        /// </summary>
        public bool IsReplaced { get; set; }
        public bool IsUpgraded { get; set; }
        /// <summary>
        /// Acts only on a real change. Becoming visible also marks each conversion target visible
        /// through IsVisibleAsConversionTarget, which neither cascades nor notifies, so products
        /// that convert into each other cannot recurse; hiding affects this product alone. The
        /// catalog then receives this product plus every target changed, in one list. Reading
        /// Conversions here may trigger its lazy load.
        /// </summary>
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    List<Product> notifyList = new List<Product> { this };
                    if (_IsVisible)
                    {   // Fix RDD 10004169 when product switched to visible all conversion targets should switche to visible as well
                        // DO NOT set the conversion products IsVisible. This will create a loop
                        foreach (ProductConversion pc in Conversions)
                        {
                            // Targets whose ProductID is already listed, including this product's
                            // own, are skipped and left unchanged, so each ID is notified once.
                            if (!notifyList.Any(p => p.ProductID == pc.Target.ProductID))
                            {
                                pc.Target.IsVisibleAsConversionTarget = true;
                                notifyList.Add(pc.Target);
                            }
                        }
                    }
                    ProductCatalog.NotifyProductVisibilityChanged(notifyList);
                }
            }
        }

        /// <summary>
        /// Reads and writes the same field as IsVisible but skips the cascade and the catalog
        /// notification.
        /// </summary>
        public bool IsVisibleAsConversionTarget
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                }
            }
        }

        /// <summary>
        /// Sets AlgoPackage to the second dot-separated segment when the ID has at least three,
        /// e.g. "A.P3.X" gives "P3"; with fewer segments AlgoPackage keeps its current value. Empty
        /// segments count, so "A..X" gives an empty string.
        /// </summary>
        private void InitilaizeItemsWithProductId(string productId)
        {
            if (!string.IsNullOrEmpty(productId))
            {
                string[] splittedProductId = productId.Split('.');
                if (splittedProductId.Count() > 2)
                {
                    AlgoPackage = splittedProductId[1];
                }
            }
        }
        #endregion
        #region IProductFilter Members

        /// <summary>
        /// Only wireless products can report one; IsWireless is checked first so other products do
        /// not load SupportedAccessories. True when any accessory is a valid RemoteControl.
        /// </summary>
        public bool HasRemoteControl
        {
            get
            {
                if (IsWireless && SupportedAccessories != null)
                {
                    return SupportedAccessories.Exists(a => (a.Type == FuseAccessoryType.RemoteControl && a.IsValid));
                }

                return false;
            }
        }
        #endregion

        #region Public functions

        public static Product GetProductById(string productID)
        {
            return ProductCatalog.Instance.GetProductByID(productID);
        }

        /// <summary>
        /// Null when the catalog has no such product; otherwise the product's FamilyName, which may
        /// itself be null.
        /// </summary>
        public static string GetProductFamilyNameById(string productID)
        {
            Product product = ProductCatalog.Instance.GetProductByID(productID);
            if (product == null)
            {
                return null;
            }
            else
            {
                return product.FamilyName;
            }
        }

        /// <summary>
        /// Searches MasterProductList by exact ProductID with no replacement check, unlike
        /// GetProductByDeviceName; an empty device name gives null.
        /// </summary>
        public static Product GetUpgradeProductByDeviceName(DetectedDeviceInformation device)
        {
            Product returnProduct = null;

            if (!device.DeviceName.IsEmpty())
            {
                returnProduct = ProductCatalog.Instance.MasterProductList.FirstOrDefault(p => p.ProductID == device.DeviceName.Name);
            }

            return returnProduct;
        }

        /// <summary>
        /// Tries the catalog's own lookup first. Failing that, it falls back to MasterProductList,
        /// and with checkReplaced the fallback survives only when UpgradesList maps its
        /// (private-label base) ID to an upgrade that the catalog lookup resolves. The product
        /// returned is then the original master-list entry, not the upgrade; without such an
        /// upgrade the result is null. With checkReplaced false, the fallback is returned as found.
        /// </summary>
        public static Product GetProductByDeviceName(DetectedDeviceInformation device, Boolean checkReplaced = true)
        {
            Product returnProduct = null;

            if (!device.DeviceName.IsEmpty())
            {
                returnProduct = GetProductById(device.DeviceName.Name);

                if (returnProduct == null)
                {
                    returnProduct = ProductCatalog.Instance.MasterProductList.FirstOrDefault(p => p.ProductID == device.DeviceName.Name);

                    if (returnProduct != null && checkReplaced)
                    { // Check if the product from the p file was replaced by an upgrade device
                        Product upgradedProduct = null;
                        string productId = returnProduct.ProductID;
                        string upgradeProductId = string.Empty;
                        if (returnProduct.IsPrivateLabel)
                        {
                            // Private-label IDs lose their last dot segment before the upgrade
                            // lookup, e.g. "A.B.P" becomes "A.B"; the upgrade ID then gets ".P"
                            // appended.
                            int lastIndexOf = productId.LastIndexOf('.');
                            if (lastIndexOf != -1)
                            {
                                productId = productId.Substring(0, lastIndexOf);
                            }
                        }

                        if (ProductCatalog.Instance.UpgradesList.ContainsKey(productId))
                        {
                            upgradeProductId = ProductCatalog.Instance.UpgradesList[productId];

                            if (returnProduct.IsPrivateLabel)
                            {
                                upgradeProductId = String.Format("{0}{1}", upgradeProductId, ".P");
                            }
                            upgradedProduct = GetProductById(upgradeProductId);
                        }
                        if (upgradedProduct == null)
                        {// The device was not replaced by an upgrade, return null since it should not be used
                            returnProduct = null;
                        }
                    }
                }
            }

            return returnProduct;
        }

        /// <summary>
        /// Joins ProductID and Driver.Version with a dot, e.g. "A.B" and "2" give "A.B.2".
        /// </summary>
        public StringVersion GetDeviceName()
        {
            return new StringVersion(String.Format("{0}.{1}", ProductID, Driver.Version));
        }

        /// <summary>
        /// Returns the upgrade ID from UpgradesList, with ".P" appended for private labels after
        /// their base ID is looked up, or the input unchanged when the product is not in
        /// MasterProductList or has no entry. Example: a private label "A.B.P" whose base "A.B"
        /// maps to "C.D" gives "C.D.P".
        /// </summary>
        public static string GetReplacingProductId(string productId)
        {
            string originalID = productId;
            string upgradeProductId = productId;

            Product prod = ProductCatalog.Instance.MasterProductList.FirstOrDefault(p => p.ProductID == productId);
            if (prod != null)
            {
                if (prod.IsPrivateLabel)
                {
                    int lastIndexOf = originalID.LastIndexOf('.');
                    if (lastIndexOf != -1)
                    {
                        originalID = originalID.Substring(0, lastIndexOf);
                    }
                }

                if (ProductCatalog.Instance.UpgradesList.ContainsKey(originalID))
                {
                    upgradeProductId = ProductCatalog.Instance.UpgradesList[originalID];

                    if (prod.IsPrivateLabel)
                    {
                        upgradeProductId = String.Format("{0}{1}", upgradeProductId, ".P");
                    }
                }
            }

            return upgradeProductId;
        }

        /// <summary>
        /// Gets the device replaced by this product.
        /// </summary>
        public Product GetReplacedProduct()
        {
            // Reverse lookup: takes the first UpgradesList key whose value is this product's
            // (private-label base) ID, so when several keys map to it, enumeration order decides.
            // For private labels the suffix is ".PL" when the replaced base product's AlgoPackage
            // is "P14", otherwise ".P"; if that base product is not in MasterProductList no suffix
            // is added. Null when no key maps here or the final ID is not in MasterProductList.
            Product replacedProduct = null;

            string origProductId = this.ProductID;
            string replProductId = string.Empty;

            if (this.IsPrivateLabel)
            {
                int lastIndexOf = origProductId.LastIndexOf('.');
                if (lastIndexOf != -1)
                {
                    origProductId = origProductId.Substring(0, lastIndexOf);
                }
            }

            if (ProductCatalog.Instance.UpgradesList.ContainsValue(origProductId))
            {
                replProductId = ProductCatalog.Instance.UpgradesList.First(p => p.Value == origProductId).Key;
                if (this.IsPrivateLabel)
                {
                    Product replProduct = ProductCatalog.Instance.MasterProductList.FirstOrDefault(p => p.ProductID == replProductId);
                    if (replProduct != null)
                    {
                        if (replProduct.AlgoPackage == "P14")
                        {
                            replProductId = String.Format("{0}{1}", replProductId, ".PL");
                        }
                        else
                        {
                            replProductId = String.Format("{0}{1}", replProductId, ".P");
                        }
                    }
                }

                replacedProduct = ProductCatalog.Instance.MasterProductList.FirstOrDefault(p => p.ProductID == replProductId);
            }

            return replacedProduct;
        }

        /// <summary>
        /// Gets the name of the device replaced by this product. 
        /// If there is no device in the productDictionary.xml that has this product as a platform upgrade
        /// then an empty device name will be returned
        /// </summary>
        public StringVersion GetReplacedDeviceName()
        {
            StringVersion replDeviceName = StringVersion.Empty;
            Product replacedProduct = null;

            replacedProduct = this.GetReplacedProduct();

            if (replacedProduct != null)
            {
                replDeviceName = replacedProduct.GetDeviceName();
            }

            return replDeviceName;
        }

        /// <summary>
        /// Returns the catalog product for this product's upgrade, or null. A private label without
        /// any dot returns null rather than trying its full ID; otherwise its base ID is mapped and
        /// ".P" appended, as in GetReplacingProductId. Non-private labels use the full ProductID.
        /// </summary>
        public IProduct GetPlatformUpgrade()
        {
            String productId = this.ProductID;
            String upgradeProductId = String.Empty;

            if (this.IsPrivateLabel)
            {
                int lastIndexOf = productId.LastIndexOf('.');
                if (lastIndexOf != -1)
                {
                    productId = productId.Substring(0, lastIndexOf);
                    if (ProductCatalog.Instance.UpgradesList.ContainsKey(productId))
                    {
                        upgradeProductId = ProductCatalog.Instance.UpgradesList[productId];
                        upgradeProductId = String.Format("{0}{1}", upgradeProductId, ".P");

                        return Product.GetProductById(upgradeProductId);
                    }
                }
            }
            else
            {
                if (ProductCatalog.Instance.UpgradesList.ContainsKey(this.ProductID))
                {
                    return Product.GetProductById(ProductCatalog.Instance.UpgradesList[this.ProductID]);
                }
            }
            return null;
        }

        #endregion
        #region Private Members

        /// <summary>
        /// Exact, case-sensitive comparison with _RIE; an empty string gives false.
        /// </summary>
        private bool IsRIEDevice
        {
            get
            {
                return !string.IsNullOrEmpty(FormFactorType.OriginalString) && FormFactorType.OriginalString.Equals(_RIE);
            }
        }

        /// <summary>
        /// Fixed, case-sensitive list of AlgoPackage values; in this class only IsOpenDevice uses
        /// it, for "HighPowerOpen".
        /// </summary>
        private bool HasOpenAndClosedRIEConfigurations
        {
            get
            {
                if (AlgoPackage == "P14" || AlgoPackage == "P2" || AlgoPackage == "PP1" || AlgoPackage == "P22" || AlgoPackage == "P3")
                    return true;
                else
                    return false;
            }
        }

        #endregion
	

    /// <summary>
    /// Raises _IsDisposing first so each null check below, which goes through a lazy getter, cannot
    /// start a load for a collection that was never loaded. Each loaded collection is cleared and
    /// then dropped; Animations is only dropped. The flag is lowered again before base.Dispose, so
    /// any later read of these properties loads them anew.
    /// </summary>
    public void Dispose()
    {
        _IsDisposing = true;

        if (Conversions != null)
        {
            Conversions.Clear();
            Conversions = null;
        }

        if (SupportedAccessories != null)
        {
            SupportedAccessories.Clear();
            SupportedAccessories = null;
        }

        if (MarketingFeatures != null)
        {
            MarketingFeatures.Clear();
            MarketingFeatures = null;
        }

        Animations = null;

        if (ClosedFittingRangeValues != null)
        {
            ClosedFittingRangeValues.Clear();
            ClosedFittingRangeValues = null;
        }

        if (OpenFittingRangeValues != null)
        {
            OpenFittingRangeValues.Clear();
            OpenFittingRangeValues = null;
        }

        if (this.Specifications != null)
        {
            this.Specifications.Clear();
            this.Specifications = null;
        }

        _IsDisposing = false;

        base.Dispose();
    }
	}
}
