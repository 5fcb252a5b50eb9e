using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DomainFeatures
{
    /// <summary>
    /// A fitting feature as the data files define it: its choices by id and the one it is set to.
    /// A list feature's Value is one of its Values; a range feature's is a number.
    /// </summary>
    [DataContract]
    public class Feature : IFeature
    {
        private object _Value;
        private bool _Enabled = true;

        public Feature()
        {
            Values = new Dictionary<string, IFeatureValue>();
            IsVisible = true;
            UIEnabled = true;
        }

        /// <summary>
        /// A copy with its own table of the same choices, set to the same choice.
        /// </summary>
        public Feature(Feature feature)
        {
            ID = feature.ID;
            DataType = feature.DataType;
            RatatoskID = feature.RatatoskID;
            UICategory = feature.UICategory;
            NavigationId = feature.NavigationId;
            Name = feature.Name;
            Values = new Dictionary<string, IFeatureValue>(feature.Values);
            _Value = feature._Value;
            _Enabled = feature._Enabled;
            DefaultFeatureValue = feature.DefaultFeatureValue;
            DefaultFactoryFeatureValue = feature.DefaultFactoryFeatureValue;
            RecommendedFeatureValue = feature.RecommendedFeatureValue;
            UIEnabled = feature.UIEnabled;
            IsVisible = feature.IsVisible;
            SupportsSurround = feature.SupportsSurround;
            NeedsBinaural = feature.NeedsBinaural;
            Side = feature.Side;
            ProgramIndex = feature.ProgramIndex;
            FeatureType = feature.FeatureType;
            lPP = feature.lPP;
            lFF = feature.lFF;
            lEV = feature.lEV;
            lBR = feature.lBR;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string ID { get; set; }
        public string DataType { get; set; }
        public string RatatoskID { get; set; }
        public string UICategory { get; set; }
        public string NavigationId { get; set; }
        public ObjectName Name { get; set; }
        public Dictionary<string, IFeatureValue> Values { get; set; }
        public object DefaultFeatureValue { get; set; }
        public object DefaultFactoryFeatureValue { get; set; }
        public object RecommendedFeatureValue { get; set; }
        public bool UIEnabled { get; set; }
        public bool IsVisible { get; set; }
        public bool SupportsSurround { get; set; }
        public bool NeedsBinaural { get; set; }
        public EarSide Side { get; set; }
        public int ProgramIndex { get; set; }
        public FeatureTypes FeatureType { get; set; }
        public string FeatureID { get { return ID; } }
        /// <summary>
        /// The controller a program's features write through (set by their program's Features).
        /// </summary>
        public IFrameWorkController FrameWorkController { get; set; }
        /// <summary>
        /// While set, assigning Value tells of the change even when the value is the same.
        /// </summary>
        public bool IsForcedUpdate { get; set; }
        public BigInteger lPP { get; set; }
        public BigInteger lFF { get; set; }
        public long lEV { get; set; }
        public BigInteger lBR { get; set; }

        [DataMember]
        public virtual object Value
        {
            get { return _Value; }
            set
            {
                if (!Equals(_Value, value) || IsForcedUpdate)
                {
                    _Value = value;
                    NotifyChange(nameof(Value));
                }
            }
        }

        public virtual bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    NotifyChange(nameof(Enabled));
                }
            }
        }

        /// <summary>
        /// The chosen value's name, or the value itself where it is a number.
        /// </summary>
        public virtual object DisplayValue
        {
            get
            {
                var featureValue = Value as IFeatureValue;
                return featureValue != null ? featureValue.FeatureValueName : Value;
            }
        }

        /// <summary>
        /// The choice under the id, or null.
        /// </summary>
        public IFeatureValue GetFeatureValueBasedOnID(string id)
        {
            IFeatureValue featureValue;
            return id != null && Values.TryGetValue(id, out featureValue) ? featureValue : null;
        }

        public bool IsSetToFeatureValueWithId(string id)
        {
            var featureValue = Value as IFeatureValue;
            return featureValue != null && featureValue.FeatureValueId == id;
        }

        public bool IsFeatureValueExistsForRatatoskID(string ratatoskValue)
        {
            return Values.Values.Any(v => v.RatatoskID == ratatoskValue);
        }

        /// <summary>
        /// Sets the feature to the choice the instrument stores as the value; an unknown value
        /// leaves it unchanged.
        /// </summary>
        public void SetFeatureValueForRatatoskID(string ratatoskValue)
        {
            IFeatureValue featureValue = Values.Values.FirstOrDefault(v => v.RatatoskID == ratatoskValue);
            if (featureValue != null)
            {
                Value = featureValue;
            }
        }

        public virtual object Clone()
        {
            return new Feature(this);
        }

        public virtual void Dispose()
        {
            PropertyChanged = null;
        }

        public override string ToString()
        {
            return ID;
        }

        protected void NotifyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the bindings the property changed, even when its value is the same.
        /// </summary>
        public void ForcePropertyNotifyPropertyChanged(string propertyName)
        {
            NotifyChange(propertyName);
        }
    }

    /// <summary>
    /// One choice of a feature.
    /// </summary>
    public class FeatureValue : IFeatureValue
    {
        public FeatureValue()
        {
            IsVisible = true;
        }

        public string FeatureValueId { get; set; }
        public ObjectName FeatureValueName { get; set; }
        public ObjectName FeatureValueRealTimeName { get; set; }
        public ObjectName FeatureValueDefaultName { get; set; }
        public string RatatoskID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsFactoryDefault { get; set; }
        public bool NeedsBinaural { get; set; }
        public long lIsDefaultEV { get; set; }
        public long lIsFactoryDefaultEV { get; set; }
        public bool IsVisible { get; set; }
        public string PicturePath { get; set; }
        public BigInteger lPP { get; set; }
        public BigInteger lFF { get; set; }
        public long lEV { get; set; }
        public BigInteger lBR { get; set; }

        public override string ToString()
        {
            return FeatureValueId;
        }
    }
}
