/*
 * Builds a print section that reports a product's satisfy settings as label/value pairs of
 * localized strings. The constructor checks its inputs, passes its string IDs to AddStrings, and
 * then decides visibility. The section is shown and filled only when the print data asks for it
 * and the active product offers the feature. Filling adds an on/off row when the feature is
 * available. If it is also enabled, a daily-wear row and a duration row follow, and a zero in
 * either setting throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class SatisfyPrintSectionViewModel : PrintSectionViewModelBase
    {
        private readonly DispenserPrintData _PrintData;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        private readonly IActiveProduct _ActiveProduct;

        public bool IsSatisfyEnabled
        {
            get { return _ActiveProduct != null && _ActiveProduct.IsSatisfyEnabled; }
        }

        public SatisfyPrintSectionViewModel(DispenserPrintData printData, IActiveProduct activeProduct, IStringServiceManager stringManager)
            : base(stringManager)
        {
            // activeProduct is not checked here, so null is allowed and leads to a collapsed
            // section.
            _Validator.VerifyParamsNonNull(printData, stringManager);
            _ActiveProduct = activeProduct;
            _PrintData = printData;
            AddStrings(typeof(LocalStrings));

            // When either check fails, the section collapses and this class leaves
            // SettingValuePairs unset.
            if (_ActiveProduct != null && PrintDataSatisfyShouldShow())
            {
                PopulateSatisfyFeatures();
                SectionVisibility = Visibility.Visible;
            }
            else
            {
                SectionVisibility = Visibility.Collapsed;
            }
        }

        private void PopulateSatisfyFeatures()
        {
            SettingValuePairs = new ObservableCollection<Tuple<ObjectName, ObjectName>>();

            if (_ActiveProduct.IsSatisfyAvailable)
                SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(GetString(LocalStrings.Adaptation), _ActiveProduct.IsSatisfyEnabled ? GetString(LocalStrings.On) : GetString(LocalStrings.Off)));

            // A product that offers the feature but has it disabled ends with one row, Adaptation
            // set to Off.
            if (!_ActiveProduct.IsSatisfyEnabled)
                return;

            // Because this runs from the constructor, a zero setting stops construction of the
            // whole view model.
            if (_ActiveProduct.SatisfyDurationPeriod == 0 || _ActiveProduct.SatisfyPerDay == 0)
                throw new Exception("Satisfy duration period or satisfy per day cannot have 0 value.");

            SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(GetString(LocalStrings.AverageDailyWear), GetPerDayName(_ActiveProduct.SatisfyPerDay)));
            SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(GetString(LocalStrings.Duration), _ActiveProduct.SatisfyDurationPeriodText));
        }

        private ObjectName GetPerDayName(short value)
        {
            // A short with no matching enum member still casts and is passed on unchanged.
            SatisfyPerDayHours perDayHrs = (SatisfyPerDayHours)value;
            return perDayHrs.ToObjectName(StringService);
        }

        private bool PrintDataSatisfyShouldShow()
        {
            // Short-circuit evaluation keeps each dereference behind its own null check.
            return _PrintData != null && _PrintData.SatisfyData != null && _PrintData.SatisfyData.Show && _ActiveProduct != null && _ActiveProduct.IsSatisfyAvailable;
        }

        /// <summary>
        /// These values are lookup keys for GetString, not display text.
        /// </summary>
        private static class LocalStrings
        {
            public const string SatisfyTitle = "7917";
            public const string Adaptation = "8008";
            public const string Duration = "8009";
            public const string AverageDailyWear = "8010";
            public const string On = "5693";
            public const string Off = "5694";
        }
    }
}
