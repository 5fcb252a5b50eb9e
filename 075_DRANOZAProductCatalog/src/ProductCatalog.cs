/*
 * Serves product catalog queries by reading product families and products from the configuration
 * manager and mapping them with AutoMapper into market-facing Family, FamilyGroup, Product and
 * receiver objects. Family and family-group listings filter products through ShouldDisplayProduct.
 * That check combines a product's own visibility with whether it is active on either ear, saved in
 * a host session, or reported as a fitted display-on-connect-plus product. GetFamilies and
 * GetMarketFamilyGroups first await the background task named InitializeConfigMan and then do
 * their LINQ work on a thread-pool task. Receiver properties and specifications are written into
 * the caller's Product in place, using a physical-properties handler that is resolved from the
 * Unity container on first use and then kept.
 */
using AutoMapper;
using DRANOZA.Fitting.Computations;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Unity;
using Environment = DRANOZA.Markets.Products.Environment;
using Family = DRANOZA.Markets.Products.Family;
using FamilyGroup = DRANOZA.Markets.Products.FamilyGroup;
using Product = DRANOZA.Markets.Products.Product;
using JALLERIXFamily = CyveZo.Fuse3.DomainSupport.Family;
using JALLERIXProduct = CyveZo.Fuse3.DomainSupport.Product;
using JALLERIXFeatureValue = CyveZo.Fuse3.DomainSupport.FeatureValue;
using JALLERIXTubeFeatureValue = CyveZo.Fuse3.DomainSupport.TubeFeatureValue;
using JALLERIXVentFeatureValue = CyveZo.Fuse3.DomainSupport.VentFeatureValue;

namespace DRANOZA.ProductCatalog
{
    public class ProductCatalog : IProductCatalog
    {
        #region Private Member Variables

        private readonly IConfigMan _ConfigMan;
        private readonly IMapper _Mapper;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        /// <summary>
        /// Used here only to resolve the physical-properties handler on demand in
        /// GetPhysicalProperties.
        /// </summary>
        private readonly IUnityContainer _UnityContainer;
        /// <summary>
        /// Not set by the constructor and null until GetPhysicalProperties resolves it, so any code
        /// reading it must call that method first.
        /// </summary>
        private IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;
        #endregion Private Member Variables

        #region Constructors

        public ProductCatalog(IConfigMan configMan, IMapper mapper, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIHostHandler hostHandler, IUnityContainer unityContainer)
        {
            _ConfigMan = configMan;
            _Mapper = mapper;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _UnityContainer = unityContainer;
        }

        #endregion Constructors

        #region Interface IProductCatalog

        public Task<IEnumerable<Accessory>> GetAccessories(Product product)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<Counseling>> GetCounselingResources(Product product)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keeps families whose FamilyGroup string equals familyGroupId by object equality, so
        /// familyGroupId must be a string with the same value to match. Each family is mapped and
        /// given a FamilyGroup that carries only the group name.
        /// </summary>
        public async Task<IEnumerable<Family>> GetFamilies(string brand, string market, object familyGroupId, bool includeProducts = false)
        {
            // Awaits the background task registered under InitializeConfigMan before
            // ProductFamilies is read.
            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");

            var families = await Task.Run(() => _ConfigMan.ProductFamilies
                .Where(f => f.FamilyGroup.Equals(familyGroupId))
                .Select(jallerixFamily =>
                {
                    // Special handling when dealing with families
                    Family family = _Mapper.Map<Family>(jallerixFamily);
                    family.FamilyGroup = new FamilyGroup() { GroupName = jallerixFamily.FamilyGroup }; // Set partial family group
                    // Counts every product in the family, including ones ShouldDisplayProduct
                    // rejects. For example, 4 products with 1 hidden give ModelCount 4 but only 3
                    // entries in Products when includeProducts is true.
                    family.ModelCount = jallerixFamily.Products.Count;

                    if (includeProducts)
                    {
                        // Products are built only on request, and each one refers back to this
                        // same family instance.
                        family.Products = jallerixFamily.Products
                            .Where(p => ShouldDisplayProduct(p))
                            .Select(p => GetGNProduct(p, family)).ToList();
                    }
                    return family;
                }).ToList());

            return families;
        }

        /// <summary>
        /// Maps a config product and sets its Family to the given instance, so products built from
        /// one family share a single Family object.
        /// </summary>
        private Product GetGNProduct(JALLERIXProduct jallerixProduct, Family family)
        {
            Product product = _Mapper.Map<Product>(jallerixProduct);
            product.Family = family;

            return product;
        }

