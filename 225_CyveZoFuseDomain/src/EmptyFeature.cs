using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Null Pattern implementation of the IFeature interface
    /// </summary>
    public class EmptyFeature :  IFeature
    {
        /// <summary>
        /// Empty event, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are dropped without storing, so subscribers are never notified and nothing
            // is held alive.
            add { }
            remove { }
        }

        /// <summary>
        /// Empty DataType, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public string DataType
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
        /// Empty ID, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public string ID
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
        /// Empty RatatoskID, since EmptyFeature needs to implement the IFeature interface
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
        /// Empty DefaultFeatureValue, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public object DefaultFeatureValue
        {
            // Returns boxed zero, not an IFeatureValue, so callers casting with "as IFeatureValue"
            // get null.
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Empty Enabled, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public bool Enabled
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
        /// Empty Value, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public object Value
        {
            // Also boxed zero; a cast to IFeatureValue yields null, as in GetCompressionMode.
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Empty Values, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public Dictionary<string, IFeatureValue> Values
        {
            // A new empty dictionary each time, so adding values to it has no lasting effect and
            // lookups always miss.
            get
            {
                return new Dictionary<string, IFeatureValue>();
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Empty UICategory, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public string UICategory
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
        /// Empty SupportsSurround, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public bool SupportsSurround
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
        /// Empty NavigationId, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public string NavigationId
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
        /// Empty Name, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public ObjectName Name
        {
            // A fresh name object on each read, so two reads are never the same instance.
            get
            {
                return new ObjectName();
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty DefaultFactoryFeatureValue, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public object DefaultFactoryFeatureValue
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
        /// Empty RecommendedFeatureValue, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public object RecommendedFeatureValue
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
        /// Empty NeedsBinaural, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public bool NeedsBinaural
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
        /// Empty Side, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public EarSide Side
        {
            get
            {
                return default(EarSide);
            }
            set
            {                
            }
        }

        /// <summary>
        /// Empty IsVisible, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public bool IsVisible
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
        /// Empty DisplayValue, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public object DisplayValue
        {
            // Read-only and an empty string, unlike the zero returned by Value.
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Empty Prime Number, for EmptyFeature value, it is 0, and for Feature it is the corresponding real value
        /// </summary>
        public System.Numerics.BigInteger lPP
        {
            // Always zero; assignments are ignored.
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
        /// Empty Big Prime Number, for EmptyFeature value, it is 0, and for Feature it is the corresponding real value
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
        /// Empty Edge Value, for EmptyFeature value, it is 0, and for Feature it is the corresponding real value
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
        /// Empty Product Value, for EmptyFeature value, it is 0, and for Feature it is the corresponding real value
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

        /// <summary>
        /// Empty ProgramIndex, since EmptyFeature needs to implement the IFeature interface
        /// </summary>
        public int ProgramIndex
        {
            // Unlike the other members this one really stores what is set, so the program index
            // survives on the placeholder.
            get;
            set;
        }

        public FeatureTypes FeatureType
        {
            get
            {
                return default(FeatureTypes);
            }
            set
            {
               
            }
        }

        public bool UIEnabled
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
        /// Returns the same instance, as the object holds no state besides ProgramIndex worth
        /// copying.
        /// </summary>
        public object Clone()
        {
            return this;
        }

        /// <summary>
        /// Nothing is owned, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
