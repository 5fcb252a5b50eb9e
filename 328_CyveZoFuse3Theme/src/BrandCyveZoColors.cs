/*
 * Holds a theme palette as static, publicly readable CyveZoColor properties, each built once from
 * a '#' string when the class is first used, and named by control family, part and state: idle,
 * hover, pressed, checked and disabled. Code outside this assembly cannot assign the properties,
 * because their setters are internal. It changes them through the two update methods, which pass
 * this class's type to helpers in the extensions namespace: one helper replaces a single colour by
 * name, the other copies colours in from another type. All state here is static, so a replacement
 * is seen by every reader that looks after it.
 */
using CyveZo.Fuse3.Theme.Extensions;
using System;

namespace CyveZo.Fuse3.Theme
{
    /// <summary>
    /// A static class, so there are no instances and only one palette per process. The first touch
    /// of any member runs every initializer below in textual order, and each creates its own
    /// CyveZoColor. Properties that share a string still hold separate objects, so replacing one
    /// never changes another.
    /// </summary>
    public static class BrandCyveZoColors
    {
        /// <summary>
        /// Replaces one colour, chosen by the property's name. The name must match a property below
        /// exactly, such as "CellBorderCyveZoColor"; what happens with an unknown or null name is
        /// decided inside the extension helper, not here. Code that read the property before the
        /// call keeps the earlier instance.
        /// </summary>
        public static void UpdateBrandCyveZoColorByName(string name, CyveZoColor cyvezoColor)
        {
            // The colour is passed first, then this class's type, then the name. That is the
            // reverse of this method's own parameter order, so keep it when editing the call. The
            // name is the property name as written, and suffix order differs between groups:
            // "TitleBackgroundHoverCyveZoColor" exists, but "TitleBackgroundCyveZoColorHover" does
            // not.
            CyveZoExtensions.UpdatePublicOrStaticFieldByName(cyvezoColor, typeof(BrandCyveZoColors), name);
        }

        /// <summary>
        /// The bulk counterpart of the by-name method. It takes a type instead of a name and value,
        /// and leaves to the extension helper which members of overrideType are matched and copied.
        /// Nothing here checks overrideType for null or for members that fail to match.
        /// </summary>
        public static void UpdateBrandCyveZoColorsByType(Type overrideType)
        {
            // The extension is called on this class's type, with overrideType as its argument. The
            // helper decides from that pairing which type is read and which is written. This
            // method adds no ordering, locking or validation of its own.
            typeof(BrandCyveZoColors).UpdatePublicOrStaticFieldsFromOneTypeToAnother(overrideType);
        }

