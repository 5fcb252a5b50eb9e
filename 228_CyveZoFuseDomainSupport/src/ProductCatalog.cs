/*
 * Keeps a single, lazily created product catalog that holds the master product list, product
 * families and an upgrade map, all filled by ConfigMan. LoadProductCatalog does the full load
 * once. Before that, GetProductByID works on demand: it searches the master list and asks
 * ConfigMan to load just the family named inside the product ID. After loading, lookups search the
 * families only. Lookups first swap in a replacing product ID and flag the product found as
 * upgraded. Visibility changes go out through a static delegate field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.DomainSupport
{
    public class ProductCatalog
    {
        #region Fields
        /// <summary>
        /// The only instance, created on first use of Instance under _Lock.
        /// </summary>
        private static ProductCatalog instance;
        private static object _Lock = new object();
        private List<Product> _masterProductList = new List<Product>();
        private List<ProductFamily> _productFamilies = new List<ProductFamily>();
        /// <summary>
        /// Once true, GetProductByID searches ProductFamilies instead of the master list with
        /// on-demand family loading.
        /// </summary>
        private bool _IsLoaded;
        /// <summary>
        /// A public static delegate field rather than an event, so any code can assign or invoke it
        /// directly; NotifyProductVisibilityChanged is the usual way to raise it.
        /// </summary>
        public static ProductVisibilityChangedEventHandler ProductVisibilityChanged;
        private Dictionary<string, string> _UpgradesList = new Dictionary<string, string>();
        #endregion

        #region Constructor
        private ProductCatalog()
        {
            _IsLoaded = false;
        }
        #endregion
        #region Public Methods
        public void LoadMarketProductData()
        {
            ConfigMan.Instance.LoadMarketProductData(this);
        }

        public void LoadProductCatalog()
        {
            try
            {
                if (!_IsLoaded)
                {
                    ConfigMan.Instance.LoadProductCatalog(this);
                    #region Check If any Product is Loaded or not
                    // instance is the same object as this here, because the private constructor is
                    // reached only through Instance.
                    if (instance.MasterProductList.Count == 0 || instance.ProductFamilies.Count == 0)
                    {
                        throw new Exception("No product data loaded");
                    }
                    #endregion
                }
            }
            finally
            {
                // Runs even when loading throws, so a failed or empty load still marks the catalog
                // loaded; later calls skip the load and lookups switch to the family search.
                _IsLoaded = true;
            }
        }
        #endregion
        #region Public Classes
        #region IsLoaded
        public bool IsLoaded { get { return _IsLoaded; } }
        #endregion
        #region Instance
        /// <summary>
        /// Gets the current instance of ProductCatalog.
        /// </summary>
        /// <returns>Current instance of ProductCatalog.</returns>
        public static ProductCatalog Instance
        {
            get
            {
                // The lock keeps two threads from each creating an instance; the return sits
                // outside the lock because the reference no longer changes once set.
                lock (_Lock)
                {
                    if (instance == null)
                        instance = new ProductCatalog();
                }
                return instance;
            }
        }
        #endregion
        #region MasterProductList
        public List<Product> MasterProductList { get { return _masterProductList; } }
        #endregion

        #region ProductFamilies
        public List<ProductFamily> ProductFamilies { get { return _productFamilies; } }
        #endregion
        #region this
        public ProductFamily this[string name]
        {
            get
            {
                // Returns the first family whose Name matches exactly, or null when none does.
                return _productFamilies.Find(pf => (pf.Name == name));
            }
        }
        #endregion
        #region UpgradesHashtable

        public Dictionary<string, string> UpgradesList
        {
            get
            {
                return _UpgradesList;
            }
        }

        #endregion
        #endregion
        #region Events
        public static void NotifyProductVisibilityChanged(List<Product> products)
        {
            // Copying the delegate first means the null check and the call use the same handler,
            // even if another thread clears the field in between.
            var handler = ProductVisibilityChanged;

            if (handler != null)
                handler(new ProductVisibilityChangedEventArgs(products));
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Loads just one family's products, taking the family ID from the product ID. The ID needs
        /// at least three dot-separated parts, and the second part is the family; for "a.b.c" the
        /// family ID is "b". IDs with fewer parts load nothing.
        /// </summary>
        private void LoadProductintoCatalog(string productId)
        {
            if (!string.IsNullOrEmpty(productId))
            {
                string familyId = string.Empty;
                if (!string.IsNullOrEmpty(productId))
                {
                    string[] splitIds = productId.Split('.');
                    if (splitIds != null && splitIds.Count()>2)
                    {
                        familyId = splitIds[1];
                        ConfigMan.Instance.LoadProductCatalog(this, familyId);
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        
        public Product GetProductByID(string productId)
        {
            Product selectedProduct = null;
            // If the product has a replacement, the search uses the replacing ID, and the product
            // found is marked IsUpgraded.
            string replacingProductId = Product.GetReplacingProductId(productId);
            
            bool productIdWillBeReplaced = false;
            if (!string.IsNullOrEmpty(replacingProductId) && !productId.Equals(replacingProductId))
            {
                productId = replacingProductId;
                productIdWillBeReplaced = true;
            }

            if (_IsLoaded)
            {
                if (ProductFamilies.Any(pf => pf.Products.Any(p => p.ProductID == productId)))
                {
                    foreach (ProductFamily pf in ProductFamilies)
                    {
                        // The break leaves only this inner loop, so the outer loop goes on; if
                        // several families hold the same ID, the match in the last such family is
                        // returned.
                        foreach (Product p in pf.Products)
                        {
                            if (p.ProductID == productId)
                            {
                                selectedProduct = p;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Not yet fully loaded: try the products already in the master list, and if the ID
                // is missing, load its family and search again. Returns null when still not found.
                selectedProduct = MasterProductList.FirstOrDefault(p => p.ProductID == productId);
                if (selectedProduct == null)
                {
                    LoadProductintoCatalog(productId);
                    selectedProduct = MasterProductList.FirstOrDefault(p => p.ProductID == productId);
                }
            }

            if (productIdWillBeReplaced && selectedProduct != null && !selectedProduct.IsUpgraded)
                selectedProduct.IsUpgraded = true;

            return selectedProduct;
        }
        #endregion
    }
}
