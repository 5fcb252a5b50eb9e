/*
 * Holds the physical-property settings for one ear side, either for the session's active product
 * or for a given product. The constructor validates its inputs and loads string tables. It then
 * calls SetupProduct, which sets _ActiveProduct, Product and _bAPChanging. RetrieveFeatures reads
 * those fields to choose a feature source, and PopulateFeaturesList then narrows the TubeSize
 * values to this side. FeatureChanged runs once for VentConfiguration during construction and
 * afterwards through FeatureChangedCommand. It updates the dome picture and vent visibility, and
 * when no active product is set it copies each changed feature into the session's per-side cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using System.Linq.Expressions;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.UI.Popups.Models.PhysicalProperties
{
    public class SinglePhysicalProperties : BaseNotifyViewModel
    {
        #region Members

        /// <summary>
        /// Side markers are matched by substring (Contains) against feature value IDs; the A/B pair
        /// is only checked for replaced products whose AlgoPackage is "P14".
        /// </summary>
        private const string RIGHT_SUFFIX = "R";
        private const string LEFT_SUFFIX = "L";
        private const string RIGHT_SUFFIX_P1 = "A";
        private const string LEFT_SUFFIX_P1 = "B";
        /// <summary>
        /// Values whose ID contains this key are kept for either side.
        /// </summary>
        private const string NONE_KEY = ".None";
        /// <summary>
        /// UICategory value that selects which of the active product's features are shown here.
        /// </summary>
        private const string PHYSICAL_PROPERTY_FEATURE = "PhysicalPropertyFeature";

        private string _DomePicturePath;
        private readonly ISession _Session;
        private readonly EarSide _Side;
        private ActiveProduct _ActiveProduct;
        private Product _Product;
        private DelegateCommand<Feature> _FeatureChangedCommand;
        private ObservableCollection<Feature> _FeatureCollection;
        /// <summary>
        /// Set in SetupProduct when a product was passed in explicitly while the session still has
        /// an active product for this side; read through IsAPChanging.
        /// </summary>
        private bool _bAPChanging = false;

        #endregion

        #region Properties

        public Product Product
        {
            get { return _Product; }
            set { this.ChangeAndNotifyPropertyChanged(ref _Product, value, () => this.Product); }
        }

        /// <summary>
        /// Gets or sets the feature changed command.
        /// </summary>
        /// <value>The feature changed command.</value>
        public DelegateCommand<Feature> FeatureChangedCommand
        {
            get { return _FeatureChangedCommand; }
            set { this.ChangeAndNotifyPropertyChanged(ref _FeatureChangedCommand, value, () => this.FeatureChangedCommand); }
        }

        /// <summary>
        /// Gets or sets the feature collection.
        /// </summary>
        /// <value>The feature collection.</value>
        public ObservableCollection<Feature> FeatureCollection
        {
            get { return _FeatureCollection; }
            set { this.ChangeAndNotifyPropertyChanged(ref _FeatureCollection, value, () => this.FeatureCollection); }
        }

        /// <summary>
        /// Has no backing field and is computed on every get, so it depends on the DomePicturePath
        /// setter raising the change notification for it.
        /// </summary>
        public string PicturePath
        {
            get
            {
                return SelectCorrectPicture();
            }
        }

        public string DomePicturePath
        {
            get { return _DomePicturePath; }
            // Raises the notification for PicturePath rather than DomePicturePath, so bindings on
            // the computed PicturePath refresh whenever the dome picture changes.
            set { this.ChangeAndNotifyPropertyChanged(ref _DomePicturePath, value, () => this.PicturePath, true); }
        }
        public string ProductPicturePath
        {
            // Null when Product is null.
            get { return Product?.MainPicturePath; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the main constructor with a null session, so calling it raises
        /// ArgumentNullException.
        /// </summary>
        public SinglePhysicalProperties() : this(null, null, default(EarSide), null) { }

        public SinglePhysicalProperties(ISession session, IStringServiceManager stringService, EarSide side, Product product)
            : base(stringService)
        {
            if (session == null) { throw new ArgumentNullException("session"); }
            // Only a single ear is accepted, because the later side filters compare against
            // LEFT_EAR and RIGHT_EAR.
            if (side.Equals(EarSide.BOTH_EARS) || side.Equals(EarSide.NO_EARS))
            {
                throw new Exception("Ear side cannot be BOTH_EARS or NO_EARS");
            }

            // Design mode loads the design-time fallback strings; otherwise the runtime resource
            // IDs are loaded.
            if (this.IsInDesignMode)
            {
                this.AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                this.AddStrings(typeof(RunTimeStringIDs));
            }

            this._Session = session;
            this._Side = side;

            // Must run before RetrieveFeatures, which reads the _ActiveProduct, Product and
            // _bAPChanging values set here.
            SetupProduct(product, side);

            var features = RetrieveFeatures();
            // An empty result becomes null rather than an empty collection, and the later steps
            // test for null.
            this.FeatureCollection = features != null && features.Count > 0 ? new ObservableCollection<Feature>(features) : null;

            this.FeatureChangedCommand = new DelegateCommand<Feature>(c => FeatureChanged(c));


            if (this.FeatureCollection != null)
            {
                // Applies the current vent configuration once at start. If no feature has that ID,
                // FirstOrDefault yields null and FeatureChanged does nothing.
                FeatureChanged(FeatureCollection.FirstOrDefault(f => f.ID == "VentConfiguration"));
            }

            // Runs after FeatureCollection is set, so it can fall back to the collection when
            // there is no active product.
            ResolveDomePicturePath();
        }
        #endregion

        /// <summary>
        /// Gets the key of the product instance presented view.
        /// </summary>
        /// <value>
        /// The localized 'string' value used as the Product name.
        /// </value>
        public string ProductName
        {
            get
            {
                // Resolution order: the active product's name first. If there is none and either
                // no product change is pending or the session has no connected products, the
                // session's active product name is used. When that product's ProductID differs
                // from Product's, Product's name is used instead. For example, with session ID X
                // and Product ID Y, available is true and Product.ProductName is returned.
                // Otherwise the result is Product's name, or null.
                string res = string.Empty;
                if (_ActiveProduct != null)
                {
                    res = _ActiveProduct.ProductStore.ProductName;
                }
                else
                {
                    if (!IsAPChanging || !_Session.HasConnectedProducts())
                    {

                        if (_Session.GetActiveProduct(_Side).IsNotNull())
                        {
                            var _connectedProduct = _Session.GetActiveProduct(_Side);

                            if (_connectedProduct != null)
                            {
                                var available = false;
                                if (_connectedProduct != null && _connectedProduct.ProductStore != null && Product != null)
                                {
                                    available = _connectedProduct.ProductStore.ProductID != Product.ProductID;
                                }

                                if (!available)
                                {
                                    res = _connectedProduct.ProductStore.ProductName;
                                }
                                else
                                {
                                    res = Product.ProductName;
                                }
                            }
                        }
                        else
                        {
                            res = (Product != null) ? Product.ProductName : null;
                        }
                    }
                    else
                    {
                        res = (Product != null) ? Product.ProductName : null;
                    }   
                }
                return res;
            }
            // Assignments are ignored; the value is always computed by the getter.
            private set { }
        }

        #region Methods

        /// <summary>
        /// Retrieves the features.
        /// </summary>
        /// <returns></returns>
        private List<Feature> RetrieveFeatures()
        {
            IEnumerable<Feature> features = null;
            // Null when there is no session or no active product for this side.
            var _connectedProduct = (_Session == null) ? null : _Session.GetActiveProduct(_Side);
            // Handle fitting set configuration without instrument
            if ((!IsAPChanging && _ActiveProduct == null && _Session != null) || (!_Session.HasConnectedProducts() && _connectedProduct.IsNotNull()))
            {                
                // Adopts the session product as _ActiveProduct only when the session has no
                // connected products and its ProductID matches Product's (or either ID is
                // unavailable).
                var available = false;
                if (_connectedProduct != null && _connectedProduct.ProductStore != null && Product != null)
                {
                    available = _connectedProduct.ProductStore.ProductID != Product.ProductID;
                }
          
                if (!available && !_Session.HasConnectedProducts() && _connectedProduct.IsNotNull())
                {
                    _ActiveProduct = _connectedProduct;
                }
            }

            // Handle active product here.
            if (_ActiveProduct == null && _connectedProduct != null && _connectedProduct.IsConnected)
            {
                // A session product that reports IsConnected is adopted even if the branch above
                // declined it.
                _ActiveProduct = _connectedProduct;
            }

            if (_ActiveProduct != null && _Session != null)
            {
                // Features are read from the session's product, not from _ActiveProduct, and only
                // those with the physical-property UICategory are kept.
                features = _connectedProduct?.HIFeatures.Values.Where(f => f.UICategory.Equals(PHYSICAL_PROPERTY_FEATURE));
            }
            else
            {
                // Without an active product the list comes from configuration for Product. The
                // `as` cast yields null for an incompatible type, and the method then returns
                // null.
                features = ConfigMan.Instance.LoadPhysicalPropertiesList(Product)
                    as IEnumerable<Feature>;
            }

            if (features != null)
            {
                return PopulateFeaturesList(features).ToList();
            }

            return null;
        }

        /// <summary>
        /// Gets the feature value dictionary.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        private Dictionary<string, IFeatureValue> GetFeatureValueDictionary(Product product ,Feature feature)
        {
            // Keeps the "None" values plus the values marked for this side. For example, on the
            // right ear, IDs "X.None", "X.L1" and "X.R1" leave "X.None" and "X.R1". Dictionary.Add
            // throws if two kept values share a FeatureValueId.
            var dict = new Dictionary<string, IFeatureValue>();

            foreach (FeatureValue fValue in feature.Values.Values)
            {
                // For a replaced P14 product the A/B markers count as right/left in addition to
                // R/L.
                if (product != null && product.IsReplaced && product.AlgoPackage == "P14")
                {
                    if (fValue.FeatureValueId.Contains(NONE_KEY)
                           || (this._Side.Equals(EarSide.LEFT_EAR)
                               && ((fValue.FeatureValueId.Contains(LEFT_SUFFIX) || (fValue.FeatureValueId.Contains(LEFT_SUFFIX_P1)))))
                           || (this._Side.Equals(EarSide.RIGHT_EAR)
                               && ((fValue.FeatureValueId.Contains(RIGHT_SUFFIX) || (fValue.FeatureValueId.Contains(RIGHT_SUFFIX_P1))))))
                    {
                        dict.Add(fValue.FeatureValueId, fValue);
                    }
                }
                else
                {
                    if (fValue.FeatureValueId.Contains(NONE_KEY)
                    || (this._Side.Equals(EarSide.LEFT_EAR) && fValue.FeatureValueId.Contains(LEFT_SUFFIX))
                    || (this._Side.Equals(EarSide.RIGHT_EAR) && fValue.FeatureValueId.Contains(RIGHT_SUFFIX)))
                    {
                        dict.Add(fValue.FeatureValueId, fValue);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Gets the number of side-specific feature values.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        private int GetFVTotal(Product product,Feature feature)
        {
            // A null feature counts as zero. Zero means the feature has no side-marked values, so
            // PopulateFeaturesList leaves it unchanged.
            int retVal = 0;
            if (feature != null)
            {
                if (product != null && product.IsReplaced && product.AlgoPackage == "P14")
                {
                    retVal = feature.Values.Values.Where(fv =>
                                        (fv.FeatureValueId.Contains(LEFT_SUFFIX)
                                        || fv.FeatureValueId.Contains(RIGHT_SUFFIX) 
                                        || fv.FeatureValueId.Contains(RIGHT_SUFFIX_P1)
                                        || fv.FeatureValueId.Contains(LEFT_SUFFIX_P1))).Count();
                }
                else
                {
                    retVal = feature.Values.Values.Where(fv =>
                                        (fv.FeatureValueId.Contains(LEFT_SUFFIX)
                                        || fv.FeatureValueId.Contains(RIGHT_SUFFIX))).Count();
                }
            }
            return retVal;
        }

        private void FeatureChanged(Feature feature)
        {
            // A null feature, such as a missing VentConfiguration at startup, is ignored.
            if (feature != null)
            {
                FeatureValue fv = null;

                fv = (FeatureValue) feature.Value;
                if(feature.ID == "VentConfiguration")
                {
                    // Setting DomePicturePath also refreshes PicturePath through its setter.
                    DomePicturePath = fv.PicturePath;
                    // When connected to products, call the set Visibility that operates on the Active Product
                    if (_ActiveProduct != null)
                    {
                        // With an active product, visibility is applied to that product's
                        // features.
                        VentFeatureVisibility.SetVisibility(_ActiveProduct);
                    }
                    else
                    {
                        // If notconnected to a product, then just use the ones in the featureset. 

                        var featuresToCheck = FeatureCollection.ToDictionary(v => v.ID, v => v);
                        // ToDictionary throws if two features in the collection share an ID.
                        VentFeatureVisibility.SetVisibilityFromFeatureSet(featuresToCheck);
                        // The collection is replaced with a new instance, which raises a change
                        // notification so the view rebinds to the updated features.
                        FeatureCollection = new ObservableCollection<Feature>(featuresToCheck.Values.ToList());
                    }
                }

                // Changes are cached in the session only when working without an active product.
                if (_ActiveProduct == null)
                {
                    CacheFeatureChangesInSession(feature);
                }
            }
        }

        private void CacheFeatureChangesInSession(Feature feature)
        {
            // Features whose Value does not implement IFeatureValue are not cached.
            if (feature != null && feature.Value is IFeatureValue)
            {
                // The per-side cache is set up by ClearAndInitializePhysicalPropertiesCache in
                // SetupProduct; a null entry skips caching.
                var physFeature = _Session.CachedPhysicalPropertiesFeatures[_Side];
                if (physFeature != null)
                {
                    // Contains decides between adding and replacing, but the replacement position
                    // is found by matching ID.
                    if (!physFeature.Contains(feature))
                    {
                        physFeature.Add(feature);
                    }
                    else
                    {                        
                        int foundIndex = physFeature.FindIndex(x => x.ID == feature.ID);
                        physFeature[foundIndex] = feature;
                    }
                }
            }
        }

        private void ResolveDomePicturePath()
        {
            // Resolve the "DomePicturePath" property.
            var featureVC = _ActiveProduct != null
                ? _ActiveProduct.HIFeatures.Values
                .SingleOrDefault(x => x.ID == "VentConfiguration")
                : _FeatureCollection != null
                    ? _FeatureCollection.SingleOrDefault(x => x.ID == "VentConfiguration")
                    : null;

            // featureVC comes from the active product's features, else from FeatureCollection,
            // else null. SingleOrDefault throws if more than one feature has the VentConfiguration
            // ID.
            if (featureVC != null)
            {
                // A value that is not a FeatureValue leaves DomePicturePath unchanged.
                IFeatureValue fv = featureVC.Value as FeatureValue;
                if (fv != null)
                    this.DomePicturePath = fv.PicturePath;
            }
        }

        #endregion

        #region IDisposable Member

        /// <summary>
        /// Setups the product.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="side">The side.</param>
        private void SetupProduct(Product product, EarSide side)
        {                      
            // With no product passed in and an active product in the session, the session product
            // drives everything and its physical-property features are prepared. Otherwise the
            // side's cache is reset and the given product is used, and _bAPChanging records that
            // the session still holds a different active product.
            if (product == null && _Session.GetActiveProduct(side) != null)
            {
                _ActiveProduct = _Session.GetActiveProduct(side);
                Product = _ActiveProduct.ProductStore;
                if (_ActiveProduct != null) { _ActiveProduct.SetPhysicalPropertyFeatures(); } 
                         
            }
            else
            {
                // Resets the cache so CacheFeatureChangesInSession starts from a fresh list for
                // this side.
                _Session.ClearAndInitializePhysicalPropertiesCache(side);
                _ActiveProduct = null;
                Product = product;
                _bAPChanging = _Session.GetActiveProduct(side) != null;
            }
        }


        private bool IsAPChanging { get { return _bAPChanging; } }

        /// <summary>
        /// Populates the features list.
        /// </summary>
        private List<Feature> PopulateFeaturesList(IEnumerable<Feature> sourceFeatures)
        {
            // Every source feature is added to the result; only the TubeSize and DomeSize features
            // are altered, and they are altered in place.
            var filteredFeatures = new List<Feature>();
            foreach (var feature in sourceFeatures)
            {
                if (feature.ID == "JALLERIX.TubeSize")
                {
                    // The clone is used only for counting and building the dictionary; the
                    // assignments below write to the source feature itself.
                    var featureClone = new Feature(feature);

                    #region Check for TubeSize / Wax Protection dependency

                    // Check for TubeSize / Wax Protection dependency.
                    if (GetFVTotal(Product,featureClone) > 0)
                    {
                        var dict = GetFeatureValueDictionary(Product,featureClone);

                        // The dictionary is never null here, so only the count matters.
                        if (dict != null && dict.Count > 0)
                        {
                            var currentSelectedFV = feature.Value as FeatureValue;
                            var defaultFV = feature.DefaultFeatureValue as FeatureValue;

                            // Reassign the Dictionary with new (flatten) collection.
                            feature.Values = dict;

                            // Clear the Value
                            feature.Value = null;

                            // Re-assigned the Value (so that the control's SelectedItem is correctly mapped)
                            if (currentSelectedFV != null && !string.IsNullOrWhiteSpace(currentSelectedFV.FeatureValueId)
                                && feature.Values.ContainsKey(currentSelectedFV.FeatureValueId))
                            {
                                // Example: a right-ear selection "T.R2" survives filtering and is
                                // reselected. A selection "T.L2" falls back to the default value
                                // if present; otherwise Value stays null.
                                feature.Value = feature.Values[currentSelectedFV.FeatureValueId];
                            }
                            else if (defaultFV != null && feature.Values.ContainsKey(defaultFV.FeatureValueId)) //  it should not be, but just in case.
                            {
                                feature.Value = feature.Values[defaultFV.FeatureValueId];
                            }
                        }
                    }

                    #endregion
                }
                else if (feature.ID == "JALLERIX.DomeSize" && feature.Value == null)
                {
                    // Works around config issue for SW 1.2 and previous configurations that lacked the JALLERIX.DomeSize hence the InstrumentSetting in the ME market requires the reported 
                    // default value set.
                    feature.Value = feature.DefaultFeatureValue;
                }

                // Features with other IDs are passed through unchanged.
                filteredFeatures.Add(feature);
            }
            return filteredFeatures;
        }

        private string SelectCorrectPicture()
        {
            // Custom products, or an empty dome path, fall back to the product's main picture,
            // which may itself be null.
            var tempPath = string.Empty;
            if (Product != null && !Product.IsCustom && !string.IsNullOrEmpty(DomePicturePath))
                tempPath = DomePicturePath;
            else
                tempPath = ProductPicturePath;

            return tempPath;
        }

        public void Dispose()
        {
            // Only the runtime string table is removed here.
            this.RemoveStrings(typeof(RunTimeStringIDs));
            this.FeatureChangedCommand = null;
            if (this.FeatureCollection != null)
            {
                // Clears the contents of the collection; the collection instance itself stays
                // assigned.
                this.FeatureCollection.Clear();
            }
            base.Dispose();
        }

        #endregion
        /// <summary>
        /// Localized string IDs for design time, used in resources. This will not be visible in final code or used during runtime
        /// </summary>
        /// <remarks>
        /// This are kept internal since they are only used in the scope of this <see cref="SinglePhysicalProperties"/>.
        /// </remarks>
        #region Design time string ids    
        internal static class DesignTimeStringIDs
		{
            /// <summary>
            /// Design-time entries pair a key with display text shown when no resources are loaded.
            /// </summary>
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1, "Right Instrument"));

		}
		#endregion
        /// <summary>
        /// Localized string IDs for run time, used in resources.
        /// </summary>
        /// <remarks>
        /// This are kept internal since they are only used in the scope of this <see cref="SinglePhysicalProperties"/>.
        /// </remarks>
        #region Run time string ids
        internal static class RunTimeStringIDs
		{
			/// <summary>
			/// Resource IDs registered in the constructor at runtime and removed again in Dispose.
			/// </summary>
			public const string LeftInstrument = "3761";
			public const string RightInstrument = "3760";
		}
		#endregion
    }
}