        /// <summary>
        /// Disabled shades used across controls. The plain disabled value equals
        /// PrimarySegmentedForegroundDisabledCyveZoColor, but the two are separate instances and
        /// can be overridden independently.
        /// </summary>
        public static CyveZoColor DisabledCyveZoColor { get; internal set; } = new CyveZoColor("#FF6C757D");
        /// <summary>
        /// The pressed and disabled-disabled shades have no counterparts in other groups under
        /// these exact names. By-name updates must spell them as written.
        /// </summary>
        public static CyveZoColor DisabledPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FF495057");
        public static CyveZoColor DisabledDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#FF343A40");
        /// <summary>
        /// The four text colours are independent of the control groups, but their strings recur
        /// there. TertiaryText matches SecondaryControlBackgroundCyveZoColor and
        /// PrimaryControlCheckChecked, and QuaternaryText matches
        /// PrimaryControlBackgroundCyveZoColorHover.
        /// </summary>
        public static CyveZoColor PrimaryTextCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor SecondaryTextCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryTextCyveZoColor { get; internal set; } = new CyveZoColor("#FF2E4543");
        public static CyveZoColor QuaternaryTextCyveZoColor { get; internal set; } = new CyveZoColor("#FFF2F2F2");
        /// <summary>
        /// The primary control group puts its state after "CyveZoColor", as in
        /// PrimaryControlBackgroundCyveZoColorHover. Name-based updates need that order here, not
        /// the one the title, menu and navigation groups use.
        /// </summary>
        public static CyveZoColor PrimaryControlBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryControlBackgroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFF2F2F2");
        /// <summary>
        /// Pressed and Checked share one string for background, and one for foreground. Both
        /// foregrounds turn to "#FFFFFFFF" while the idle and hover foregrounds are "#FF000000", so
        /// the text colour flips when a primary control is pressed or checked.
        /// </summary>
        public static CyveZoColor PrimaryControlBackgroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor PrimaryControlBackgroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor PrimaryControlForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor PrimaryControlForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor PrimaryControlForegroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryControlForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// The primary border has one value for every state. No hover, pressed or checked variant
        /// is declared for it.
        /// </summary>
        public static CyveZoColor PrimaryControlBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        /// <summary>
        /// The check colours omit the CyveZoColor suffix entirely, so their exact names are
        /// PrimaryControlCheckHover, PrimaryControlCheckPressed, PrimaryControlCheckChecked and
        /// PrimaryControlCheckBorder. Hover, Pressed and Border share one string, and only Checked
        /// differs.
        /// </summary>
        public static CyveZoColor PrimaryControlCheckHover { get; internal set; } = new CyveZoColor("#FFB2B7BB");
        public static CyveZoColor PrimaryControlCheckPressed { get; internal set; } = new CyveZoColor("#FFB2B7BB");
        public static CyveZoColor PrimaryControlCheckChecked { get; internal set; } = new CyveZoColor("#FF2E4543");
        public static CyveZoColor PrimaryControlCheckBorder { get; internal set; } = new CyveZoColor("#FFB2B7BB");
        /// <summary>
        /// Secondary control backgrounds step through three strings: idle, then hover, then one
        /// shared by Pressed and Checked. The border at the end of the group uses that same pressed
        /// string.
        /// </summary>
        public static CyveZoColor SecondaryControlBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF2E4543");
        public static CyveZoColor SecondaryControlBackgroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FF293D3C");
        public static CyveZoColor SecondaryControlBackgroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FF273B39");
        public static CyveZoColor SecondaryControlBackgroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FF273B39");
        /// <summary>
        /// All four secondary control foregrounds share "#FFFFFFFF", so the text does not change
        /// between states unless one of them is overridden.
        /// </summary>
        public static CyveZoColor SecondaryControlForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor SecondaryControlForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor SecondaryControlForegroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor SecondaryControlForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor SecondaryControlBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF273B39");
        /// <summary>
        /// The tertiary group inverts at every non-idle state. The idle background is "#FF212527"
        /// and the hover, pressed and checked backgrounds are "#FFFFFFFF". The foreground goes the
        /// other way, "#FFFFFFFF" idle and "#FF000000" otherwise.
        /// </summary>
        public static CyveZoColor TertiaryControlBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor TertiaryControlBackgroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryControlBackgroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryControlBackgroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryControlForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryControlForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor TertiaryControlForegroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor TertiaryControlForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FF000000");
        /// <summary>
        /// The tertiary border keeps the idle background string, so the border matches the fill
        /// only in the idle state.
        /// </summary>
        public static CyveZoColor TertiaryControlBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        /// <summary>
        /// The list group declares state variants for the foreground only. Background, border and
        /// item border each have a single value, and there is no secondary list background.
        /// </summary>
        public static CyveZoColor PrimaryListBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryListForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        /// <summary>
        /// Hover and Checked share "#FF2E4543", and Pressed differs from them. So a checked list
        /// item looks like a hovered one, not a pressed one.
        /// </summary>
        public static CyveZoColor PrimaryListForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FF2E4543");
        public static CyveZoColor PrimaryListForegroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FF293D3C");
        public static CyveZoColor PrimaryListForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FF2E4543");
        public static CyveZoColor PrimaryListBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor PrimaryListItemBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFF2F2F2");
        /// <summary>
        /// The secondary list has only a foreground colour, the same string as
        /// PrimaryListForegroundCyveZoColor but a separate instance.
        /// </summary>
        public static CyveZoColor SecondaryListForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        /// <summary>
        /// The cell header group has Hover and Checked variants but no Pressed one. Code asking for
        /// a pressed header colour by name will find no such property here. Hover and Checked
        /// backgrounds share "#FFB2B7BB", which is also the header border string.
        /// </summary>
        public static CyveZoColor CellHeaderBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor CellHeaderBackgroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFB2B7BB");
        public static CyveZoColor CellHeaderBackgroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFB2B7BB");
        /// <summary>
        /// All three header foregrounds are "#FF000000", so header text looks the same in every
        /// state.
        /// </summary>
        public static CyveZoColor CellHeaderForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor CellHeaderForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor CellHeaderForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor CellHeaderBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFB2B7BB");
        /// <summary>
        /// Cells follow the header pattern, idle plus Hover and Checked, with no Pressed. The hover
        /// and checked backgrounds share "#FFDBDBDB" with CellBorderCyveZoColor, so a hovered or
        /// checked cell's fill matches its border.
        /// </summary>
        public static CyveZoColor CellBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor CellBackgroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFDBDBDB");
        public static CyveZoColor CellBackgroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFDBDBDB");
        public static CyveZoColor CellForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor CellForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor CellForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor CellBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFDBDBDB");
        /// <summary>
        /// The "Other" group has one background, foreground and border with no state variants.
        /// Background and border share the string "#E6000000", whose first two digits are not FF.
        /// </summary>
        public static CyveZoColor OtherBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#E6000000");
        public static CyveZoColor OtherForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor OtherBorderCyveZoColor { get; internal set; } = new CyveZoColor("#E6000000");
        /// <summary>
        /// Every primary button colour, background, foreground and border in all four states, is
        /// built from the same string, "#FFFF00FF". Each is still its own instance. Changing all
        /// twelve takes twelve by-name calls, or one by-type update from a type that declares them.
        /// </summary>
        public static CyveZoColor PrimaryButtonBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBackgroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBackgroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBackgroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonForegroundCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonForegroundCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonForegroundCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBorderCyveZoColorHover { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBorderCyveZoColorPressed { get; internal set; } = new CyveZoColor("#FFFF00FF");
        public static CyveZoColor PrimaryButtonBorderCyveZoColorChecked { get; internal set; } = new CyveZoColor("#FFFF00FF");
        /// <summary>
        /// From here on the state comes before "CyveZoColor", as in
        /// TitleBackgroundHoverCyveZoColor. Names passed to UpdateBrandCyveZoColorByName must
        /// follow that order for these groups.
        /// </summary>
        public static CyveZoColor TitleBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF131313");
        /// <summary>
        /// Title hover strings for background and border are both "#29FFFFFF". Pressed and Checked
        /// for both are "#7A000000", so a checked title looks the same as a pressed one.
        /// </summary>
        public static CyveZoColor TitleBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor TitleBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor TitleBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor TitleForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TitleForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TitleForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TitleForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// The title border repeats the background strings state by state. The border disappears
        /// into the fill unless one of the two is overridden alone.
        /// </summary>
        public static CyveZoColor TitleBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF131313");
        public static CyveZoColor TitleBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor TitleBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor TitleBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        /// <summary>
        /// Only the foreground has a disabled variant in the title group. No disabled background or
        /// border is declared.
        /// </summary>
        public static CyveZoColor TitleForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#66FFFFFF");
        /// <summary>
        /// The menu group repeats the title group's strings property for property. They are
        /// separate instances, so overriding a title colour leaves the matching menu colour
        /// unchanged.
        /// </summary>
        public static CyveZoColor MenuBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF131313");
        public static CyveZoColor MenuBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor MenuBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor MenuBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor MenuForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor MenuForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor MenuForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor MenuForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor MenuBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF131313");
        public static CyveZoColor MenuBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor MenuBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor MenuBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        /// <summary>
        /// The menu group, like the title group, declares a disabled variant for its foreground
        /// only.
        /// </summary>
        public static CyveZoColor MenuForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#66FFFFFF");
        /// <summary>
        /// Primary navigation matches the title pattern for hover and pressed. Its idle background
        /// and border are "#FF212527" instead, and its checked background and border are
        /// "#FF450045", so checked differs from pressed here, unlike in the title and menu groups.
        /// </summary>
        public static CyveZoColor PrimaryNavigationBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor PrimaryNavigationBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor PrimaryNavigationBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF450045");
        public static CyveZoColor PrimaryNavigationForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryNavigationForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryNavigationForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryNavigationBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor PrimaryNavigationBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor PrimaryNavigationBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF450045");
        public static CyveZoColor PrimaryNavigationForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#66FFFFFF");
        /// <summary>
        /// Secondary navigation uses opaque strings for every background state, and Pressed and
        /// Checked share "#FF6F757C".
        /// </summary>
        public static CyveZoColor SecondaryNavigationBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF373B3F");
        public static CyveZoColor SecondaryNavigationBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF45484A");
        public static CyveZoColor SecondaryNavigationBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FF6F757C");
        public static CyveZoColor SecondaryNavigationBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF6F757C");
        public static CyveZoColor SecondaryNavigationForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Hover is the only secondary navigation foreground that is not "#FFFFFFFF"; the pressed
        /// and checked foregrounds fall back to the idle string.
        /// </summary>
        public static CyveZoColor SecondaryNavigationForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FFB7BEC6");
        public static CyveZoColor SecondaryNavigationForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor SecondaryNavigationForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// All four secondary navigation borders share "#FF373B3F", which is also the idle
        /// background. The border stays fixed while the fill changes on hover, press and check.
        /// </summary>
        public static CyveZoColor SecondaryNavigationBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF373B3F");
        public static CyveZoColor SecondaryNavigationBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF373B3F");
        public static CyveZoColor SecondaryNavigationBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FF373B3F");
        public static CyveZoColor SecondaryNavigationBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF373B3F");
        public static CyveZoColor SecondaryNavigationForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#66FFFFFF");
        /// <summary>
        /// Tertiary navigation repeats the primary navigation strings property for property,
        /// including the "#FF450045" checked colours, but as independent instances.
        /// </summary>
        public static CyveZoColor TertiaryNavigationBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor TertiaryNavigationBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor TertiaryNavigationBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF450045");
        public static CyveZoColor TertiaryNavigationForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryNavigationForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryNavigationForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryNavigationBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor TertiaryNavigationBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#29FFFFFF");
        public static CyveZoColor TertiaryNavigationBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#7A000000");
        public static CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF450045");
        public static CyveZoColor TertiaryNavigationForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#66FFFFFF");
        /// <summary>
        /// Modal header and footer colours have no state variants. The header border equals the
        /// header background string, while the footer border has its own string, which
        /// ModalForegroundDisabledCyveZoColor reuses.
        /// </summary>
        public static CyveZoColor ModalHeaderBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFE7ECF0");
        public static CyveZoColor ModalHeaderForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor ModalHeaderBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFE7ECF0");
        public static CyveZoColor ModalFooterBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor ModalFooterForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor ModalFooterBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFD0D6DD");
        /// <summary>
        /// Modal background and the hover, pressed and checked borders all begin with 00, unlike
        /// every other group, while the idle border ModalBorderCyveZoColor does not.
        /// </summary>
        public static CyveZoColor ModalBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        /// <summary>
        /// These three background states repeat ModalBackgroundCyveZoColor's string.
        /// TertiaryFooterButtonBackgroundCyveZoColor and its three states also use "#00FFFFFF".
        /// </summary>
        public static CyveZoColor ModalBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor ModalBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor ModalBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        /// <summary>
        /// Modal foreground takes a different string at each state. Hover and Pressed reuse the
        /// secondary navigation hover and pressed background strings, and Checked reuses
        /// SecondaryNavigationForegroundHoverCyveZoColor's string.
        /// </summary>
        public static CyveZoColor ModalForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF212527");
        public static CyveZoColor ModalForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF45484A");
        public static CyveZoColor ModalForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FF6F757C");
        public static CyveZoColor ModalForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFB7BEC6");
        public static CyveZoColor ModalBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF53595E");
        /// <summary>
        /// After the idle border, the three state borders switch to "#00FFFFFF", the modal
        /// background string.
        /// </summary>
        public static CyveZoColor ModalBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor ModalBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor ModalBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        /// <summary>
        /// The modal disabled variant covers the foreground only and shares its string with
        /// ModalFooterBorderCyveZoColor.
        /// </summary>
        public static CyveZoColor ModalForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#FFD0D6DD");
        /// <summary>
        /// In the primary footer button, each border repeats the background of the same state.
        /// Pressed and Checked share "#B33182E0" for both, and the foreground stays "#FFFFFFFF"
        /// throughout.
        /// </summary>
        public static CyveZoColor PrimaryFooterButtonBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF348DF7");
        public static CyveZoColor PrimaryFooterButtonBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF67A9F9");
        public static CyveZoColor PrimaryFooterButtonBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#B33182E0");
        public static CyveZoColor PrimaryFooterButtonBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#B33182E0");
        public static CyveZoColor PrimaryFooterButtonForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryFooterButtonForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryFooterButtonForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryFooterButtonForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimaryFooterButtonBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FF348DF7");
        public static CyveZoColor PrimaryFooterButtonBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF67A9F9");
        public static CyveZoColor PrimaryFooterButtonBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#B33182E0");
        public static CyveZoColor PrimaryFooterButtonBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#B33182E0");
        /// <summary>
        /// The primary footer button declares a disabled background but no disabled foreground or
        /// border.
        /// </summary>
        public static CyveZoColor PrimaryFooterButtonBackgroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#8C737A7D");
        /// <summary>
        /// Secondary footer button strings have first two digits other than FF in every background
        /// and border state. As in the primary footer group, each border repeats the same-state
        /// background.
        /// </summary>
        public static CyveZoColor SecondaryFooterButtonBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#333390FF");
        public static CyveZoColor SecondaryFooterButtonBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#66B3D0F5");
        public static CyveZoColor SecondaryFooterButtonBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#210051B3");
        public static CyveZoColor SecondaryFooterButtonBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#210051B3");
        /// <summary>
        /// The secondary foreground Pressed and Checked share "#B32186FF", the idle foreground
        /// string with its first two digits changed to B3.
        /// </summary>
        public static CyveZoColor SecondaryFooterButtonForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF2186FF");
        public static CyveZoColor SecondaryFooterButtonForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF58A4FF");
        public static CyveZoColor SecondaryFooterButtonForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#B32186FF");
        public static CyveZoColor SecondaryFooterButtonForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#B32186FF");
        public static CyveZoColor SecondaryFooterButtonBorderCyveZoColor { get; internal set; } = new CyveZoColor("#333390FF");
        public static CyveZoColor SecondaryFooterButtonBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#66B3D0F5");
        public static CyveZoColor SecondaryFooterButtonBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#210051B3");
        public static CyveZoColor SecondaryFooterButtonBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#210051B3");
        /// <summary>
        /// Unlike the other footer groups, the secondary footer button declares disabled variants
        /// for both background and foreground.
        /// </summary>
        public static CyveZoColor SecondaryFooterButtonBackgroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#1F636A74");
        public static CyveZoColor SecondaryFooterButtonForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#8C666C70");
        /// <summary>
        /// All four tertiary footer backgrounds share "#00FFFFFF". Only the foreground and border
        /// change between states.
        /// </summary>
        public static CyveZoColor TertiaryFooterButtonBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor TertiaryFooterButtonBackgroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor TertiaryFooterButtonBackgroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        public static CyveZoColor TertiaryFooterButtonBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#00FFFFFF");
        /// <summary>
        /// Foreground and border repeat each other state by state. Hover uses the primary footer
        /// background string, and Pressed and Checked share "#B3348DF7".
        /// </summary>
        public static CyveZoColor TertiaryFooterButtonForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryFooterButtonForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF348DF7");
        public static CyveZoColor TertiaryFooterButtonForegroundPressedCyveZoColor { get; internal set; } = new CyveZoColor("#B3348DF7");
        public static CyveZoColor TertiaryFooterButtonForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#B3348DF7");
        public static CyveZoColor TertiaryFooterButtonBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor TertiaryFooterButtonBorderHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF348DF7");
        public static CyveZoColor TertiaryFooterButtonBorderPressedCyveZoColor { get; internal set; } = new CyveZoColor("#B3348DF7");
        public static CyveZoColor TertiaryFooterButtonBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#B3348DF7");
        /// <summary>
        /// The tertiary footer group's only disabled variant is for the foreground.
        /// </summary>
        public static CyveZoColor TertiaryFooterButtonForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#40BABDBF");
        /// <summary>
        /// The segmented background and border have no hover or pressed variants, only idle,
        /// Checked and CheckedDisabled. The idle background and border share "#FFD0D6DD", and the
        /// checked ones share "#FFFFFFFF".
        /// </summary>
        public static CyveZoColor PrimarySegmentedBackgroundCyveZoColor { get; internal set; } = new CyveZoColor("#FFD0D6DD");
        public static CyveZoColor PrimarySegmentedBackgroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// The CheckedDisabled background, and the border at the end of the group, use "#FFE7ECF0",
        /// the same string as ModalHeaderBackgroundCyveZoColor.
        /// </summary>
        public static CyveZoColor PrimarySegmentedBackgroundCheckedDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#FFE7ECF0");
        public static CyveZoColor PrimarySegmentedForegroundCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        /// <summary>
        /// Hover exists for the segmented foreground only. Its string matches
        /// PrimaryFooterButtonBackgroundCyveZoColor, while the idle and checked foregrounds share
        /// "#FF000000".
        /// </summary>
        public static CyveZoColor PrimarySegmentedForegroundHoverCyveZoColor { get; internal set; } = new CyveZoColor("#FF348DF7");
        public static CyveZoColor PrimarySegmentedForegroundCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FF000000");
        public static CyveZoColor PrimarySegmentedForegroundDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#FF6C757D");
        public static CyveZoColor PrimarySegmentedBorderCyveZoColor { get; internal set; } = new CyveZoColor("#FFD0D6DD");
        public static CyveZoColor PrimarySegmentedBorderCheckedCyveZoColor { get; internal set; } = new CyveZoColor("#FFFFFFFF");
        public static CyveZoColor PrimarySegmentedBorderCheckedDisabledCyveZoColor { get; internal set; } = new CyveZoColor("#FFE7ECF0");
    }
}
