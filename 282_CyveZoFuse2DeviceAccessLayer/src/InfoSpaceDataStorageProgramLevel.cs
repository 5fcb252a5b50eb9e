using System;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging;
namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Provides program memory storage capabilities from the device info space
    /// to be compatible with FS2 devices.
    /// </summary>
    public class InfoSpaceDataStorageProgramLevel : IInfoSpaceDataStorageProgramLevel
    {
        #region Fields
        /// <summary>
        /// Backing info space shared with the storage object that created this instance; every
        /// property reads and writes through it, so nothing is cached here.
        /// </summary>
        private InfoSpaceDataStorage _InfoSpaceStorage;
        #endregion

        #region Properties

        /// <summary>
        /// One-based program number; each accessor passes Index - 1 to the info space, so program 1
        /// maps to slot 0.
        /// </summary>
        internal int Index { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the instance of the InfoSpaceStorageProgramLevel.
        /// </summary>
        /// <param name="infoSpaceStorage">The info space from the device.</param>
        internal InfoSpaceDataStorageProgramLevel(InfoSpaceDataStorage infoSpaceStorage, int index)
        {
            // The storage is kept by reference, so values written here are visible to any other
            // holder of the same info space.
            _InfoSpaceStorage = infoSpaceStorage;
            Index = index;
        }
        #endregion

        #region IProgramDataStorage methods

        /// <summary>
        /// The auto flag is set to true if the scenario is chosen by the algorithm
        /// automatically for the user. If the flag is set to false, the user has
        /// to turn it on manually.
        /// </summary>
        public bool IsAutoRelated
        {
            // The stored value is unboxed directly, so the info space must hold a bool for this
            // parameter or the cast throws.
            get { return (bool)_InfoSpaceStorage.GetInfoSpaceValue(InfoSpaceParameterTypes.IsAutoRelated,
                                                                   Index - 1);
            }
            set { _InfoSpaceStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.IsAutoRelated,
                                                                  Index - 1, value);
            }
        }

        /// <summary>
        /// The method used by the algorithm to apply the compression.
        /// </summary>
        public CurveCompressionMode CompressionMode
        {
            get
            {
                // Convert.ToInt32 lets the stored value be any integral type before it becomes the
                // enum, unlike the direct casts in the other getters.
                return (CurveCompressionMode) Convert.ToInt32(_InfoSpaceStorage.GetInfoSpaceValue(InfoSpaceParameterTypes.CompressionMode,
                                                                                                   Index - 1));
            }
            // The enum is passed boxed as is; the getter reads it back through Convert.ToInt32, so
            // any integral storage type round-trips.
            set { _InfoSpaceStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.CompressionMode,
                                                                  Index - 1, value); }
        }

        /// <summary>
        /// The extra low frequency bass boost to be added to the low band curves.
        /// </summary>
        public byte LFBassBoost
        {
            get
            {
                // A direct unbox, so the info space must return a boxed byte here; a boxed int
                // would throw InvalidCastException.
                return (byte)_InfoSpaceStorage.GetInfoSpaceValue(InfoSpaceParameterTypes.LFBassBoost,
                                                                   Index - 1);
            }
            set
            {
                // Boxed as byte so the getter's direct byte unbox succeeds on read-back.
                _InfoSpaceStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.LFBassBoost, Index - 1,
                                                                  (object) value);
            }
        }

        /// <summary>
        /// The scenarios with the same transient signal profile configuration values
        /// </summary>
        public byte TsgProfile
        {
            get
            {
                return (byte)_InfoSpaceStorage.GetInfoSpaceValue(InfoSpaceParameterTypes.TsgProfile,
                                                                   Index - 1);
            }
            set
            {
                _InfoSpaceStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.TsgProfile, Index - 1,
                                                                  (object) value);
            }
        }

        /// <summary>
        /// Same pattern as the other flags: a direct bool unbox on read, and the value stored boxed
        /// on write.
        /// </summary>
        public bool IsBinauralEnvironment
        {
            get
            {
                return (bool)_InfoSpaceStorage.GetInfoSpaceValue(InfoSpaceParameterTypes.IsBinauralEnvironment,
                                                                   Index - 1);
            }
            set
            {
                _InfoSpaceStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.IsBinauralEnvironment, Index - 1,
                                                                  (object) value);
            }
        }

        /// <summary>
        /// Read and written at the same zero-based slot as the other per-program parameters.
        /// </summary>
        public bool EvftEnabled
        {
            get
            {
                return (bool)_InfoSpaceStorage.GetInfoSpaceValue(InfoSpaceParameterTypes.EvftEnabled, Index - 1);
            }
            set
            {
                _InfoSpaceStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.EvftEnabled, Index - 1, (object) value);
            }
        }

        #endregion
    }
}