        /// <summary>
        /// Groups displayable families by their FamilyGroup string in a dictionary keyed by group
        /// name, accumulating family and model counts per group and optionally the mapped families
        /// themselves.
        /// </summary>
        public async Task<IEnumerable<FamilyGroup>> GetMarketFamilyGroups(string brand, string market, bool includeFamilies = false)
        {
            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");

            IEnumerable<FamilyGroup> families = await Task.Run(() => 
            {
                var familyGroups = new Dictionary<string, DRANOZA.Markets.Products.FamilyGroup>();
                // A family is kept only if it has at least one non-legacy product that
                // ShouldDisplayProduct accepts. CountProducts below still counts its legacy
                // products, so a family with 1 non-legacy and 2 legacy displayable products is
                // included with ModelCount 3.
                var jallerixFamilies = _ConfigMan.ProductFamilies.Where(f => f.Products.Any(p => !p.IsLegacy && ShouldDisplayProduct(p)));

                foreach (var jallerixFamily in jallerixFamilies)
                {
                    FamilyGroup familyGroup;

                    // Example: families A with 2 and B with 3 displayable products, both in group
                    // X, produce one group X with FamilyCount 2 and ModelCount 5.
                    if(familyGroups.ContainsKey(jallerixFamily.FamilyGroup)) 
                    {
                        familyGroup = familyGroups[jallerixFamily.FamilyGroup];
                        familyGroup.FamilyCount++;
                        familyGroup.ModelCount += CountProducts(jallerixFamily);
                    }
                    else
                    {
                        familyGroup = new DRANOZA.Markets.Products.FamilyGroup() { GroupName = jallerixFamily.FamilyGroup, Families = new List<Family>(), FamilyCount = 1, ModelCount = CountProducts(jallerixFamily) };
                        familyGroups.Add(jallerixFamily.FamilyGroup, familyGroup);
                    }
                    
                    if(includeFamilies)
                    {
                        var family = _Mapper.Map<Family>(jallerixFamily);
                        family.ModelCount = CountProducts(jallerixFamily);
                        // Families is always created as an empty list when the group is first
                        // added in the else branch.
                        familyGroup.Families?.Add(family);
                    }
                }
                return familyGroups.Select(g => g.Value);
            });

            return families;
        }

        /// <summary>
        /// Counts only products that ShouldDisplayProduct accepts, and returns 0 for a null family
        /// or a null Products list instead of throwing.
        /// </summary>
        private int CountProducts(JALLERIXFamily? family)
        {
            return family?.Products?.Count(ShouldDisplayProduct) ?? 0;
        }

        public Task<IEnumerable<Environment>> GetProductEnvironments(Product product, bool includeFeatures = false)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<string>> GetProductFirmwareImages(Product product)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the firmware lookup on the thread pool; the result is null when no product or image
        /// matches.
        /// </summary>
        public Task<DeviceFirmwareImage?> GetLatestDeviceFirmwareImage(string cdiName)
        {
            return Task.Run(() => GetCDIDeviceFirmwareImage(cdiName));
        }

        /// <summary>
        /// Matches families by comparing FamilyGroup with the string form of familyId, then
        /// flattens their products without the ShouldDisplayProduct filter. Each product gets its
        /// own freshly mapped Family, unlike GetFamilies.
        /// </summary>
        public Task<IEnumerable<Product>> GetProducts(string brand, string market, object familyId)
        {
            return Task.Run(() =>
            {
                var families = _ConfigMan.ProductFamilies.Where(f => f.FamilyGroup == $"{familyId}");
                // SelectMany is lazy, so the product and family mapping runs when the caller
                // enumerates the result, after the task has completed.
                return families?.SelectMany(family => family.Products.Select(p => GetGNProduct(p, _Mapper.Map<Family>(family))));
            });
        }

