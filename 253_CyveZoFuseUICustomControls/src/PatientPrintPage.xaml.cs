/*
 * Fills a patient print page for one fitting session. The constructor checks its arguments, sets
 * up one validator per ear and loads the controls. It then fills the programs list and three
 * summary texts: satisfy durations, batteries and tube sizes. Each summary merges the left and
 * right products into one value when they match and shows both with side suffixes when they
 * differ. On first load, the column of an ear with no product is collapsed. Two handlers limit the
 * page's editable text boxes to five lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyveZo.Fuse.Domain.Interfaces;
using IActiveProduct = CyveZo.Fuse.Domain.Interfaces.IActiveProduct;
using IProgramSlot = CyveZo.Fuse.Domain.Interfaces.IProgramSlot;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Domain.DomainSupport;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Used as template for the patient print page
    /// </summary>
    public partial class PatientPrintPage
    {

        /// <summary>
        /// Shown before the one-based program number in each program row.
        /// </summary>
        private readonly ObjectName _ProgramTitle;
        /// <summary>
        /// Suffix put after the right-side value when the two ears differ.
        /// </summary>
        private readonly string _RightTitle;
        private readonly string _LeftTitle;
        private bool _HasBeenLoaded;
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// String service IDs; TBP is also compared against the literal "TBP" in BuildGuiObject.
        /// </summary>
        private const string StrId_PrintTemplate_ProgramsTitle = "3065";
        private const string TBP = "5765";
        private const string TBP_Description = "3144";
        /// <summary>
        /// Line limit enforced by both TextBox_PreviewKeyDown and TextBox_TextChanged.
        /// </summary>
        private const int _MaxLines = 5;

        /// <summary>
        /// Read by the Batteries, TubeSizes and Satisfy controls, whose DataContext is this page.
        /// </summary>
        public string SatisfyDurations { get; set; }
        public string Batteries { get; set; }
        public string TubeSizes { get; set; }

        /// <summary>
        /// Reused as the programs control's item source; BuildProgramsList clears and refills it in
        /// place.
        /// </summary>
        private PrintPrograms _PrintPrograms = new PrintPrograms();

        /// <summary>
        /// Keyed only by LEFT_EAR and RIGHT_EAR; any other EarSide passed to
        /// IsAvailableProgramsValid would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<EarSide, RecursiveSessionValidator> _Validators = new Dictionary<EarSide, RecursiveSessionValidator>();

        /// <summary>
        /// Constructor used by dispenser print when printing from fitting
        /// </summary>
        public PatientPrintPage(DispenserPrintData printData, ISession session, IStringServiceManager strManager) : base(printData)
        {
            // Both arguments are checked before anything uses them.
            if (session == null)
                throw new ArgumentNullException("session", "Session can not be null");
            if (strManager == null)
                throw new ArgumentNullException("strManager", "String manager can not be null");

            _Session = session; 
            _StringServiceManager = strManager;

            // The validators must exist before SetPrograms runs, because GetSlotsCount and GetSlot
            // go through IsAvailableProgramsValid.
            _Validators[EarSide.LEFT_EAR] = new RecursiveSessionValidator(_Session, EarSide.LEFT_EAR);
            _Validators[EarSide.RIGHT_EAR] = new RecursiveSessionValidator(_Session, EarSide.RIGHT_EAR);

            // Named controls such as patientHeader, MainGrid and ProgramsCtrl can only be used
            // after InitializeComponent.
            InitializeComponent();
            this.Loaded += PatientPrintPage_Loaded;
            // The header shows the session's patient as the patient info print section gives it.
            if (_Session.Patient != null)
                patientHeader.DataContext = new PatientInfoPrintSectionViewModel(printData, strManager, new PatientViewModel(_Session.Patient));

            // Binding these controls to the page lets them read the string properties set below.
            BatteriesCtrl.DataContext = TubeSizesCtrl.DataContext = SatisfyCtrl.DataContext = this;
            _ProgramTitle = strManager.GetString("2908");
            // The side titles are wrapped as " (text) " so they can be put straight after a value.
            _RightTitle = " (" + strManager.GetString("2859") + ") ";
            _LeftTitle = " (" + strManager.GetString("2860") + ") ";
            // Titles must be set first, since the program rows and summary texts use them.
            SetPrograms();
            SetSatisfyDurations();
            SetBatteries();
            SetTubeSizes();
        }

        /// <summary>
        /// If products are not available then hide the corresponding grid column
        /// </summary>
        private void PatientPrintPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_HasBeenLoaded == false) // since this Loaded event is raised every time the user navigates back to this page we need to check if the following code must run
            {
                // Column 0 holds the left ear and column 1 the right; a missing side is set to
                // zero width and the other is doubled from its current ActualWidth, e.g. 300
                // becomes 600 pixels.
                if (_ActiveProductRight == null)
                {
                    MainGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                    MainGrid.ColumnDefinitions[0].Width = new GridLength(MainGrid.ColumnDefinitions[0].ActualWidth * 2, GridUnitType.Pixel);
                }

                if (_ActiveProductLeft == null)
                {
                    MainGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
                    MainGrid.ColumnDefinitions[1].Width = new GridLength(MainGrid.ColumnDefinitions[1].ActualWidth * 2, GridUnitType.Pixel);
                }
                // Without this flag each navigation back would double the remaining column again.
                _HasBeenLoaded = true;
            }
        }

        /// <summary>
        /// Set the text for the programs on the print page
        /// </summary>
        private void SetPrograms()
        {
            // The list is filled before it becomes the item source.
            BuildProgramsList();
            ProgramsCtrl.ItemsSource = _PrintPrograms;
        }

        /// <summary>
        /// Set the text of "Satisfied durations"
        /// </summary>
        private void SetSatisfyDurations()
        {
            string leftDuration = GetSatisfyDuration(_ActiveProductLeft);
            string rightDuration = GetSatisfyDuration(_ActiveProductRight);

            // Equal values are both empty when no product exists on either side, so the "not
            // available" string is used; otherwise the shared text is shown once. Different values
            // show as "A / B".
            if (leftDuration == rightDuration)
            {
                	SatisfyDurations = leftDuration == String.Empty ? _StringServiceManager.GetString("2881").StringValue : leftDuration ;                
            }
            else
            {
                SatisfyDurations = leftDuration + " / " + rightDuration;
            }
        }

        /// <summary>
        /// A missing product gives an empty string. A product without Satisfy gives string 2881,
        /// one with Satisfy turned off gives 8027, and otherwise its period text is returned.
        /// </summary>
        private string GetSatisfyDuration(IActiveProduct activeProduct)
        {
            if(activeProduct != null)
            {
                if (!activeProduct.IsSatisfyAvailable )
                        return _StringServiceManager.GetString("2881").StringValue;

                else if (!activeProduct.IsSatisfyEnabled)
                    return _StringServiceManager.GetString("8027").StringValue;

                else
                    return activeProduct.SatisfyDurationPeriodText.StringValue;
            }
            return String.Empty;
        }

        /// <summary>
        /// Set the batteries text for the print page
        /// </summary>
        private void SetBatteries()
        {
            // Batteries are matched by StringID, not by text. When they differ the result reads
            // "LeftBattery (left) RightBattery (right) ". A single product gives its battery with
            // no suffix, and no product gives string 2881.
            if (_ActiveProductLeft != null && _ActiveProductRight != null)
            {
                if (_ActiveProductLeft.ProductStore.Battery.StringID == _ActiveProductRight.ProductStore.Battery.StringID)
                    Batteries = _ActiveProductLeft.ProductStore.Battery.StringValue;
                else
                    Batteries = _ActiveProductLeft.ProductStore.Battery.StringValue + _LeftTitle + _ActiveProductRight.ProductStore.Battery.StringValue + _RightTitle ;
            }
            else if (_ActiveProductLeft != null)
                    Batteries = _ActiveProductLeft.ProductStore.Battery.StringValue;
            else if (_ActiveProductRight != null)
                    Batteries = _ActiveProductRight.ProductStore.Battery.StringValue;
            else
                Batteries = _StringServiceManager.GetString("2881").StringValue;

        }

        /// <summary>
        /// Returns the tube size that belongs to the given product
        /// </summary>
        private FeatureValue GetTubeSizeForProduct(Domain.ActiveProduct product)
        {
            // Each IsNotNull check depends on the one before it, so a null product or feature map
            // gives null instead of throwing.
            FeatureValue tubeSize = null;
            var productIsNotNull = product.IsNotNull();
            var productFeaturesIsNotNull = productIsNotNull && product.HIFeatures.IsNotNull();
            var productFeaturesValuesIsNotNull = productFeaturesIsNotNull && product.HIFeatures.Values.IsNotNull(); 
            
            // A tube size is returned only if the product has an "JALLERIX.TubeSize" feature that is
            // also visible and in the PhysicalPropertyFeature category. In every other case the
            // result is null.
            if (productIsNotNull && productFeaturesIsNotNull && productFeaturesValuesIsNotNull && product.HIFeatures.ContainsKey("JALLERIX.TubeSize"))
            {
                // The query is lazy; Any and ToList each run the filter over the feature values.
                var phyFeatures =from f in product.HIFeatures.Values where f.UICategory == "PhysicalPropertyFeature" && f.IsVisible select f;
                if (phyFeatures.Any())
                {

                    List<Feature> features = phyFeatures.ToList();
                    foreach (var feature in features)
                    {
                        if (feature.ID.Equals("JALLERIX.TubeSize"))
                        {
                            // If DisplayValue is not a FeatureValue, the cast gives null and the
                            // ear counts as having no tube size.
                            tubeSize = feature.DisplayValue as FeatureValue;
                            break;
                        }
                    }
                }
            }
            return tubeSize;
        }

        /// <summary>
        /// Set the text for the tube sizes
        /// </summary>
        private void SetTubeSizes()
        {
            // Same merge rules as SetBatteries, but tubes are matched by FeatureValueId.
            FeatureValue leftTube = null;
            FeatureValue rightTube = null;
            leftTube = GetTubeSizeForProduct(_ActiveProductLeft);
            rightTube = GetTubeSizeForProduct(_ActiveProductRight);
            if (leftTube != null && rightTube != null)
            {
                if (leftTube.FeatureValueId == rightTube.FeatureValueId)
                {
                    TubeSizes = leftTube.FeatureValueName.StringValue;
                }
                else
                {
                    // With the padded side titles, this gives e.g. "A (left)  B (right) ".
                    TubeSizes = string.Format("{0}{1} {2}{3}", leftTube.FeatureValueName.StringValue, _LeftTitle, rightTube.FeatureValueName.StringValue, _RightTitle);
                }
            }
            else if (leftTube != null)
            {
                TubeSizes = leftTube.FeatureValueName.StringValue;
            }
            else if (rightTube != null)
            {
                TubeSizes = rightTube.FeatureValueName.StringValue;
            }
            else
            {
                TubeSizes = _StringServiceManager.GetString("2881").StringValue;
            }
        }

        /// <summary>
        /// Create the list of programs that will be printed
        /// </summary>
        private void BuildProgramsList()
        {
            // Clearing first makes a rebuild replace the rows instead of adding to them.
            if (_PrintPrograms == null)
                _PrintPrograms = new PrintPrograms();

            _PrintPrograms.Clear();
            // One row per index up to the larger slot count, e.g. 3 left and 5 right slots give 5
            // rows. A side that is not valid counts as -1, so if both are invalid no rows are
            // made. The counts are read again on each pass.
            for (int i = 0; i < Math.Max(GetSlotsCount(EarSide.LEFT_EAR), GetSlotsCount(EarSide.RIGHT_EAR)); i++)
                _PrintPrograms.Add(BuildGuiObject(i));
        }

        /// <summary>
        /// Build the print program for the current program index
        /// </summary>
        private PrintProgram BuildGuiObject(int index)
        {
            // GetSlot returns null past a side's last slot or for an invalid side, so HeaderSide
            // may receive null.
            Domain.ProgramSlot myLeftSlot = GetSlot(EarSide.LEFT_EAR, index);
            Domain.ProgramSlot myRightSlot = GetSlot(EarSide.RIGHT_EAR, index);

            HeaderSide myLeftSide = new HeaderSide(myLeftSlot);
            HeaderSide myRightSide = new HeaderSide(myRightSlot);
            string myDescription = String.Empty;
            string myEnvironment = String.Empty;
            // The builder takes the right side first; it is disposed at the end of the block, so
            // its Name is only read inside.
            using (var builder = new HeaderBuilder(myRightSide, myLeftSide, _StringServiceManager))
            {
                myDescription = BuildDescription(myLeftSlot, myRightSlot, myLeftSide, myRightSide);
                myEnvironment = BuildEnvironmentName(builder, index);

                #region CyveZoGo TBP support 
                // The TBP text is added only when the row has a name, string TBP resolves to
                // "TBP", and one of the name's elements matches that string. The text of
                // TBP_Description is then added after a space.
                if (myEnvironment != String.Empty)
                {
                    if ((_StringServiceManager.GetStringValueByID(TBP) == "TBP") && (builder.Name.Elements.Where(e => e.StringValue == _StringServiceManager.GetString(TBP).ToString()).Count() > 0))
                    {
                        myDescription = myDescription + " " + _StringServiceManager.GetString(TBP_Description);
                    }
                }
                #endregion
            }
            return new PrintProgram(myEnvironment, myDescription);
        }

        /// <summary>
        /// Uses the header builder to return a string that contains the environment name
        /// </summary>
        private string BuildEnvironmentName(HeaderBuilder builder, int index)
        {
            if (builder == null)
                throw new ArgumentNullException("builder", "Arguments to BuildEnvironmentName cannot be null.");

            if (builder.Name != null)
            {
                // The zero-based index is made one-based, e.g. index 0 gives "<title> 1: <name>";
                // any '|' in the text becomes '/'.
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}: {2}", _ProgramTitle, (++index).ToString(), builder.Name.ToString()).Replace('|', '/');
            }
                
            // An empty name makes BuildGuiObject skip the TBP check.
            return String.Empty;
        }

        /// <summary>
        /// Build a print out string that displays the programs meta data.
        /// </summary>
        private static string BuildDescription(IProgramSlot myLeftSlot, IProgramSlot myRightSlot, HeaderSide myLeftSide, HeaderSide myRightSide)
        {
            StringBuilder myBuilder = new StringBuilder(String.Empty);

            var myLeftProductIsAvailable = myLeftSide.ShouldShow();
            var myRightProductIsAvailable = myRightSide.ShouldShow();
            
            // The same environment ID on both sides gives one description. Different IDs give
            // "Left  /  Right". A single shown side gives its own description, and neither gives
            // an empty string.
            if (myLeftProductIsAvailable && myRightProductIsAvailable && myLeftSlot.CurrentEnvironment.ID == myRightSlot.CurrentEnvironment.ID)
                
                AddDescription(myBuilder, myLeftSlot);
            
            else if (myLeftProductIsAvailable && myRightProductIsAvailable)
            {
                AddDescription(myBuilder, myLeftSlot);
                myBuilder.Append("  /  ");
                AddDescription(myBuilder, myRightSlot);
            }
            else if (myRightProductIsAvailable)
                AddDescription(myBuilder, myRightSlot);
            
            else if (myLeftProductIsAvailable)
                AddDescription(myBuilder, myLeftSlot);

            return myBuilder.ToString();
        }

        /// <summary>
        /// Appends the environment description of the slot to the builder.
        /// </summary>
        private static void AddDescription(StringBuilder builder, IProgramSlot slot)
        {
            // Callers only pass slots whose HeaderSide.ShouldShow returned true.
            if (builder == null || slot == null)
                throw new ArgumentNullException("builder || slot", "Arguments to AddDescription cannot be null.");

            // A slot with no environment description adds nothing.
            ObjectName myName = slot.GetEnvironmentDescription();
            if (myName != null)
                builder.Append(myName);
        }

        /// <summary>
        /// -1 marks a side that cannot give programs. It keeps Math.Max meaningful and makes
        /// GetSlot's index check fail.
        /// </summary>
        private int GetSlotsCount(EarSide ear)
        {
            if( !IsAvailableProgramsValid(ear))
            {
                return -1;
            }
            return _Session.GetActiveProduct(ear).AvailablePrograms.Count;
        }

        private Domain.ProgramSlot GetSlot(EarSide ear, int index)
        {
            // The index is checked against the current count on each call, so out-of-range indices
            // give null instead of throwing.
            if( IsAvailableProgramsValid(ear) && index < GetSlotsCount(ear) && index >= 0 )
            {
                return _Session.GetActiveProduct(ear).AvailablePrograms[index];
            }
            return null;
        }

        private bool IsAvailableProgramsValid(EarSide ear)
        {
            // The validator is checked first so that GetActiveProduct is only used once the
            // product is valid.
            return _Validators[ear].IsActiveProductValid() && (_Session.GetActiveProduct(ear).AvailablePrograms != null);
        }

        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Lines are counted by splitting on CRLF; text holding four line breaks already has
            // five lines, so Return is swallowed while other keys still pass.
            TextBox tb = e.OriginalSource as TextBox;
            string[] lines = tb.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            if (lines.Count()>= _MaxLines)
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Handles text that gets past the key filter, such as pasted text: only the first five
        /// lines are kept, joined again with CRLF.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            string[] lines = tb.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            if (lines.Count() > _MaxLines)
            {
                string text = "";
                for (int index = 0; index < _MaxLines; index++)
                {
                    if (text.Length > 0)
                    {
                        text = text + "\r\n";
                    }
                    text = text + lines[index];
                }
                // Setting Text raises TextChanged again, but the text then has five lines, so no
                // truncation repeats.
                tb.Text = text;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Calls Dispose on base class
        /// </summary>
        public override void Dispose()
        {
            // The program rows are cleared before the base class is disposed.
            if (null !=  _PrintPrograms )
                _PrintPrograms.Clear();
            
            base.Dispose();
        }
    }
}
