/*
 * Filter values exchanged as XML attributes, starting at -1 for each numeric filter and an empty
 * algo package. FF travels as text while code reads lFF as a BigInteger. Both share the backing
 * fields, and the FF property's getter and setter convert between them.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Numerics;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport;

[Serializable]
public class FilterSerializable : IFiltersSerializable
{
    [XmlAttribute(AttributeName = "AlgoPackage")]
    public string AlgoPackage { get; set; }

    [XmlAttribute(AttributeName = "BR")]
    public long lBR { get; set; }

    [XmlAttribute(AttributeName = "EV")]
    public long lEV { get; set; }

    string _FormFactorFilterString;
    BigInteger _lFF;

    [XmlAttribute(AttributeName = "FF")]
    public string FormFactorFilterString
    {
        get
        {
            // With no stored text, the number is turned into text, so a new instance gives "-1".
            // Non-empty text is returned as stored, and setting lFF does not change it.
            if (string.IsNullOrEmpty(_FormFactorFilterString))
            {
                _FormFactorFilterString = _lFF.ToString();
            }

            return _FormFactorFilterString;
        }
        set
        {
            _FormFactorFilterString = value;

            if (!string.IsNullOrEmpty(_FormFactorFilterString))
            {
                // Unparsable text sets lFF to zero, as TryParse does on failure; empty text keeps
                // the current number.
                _ = BigInteger.TryParse(_FormFactorFilterString, out _lFF);
            }
        }
    }

    [XmlAttribute(AttributeName = "PP")]
    public long lPP { get; set; }

    [XmlAttribute(AttributeName = "RunTimeFilter")]
    public TBWRunTimeFilter RuntimeFilter { get; set; }

    [XmlIgnore]
    public BigInteger lFF
    {
        get => _lFF;
        set => _lFF = value;
    }

    public FilterSerializable()
    {
        lBR = -1;
        lEV = -1;
        lFF = new BigInteger(-1);
        lPP = -1;
        AlgoPackage = string.Empty;
    }

    public bool EqualsAlgoPackageFilter(AlgoPackage package)
    {
        var result = true;

        // Only a non-empty name that parses to another package gives false; empty or unparsable
        // names match any package.
        if (!string.IsNullOrEmpty(AlgoPackage) && Enum.TryParse<AlgoPackage>(AlgoPackage, out var filterPackage) && filterPackage != package)
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Each property is true for its own exclusion value and for the combined exclusion value.
    /// </summary>
    public bool IsExcludedFromLinearMode => RuntimeFilter is TBWRunTimeFilter.ExcludeFromLinearMode or TBWRunTimeFilter.ExcludeFromPediatricAndLienar;

    public bool IsExcludedFromPediatricMode => RuntimeFilter is TBWRunTimeFilter.ExcludeFromPediatricMode or TBWRunTimeFilter.ExcludeFromPediatricAndLienar;
}
