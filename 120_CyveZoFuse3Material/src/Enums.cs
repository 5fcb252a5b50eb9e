/*
 * Declares the shared value sets and contracts of the material layout library: enums for
 * directions, breakpoint sizes, skeleton kinds, themes, thickness presets, section chain styles
 * and snackbar modes, plus three interfaces. None of the enums here gives explicit numbers, so
 * each member's value is its zero-based position and the first member is what an unassigned field
 * holds. IMaterialAddChild pairs a column-change event and its notifier with per-size column
 * queries and a breakpoint callback. IMaterialHeaderViewModel describes a titled header with a
 * close command. IMaterialItem exposes read-only size and uniform values that the interface lets
 * callers change only through its Set methods.
 */
namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Fifteen side selections: the four single sides at 0 to 3, Horizontal and Vertical at 4 and
    /// 5, four corners at 6 to 9, four AllBut sides at 10 to 13 and All at 14. Inserting a member
    /// anywhere but the end shifts the value of every member after it.
    /// </summary>
    public enum Directions
    {
        Left,
        Top,
        Right,
        Bottom,
        Horizontal,
        Vertical,
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft,
        AllButLeft,
        AllButTop,
        AllButRight,
        AllButBottom,
        All,
    }

    /// <summary>
    /// Contract that ties a column-change event to queries for column count, offsets and column
    /// object at a given size.
    /// </summary>
    public interface IMaterialAddChild
    {
        event MaterialColumnChangedEventHandler MaterialColumnChangedEvent;

        /// <summary>
        /// Public notifier paired with the event above; when and how it raises the event is left to
        /// each implementer.
        /// </summary>
        void MaterialColumnChanged();

        /// <summary>
        /// Each getter in this group takes one MaterialSizes value and must assign
        /// isSizeOverwritten on every return path, since it is an out parameter, so a caller gets
        /// both the number and the flag from one call.
        /// </summary>
        int GetMaterialColumnColumns(MaterialSizes materialSize, out bool isSizeOverwritten);

        int GetMaterialColumnLeftOffset(MaterialSizes materialSize, out bool isSizeOverwritten);

        int GetMaterialColumnRightOffset(MaterialSizes materialSize, out bool isSizeOverwritten);

        /// <summary>
        /// Object form of the same per-size query, also reporting isSizeOverwritten.
        /// </summary>
        MaterialColumn GetMaterialColumn(MaterialSizes materialSize, out bool isSizeOverwritten);

        /// <summary>
        /// Takes a single MaterialSizes value; it is the contract's only member that pushes a size
        /// in rather than querying with one.
        /// </summary>
        void ParentBreakpointChanged(MaterialSizes materialSize);
    }

    /// <summary>
    /// Header settings with a title and a close button; every member has both a getter and a
    /// setter, so each can be assigned from outside.
    /// </summary>
    public interface IMaterialHeaderViewModel
    {
        #region Properties

        string CloseButtonAutomationId { get; set; }

        /// <summary>
        /// Typed object so the tooltip may be text or any other content.
        /// </summary>
        object CloseButtonToolTip { get; set; }

        bool CloseButtonToolTipServiceShowOnDisabled { get; set; }

        /// <summary>
        /// ICommand from System.Windows.Input; CloseCommandParameter is typed object to match the
        /// argument of ICommand's Execute and CanExecute.
        /// </summary>
        System.Windows.Input.ICommand CloseCommand { get; set; }

        object CloseCommandParameter { get; set; }

        /// <summary>
        /// Typed object, like the tooltip, so the title is not limited to a string.
        /// </summary>
        object Title { get; set; }
        #endregion
    }

    /// <summary>
    /// Controls cannot implement IMaterialItem because they have predefined behaviour and code-behind.
    /// Views can implement IMaterialItem.
    /// </summary>
    public interface IMaterialItem
    {
        /// <summary>
        /// Get-only here; SetWidth, SetHeight and SetWidthAndHeight are the interface's ways to
        /// change these two.
        /// </summary>
        MaterialAllSizes MaterialWidth { get; }

        MaterialAllSizes MaterialHeight { get; }

        object Content { get; set; }

        object ToolTip { get; set; }

        /// <summary>
        /// One flag with two setters below, one named for width and one for height; the interface
        /// does not say how they differ.
        /// </summary>
        bool IsUniform { get; }

        void SetWidth(MaterialAllSizes width);
        

        void SetHeight(MaterialAllSizes height);
        

        void SetWidthAndHeight(MaterialAllSizes width, MaterialAllSizes height);

        void SetIsUniformByWidth(bool isUniform);

        void SetIsUniformByHeight(bool isUniform);
    }

    /// <summary>
    /// Five breakpoint sizes, XSmall at 0 to XLarge at 4, in the same order as the five constants
    /// of MaterialBreakpointSizes, MaterialColumnTotal, MaterialGutterSizes, MaterialMarginSizes
    /// and MaterialPaddingSizes.
    /// </summary>
    public enum MaterialSizes
    {
        XSmall,
        Small,
        Medium,
        Large,
        XLarge
    }

    /// <summary>
    /// Eighteen skeleton kinds with None at 0 as the default; None, NoneDisabled and NoneHitTest
    /// come first, ahead of the content-shaped kinds.
    /// </summary>
    public enum MaterialSkeletonType
    {
        None,
        NoneDisabled,
        NoneHitTest,
        Cards,
        CardsSmall,
        ImageText,
        TextImage,
        ContentImage,
        ImageContent,
        TextImageVertical,
        ImageTextVertical,
        Text,
        Items,
        Content,
        Image,
        CardText,
        CardContentText,
        CardImageText
    }   

    /// <summary>
    /// Light is 0 and therefore the value of an unset field.
    /// </summary>
    public enum MaterialTheme
    {
        Light,
        Dark,
    }

    /// <summary>
    /// Auto at 0, then nine size tiers from XXXSmall to XXXLarge, each a block of 22 members:
    /// eleven positive sides, then the same eleven as Negative. Within each half the side order is
    /// Left, Top, Right, Bottom, Horizontal, Vertical, AllButLeft, AllButTop, AllButRight,
    /// AllButBottom and the plain all-sides form, so a value is 1 + tier × 22 + (11 if negative) +
    /// side. For example MaterialSmallThickness is 1 + 3 × 22 + 0 + 10 = 77, and the last member,
    /// MaterialXXXLargeNegativeThickness, is 1 + 8 × 22 + 11 + 10 = 198. Side offsets differ from
    /// Directions, whose AllButLeft is 10 where here it is 6, so the two enums do not line up by
    /// number.
    /// </summary>
    public enum MaterialThicknessValue
    {
        Auto,

        /// <summary>
        /// The nine tier names match those of MaterialGridLengthSizes and MaterialValues other than
        /// NONE.
        /// </summary>
        MaterialXXXSmallLeftThickness,
        MaterialXXXSmallTopThickness,
        MaterialXXXSmallRightThickness,
        MaterialXXXSmallBottomThickness,
        MaterialXXXSmallHorizontalThickness,
        MaterialXXXSmallVerticalThickness,        
        MaterialXXXSmallAllButLeftThickness,
        MaterialXXXSmallAllButTopThickness,
        MaterialXXXSmallAllButRightThickness,
        MaterialXXXSmallAllButBottomThickness,
        MaterialXXXSmallThickness,

        /// <summary>
        /// Negative half of the tier: same side order as the positive half, offset by 11.
        /// </summary>
        MaterialXXXSmallLeftNegativeThickness,
        MaterialXXXSmallTopNegativeThickness,
        MaterialXXXSmallRightNegativeThickness,
        MaterialXXXSmallBottomNegativeThickness,
        MaterialXXXSmallHorizontalNegativeThickness,
        MaterialXXXSmallVerticalNegativeThickness,
        MaterialXXXSmallAllButLeftNegativeThickness,
        MaterialXXXSmallAllButTopNegativeThickness,
        MaterialXXXSmallAllButRightNegativeThickness,
        MaterialXXXSmallAllButBottomNegativeThickness,
        MaterialXXXSmallNegativeThickness,

        MaterialXXSmallLeftThickness,
        MaterialXXSmallTopThickness,
        MaterialXXSmallRightThickness,
        MaterialXXSmallBottomThickness,
        MaterialXXSmallHorizontalThickness,
        MaterialXXSmallVerticalThickness,
        MaterialXXSmallAllButLeftThickness,
        MaterialXXSmallAllButTopThickness,
        MaterialXXSmallAllButRightThickness,
        MaterialXXSmallAllButBottomThickness,
        MaterialXXSmallThickness,

        MaterialXXSmallLeftNegativeThickness,
        MaterialXXSmallTopNegativeThickness,
        MaterialXXSmallRightNegativeThickness,
        MaterialXXSmallBottomNegativeThickness,
        MaterialXXSmallHorizontalNegativeThickness,
        MaterialXXSmallVerticalNegativeThickness,
        MaterialXXSmallAllButLeftNegativeThickness,
        MaterialXXSmallAllButTopNegativeThickness,
        MaterialXXSmallAllButRightNegativeThickness,
        MaterialXXSmallAllButBottomNegativeThickness,
        MaterialXXSmallNegativeThickness,

        MaterialXSmallLeftThickness,
        MaterialXSmallTopThickness,
        MaterialXSmallRightThickness,
        MaterialXSmallBottomThickness,
        MaterialXSmallHorizontalThickness,
        MaterialXSmallVerticalThickness,
        MaterialXSmallAllButLeftThickness,
        MaterialXSmallAllButTopThickness,
        MaterialXSmallAllButRightThickness,
        MaterialXSmallAllButBottomThickness,
        MaterialXSmallThickness,

        MaterialXSmallLeftNegativeThickness,
        MaterialXSmallTopNegativeThickness,
        MaterialXSmallRightNegativeThickness,
        MaterialXSmallBottomNegativeThickness,
        MaterialXSmallHorizontalNegativeThickness,
        MaterialXSmallVerticalNegativeThickness,
        MaterialXSmallAllButLeftNegativeThickness,
        MaterialXSmallAllButTopNegativeThickness,
        MaterialXSmallAllButRightNegativeThickness,
        MaterialXSmallAllButBottomNegativeThickness,
        MaterialXSmallNegativeThickness,

        MaterialSmallLeftThickness,
        MaterialSmallTopThickness,
        MaterialSmallRightThickness,
        MaterialSmallBottomThickness,
        MaterialSmallHorizontalThickness,
        MaterialSmallVerticalThickness,
        MaterialSmallAllButLeftThickness,
        MaterialSmallAllButTopThickness,
        MaterialSmallAllButRightThickness,
        MaterialSmallAllButBottomThickness,
        MaterialSmallThickness,

        MaterialSmallLeftNegativeThickness,
        MaterialSmallTopNegativeThickness,
        MaterialSmallRightNegativeThickness,
        MaterialSmallBottomNegativeThickness,
        MaterialSmallHorizontalNegativeThickness,
        MaterialSmallVerticalNegativeThickness,
        MaterialSmallAllButLeftNegativeThickness,
        MaterialSmallAllButTopNegativeThickness,
        MaterialSmallAllButRightNegativeThickness,
        MaterialSmallAllButBottomNegativeThickness,
        MaterialSmallNegativeThickness,

        MaterialMediumLeftThickness,
        MaterialMediumTopThickness,
        MaterialMediumRightThickness,
        MaterialMediumBottomThickness,
        MaterialMediumHorizontalThickness,
        MaterialMediumVerticalThickness,
        MaterialMediumAllButLeftThickness,
        MaterialMediumAllButTopThickness,
        MaterialMediumAllButRightThickness,
        MaterialMediumAllButBottomThickness,
        MaterialMediumThickness,

        MaterialMediumLeftNegativeThickness,
        MaterialMediumTopNegativeThickness,
        MaterialMediumRightNegativeThickness,
        MaterialMediumBottomNegativeThickness,
        MaterialMediumHorizontalNegativeThickness,
        MaterialMediumVerticalNegativeThickness,
        MaterialMediumAllButLeftNegativeThickness,
        MaterialMediumAllButTopNegativeThickness,
        MaterialMediumAllButRightNegativeThickness,
        MaterialMediumAllButBottomNegativeThickness,
        MaterialMediumNegativeThickness,

        MaterialLargeLeftThickness,
        MaterialLargeTopThickness,
        MaterialLargeRightThickness,
        MaterialLargeBottomThickness,
        MaterialLargeHorizontalThickness,
        MaterialLargeVerticalThickness,
        MaterialLargeAllButLeftThickness,
        MaterialLargeAllButTopThickness,
        MaterialLargeAllButRightThickness,
        MaterialLargeAllButBottomThickness,
        MaterialLargeThickness,

        MaterialLargeLeftNegativeThickness,
        MaterialLargeTopNegativeThickness,
        MaterialLargeRightNegativeThickness,
        MaterialLargeBottomNegativeThickness,
        MaterialLargeHorizontalNegativeThickness,
        MaterialLargeVerticalNegativeThickness,
        MaterialLargeAllButLeftNegativeThickness,
        MaterialLargeAllButTopNegativeThickness,
        MaterialLargeAllButRightNegativeThickness,
        MaterialLargeAllButBottomNegativeThickness,
        MaterialLargeNegativeThickness,

        MaterialXLargeLeftThickness,
        MaterialXLargeTopThickness,
        MaterialXLargeRightThickness,
        MaterialXLargeBottomThickness,
        MaterialXLargeHorizontalThickness,
        MaterialXLargeVerticalThickness,
        MaterialXLargeAllButLeftThickness,
        MaterialXLargeAllButTopThickness,
        MaterialXLargeAllButRightThickness,
        MaterialXLargeAllButBottomThickness,
        MaterialXLargeThickness,

        MaterialXLargeLeftNegativeThickness,
        MaterialXLargeTopNegativeThickness,
        MaterialXLargeRightNegativeThickness,
        MaterialXLargeBottomNegativeThickness,
        MaterialXLargeHorizontalNegativeThickness,
        MaterialXLargeVerticalNegativeThickness,
        MaterialXLargeAllButLeftNegativeThickness,
        MaterialXLargeAllButTopNegativeThickness,
        MaterialXLargeAllButRightNegativeThickness,
        MaterialXLargeAllButBottomNegativeThickness,
        MaterialXLargeNegativeThickness,

        MaterialXXLargeLeftThickness,
        MaterialXXLargeTopThickness,
        MaterialXXLargeRightThickness,
        MaterialXXLargeBottomThickness,
        MaterialXXLargeHorizontalThickness,
        MaterialXXLargeVerticalThickness,
        MaterialXXLargeAllButLeftThickness,
        MaterialXXLargeAllButTopThickness,
        MaterialXXLargeAllButRightThickness,
        MaterialXXLargeAllButBottomThickness,
        MaterialXXLargeThickness,

        MaterialXXLargeLeftNegativeThickness,
        MaterialXXLargeTopNegativeThickness,
        MaterialXXLargeRightNegativeThickness,
        MaterialXXLargeBottomNegativeThickness,
        MaterialXXLargeHorizontalNegativeThickness,
        MaterialXXLargeVerticalNegativeThickness,
        MaterialXXLargeAllButLeftNegativeThickness,
        MaterialXXLargeAllButTopNegativeThickness,
        MaterialXXLargeAllButRightNegativeThickness,
        MaterialXXLargeAllButBottomNegativeThickness,
        MaterialXXLargeNegativeThickness,

        MaterialXXXLargeLeftThickness,
        MaterialXXXLargeTopThickness,
        MaterialXXXLargeRightThickness,
        MaterialXXXLargeBottomThickness,
        MaterialXXXLargeHorizontalThickness,
        MaterialXXXLargeVerticalThickness,
        MaterialXXXLargeAllButLeftThickness,
        MaterialXXXLargeAllButTopThickness,
        MaterialXXXLargeAllButRightThickness,
        MaterialXXXLargeAllButBottomThickness,
        MaterialXXXLargeThickness,

        MaterialXXXLargeLeftNegativeThickness,
        MaterialXXXLargeTopNegativeThickness,
        MaterialXXXLargeRightNegativeThickness,
        MaterialXXXLargeBottomNegativeThickness,
        MaterialXXXLargeHorizontalNegativeThickness,
        MaterialXXXLargeVerticalNegativeThickness,
        MaterialXXXLargeAllButLeftNegativeThickness,
        MaterialXXXLargeAllButTopNegativeThickness,
        MaterialXXXLargeAllButRightNegativeThickness,
        MaterialXXXLargeAllButBottomNegativeThickness,
        MaterialXXXLargeNegativeThickness
    }

    /// <summary>
    /// Five ways to chain sections, with Spread at 0 as the default; ISectionedLayout exposes the
    /// chosen one read-only and SetSectionChainStyle changes it.
    /// </summary>
    public enum SectionsChainStyle
    {
        Spread,
        SpreadInside,
        Weighted,
        Packed,
        Manual
    }

    /// <summary>
    /// Eight snackbar modes from Enter at 0 to TimerAndCloseButton at 7; the last is its own value,
    /// not a bitwise mix of Timer and CloseButton, since the enum has no Flags attribute and its
    /// values are consecutive.
    /// </summary>
    public enum SnackbarTypes
    {
        Enter,
        Leave,
        ClickDown,
        ClickUp,
        Timer,
        KeepOpen,
        CloseButton,
        TimerAndCloseButton
    }
}
