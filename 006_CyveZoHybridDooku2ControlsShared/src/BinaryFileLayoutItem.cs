/*
 * Loads a .dat file found in the configured locations into a fixed-size layout item, optionally
 * swapping each byte pair and placing the content behind a zero-filled prefix. Setting FileName
 * reads the file bytes, and UpdateLayoutData then writes them into the item. Setting the offset or
 * the swap flag runs the same write again from the stored bytes. Before a file has loaded, those
 * two setters only store their value, and the next successful load applies them.
 */
using System;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
public class BinaryFileLayoutItem : FixedSizeLayoutItem
{
    const string LayoutItemDisplayName = "BinaryFileLayoutItem";

    const int InitialLayoutAddress = 0;
    const int DefaultSizeInBytes = 0x400;
    /// <summary>
    /// Inclusive upper bound for LayoutItemDataOffsetInBytes, so the setter accepts 0 through 32.
    /// </summary>
    const int MaxDataOffsetInBytes = 32;

    const bool NoCrc = true;

    string _fileName;
    bool _endianSwapOnWordBoundary;
    int _layoutItemDataOffsetInBytes;

    /// <summary>
    /// Raw file bytes as last read. It stays null until a FileName load succeeds, and
    /// UpdateLayoutData does nothing while it is null.
    /// </summary>
    byte[] _pLayoutItemDataArray;

    /// <summary>
    /// Appends the extension unless the name already ends with it. It then searches each configured
    /// location in order, using that name as the GetFiles pattern, and returns the first full path
    /// found, or null when no location has a match. Example: "gain" is searched as "gain.dat".
    /// </summary>
    internal static string Resolve(string fileName, string extension = ".dat")
    {
        string searchPath = fileName.EndsWith(extension) ? fileName : fileName + extension;

        return (from loc in Configuration.GetLocations().ToList()
                from fi in Directory.GetFiles(loc, searchPath)
                select fi).FirstOrDefault();
    }
    
    public BinaryFileLayoutItem() :
        base(LayoutItemDisplayName, InitialLayoutAddress, DefaultSizeInBytes, NoCrc)
    { }

    [FilePath(Extension = ".dat", Description = "NameOfBianryFile")]
    public string FileName
    {
        get
        {
            return _fileName;
        }
        set
        {
            // A null value is ignored, and the previous name and data stay.
            if (value == null)
            {
                return;
            }

            // Only the bare name is kept, so a full path is reduced to its file name and looked
            // for in the configured locations rather than at that path. The name is stored before
            // resolving, so if the file is not found or the search throws, FileName reports the
            // new name while the item still holds the previous data.
            _fileName = Path.GetFileName(value);
            string filepath;
            try
            {
                filepath = Resolve(_fileName, ".dat");
            }
            catch (Exception)
            {
                return;
            }
            
            // A null or empty result means no location held the file, and nothing is loaded.
            if (!string.IsNullOrEmpty(filepath))
            {
                using (BinaryReader reader = new BinaryReader(new FileStream(filepath, FileMode.Open, FileAccess.Read)))
                {
                    var length = (new FileInfo(filepath)).Length;
                    // Reads the whole file, with the length cast to int.
                    _pLayoutItemDataArray = reader.ReadBytes((int)length);
                }
                // Applies the current offset and swap settings to the newly read bytes.
                UpdateLayoutData();
            }
        }
    }

    public int LayoutItemDataOffsetInBytes
    {
        get
        {
            return _layoutItemDataOffsetInBytes;
        }
        set
        {
            // A value outside 0..32 throws and leaves the previous offset in place. A valid value
            // is applied at once if data is loaded.
            if ((value >= 0) && (value <= MaxDataOffsetInBytes))
            {
                _layoutItemDataOffsetInBytes = value;
                UpdateLayoutData();
            }
            else
            {
                throw new ArgumentOutOfRangeException("value", "LayoutItemDataOffsetInBytes out of range: [0; 32]");
            }
        }
    }

    public bool EndianSwapOnWordBoundary
    {
        get
        {
            return _endianSwapOnWordBoundary;
        }
        set
        {
            _endianSwapOnWordBoundary = value;
            UpdateLayoutData();
        }
    }

    /// <summary>
    /// Writes the stored bytes into the item: first zeros over addresses 0 to offset-1, then the
    /// content starting at the offset. Example: offset 4 and a 10-byte file give four zero bytes,
    /// followed by the file at addresses 4 through 13.
    /// </summary>
    internal void UpdateLayoutData()
    {
        if(_pLayoutItemDataArray != null)
        {
            //Use copy of original layoutItemDataArray:
            byte[] copy = _pLayoutItemDataArray.GetRange(0, _pLayoutItemDataArray.Length);

            //Endian-swap file content if required:
            if(_endianSwapOnWordBoundary)
            {
                // Swaps the pairs (0,1), (2,3) and so on. With an odd length the last byte stays
                // put, e.g. 01 02 03 becomes 02 01 03.
                for(int i = 0; i < copy.Length / 2; i++)
                {
                    copy.Swap(2 * i, 2 * i + 1);
                }
            }

            //Bytes to be used an unused offset applicator:
            byte[] offsetApplicator = Enumerable.Repeat((byte)0, _layoutItemDataOffsetInBytes).ToArray();

            //PreFix with 'offset' number of bytes from offsetApplicator:
            SetRange(0, offsetApplicator);

            //Copy Actual file content into this item with offset:
            SetRange(_layoutItemDataOffsetInBytes, copy);
        }
    }
}
}
