/*
 * Base for table sections built from features. GenerateTableRows asks the subclass for feature
 * IDs, has it resolve them to features, and appends one header/value row per non-null feature.
 * Headers come from the feature's string ID, except for the two VC-limit features, and values are
 * converted according to the data type. Rows are only appended, so a subclass that rebuilds must
 * clear TableRows first. Subclasses can also append free-form rows through AddFeatureRow.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

public abstract class FeaturesTableViewModel : TableSectionViewModel
{
    private IStringServiceManager _stringService;
    protected FeaturesTableViewModel(IStringServiceManager stringService,
                                        ICyveZoDialogService cyvezoDialogService,
                                        SummaryReportType sectionReportType,
                                        EarSide earSide) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        _stringService = stringService;
    }

    protected override Task GenerateTableRows()
    {
        // The IDs feed the feature lookup, which feeds row building; all three steps are
        // synchronous, so the returned task is already complete.
        var featureIDs = GenerateFeatureIDs();
        var features = GetFeaturesFromIDs(featureIDs);
        GenerateTableRowsFromFeatures(features);

        return Task.CompletedTask;
    }

    protected virtual void GenerateTableRowsFromFeatures(List<IFeature> features)
    {
        if (features != null)
        {
            foreach (IFeature feature in features)
            {
                if (feature != null)
                {
                    TableRowViewModel initialRow = new TableRowViewModel()
                    {
                        RowHeader = GetString(GetFeatureHeaderId(feature)),
                        Values = new List<object>()
                    };

                    // Each row carries exactly one value.
                    initialRow.Values.Add(GetFeatureValue(feature));
                    TableViewModel.TableRows.Add(initialRow);
                }
            }
        }
    }

    protected virtual string GetFeatureHeaderId(IFeature feature)
    {
        // The two volume-control limit features get fixed header IDs instead of their own
        // FeatureStringId.
        if (feature.FeatureID == "MaxVolIncreaseHI")
        {
            return StringIDs.UpperVCLimit;
        }

        if (feature.FeatureID == "MaxVolDecreaseHI")
        {
            return StringIDs.LowerVCLimit;
        }

        return feature?.FeatureStringId ?? string.Empty;
    }

    protected virtual ObjectName GetFeatureValue(IFeature feature)
    {
        // A default ObjectName is returned for a null feature, a null value or any data type not
        // handled below.
        ObjectName objectName = new ObjectName();

        if (feature != null && feature.FeatureValue != null)
        {
            // A Boolean feature must hold a boxed bool and a Choice feature an IFeatureValue, or
            // the casts below throw.
            if (feature.DataType == FeatureDataType.Boolean)
            {
                // Boolean generally shows as On/Off special string
                if ((bool)feature.FeatureValue == true)
                {
                    objectName = GetString("5302");
                }
                else if ((bool)feature.FeatureValue == false)
                {
                    objectName = GetString(StringIDs.Off);
                }
            }
            else if (feature.DataType == FeatureDataType.Choice)
            {
                // Object ID Feature - show the object's string ID (for example Std Nr 1)
                objectName = GetString(((IFeatureValue)feature.FeatureValue).FeatureValueStringId);
            }
            else if (feature.DataType == FeatureDataType.EnumerationList)
            {
                // Raw value - just show the number
                objectName = new ObjectName((long)-1, feature.FeatureValue.ToString());
            }
            else if (feature.DataType == FeatureDataType.Int)
            {
                // Enumeration-list and Int values are shown as raw text with ID -1, so a value of
                // 3 becomes an ObjectName of -1 and "3".
                objectName = new ObjectName((long)-1, feature.FeatureValue.ToString());
            }
        }

        return objectName;
    }

    /// <summary>
    /// Appends a one-value row after the existing rows, which is how DeviceControls places its tap
    /// and LED rows last.
    /// </summary>
    protected void AddFeatureRow(ObjectName header, ObjectName featureValue)
    {
        TableRowViewModel initialRow = new TableRowViewModel()
        {
            RowHeader = header,
            Values = new List<object>()
        };

        initialRow.Values.Add(featureValue);
        TableViewModel.TableRows.Add(initialRow);
    }

    protected abstract List<IFeature> GetFeaturesFromIDs(List<string> featureIDs);
    protected abstract List<string> GenerateFeatureIDs();
    /// <summary>
    /// String-service IDs shared by feature table sections; here they supply the VC-limit headers
    /// and the Boolean off value.
    /// </summary>
    internal static class StringIDs
    {
        public const string Off = "5952";
        public const string Db6 = "9199";
        public const string Db10 = "9200";
        public const string Db14 = "9201";
        public const string StrimerBassBoostTvSpouse = "10875";
        public const string StrimerBassBoostPhoneClipMobile = "10876";
        public const string UpperVCLimit = "9528";
        public const string LowerVCLimit = "9529";
        public const string VolumeControl = "1763";
        public const string VolumeControlPlusEnv = "6775";
    }
}
