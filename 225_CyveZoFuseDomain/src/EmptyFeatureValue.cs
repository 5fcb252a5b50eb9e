using System.Numerics;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Null Pattern implementation of the IFeatureValue interface
    /// </summary>
    public class EmptyFeatureValue : IFeatureValue 
    {
        /// <summary>
        /// Empty FeatureValueId, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public string FeatureValueId
        {
            // Empty ID never matches a real value ID in the lookups that compare FeatureValueId.
            get
            {
                return string.Empty;
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty FeatureValueName, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public ObjectName FeatureValueName
        {
            // A new name object is built on every read; setting it has no effect.
            get
            {
                return new ObjectName();
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty FeatureValueRealTimeName, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public ObjectName FeatureValueRealTimeName
        {
            get
            {
                return new ObjectName();
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty FeatureValueDefaultName, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public ObjectName FeatureValueDefaultName
        {
            get
            {
                return new ObjectName();
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Empty RatatoskID, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public string RatatoskID
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Empty IsDefault, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public bool IsDefault
        {
            // Never reports itself as the default, so default-value searches skip it.
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Empty IsFactoryDefault, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public bool IsFactoryDefault
        {
            get
            {
                return false;
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty IsDefaultEV, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public long lIsDefaultEV
        {
            // Zero regardless of what is assigned.
            get
            {
                return 0;
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty IsFactoryDefaultEV, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public long lIsFactoryDefaultEV
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Empty IsVisible, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public bool IsVisible
        {
            // Unlike the other flags this one is true, so the placeholder stays visible in lists.
            get
            {
                return true;
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty PicturePath, since EmptyFeatureValue needs to implement the IFeatureValue interface
        /// </summary>
        public string PicturePath
        {
            get
            {
                return string.Empty;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Empty Prime Number, for EmptyFeatureValue value, it is 0, and for FeatureValue it is the corresponding real value
        /// </summary>
        public System.Numerics.BigInteger lPP
        {
            // Always zero; writes are discarded.
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Empty Big Prime Number, for EmptyFeatureValue value, it is 0, and for FeatureValue it is the corresponding real value
        /// </summary>
        public System.Numerics.BigInteger lFF
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Empty Edge Value, for EmptyFeatureValue value, it is 0, and for FeatureValue it is the corresponding real value
        /// </summary>
        public long lEV
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Empty Product Value, for EmptyFeatureValue value, it is 0, and for FeatureValue it is the corresponding real value
        /// </summary>
        public System.Numerics.BigInteger lBR
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }
    }
}
