/*
 * Parses consent HTML with AngleSharp, finds input elements whose name contains "chk", and sorts
 * them into mandatory and optional lists by their required attribute, recording the section
 * elements that enclose them. Process must be called first, since it builds the parsed document
 * that Document, RetrieveDocumentState and Dispose use. RetrieveDocumentState then applies a saved
 * comma-separated string such as "chk1=True,chk2=False" to the inputs, and StringifyOptionalInputs
 * writes the optional inputs back in that same format. Inputs are edited in place, so Document
 * returns the markup with checked and disabled attributes as last set.
 */
using AngleSharp.Html.Parser;
using AngleSharp.Html.Dom;
using AngleSharp.Dom;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class HTMLProcessor : IDisposable
    {        
        private const string INPUT_MARKUP = "input";
        private const string NAME_ATTR = "name";
        private const string REQUIRED_FIELD = "required";
        private const string ENDORSEMENT_IDENTIFICATION = "chk";
        private const string CHECKED_ATTR = "checked";
        private const string TRUE_VAL = "True";
        private const string DISABLED_ATTR = "disabled";
        private const string SECTION_MARKUP = "section";

        /// <summary>
        /// Raw HTML kept from the constructor until Process parses it.
        /// </summary>
        private string _Document;
        /// <summary>
        /// Null until Process runs.
        /// </summary>
        private IHtmlDocument _HtmlDocument;

        public string Document
        {
            get
            {
                // Inner markup of the root html element, so the html tag itself is left out and
                // only its children are returned.
                return _HtmlDocument.DocumentElement.InnerHtml;
            }
        }

        /// <summary>
        /// Filled by ParsePageContents in document order with inputs whose required attribute
        /// parses as true.
        /// </summary>
        public List<IElement> MandatoryInputs { get; private set; } = new List<IElement>();

        public List<IElement> OptionalInputs { get; private set; } = new List<IElement>();


        /// <summary>
        /// A set, so a section holding several inputs is stored once; null is added when an input
        /// has no enclosing section.
        /// </summary>
        public HashSet<IElement> MandatorySections { get; private set; } = new HashSet<IElement>();

        public HashSet<IElement> OptionalSections { get; private set; } = new HashSet<IElement>();
        
        public HTMLProcessor(string document)
        {
            _Document = document;
        }

        public void Process()
        {
            _HtmlDocument = new HtmlParser().ParseDocument(_Document);
            ParsePageContents();
        }

        /// <summary>
        /// Runs only when there are mandatory inputs or the saved string is non-empty; otherwise
        /// every input keeps the unchecked, disabled state set during Process.
        /// </summary>
        public void RetrieveDocumentState(string optionalFields)
        {
            if (MandatoryInputs?.Any() == true || (optionalFields?.Any() == true))

            {
                Dictionary<string, bool> optionalInputDictionary = new Dictionary<string, bool>();
                if (!string.IsNullOrWhiteSpace(optionalFields))
                {
                    //We are doing the below manipulation to ensure we will be able to recognize the new endorsements.
                    //The regex looks for the default identification string chk followed by digits and then =True or =False (e.g. chk230=True).
                    Regex regex = new Regex(string.Format(@"((?<key>{0}\d*)=(?<value>True|False))*", ENDORSEMENT_IDENTIFICATION), RegexOptions.IgnoreCase);
                    // Because the outer group is repeated with *, the regex also matches the empty
                    // string between entries; those matches have blank groups and are skipped
                    // below. For "chk1=True,chk2=False" the kept pairs are chk1 to true and chk2
                    // to false.
                    Match match = regex.Match(optionalFields);
                    while (match.Success)
                    {
                        var key = match.Groups["key"].Value;
                        var value = match.Groups["value"].Value;
                        bool isChecked = false;
                        if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value) && Boolean.TryParse(value, out isChecked))
                        {
                            // Add throws if the same key appears twice in the string.
                            optionalInputDictionary.Add(key, isChecked);
                        }
                        match = match.NextMatch();
                    }
                }

                // Mandatory inputs are always shown ticked and disabled, whatever the saved string
                // says.
                MandatoryInputs.ForEach(element =>
                {
                    element.SetAttribute(CHECKED_ATTR, TRUE_VAL);
                    element.SetAttribute(DISABLED_ATTR, DISABLED_ATTR);
                });

                OptionalInputs.ForEach(element =>
                {
                    var name = element.GetAttribute(NAME_ATTR);
                    // Keys are matched case-sensitively against the name attribute; optional
                    // inputs not listed in the string keep their current checked state.
                    if (optionalInputDictionary.ContainsKey(name))
                    {
                        if (optionalInputDictionary[name])
                        {
                            element.SetAttribute(CHECKED_ATTR, TRUE_VAL);
                        }
                        else
                        {
                            element.RemoveAttribute(CHECKED_ATTR);
                        }
                    }
                    // Every optional input ends disabled, listed or not.
                    element.SetAttribute(DISABLED_ATTR, DISABLED_ATTR);
                });
            }
        }

        public bool IsInputChecked(IElement input)
        {
            // A non-blank checked value counts as ticked; its text is not parsed.
            return !string.IsNullOrWhiteSpace(input?.GetAttribute(CHECKED_ATTR));
        }

        public string GetInputContent(IElement input)
        {
            if (input == null)
                return null;

            // Returns the parent's inner markup with the input's own markup cut out, which leaves
            // whatever sits beside the input; null when the input or its parent is missing.
            return input.ParentElement?.InnerHtml?.Replace(input.OuterHtml, string.Empty);
        }

        /// <summary>
        /// Sets checked to "True" or removes it, and then marks the input disabled.
        /// </summary>
        public void ChangeInputState(IElement input, bool isChecked, bool isEnabled)
        {
            if (isChecked)
            {
                input.SetAttribute(CHECKED_ATTR, TRUE_VAL);
            }
            else
            {
                input.RemoveAttribute(CHECKED_ATTR);
            }
            input.SetAttribute(DISABLED_ATTR, DISABLED_ATTR);
        }

        
        /// <summary>
        /// For optional inputs chk1 ticked and chk2 not, the result is "chk1=True,chk2=False", the
        /// form RetrieveDocumentState reads; with no optional inputs it is an empty string.
        /// </summary>
        public string StringifyOptionalInputs()
        {
            StringBuilder sb = new StringBuilder();
            if (OptionalInputs?.Any() == true)
            {
                foreach (var optionalInput in OptionalInputs)
                {
                    // A comma goes before every entry but the first.
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }
                    sb.Append($"{optionalInput.GetAttribute(NAME_ATTR)}={(!string.IsNullOrWhiteSpace(optionalInput.GetAttribute(CHECKED_ATTR)))}");
                }
            }
            return sb.ToString();
        }

        #region support methods

        /// <summary>
        /// Lazily yields each input whose name contains "chk" anywhere, such as chk230.
        /// </summary>
        private IEnumerable<IElement> FindInputElements()
        {
            if (string.IsNullOrWhiteSpace(ENDORSEMENT_IDENTIFICATION))
            {
                yield break;
            }
            else
            {
                var collection = _HtmlDocument?.GetElementsByTagName(INPUT_MARKUP);
                foreach (var item in collection)
                {
                    var name = item.GetAttribute(NAME_ATTR);
                    if (name?.Contains(ENDORSEMENT_IDENTIFICATION) == true)
                    {
                        yield return item;
                    }
                }
            }
        }

        private void ParsePageContents()
        {
            var inputElements = FindInputElements();
            var sectionElements = GetSectionElements();

            foreach (var element in inputElements)
            {
                // Only a required attribute that parses as true, in any letter case, makes the
                // input mandatory; a missing or unparsable value makes it optional.
                bool requred = Boolean.TryParse(element.GetAttribute(REQUIRED_FIELD), out requred) && requred;
                // Every found input starts unchecked and disabled before any saved state is
                // applied.
                ChangeInputState(element, false, false);
                if (requred)
                {
                    MandatoryInputs.Add(element);
                    // The first section in document order that contains the input, or null if none
                    // does.
                    MandatorySections.Add(sectionElements.FirstOrDefault(x => x.Contains(element)));
                }
                else
                {
                    OptionalInputs.Add(element);
                    OptionalSections.Add(sectionElements.FirstOrDefault(x => x.Contains(element)));
                }
            }
        }

        private IEnumerable<IElement> GetSectionElements()
        {
            // Materialized once so ParsePageContents searches the same list for every input.
            return _HtmlDocument?.GetElementsByTagName(SECTION_MARKUP)?.ToList();
        }
        #endregion

        public void Dispose()
        {
            // Requires Process to have run, since the parsed document is created there.
            _HtmlDocument.Dispose();
        }
    }
}
