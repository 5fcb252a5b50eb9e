/*
 * Builds lowercase element ids for web automation by joining the calling page's file name, the
 * element kind's EnumMember text and a caller-given id. For example, Id(Element.CheckBox, "Accept
 * Terms") called from Pages/Home.razor.cs gives "Home-check-box-Accept Terms", then
 * "Home-check-box-AcceptTerms", then "home-check-box-acceptterms". The side overload puts a side
 * word in front of the id. The Element enum supplies the middle segment, so its attribute values
 * form part of every id.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.Automation
{
    [System.Diagnostics.DebuggerDisplay("WebAutomation")]
    public static class A
    {
        public static string Id(Element element, string id, [CallerFilePath] string page = "")
        {
            // GetFileNameWithoutExtension also drops the directories, and a "razor.cs" ending is
            // stripped twice. "Home.razor.cs" becomes "Home.razor" and then "Home", while
            // "Home.cs" becomes "Home" in one step.
            page = page.EndsWith("razor.cs", StringComparison.OrdinalIgnoreCase)
                   ? Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(page))
                   : Path.GetFileNameWithoutExtension(page);

            // Whitespace is removed before lowercasing, so ids differing only in spaces or letter
            // case come out the same.
            return RemoveSpaces($"{page}-{element.ToEnumMemberAttributeString()}-{id}").ToLower();
        }

        /// <summary>
        /// The page is forwarded explicitly. Without that, the inner call's CallerFilePath would
        /// hold this file's path instead of the original caller's. EarSide.Left with "gain" gives
        /// the id "left-gain".
        /// </summary>
        public static string Id(Element element, string id, EarSide side, [CallerFilePath] string page = "")
            => Id(element, side.WebString() + "-" + id, page) ?? "";

        /// <summary>
        /// Values outside the four listed give an empty string, which leaves the id starting with a
        /// bare "-".
        /// </summary>
        public static string WebString(this EarSide side)
        {
            return side switch
            {
                EarSide.Left => "left",
                EarSide.Right => "right",
                EarSide.Both => "both",
                EarSide.None => "none",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// \s+ matches tabs and line breaks as well as spaces.
        /// </summary>
        private static string RemoveSpaces(this string input) => Regex.Replace(input, @"\s+", string.Empty);
        
        /// <summary>
        /// A new array is built on each access, listing Right before Left and leaving out Both and
        /// None.
        /// </summary>
        public static EarSide[] Sides => new[] { EarSide.Right, EarSide.Left };
    }

    /// <summary>
    /// Each Value becomes the middle id segment, so renaming a Value changes every id that uses
    /// that element.
    /// </summary>
    public enum Element
    {
        [System.Runtime.Serialization.EnumMember(Value = "undefined")]
        Undefined,

        [System.Runtime.Serialization.EnumMember(Value = "accordion")]
        Accordion,

        [System.Runtime.Serialization.EnumMember(Value = "accordion-item")]
        AccordionItem,

        [System.Runtime.Serialization.EnumMember(Value = "collapse")]
        Collapse,

        [System.Runtime.Serialization.EnumMember(Value = "button")]
        Button,

        [System.Runtime.Serialization.EnumMember(Value = "check-box")]
        CheckBox,

        [System.Runtime.Serialization.EnumMember(Value = "number")]
        Number,

        [System.Runtime.Serialization.EnumMember(Value = "input-text")]
        InputText,

        [System.Runtime.Serialization.EnumMember(Value = "input-date")]
        InputDate,

        [System.Runtime.Serialization.EnumMember(Value = "dropdown")]
        Dropdown,

        [System.Runtime.Serialization.EnumMember(Value = "dropdown-item")]
        DropdownItem,

        [System.Runtime.Serialization.EnumMember(Value = "select")]
        Select,

        [System.Runtime.Serialization.EnumMember(Value = "option")]
        Option,

        [System.Runtime.Serialization.EnumMember(Value = "link")]
        Link,

        [System.Runtime.Serialization.EnumMember(Value = "radio-button")]
        RadioButton,

        [System.Runtime.Serialization.EnumMember(Value = "toggle-button")]
        ToggleButton,

        [System.Runtime.Serialization.EnumMember(Value = "dialog")]
        Dialog,

        [System.Runtime.Serialization.EnumMember(Value = "list")]
        List,

        [System.Runtime.Serialization.EnumMember(Value = "list-item")]
        ListItem,

        [System.Runtime.Serialization.EnumMember(Value = "chart")]
        Chart,

        [System.Runtime.Serialization.EnumMember(Value = "label")]
        Label,

        [System.Runtime.Serialization.EnumMember(Value = "div")]
        Div,

        [System.Runtime.Serialization.EnumMember(Value = "span")]
        Span,

        [System.Runtime.Serialization.EnumMember(Value = "icon")]
        Icon,

        [System.Runtime.Serialization.EnumMember(Value = "carousel")]
        Carousel,

        [System.Runtime.Serialization.EnumMember(Value = "container")]
        Container,

        [System.Runtime.Serialization.EnumMember(Value = "error-box")]
        ErrorBox,

        [System.Runtime.Serialization.EnumMember(Value = "error-boxes")]
        ErrorBoxes,

        [System.Runtime.Serialization.EnumMember(Value = "input-file")]
        InputFile
    }
}
