/*
 * Sort positions 0 to 25, one name per number; SortIndex_07 is 7, an unset value is SortIndex_00,
 * and comparing members orders them by number.
 */
namespace CyveZo.Fuse2.UICommon
{
    public enum MenuSortIndex
    {
        SortIndex_00,
        SortIndex_01,
        SortIndex_02,
        SortIndex_03,
        SortIndex_04,
        SortIndex_05,
        SortIndex_06,
        SortIndex_07,
        SortIndex_08,
        SortIndex_09,
        SortIndex_10,
        SortIndex_11,
        SortIndex_12,
        SortIndex_13,
        SortIndex_14,
        SortIndex_15,
        SortIndex_16,
        SortIndex_17,
        SortIndex_18,
        SortIndex_19,
        SortIndex_20,
        SortIndex_21,
        SortIndex_22,
        SortIndex_23,
        SortIndex_24,
        SortIndex_25
    };
}
