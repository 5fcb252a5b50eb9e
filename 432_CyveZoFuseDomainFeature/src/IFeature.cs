using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainFeature.Interfaces
{
    /// <summary>
    /// One fitting feature of an instrument or program: its choices (Values) and the one it is set
    /// to (Value), with the product filters it applies to.
    /// </summary>
    public interface IFeature : IFilters, INotifyPropertyChanged, ICloneable, IDisposable
    {
        string ID { get; set; }
        string DataType { get; set; }
        string RatatoskID { get; set; }
        string UICategory { get; set; }
        string NavigationId { get; set; }
        ObjectName Name { get; set; }
        object Value { get; set; }
        object DefaultFeatureValue { get; set; }
        object DefaultFactoryFeatureValue { get; set; }
        object RecommendedFeatureValue { get; set; }
        Dictionary<string, IFeatureValue> Values { get; set; }
        object DisplayValue { get; }
        bool Enabled { get; set; }
        bool UIEnabled { get; set; }
        bool IsVisible { get; set; }
        bool SupportsSurround { get; set; }
        bool NeedsBinaural { get; set; }
        EarSide Side { get; set; }
        int ProgramIndex { get; set; }
        FeatureTypes FeatureType { get; set; }
    }

    /// <summary>
    /// One choice of a feature, with the value the instrument stores for it (RatatoskID).
    /// </summary>
    public interface IFeatureValue : IFilters
    {
        string FeatureValueId { get; set; }
        ObjectName FeatureValueName { get; set; }
        ObjectName FeatureValueRealTimeName { get; set; }
        ObjectName FeatureValueDefaultName { get; set; }
        string RatatoskID { get; set; }
        bool IsDefault { get; set; }
        bool IsFactoryDefault { get; set; }
        long lIsDefaultEV { get; set; }
        long lIsFactoryDefaultEV { get; set; }
        bool IsVisible { get; set; }
        string PicturePath { get; set; }
    }

    /// <summary>
    /// A feature the instrument plays as a melody, by its command.
    /// </summary>
    public interface IMelodyFeature : IFeature
    {
        string Command { get; set; }
        int DBMin { get; set; }
    }

    /// <summary>
    /// A feature shown as a button with its image.
    /// </summary>
    public interface IMultiButtonFeature : IFeature
    {
        string ImageResource { get; set; }
    }
}
