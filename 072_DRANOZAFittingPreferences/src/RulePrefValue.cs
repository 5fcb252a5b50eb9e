using System.Globalization;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Fitting.Preferences;

/// <summary>
/// Rule preference value whose offsets can be read either as serialized BaseOffset strings or as a
/// CurveCollection. Setting one form rebuilds the other.
/// </summary>
public class RulePrefValue : PreferenceValue
{
    private CurveCollection _Offsets;

    public RulePrefValue()
    {
    }

    /// <summary>
    /// Copies the base fields by reference. Offsets are left unset, so they are built lazily from
    /// BaseOffset on first read.
    /// </summary>
    public RulePrefValue(PreferenceValue prefValue)
    {
        Id = prefValue.Id;
        NameId = prefValue.NameId;
        Type = prefValue.Type;
        BaseType = prefValue.BaseType;
        DefaultValue = prefValue.DefaultValue;

        BaseOffset = prefValue.BaseOffset;
    }

    /// <summary>
    /// Deep copy: NameId, BaseOffset and Offsets get new instances, so editing the copy never
    /// changes the source. A null argument yields an empty instance.
    /// </summary>
    public RulePrefValue(RulePrefValue prefValue)
    {
        if (prefValue != null)
        {
            Id = prefValue.Id;
            NameId = prefValue.NameId == null
                ? null
                : new NameID { Id = prefValue.NameId?.Id, DefaultValue = prefValue.NameId?.DefaultValue };
            Type = prefValue.Type;
            BaseType = prefValue.BaseType;
            DefaultValue = prefValue.DefaultValue;

            BaseOffset = prefValue.BaseOffset != null
                ? new List<Offset>(prefValue.BaseOffset.Select(offset => new Offset
                    { IL = offset.IL, Value = offset.Value }))
                : null;
            // Assigning through the Offsets setter also rebuilds BaseOffset from the copied
            // curves, replacing the list copied above.
            Offsets = prefValue.Offsets != null ? DeepCopyCurveCollection(prefValue.Offsets) : null;
        }
    }

    /// <summary>
    /// Copies each curve point by point, keeping curve type and input level, so the new collection
    /// shares no curve or point with the original.
    /// </summary>
    private CurveCollection DeepCopyCurveCollection(CurveCollection original)
    {
        var copy = new CurveCollection();
        foreach (var curve in original)
        {
            var newCurve = new DomainCurve(curve.CurveType, curve.SoundInputLevel);
            foreach (var point in curve.CurvePoints)
            {
                newCurve.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
            }

            copy.Add(newCurve);
        }

        return copy;
    }

    #region Properties