        public Task<IEnumerable<SpeechOffset>> GetSpeechOffsets(string algoPackage, bool isOutput = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Looks up the config product by id and customer code, using 0 when the product or its
        /// code is null. Nothing is changed when the lookup does not yield a config product.
        /// </summary>
        public Task PopulateReceiverProperties(Product product, DeviceConfiguration currentDeviceConfiguration, EarSide side)
        {
            return Task.Run(() =>
            {
                if (_ConfigMan.GetProduct(product?.ProductId, product?.CustomerCode ?? 0, false) is JALLERIXProduct jallerixProduct)
                {
                    PopulateReceiverProperties(product, jallerixProduct, currentDeviceConfiguration, side);
                }
            });
        }

        /// <summary>
        /// For the power level whose DeviceConfig equals currentDeviceConfiguration, makes the
        /// receiver with the same Power the current receiver. It then fills that receiver's ear
        /// piece, dome size and tube length options and current choices from the physical-property
        /// features for the given side.
        /// </summary>
        private void PopulateReceiverProperties(Product product, JALLERIXProduct jallerixProduct, DeviceConfiguration currentDeviceConfiguration, EarSide side)
        {
            if (jallerixProduct is not null)
            {
                var devicePLevels = jallerixProduct.DevicePowerLevels;
                // EarSide.None is replaced by EarSide.Both before any lookup; other sides pass
                // through unchanged.
                side = side == EarSide.None ? EarSide.Both : side;

                // Must run before _PhysicalProperties is used below, since the field starts null.
                GetPhysicalProperties();

                foreach (var deviceCalibration in devicePLevels)
                {
                    // First throws InvalidOperationException when no receiver has a Power equal to
                    // this calibration's DeviceConfig, so every power level needs a matching
                    // receiver.
                    var receiver = product is not null ? product.Receivers.First(x => x.Power == deviceCalibration.DeviceConfig ) : null;

                    if (deviceCalibration.DeviceConfig == currentDeviceConfiguration)
                    {
                        product.CurrentReceiver = receiver;
                        // Features are fetched only for the calibration matching the current
                        // configuration; vent, dome and tube are picked out by their FeatureID
                        // strings.
                        var list = _PhysicalProperties.GetPhysicalPropertyFeatures(side, jallerixProduct, deviceCalibration.DeviceConfig);

                        // Vent
                        var vent = list.FirstOrDefault(x => x.FeatureID == "VentConfiguration");
                        // Dome
                        var dome = list.FirstOrDefault(x => x.FeatureID == "JALLERIX.DomeSize");
                        // Tube
                        var tube = list.FirstOrDefault(x => x.FeatureID == "JALLERIX.TubeSize");

                        if (vent is not null)
                        {
                            receiver.EarPieces = vent.FeatureValues.Select(v => _Mapper.Map<EarPiece>(v)).ToList();

                            JALLERIXVentFeatureValue currentVentFeatureValue;

                            // The current vent comes from the live physical-properties handler
                            // first, and from the active product stored through the host handler
                            // if that is null.
                            currentVentFeatureValue = _PhysicalProperties.GetCurrentVentFeatureValue(side);

                            if (currentVentFeatureValue is null)
                            {
                                currentVentFeatureValue = _HostHandler.GetActiveProductFromDB(side)?.VentFeatureValue;
                            }

                            // When a current value exists but its FeatureValueId matches no ear
                            // piece PropertyId, the first ear piece is used. An empty list leaves
                            // EarPiece null.
                            receiver.EarPiece = currentVentFeatureValue is null
                                ? receiver.EarPieces.FirstOrDefault()
                                : receiver.EarPieces.FirstOrDefault(e => e.PropertyId == currentVentFeatureValue.FeatureValueId) ?? receiver.EarPieces.FirstOrDefault();
                        }

                        if (dome is not null)
                        {
                            receiver.EarpieceSizes = dome.FeatureValues.Select(v => _Mapper.Map<EarPieceSize>(v)).ToList();

                            JALLERIXFeatureValue currentDomeSizeFeatureValue;

                            // Same fallback order as the vent: live handler value, then the host's
                            // stored active product, then the first size.
                            currentDomeSizeFeatureValue = _PhysicalProperties.GetCurrentDomeSize(side);

                            if (currentDomeSizeFeatureValue is null)
                            {
                                currentDomeSizeFeatureValue = _HostHandler.GetActiveProductFromDB(side)?.DomeValue;
                            }

                            receiver.EarpieceSize = currentDomeSizeFeatureValue is null
                                ? receiver.EarpieceSizes.FirstOrDefault()
                                : receiver.EarpieceSizes.FirstOrDefault(e => e.PropertyId == currentDomeSizeFeatureValue.FeatureValueId) ?? receiver.EarpieceSizes.FirstOrDefault();
                        }

                        if (tube is not null)
                        {
                            receiver.TubeLengths = tube.FeatureValues.Select(v => _Mapper.Map<TubeLength>(v)).ToList();

                            JALLERIXTubeFeatureValue currentTubeSizeFeatureValue;

                            // Same fallback order as the vent and dome, applied to tube lengths.
                            currentTubeSizeFeatureValue = _PhysicalProperties.GetCurrentTubeSize(side);

                            if (currentTubeSizeFeatureValue is null)
                            {
                                currentTubeSizeFeatureValue = _HostHandler.GetActiveProductFromDB(side)?.TubeFeatureValue;
                            }

                            receiver.TubeLength = currentTubeSizeFeatureValue is null
                                ? receiver.TubeLengths.FirstOrDefault()
                                : receiver.TubeLengths.FirstOrDefault(e => e.PropertyId == currentTubeSizeFeatureValue.FeatureValueId) ?? receiver.TubeLengths.FirstOrDefault();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the config product's current device configuration from the current receiver's Power
        /// before the configuration manager populates its marketing features. It then removes
        /// features by the rules below and maps the rest. Any exception inside the task yields an
        /// empty sequence rather than a faulted task.
        /// </summary>
        public Task<IEnumerable<MarketingFeature>> GetMarketingFeatures(Product product)
        {
            return Task.Run(() =>
            {
                try
                {
                    var jallerixProduct = _ConfigMan.GetProduct(product?.ProductId, product?.CustomerCode ?? 0, false) as JALLERIXProduct;

                    if (jallerixProduct is not null)
                    {
                        if(product?.CurrentReceiver?.Power is not null)
                        {
                            jallerixProduct.CurrentDeviceConfig = product.CurrentReceiver.Power;
                        }
                    }

                    _ConfigMan.PopulateMarketingFeatures(jallerixProduct);

                    // TSGNaturalSounds is removed when the session handler reports the product as
                    // TSG restricted.
                    if(_SessionHandler.IsTsgRestricted(jallerixProduct))
                    {
                        jallerixProduct?.MarketingFeatures?.RemoveAll(f => f.FeatureID == "TSGNaturalSounds");
                    }

                    // When a MaRIE feature is present, FreqLow.Level is removed. The == true
                    // comparison treats a null feature list as false.
                    if(jallerixProduct?.MarketingFeatures?.Any(rf => rf.FeatureID == "MaRIE") == true)
                    {
                        jallerixProduct.MarketingFeatures.RemoveAll(rf => rf.FeatureID == "FreqLow.Level");
                    }
                    return jallerixProduct.MarketingFeatures.Select(f => _Mapper.Map<MarketingFeature>(f));
                }
                catch (Exception) 
                {
                    return Enumerable.Empty<MarketingFeature>();
                }
            });
        }

        public Dictionary<string, List<string>> GetMarketingFeatureGroups()
        {
            return MarketingFeatureGroups.FeatureGroups;
        }

        /// <summary>
        /// A product is shown when it is visible; or when its mode is DisplayOnConnect and it is
        /// active or host-saved; or when its mode is DisplayOnConnectPlus and it is active or the
        /// configuration manager reports it as fitted.
        /// </summary>
        private bool ShouldDisplayProduct(JALLERIXProduct product)
        {
            return product.IsVisible || IsFittedDisplayOnConnectProduct(product) || IsFittedDisplayOnConnectPlusProduct(product);
        }

        private bool IsFittedDisplayOnConnectProduct(JALLERIXProduct product)
        {
            return product is not null && product.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect && (IsAnActiveProduct(product) || IsAHostSavedProduct(product));
        }

        private bool IsFittedDisplayOnConnectPlusProduct(JALLERIXProduct product)
        {
            return product is not null && product.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnectPlus 
                && (IsAnActiveProduct(product) 
                || _ConfigMan.IsFittedDisplayOnConnectPlusProduct(product));
        }

        private bool IsAnActiveProduct(JALLERIXProduct product)
        {
            // Matches on ModelName against the left or right active product. Because && binds
            // tighter than ||, each side checks its own ProductStore for null before comparing.
            return _SessionHandler.LeftActiveProduct?.ProductStore is not null && product?.ModelName == _SessionHandler.LeftActiveProduct.ProductStore.ModelName
                || _SessionHandler.RightActiveProduct?.ProductStore is not null && product.ModelName == _SessionHandler.RightActiveProduct.ProductStore.ModelName;
        }

        private bool IsAHostSavedProduct(JALLERIXProduct product)
        {
            // Compares ModelName with the product of either host session. A missing session or
            // product gives null, which a non-null ModelName never equals.
            return product is not null && (product.ModelName == _HostHandler.LeftSessionInformation?.Product?.ModelName || product.ModelName == _HostHandler.RightSessionInformation?.Product?.ModelName);
        }

        /// <summary>
        /// Loads specifications into the config product, then gives each receiver the mapped
        /// specifications of the DeviceCalibration whose DeviceConfig equals its Power. Receivers
        /// with no matching calibration keep their existing Specifications.
        /// </summary>
        public Task PopulateSpecifications(Product product)
        {
            return Task.Run(() => 
            {
                var jallerixProduct = _ConfigMan.GetProduct(product?.ProductId, product?.CustomerCode ?? 0, false) as JALLERIXProduct;
                _ConfigMan.LoadSpecifications(jallerixProduct);

                foreach (var receiver in product.Receivers)
                {
                    var deviceCalibration = jallerixProduct.DevicePowerLevels.OfType<CyveZo.Fuse3.DomainSupport.DeviceCalibration>().FirstOrDefault(d => d.DeviceConfig == receiver.Power);

                    if (deviceCalibration is not null)
                    {
                        receiver.Specifications = deviceCalibration.Specifications.Select(s => _Mapper.Map<Specification>(s)).ToList();

                        if (receiver == product.CurrentReceiver)
                        {
                            product.CurrentReceiver.Specifications = receiver.Specifications;
                        }
                    }
                }
            });
        }

        public Product GetProduct(object productId, int customCode = 0)
        {
            // Looks up the config product by the string form of productId and customCode, then
            // maps it. The null check below covers a lookup that maps to null.
            var jallerixProduct = _ConfigMan.GetProduct($"{productId}", customCode, false) as JALLERIXProduct;
            var product = _Mapper.Map<Product>(jallerixProduct);

            if (product != null)
            {
                // Attaches the first family containing a product with the same ProductId and
                // CustomerCode; without such a family, Family is left as the mapper set it.
                var jallerixFamily = _ConfigMan.ProductFamilies.FirstOrDefault(f => f.Products.Any(p => p.ProductID == product.ProductId && p.CustomerCode == customCode));

                if (jallerixFamily is not null)
                {
                    product.Family = _Mapper.Map<Family>(jallerixFamily);
                }
            }

            return product;
        }

        public Product GetFlexProduct(object productId, int customCode = 0)
        {
            // Only the first flex device returned for the id and customCode is used, and the
            // result is null when there are none.
            var flex = _ConfigMan.GetFlexDevicesForProductId($"{productId}", customCode).FirstOrDefault();

            return flex is null ? null : _Mapper.Map<Product>(flex);
        }

        #endregion Interface IProductCatalog

        #region Private Members

        /// <summary>
        /// Resolves the handler from Unity once and stores it in the field, so later calls reuse
        /// the same instance.
        /// </summary>
        private void GetPhysicalProperties()
        {
            if (_PhysicalProperties is null)
            {
                _PhysicalProperties = _UnityContainer.Resolve<IFittingAPIPhysicalPropertiesHandler>();
            }
        }

        #region Mapper support methods

        private Markets.Products.EarPiece MapEarPiece(JALLERIXFeatureValue v)
        {
            return _Mapper.Map<Markets.Products.EarPiece>(v);
        }

        private Markets.Products.EarPieceSize MapEarPieceSize(JALLERIXFeatureValue v)
        {
            return _Mapper.Map<EarPieceSize>(v);
        }

        private Markets.Products.TubeLength MapTubeLength(JALLERIXFeatureValue v)
        {
            return _Mapper.Map<TubeLength>(v);
        }

        #endregion Mapper support methods

        /// <summary>
        /// Parses cdiName into a StringVersion and finds the first master-list product that has a
        /// CDI driver with the same Name, comparing names only. It maps that product and returns
        /// its firmware image with the highest FullVersion, or null when no product matches or it
        /// has no images.
        /// </summary>
        private DeviceFirmwareImage GetCDIDeviceFirmwareImage(string cdiName)
        {
            var cdiVersion = new StringVersion(cdiName);

            var product = _ConfigMan.MasterProductList.Where(product => product.CDIDrivers.Any(driver => driver.Name == cdiVersion.Name)).Select(product => _Mapper.Map<Product>(product)).FirstOrDefault();

            var firmwareImage = product?.FirmwareImages.OrderByDescending(fi => new StringVersion(fi.Firmware).FullVersion).FirstOrDefault();

            return firmwareImage;
        }

        #endregion Private Members
    }
}
