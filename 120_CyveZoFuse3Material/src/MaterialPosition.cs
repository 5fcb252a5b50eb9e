/*
 * Holds a grid placement for one MaterialSizes value, as four integer properties plus the size,
 * and each setter passes its value to the base class's SetProperty. The setters clamp their input
 * instead of rejecting it: Columns is kept between 0 and 12, and Row, Rows and Column are kept at
 * 0 or above. The constructors seed Columns from GetMaxColumns for the given size.
 */
namespace CyveZo.Fuse3.Material;

/// <summary>Represents a single MaterialPosition.</summary>
public class MaterialPosition : MaterialBindableBaseViewModel
{
    #region Fields

    private MaterialSizes _MaterialSize;
    public MaterialSizes MaterialSize
    {
        get { return _MaterialSize; }
        set { SetProperty(ref _MaterialSize, value); }
    }


    private int _Columns;
    public int Columns
    {
        get { return _Columns; }
        // Clamps before storing, so setting 15 stores 12 and setting -3 stores 0. The upper bound
        // is 12 for every MaterialSize, so a Small position (maximum 8 from GetMaxColumns) can
        // still hold 12.
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            else if (value > 12)
            {
                value = 12;
            }
            SetProperty(ref _Columns, value);
        }
    }

    private int _Row;
    public int Row
    {
        get { return _Row; }
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            SetProperty(ref _Row, value);
        }
    }

    private int _Rows;
    public int Rows
    {
        get { return _Rows; }
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            SetProperty(ref _Rows, value);
        }
    }

    private int _Column;
    public int Column
    {
        get { return _Column; }
        set
        {
            if (value < 0)
            {
                value = 0;
            }
            SetProperty(ref _Column, value);
        }
    }
    #endregion

    public MaterialPosition()
        : this(MaterialSizes.XLarge)//Default assumption is Desktop Wide
    {
    }

    /// <summary>
    /// Writes the backing fields directly, bypassing SetProperty. Row, Rows and Column start at 0.
    /// </summary>
    public MaterialPosition(MaterialSizes size)
    {
        _MaterialSize = size;
        _Columns = GetMaxColumns(size);
    }

    /// <summary>
    /// Maps a size to its column count. For example, XSmall gives 4, Small gives 8, Medium and
    /// larger give 12, and any other enum value falls to 1.
    /// </summary>
    public static int GetMaxColumns(MaterialSizes materialSize)
    {
        var result = materialSize switch
        {
            MaterialSizes.XSmall => 4,
            MaterialSizes.Small => 8,
            MaterialSizes.Medium => 12,
            MaterialSizes.Large => 12,
            MaterialSizes.XLarge => 12,
            _ => 1,
        };
        return result;
    }
}