    [XmlIgnore]
    public bool IsDirty { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is custom.
    /// </summary>
    [XmlIgnore]
    public bool IsCustom => string.IsNullOrEmpty(Id) || !Enum.TryParse(typeof(FittingRuleTypes), Id, out var ruleType) || !Enum.IsDefined(typeof(FittingRuleTypes), ruleType);

    /// <summary>
    /// Gets a value indicating whether pediatric fitting is supported by this instance.
    /// </summary>
    [XmlIgnore]
    public bool IsPediatricFitSupported
    {
        get
        {
            if (string.IsNullOrEmpty(BaseType))
                return false;
            var ruleType = GetBaseTypeEnum();
            return ruleType == FittingRuleTypes.NalPediatric || ruleType == FittingRuleTypes.Lgdi || ruleType == FittingRuleTypes.LgdiD || ruleType == FittingRuleTypes.LgdiDh || ruleType == FittingRuleTypes.LgdiS || ruleType == FittingRuleTypes.LgdiH;
        }
    }
    
    /// <summary>
    /// Gets a value indicating whether this instance is pediatric rule value.
    /// </summary>
    [XmlIgnore]
    public bool IsPediatricRuleValue
    {
        get
        {
            if (string.IsNullOrEmpty(BaseType))
                return false;
            var ruleType = GetBaseTypeEnum();
            return ruleType == FittingRuleTypes.NalPediatric || ruleType == FittingRuleTypes.LgdiD || ruleType == FittingRuleTypes.LgdiDh;
        }
    }
    
    /// <summary>
    /// Gets or sets the loud target coefficient.
    /// </summary>
    /// <value>
    /// The loud target coefficient.
    /// </value>
    [XmlIgnore]
    public double LoudTargetCoefficient { get; set; }
    /// <summary>
    /// Gets or sets the soft target coefficient.
    /// </summary>
    /// <value>
    /// The soft target coefficient.
    /// </value>
    [XmlIgnore]
    public double SoftTargetCoefficient { get; set; }
    
    /// <summary>
    /// Gets or sets the offsets.
    /// </summary>
    /// <value>
    /// The offsets.
    /// </value>
    [XmlIgnore]
    public CurveCollection Offsets
    {
        // Built from BaseOffset only on first access and then cached. Later changes to BaseOffset
        // are not reflected here unless Offsets is assigned again.
        get { return _Offsets ?? (_Offsets = GetCurveCollectionFromBaseOffset()); }
        set
        {
            // The field must be set before BaseOffset is regenerated, because that method reads
            // Offsets and would otherwise rebuild from the old BaseOffset.
            _Offsets = value;
            BaseOffset = GetBaseOffsetFromCurveCollection();
        }
    }
    #endregion Properties

    #region Methods

    public override string ToString()
    {
        // Built-in rules display their Id. Custom rules display the default name, which can be
        // null.
        if (!IsCustom)
            return Id;

        return NameId?.DefaultValue;
    }

    /// <summary>
    /// Shallow clone: NameId, BaseOffset and the Offsets collection are shared with this instance,
    /// unlike the copy constructor.
    /// </summary>
    public object Clone()
    {
        RulePrefValue clonedValue = new RulePrefValue();

        // Copy all member variables from the original instance to the clone
        clonedValue.Id = Id;

        // Copy the NameId object
        clonedValue.NameId = NameId;

        // Copy the Type, baseType, and default values
        clonedValue.Type = Type;
        clonedValue.BaseType = BaseType;
        clonedValue.DefaultValue = DefaultValue;

        // Copy the BaseOffset list
        clonedValue.BaseOffset = BaseOffset;

        // Copy other properties
        clonedValue.LoudTargetCoefficient = LoudTargetCoefficient;
        clonedValue.SoftTargetCoefficient = SoftTargetCoefficient;

        // Copy the Offsets CurveCollection
        clonedValue.Offsets = Offsets;

        return clonedValue;
    }

    /// <summary>
    /// Serializes each curve as one Offset. IL is the input level name and Value holds concatenated
    /// "(frequency intensity)" pairs. For example, points 500/2 and 1000/3.5 give "(500 2)(1000
    /// 3.5)".
    /// </summary>
    private List<Offset> GetBaseOffsetFromCurveCollection()
    {
        var offsetCollection = new List<Offset>();
        // Reading Offsets here goes through the getter, so a null field is filled from BaseOffset
        // first and the collection is never null.
        if (Offsets == null)
            return offsetCollection;

        Offsets.GetInputLevels().ForEach((inputLevel) =>
        {
            Offset offset = new Offset();
            offset.IL = inputLevel.ToString();

            string str = string.Empty;
            var domainCurve = Offsets.GetCurveByInputLevel(inputLevel);
            foreach (var point in domainCurve.CurvePoints)
            {
                str += $"({point.Frequency} {point.Intensity})";
            }

            offset.Value = str;

            offsetCollection.Add(offset);
        });
        return offsetCollection;
    }

    /// <summary>
    /// Returns curveCollection based on rule base offset
    /// </summary>
    /// <returns></returns>
    private CurveCollection GetCurveCollectionFromBaseOffset()
    {
        CurveCollection curveCollection = new CurveCollection();

        if (BaseOffset != null && BaseOffset.Count > 0)
        {
            foreach (var modifier in BaseOffset)
            {
                DomainCurve targetCurve = ConvertOffsetToCurve(modifier);
                curveCollection.Add(targetCurve);
            }
        }

        return curveCollection;
    }

    /// <summary>
    /// Converts the offset to curve.
    /// </summary>
    /// <param name="offset">The offset.</param>
    /// <returns></returns>
    private DomainCurve ConvertOffsetToCurve(Offset offset)
    {
        // If IL does not parse, inputLevel stays null, and the cast to InputLevel below then
        // throws.
        Enum.TryParse(typeof(InputLevel), offset.IL, out object inputLevel);
        DomainCurve curve = new DomainCurve(CurveType.IdealPia, (InputLevel)inputLevel);

        //This is special case when there is no extra offset
        if (!string.IsNullOrEmpty(offset.Value))
        {
            //SPLIT the string value into numbers.
            var tempData = offset.Value.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            // Items that are not exactly two space-separated numbers, with a short frequency, are
            // skipped silently. Text such as "(500 2)" parses to frequency 500 and intensity 2.
            foreach (var point in tempData)
            {
                var tempPoint = point.Split(' ');
                // The string was written with the current culture, so the intensity accepts either
                // a comma or a dot as decimal separator and is parsed culture-independently.
                if (tempPoint.Length == 2 && short.TryParse(tempPoint[0], out var frequency) && double.TryParse(tempPoint[1].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var intensity))
                {
                    curve.CurvePoints.Add(new DomainPoint(frequency, intensity));
                }
            }
        }

        return curve;
    }
    #endregion
}
