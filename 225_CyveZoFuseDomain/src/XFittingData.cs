/*
 * Holds fitting data as an XML document and keeps a typed FittingData model and per-section XML in
 * step with it. Deserialize joins string fragments, wraps them in a FittingData root if needed,
 * parses them and replaces the document content. CreateFittingData then checks the root, turns it
 * into the model and calls PopulateFields, which caches the left and right product, questions and
 * others elements and the product IDs. Serialize stamps the session save time and refreshes the
 * same cache from the model. The string properties expose the cached elements as XML text, and
 * Others also appends audiograms taken from Session.Instance.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;


namespace CyveZo.Fuse.Domain
{
    public class XFittingData : XDocument
    {
        /// <summary>
        /// Typed model built from the document root by CreateFittingData, or assigned directly
        /// through FittingData; every cached element below is derived from it.
        /// </summary>
        private FittingData _FittingData;
        private const string ActiveProductElementName = "Product";

        /// <summary>
        /// Cached by PopulateFields and returned as text by the matching string properties; they
        /// are not rebuilt when the document or model changes until PopulateFields runs again.
        /// </summary>
        private XElement LeftProductElement;
        private XElement RightProductElement;
        private XElement QuestionsElement;
        private XElement OthersElement;
        
        public XFittingData()
            : base()
        {
            // Defaults only. DataFileVersion can later be replaced by the version of a loaded
            // product, while the other three versions have private setters and are assigned only
            // here.
            this.DataFileVersion = new Version(2, 0);
            this.ProductDataVersion = new Version(2, 0);
            this.QuestionDataVersion = new Version(1, 0);
            this.OthersDataVersion = new Version(1, 0);
        }
        #region Properties
        /// <summary>
        /// Gets or sets the fitting data that represents the serialized
        /// structure of XFittingData.
        /// </summary>
        public FittingData FittingData
        {
            get { return this._FittingData; }
            set { this._FittingData = value; }
        }
        /// <summary>
        /// Gets the data file version.
        /// </summary>
        public Version DataFileVersion { get; private set; }
        /// <summary>
        /// Gets the product data version.
        /// </summary>
        public Version ProductDataVersion { get; private set; }
        /// <summary>
        /// Gets the questions data version.
        /// </summary>
        public Version QuestionDataVersion { get; private set; }
        /// <summary>
        /// Gets the others data version.
        /// </summary>
        public Version OthersDataVersion { get; private set; }
        /// <summary>
        /// Gets the left product ID.
        /// </summary>
        public string LeftProductID { get; private set; }
        /// <summary>
        /// Gets the right product ID.
        /// </summary>
        public string RightProductID { get; private set; }
        #endregion
        /// <summary>
        /// Creates the fitting data structure. This is important when
        /// fitting data is being read by the system.
        /// </summary>
        private void CreateFittingData()
        {
            // Cleared first so that a failed load leaves no model from an earlier load. Errors are
            // passed to ExceptionHandler and not rethrown, and a failure before PopulateFields
            // leaves the cached elements and IDs as they were.
            this._FittingData = null;
            try
            {
                // Document on an XDocument is the document itself, so the root element must be
                // named FittingData; Deserialize(string[]) wraps its input to meet this.
                XElement rootElement = this.Document.Element("FittingData");
                if (rootElement == null)
                {
                    throw ExceptionFactory.DFuseException("Data has an invalid schema.");
                }

                // Counts only direct Product children of the root: zero, one or two are accepted,
                // three or more are rejected.
                if (rootElement.Elements(ActiveProductElementName).Count() > 2)
                {
                    throw ExceptionFactory.DFuseException("Data being loaded has more than 2 products.");
                }
                this._FittingData = rootElement.FromXElement<FittingData>();
                if (this._FittingData == null)
                {
                    throw ExceptionFactory.DFuseException("No Fitting data being loaded.");
                }

                this.PopulateFields();

                // Takes the first non-null product with a non-empty ID; if none exists,
                // DataFileVersion keeps its previous value, such as 2.0 from the constructor.
                ActiveProductElement info = this._FittingData.ActiveProducts.FirstOrDefault(x => x != null && String.IsNullOrEmpty(x.ID) == false);
                if (info != null)
                {
                    this.DataFileVersion = new Version(info.MajorVersion, info.MinorVersion);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
        }

        /// <summary>
        /// Gets the left side product XML.
        /// </summary>
        public string LeftProduct
        {
            get
            {
                if (this.LeftProductElement != null)
                {
                    return this.LeftProductElement.ToString();
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// Gets the right side product XML.
        /// </summary>
        public string RightProduct
        {
            get
            {
                if (this.RightProductElement != null)
                {
                    return this.RightProductElement.ToString();
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// Gets the questions XML.
        /// </summary>
        public string Questions
        {
            get
            {
                if (this.QuestionsElement != null)
                {
                    return this.QuestionsElement.ToString();
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// Gets the others XML.
        /// </summary>
        public string Others
        {
            get
            {
                // Rebuilt on every read and written back to the cached field, so the text reflects
                // the session audiograms at the time of the call.
                this.OthersElement = this.GetOthersElement();
                if (this.OthersElement != null)
                {
                    return this.OthersElement.ToString();
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// Serializes data to prepare for save to file.
        /// </summary>
        public void Serialize()
        {
            // Set only while empty, so repeated calls to Serialize keep the first save timestamp.
            if (Session.Instance.TimestampSave == null)
            {
                Session.Instance.TimestampSave = DateTimeOffset.UtcNow;
            }

            this.PopulateFields();
        }
        /// <summary>
        /// Deserialize from a single data string.
        /// </summary>
        public void Deserialize(params string[] fragments)
        {
            // A null array is ignored, and null entries inside it are skipped rather than failing.
            if (fragments == null)
            {
                return;
            }

            StringBuilder builder = new StringBuilder();
            foreach (string fragment in fragments)
            {
                if (fragment != null)
                {
                    builder.Append(fragment);
                }
            }
            string data = builder.ToString();

            // The check is literal and case-insensitive. For example, fragments "<Product/>" and
            // "<Questions/>" join to "<Product/><Questions/>", which does not start with
            // "<FittingData>" and so becomes "<FittingData><Product/><Questions/></FittingData>".
            // Text that starts with whitespace or with a FittingData tag that has attributes is
            // also wrapped.
            string dataStartString = string.Format(CultureInfo.InvariantCulture, "<{0}>", "FittingData");
            if (!data.StartsWith(dataStartString, StringComparison.OrdinalIgnoreCase))
            {
                data = string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>", "FittingData", data);
            }

            try
            {
                // Parsing happens before the document is cleared, so malformed input is reported
                // through ExceptionHandler and leaves the current content in place.
                XElement element = XElement.Parse(data);
                this.Deserialize(element);
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
        }

        /// <summary>
        /// Deserialize from an XML element.
        /// </summary>
        public void Deserialize(XElement data)
        {
            if (data == null)
            {
                return;
            }
            // remove all existing nodes before adding
            this.RemoveNodes();
            // An XDocument can hold only one root element, so the existing nodes must be removed
            // before this Add; the new root is then read back by CreateFittingData.
            this.Add(data);
            this.CreateFittingData();
        }

        /// <summary>
        /// Populates the public properties from the private member data.
        /// </summary>
        private void PopulateFields()
        {
            // Besides caching the elements, GetProductElement sets LeftProductID and
            // RightProductID as a side effect.
            this.LeftProductElement = this.GetProductElement(EarSide.LEFT_EAR);
            this.RightProductElement = this.GetProductElement(EarSide.RIGHT_EAR);
            this.OthersElement = this.GetOthersElement();
            this.QuestionsElement = this.GetQuestionsElement();
        }
        /// <summary>
        /// Sets the feature tube size, if mirror image is required. A-R becomes B-L etc. used for CIC.
        /// </summary>
        private void SetFeatureTubeSize(CyveZo.Fuse.DomainFeatures.Feature feature, String tubeSize, bool isProductUpgraded, EarSide side)
        {
            char R = 'R';
            char L = 'L';
            char A = 'A';
            char B = 'B';

            string newTubeSize = String.Empty;

            // Replace swaps every matching character. On the left ear an upgraded product turns
            // 'B' into 'L' and any other turns 'L' into 'B'; on the right ear, 'A' into 'R' or 'R'
            // into 'A'. For example, "2-L" on the left ear without an upgrade becomes "2-B".
            if (side == EarSide.LEFT_EAR)
            {
                newTubeSize = tubeSize.Replace(isProductUpgraded ? B : L, isProductUpgraded ? L : B);
            }
            else
            {
                newTubeSize = tubeSize.Replace(isProductUpgraded ? A : R, isProductUpgraded ? R : A);
            }

            // The new size is applied only if it is a key of the feature's Values; otherwise the
            // feature keeps its current value.
            if (feature != null && feature.Values.ContainsKey(newTubeSize))
            {
                feature.Value = feature.Values[newTubeSize];
            }
        }
        /// <summary>
        /// Sets the feature.
        /// </summary>
        private void SetFeature(Feature feature, string value)
        {
            // A null feature or an empty value leaves the feature unchanged.
            if (feature == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(value))
            {
                return;
            }

            #region Value is null
            // The literal text "null" matches what CreateAttribute writes for a null value, so it
            // clears the value on read.
            if (value == "null")
            {
                feature.Value = null;
                return;
            }
            #endregion
            #region Feature is EVFT
            if (feature is EVFT)
            {
                EVFT evft = feature as EVFT;
                try
                {
                    string[] evftValues = Utils.ConvertStringToArray(value);
                    // ToArray runs before the assignment, so if any entry fails to convert, the
                    // EVFT value stays unchanged and the error goes to ExceptionHandler.
                    evft.Value = evftValues.Select(p => Convert.ToInt32(p)).ToArray();
                }
                catch (Exception err)
                {
                    ExceptionHandler.HandleException(err);
                }
            }
            #endregion
            #region Feature has no values
            else if (feature.Values == null || feature.Values.Count() == 0)
            {
                try
                {
                    // The target type comes from the current value, so a feature whose value is
                    // null is left untouched. For example, a current int 3 and the text "5" give
                    // int 5.
                    if (feature.Value != null)
                    {
                        Type type = feature.Value.GetType();
                        feature.Value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception err)
                {
                    ExceptionHandler.HandleException(err);
                }
            }
            #endregion
            #region Values include the value
            else
            {
                // The text is looked up as a key of Values; an unknown key resets the feature to
                // DefaultFeatureValue instead of keeping the old value.
                if (feature.Values.ContainsKey(value))
                {
                    feature.Value = feature.Values[value];
                    return;
                }
                feature.Value = feature.DefaultFeatureValue;
            }
            #endregion
        }
        /// <summary>
        /// Sets the feature Enabled property based on value of the feature instance.
        /// </summary>
        private void SetFeatureIsEnabledBasedOnValue(Feature feature)
        {
            if (feature != null)
            {
                // Enabled is true only when Value is a boxed bool equal to true; null or a value
                // of any other type gives false.
                feature.Enabled = (feature.Value is bool && (bool)feature.Value);
            }
        }
        /// <summary>
        /// Creates an XML attribute.
        /// </summary>
        private XAttribute CreateAttribute(string name, object value)
        {
            if (name == null)
            {
                throw new Exception("The 'name' parameter cannot be null");
            }

            // A null value is written as the text "null", which SetFeature turns back into a null
            // value when reading.
            if (value == null)
            {
                return new XAttribute(name, "null");
            }

            #region Feature values
            if (value is FeatureValue)
            {
                // A FeatureValue is written by its FeatureValueId, and a missing ID is also
                // written as "null".
                string fval = ((FeatureValue)value).FeatureValueId;
                return new XAttribute(name, fval == null ? "null" : fval);
            }
            #endregion

            // Other values are left to XAttribute to convert to text.
            return new XAttribute(name, value);
        }
        /// <summary>
        /// Gets the active product element.
        /// </summary>
        private XElement GetProductElement(EarSide ear)
        {
            XElement productElement = null;

            if (this._FittingData != null)
            {
                // Uses the first product for the requested side, and any further product for the
                // same side is ignored.
                ActiveProductElement activeProduct = this._FittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == ear);
                if (activeProduct != null)
                {
                    productElement = activeProduct.ToXElement(XFittingData.ActiveProductElementName);
                }
                // IDs are reset to empty when no product matches, but only while a model exists;
                // with no model they keep their previous values.
                if (ear == EarSide.LEFT_EAR)
                {
                    this.LeftProductID = activeProduct != null ? activeProduct.ID : String.Empty;
                }
                else
                {
                    this.RightProductID = activeProduct != null ? activeProduct.ID : String.Empty;
                }
            }
            return productElement;
        }
        /// <summary>
        /// Gets the questions element.
        /// </summary>
        private XElement GetQuestionsElement()
        {
            XElement questions = null;

            if (this._FittingData != null && this._FittingData.Questions != null)
            {
                questions = this._FittingData.Questions.ToXElement();
            }
            return questions;
        }
        /// <summary>
        /// Gets the others (Audiogram) element.
        /// </summary>
        private XElement GetOthersElement()
        {
            XElement others = null;

            if (this._FittingData != null && this._FittingData.Others != null)
            {
                others = this._FittingData.Others.ToXElement();
                // An Audiograms element with one Audiogram per side is appended to the serialized
                // others data, with the left ear first.
                others.Add(new XElement("Audiograms", this.CreateAudiogramElement(EarSide.LEFT_EAR), this.CreateAudiogramElement(EarSide.RIGHT_EAR)));
            }
            return others;
        }
        /// <summary>
        /// Creates an Audiogram element.
        /// </summary>
        private XElement CreateAudiogramElement(EarSide side)
        {
            XElement audiogram = new XElement("Audiogram", new XAttribute("EarSide", side));
            XElement ac = new XElement("AirConduction");
            XElement insituAc = new XElement("InSituAirConduction");
            XElement bc = new XElement("BoneConduction");
            XElement ldl = new XElement("LoudnessDiscomfort");
            XElement insituLdl = new XElement("InSitueLoudnessDiscomfort");
            XElement mostComfortable = new XElement("MostComfortable");

            // When the session has no audiogram for this side, the element carries only its
            // EarSide attribute and no curve children.
            Audiogram audiogramsession = Session.Instance.Audiograms[side];

            if (audiogramsession != null)
            {
                SysCurve curve = audiogramsession.GetConventionalACCurve();
                // Curves are written in a fixed order: conventional and in-situ air conduction,
                // bone conduction, conventional and in-situ loudness discomfort, then most
                // comfortable. A curve without points still produces its empty child element.
                IEnumerable<XElement> pointElements = this.MakePointElements(curve.Pairs.Values);
                if (pointElements != null) ac.Add(pointElements);

                curve = audiogramsession.GetInSituACCurve();
                pointElements = this.MakePointElements(curve.Pairs.Values);
                if (pointElements != null) insituAc.Add(pointElements);

                curve = audiogramsession.BoneConduction;
                pointElements = this.MakePointElements(curve.Pairs.Values);
                if (pointElements != null) bc.Add(pointElements);

                curve = audiogramsession.GetConventionalLDLCurve();
                pointElements = this.MakePointElements(curve.Pairs.Values);
                if (pointElements != null) ldl.Add(pointElements);

                curve = audiogramsession.GetInSituLDLCurve();
                pointElements = this.MakePointElements(curve.Pairs.Values);
                if (pointElements != null) insituLdl.Add(pointElements);

                curve = audiogramsession.MostComfortable;
                pointElements = this.MakePointElements(curve.Pairs.Values);
                if (pointElements != null) mostComfortable.Add(pointElements);

                audiogram.Add(ac, insituAc, bc, ldl, insituLdl, mostComfortable);
            }
            return audiogram;
        }
        /// <summary>
        /// Makes elements for the points.
        /// </summary>
        private IEnumerable<XElement> MakePointElements(IList<SysCurvePoint> points)
        {
            if (points == null)
            {
                return null;
            }
            // Select is lazy; the Point elements are created when XElement.Add enumerates them,
            // with one element per point carrying five attributes.
            return points.Select(p => new XElement("Point", new XAttribute("Frequency", p.Frequency),
                                               new XAttribute("Intensity", p.Intensity),
                                               new XAttribute("MaskingIntensity", p.MaskingIntensity),
                                               new XAttribute("IsMasked", p.IsMasked),
                                               new XAttribute("IsNoResponse", p.IsNoResponse)));
        }
    }
}
