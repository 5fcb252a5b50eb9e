/*
 * Holds one ear's classifier items for a program feature and writes their values to the fitting
 * framework as a single int array, followed by a device synchronization through the session
 * handler. The constructor resolves the feature, and Initialize copies the feature's int[] into
 * the items in collection order. SetToDefaultValue and SetToZeroes overwrite each non-null item's
 * Value before sending the array built by CreateClassifierValueForFramework. IsAvailable gates
 * every framework write: while it is false, the set methods return without doing anything.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.EVFT.Models
{
    public class EVFTClassifiers : ObservableCollection<EVFTClassifier>
    {
        #region Private fields
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly ICyveZoLogger _Logger;
        #endregion

        #region Properties

        private bool _IsAvailable;
        public bool IsAvailable
        {
            get => _IsAvailable;
            set
            {
                if (_IsAvailable != value)
                {
                    _IsAvailable = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAvailable)));
                }
            }
        }


        private bool _HasProduct;
        public bool HasProduct
        {
            get => _HasProduct;
            set
            {
                if (_HasProduct != value)
                {
                    _HasProduct = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasProduct)));
                }
            }
        }


        private EarSide _Side;
        public EarSide Side
        {
            get => _Side;
            set
            {
                if (_Side != value)
                {
                    _Side = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Side)));
                }
            }
        }
        public Feature ClassifierFeature { get; private set; }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }

        #endregion

        public EVFTClassifiers(
            Feature classifierFeature,
            EarSide side,
            IFittingAPIFeaturesHandler featuresHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ICyveZoLogger logger,
            bool isDummy = false)
        {
            _FeaturesHandler = featuresHandler;
            _SessionHandler = sessionHandler;
            _Logger = logger;
            Side = side;

            if (!isDummy)
            {
                // Unless dummy, the feature comes from the handler for this side, and the
                // classifierFeature argument is ignored here; with a null handler
                // ClassifierFeature stays null.
                ClassifierFeature = _FeaturesHandler?.GetProgramClassifiersFromSide(side, "EVFT.Volume.GainDepths", -1);
            }
            else
            {
                ClassifierFeature = classifierFeature;
            }

            // Derived from the classifierFeature argument rather than from ClassifierFeature
            // assigned above; a null argument gives false.
            IsEnabled = classifierFeature != null && classifierFeature.Enabled;
        }

        public async Task SetToDefaultValue()
        {
            if (IsAvailable)
            {
                // First of all, settings the default values in the framework (all classifiers together).
                foreach (var item in this)
                {
                    if (item != null)
                    {
                        // Assigning Value raises the item's property change, and an available,
                        // initialized item then calls its own change delegate as well as being
                        // included in the bulk write below.
                        item.Value = item.DefaultValue;
                    }
                }
                // Runs after the loop so the array carries the new defaults; the device is
                // synchronized only once the framework holds them.
                await _FeaturesHandler.SetCurrentProgramClassifierFeatureOnSide(Side, ClassifierFeature.FeatureID, CreateClassifierValueForFramework());
                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        /// <summary>
        /// Resends the current values of all items as one array; the arguments do not select a
        /// single item.
        /// </summary>
        public async Task SetFrameworkValue(string id, int value)
        {
            if (IsAvailable)
            {
                await _FeaturesHandler.SetCurrentProgramClassifierFeatureOnSide(Side, ClassifierFeature.FeatureID, CreateClassifierValueForFramework());
                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        public async Task SetToZeroes()
        {
            if (IsAvailable)
            {
                // First of all, setting zero values in the framework (all classifiers together).
                foreach (var item in this)
                {
                    if (item != null)
                    {
                        item.Value = 0;
                    }

                }
                // Uses the same literal feature identifier the constructor queries, not
                // ClassifierFeature.FeatureID.
                await _FeaturesHandler.SetCurrentProgramClassifierFeatureOnSide(Side, "EVFT.Volume.GainDepths", CreateClassifierValueForFramework());
                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        /// <summary>
        /// Null items are skipped, so an empty collection or one holding only nulls counts as all
        /// zero.
        /// </summary>
        public bool IsAllValuesZero()
        {
            foreach (var item in this)
            {
                if (item != null)
                {
                    if (item.Value != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal void Initialize()
        {
            // Requires ClassifierFeature to be non-null; if its value is not an int[], items stay
            // uninitialized and their later Value changes are not sent by the items themselves.
            if (ClassifierFeature.FeatureValue is int[])
            {
                // The counter advances only for non-null items, so items [A, null, B] with data
                // [5, 7] give A=5 and B=7; data shorter than the non-null item count throws.
                int counter = 0;
                var data = ClassifierFeature.FeatureValue as int[];
                foreach (var item in this)
                {
                    if (item != null)
                    {
                        // Value is set before IsInitialized, so this assignment does not trigger
                        // the item's delegate, which checks IsInitialized before sending.
                        item.Value = data[counter++];
                        item.IsInitialized = true;
                    }
                }
            }
        }

        private int[] CreateClassifierValueForFramework()
        {
            // Order follows the collection index, so values 3, 0 and 5 give [3, 0, 5]; unlike the
            // loops above, a null item is not skipped here and would throw.
            var result = new int[Count];
            for (var i = 0; i < Count; i++)
            {
                result[i] = this[i].Value;
            }

            return result;
        }
    }
}
