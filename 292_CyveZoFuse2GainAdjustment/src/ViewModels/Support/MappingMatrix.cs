/*
 * Builds a static lookup on first use, pairing each gain handle option with a channel array and a
 * GainHandleMapping. Standard options get the nine-channel array, and extended and limited options
 * get the ten-channel array. Each mapping carries a frequency list and a Grouping table. Each
 * Grouping entry pairs a key frequency with the channel frequencies grouped under it.
 * InitializeMatrix runs the standard, extended and limited Add methods in that order, all into one
 * shared dictionary, so each option may appear only once across them.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support;

/// <summary>
/// All members are static, so every caller sees the same dictionary and the same mapping objects. A
/// mapping changed through Matrix stays changed for every later reader.
/// </summary>
internal class MappingMatrix
{
    /// <summary>
    /// Null until Matrix is first read; only InitializeMatrix assigns it.
    /// </summary>
    private static Dictionary<GainHandleOptions, GainHandleData> _Matrix;

    /// <summary>
    /// Each field is read from HandlesConstants once, when the type is initialized, so every entry
    /// of a family holds the same array reference.
    /// </summary>
    private static short[] _9FrequencyChannels = HandlesConstants.Standard9Frequencies;
    private static short[] _10ExtendedFrequencyChannels = HandlesConstants.Extended10Frequencies;

    /// <summary>
    /// The first read builds the table, and later reads return the same dictionary instance.
    /// Callers get the live dictionary, so anything they add or remove persists for later reads.
    /// </summary>
    public static Dictionary<GainHandleOptions, GainHandleData> Matrix
    {
        get
        {
            if (_Matrix is null)
            {
                InitializeMatrix();
            }

            return _Matrix;
        }
    }

    private static void InitializeMatrix()
    {
        // The field is assigned before any entry is added, because the Add methods below write
        // into it directly.
        _Matrix = new Dictionary<GainHandleOptions, GainHandleData>();

        // Dictionary.Add throws on a repeated key, so an option registered by two of these methods
        // would stop the build.
        AddStandardHandles();
        AddExtendedHandles();
        AddLimitedHandles();
    }

    /// <summary>
    /// Builds the standard-family mappings from the widest handle set down to two handles. It
    /// registers thirteen options, all on the nine-channel array.
    /// </summary>
    private static void AddStandardHandles()
    {
        var standardHigherTo9Mapping = GetStandardHigherTo9Mapping();

        var standard10Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard10Frequencies,
        };

        // The nine-handle mapping gets no Grouping entries, unlike every smaller standard mapping
        // below.
        var standard9Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard9Frequencies,
        };

        var standard8Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard8Frequencies,
        };
        // With eight handles, key 500 covers both the 500 and 750 channels.
        standard8Mapping.Grouping.Add(500, [500, 750]);

        var standard7Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard7Frequencies,
        };
        standard7Mapping.Grouping.Add(500, [500, 750]);
        standard7Mapping.Grouping.Add(1000, [1000, 1500]);

        var standard6Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard6Frequencies,
        };
        standard6Mapping.Grouping.Add(500, [500, 750]);
        standard6Mapping.Grouping.Add(1000, [1000, 1500]);
        standard6Mapping.Grouping.Add(2000, [2000, 3000]);

        var standard4Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard4Frequencies,
        };
        // The four groups together list nine distinct channel values from 250 to 6000, each once.
        // A key need not be the lowest member of its group: key 3000 covers 2000 and 3000, and key
        // 6000 covers 4000 and 6000.
        standard4Mapping.Grouping.Add(250, [250, 500, 750]);
        standard4Mapping.Grouping.Add(1000, [1000, 1500]);
        standard4Mapping.Grouping.Add(3000, [2000, 3000]);
        standard4Mapping.Grouping.Add(6000, [4000, 6000]);

        var standard3Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard3Frequencies,
        };
        // Three groups of three cover the same nine values, with key 6000 covering 3000, 4000 and
        // 6000.
        standard3Mapping.Grouping.Add(250, [250, 500, 750]);
        standard3Mapping.Grouping.Add(1000, [1000, 1500, 2000]);
        standard3Mapping.Grouping.Add(6000, [3000, 4000, 6000]);

        var standard2Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Standard2Frequencies,
        };
        // Key 250 covers the five values from 250 to 1500 and key 6000 covers the four from 2000
        // to 6000, again nine in total.
        standard2Mapping.Grouping.Add(250, [250, 500, 750, 1000, 1500]);
        standard2Mapping.Grouping.Add(6000, [2000, 3000, 4000, 6000]);

        // Options Standard20 down to Standard10 all share one mapping instance, so a change to
        // standardHigherTo9Mapping affects all six.
        _Matrix.Add(GainHandleOptions.Standard20, new GainHandleData(_9FrequencyChannels, standardHigherTo9Mapping));
        _Matrix.Add(GainHandleOptions.Standard17, new GainHandleData(_9FrequencyChannels, standardHigherTo9Mapping));
        _Matrix.Add(GainHandleOptions.Standard16, new GainHandleData(_9FrequencyChannels, standardHigherTo9Mapping));
        _Matrix.Add(GainHandleOptions.Standard14, new GainHandleData(_9FrequencyChannels, standardHigherTo9Mapping));
        _Matrix.Add(GainHandleOptions.Standard12, new GainHandleData(_9FrequencyChannels, standardHigherTo9Mapping));
        _Matrix.Add(GainHandleOptions.Standard10, new GainHandleData(_9FrequencyChannels, standardHigherTo9Mapping));
        // From Standard9 downward each option steps to a mapping with fewer handles, so handles
        // are grouped ever more coarsely onto the nine channels.
        _Matrix.Add(GainHandleOptions.Standard9, new GainHandleData(_9FrequencyChannels, standard9Mapping));
        _Matrix.Add(GainHandleOptions.Standard8, new GainHandleData(_9FrequencyChannels, standard8Mapping));
        _Matrix.Add(GainHandleOptions.Standard7, new GainHandleData(_9FrequencyChannels, standard7Mapping));
        _Matrix.Add(GainHandleOptions.Standard6, new GainHandleData(_9FrequencyChannels, standard6Mapping));
        _Matrix.Add(GainHandleOptions.Standard4, new GainHandleData(_9FrequencyChannels, standard4Mapping));
        _Matrix.Add(GainHandleOptions.Standard3, new GainHandleData(_9FrequencyChannels, standard3Mapping));
        _Matrix.Add(GainHandleOptions.Standard2, new GainHandleData(_9FrequencyChannels, standard2Mapping));
    }

    /// <summary>
    /// Builds the mapping shared by Standard20 through Standard10. Each key points at a single
    /// channel, so several keys can land on one channel, as 630 and 800 do on 750.
    /// </summary>
    private static GainHandleMapping GetStandardHigherTo9Mapping()
    {
        var standardHigherTo9Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.StandardHigherFrequencies,
        };

        standardHigherTo9Mapping.Grouping.Add(315, [250]);
        standardHigherTo9Mapping.Grouping.Add(400, [500]);

        // Keys 630 and 800 hold the same array instance, so editing its contents through one key
        // changes the other key's group too.
        short[] midGroup = [750];
        standardHigherTo9Mapping.Grouping.Add(630, midGroup);
        standardHigherTo9Mapping.Grouping.Add(800, midGroup);

        standardHigherTo9Mapping.Grouping.Add(1600, [1500]);
        standardHigherTo9Mapping.Grouping.Add(2500, [2000]);
        standardHigherTo9Mapping.Grouping.Add(3100, [3000]);
        // Keys 5400 and 5000 both point at 4000, and keys 6000 and 6300 both point at 6000, each
        // through its own array.
        standardHigherTo9Mapping.Grouping.Add(5400, [4000]);
        standardHigherTo9Mapping.Grouping.Add(5000, [4000]);
        standardHigherTo9Mapping.Grouping.Add(6000, [6000]);
        standardHigherTo9Mapping.Grouping.Add(6300, [6000]);

        return standardHigherTo9Mapping;
    }

    /// <summary>
    /// Registers thirteen extended options on the ten-channel array. The 20-, 16- and 12-handle
    /// mappings and the mapping shared by 17 and 14 come from helper methods, and the smaller ones
    /// are built inline.
    /// </summary>
    private static void AddExtendedHandles()
    {
        var extended20Mapping = GetExtended20Mapping();

        var extended16Mapping = GetExtended16Mapping();

        var extended12Mapping = GetExtended12Mapping();

        var extendedHigherTo10Mapping = GetExtendedHigherTo10Mapping();

        // The ten-handle mapping gets no Grouping entries.
        var extended10Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended10Frequencies,
        };

        var extended9Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended9Frequencies,
        };
        // In the nine-handle layout, key 8000 covers both 6000 and 8000.
        extended9Mapping.Grouping.Add(8000, [6000, 8000]);

        var extended8Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended8Frequencies,
        };
        extended8Mapping.Grouping.Add(500, [500, 750]);
        extended8Mapping.Grouping.Add(1000, [1000, 1500]);

        var extended7Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended7Frequencies,
        };
        // Extended7 has a single group, in which key 750 covers the four channels from 500 to
        // 1500.
        extended7Mapping.Grouping.Add(750, [500, 750, 1000, 1500]);

        var extended6Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended6Frequencies,
        };
        // The six-handle groups list eight channels; 250 and 4000 appear in none of them.
        extended6Mapping.Grouping.Add(500, [500, 750]);
        extended6Mapping.Grouping.Add(1000, [1000, 1500]);
        extended6Mapping.Grouping.Add(2000, [2000, 3000]);
        extended6Mapping.Grouping.Add(8000, [6000, 8000]);

        var extended4Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended4Frequencies,
        };
        // These groups list all ten values from 250 to 8000 once each, with key 3000 covering
        // 2000, 3000 and 4000.
        extended4Mapping.Grouping.Add(250, [250, 500, 750]);
        extended4Mapping.Grouping.Add(1000, [1000, 1500]);
        extended4Mapping.Grouping.Add(3000, [2000, 3000, 4000]);
        extended4Mapping.Grouping.Add(8000, [6000, 8000]);

        var extended3Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended3Frequencies,
        };
        extended3Mapping.Grouping.Add(250, [250, 500, 750]);
        extended3Mapping.Grouping.Add(1000, [1000, 1500, 2000]);
        // Key 8000 covers the four channels from 3000 to 8000, so the three groups together list
        // all ten values.
        extended3Mapping.Grouping.Add(8000, [3000, 4000, 6000, 8000]);

        var extended2Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended2Frequencies,
        };
        extended2Mapping.Grouping.Add(250, [250, 500, 750, 1000, 1500]);
        // Key 8000 covers five channels starting at 2000, so the two-handle layout splits the ten
        // values five and five.
        extended2Mapping.Grouping.Add(8000, [2000, 3000, 4000, 6000, 8000]);

        // Only Extended20 uses the twenty-handle mapping.
        _Matrix.Add(GainHandleOptions.Extended20, new GainHandleData(_10ExtendedFrequencyChannels, extended20Mapping));
        // Extended17 and Extended14 share extendedHigherTo10Mapping, and Extended16 uses the 16
        // handle mapping.
        _Matrix.Add(GainHandleOptions.Extended17, new GainHandleData(_10ExtendedFrequencyChannels, extendedHigherTo10Mapping));
        _Matrix.Add(GainHandleOptions.Extended16, new GainHandleData(_10ExtendedFrequencyChannels, extended16Mapping));
        _Matrix.Add(GainHandleOptions.Extended14, new GainHandleData(_10ExtendedFrequencyChannels, extendedHigherTo10Mapping));
        _Matrix.Add(GainHandleOptions.Extended12, new GainHandleData(_10ExtendedFrequencyChannels, extended12Mapping));
        _Matrix.Add(GainHandleOptions.Extended10, new GainHandleData(_10ExtendedFrequencyChannels, extended10Mapping));
        _Matrix.Add(GainHandleOptions.Extended9, new GainHandleData(_10ExtendedFrequencyChannels, extended9Mapping));
        _Matrix.Add(GainHandleOptions.Extended8, new GainHandleData(_10ExtendedFrequencyChannels, extended8Mapping));
        _Matrix.Add(GainHandleOptions.Extended7, new GainHandleData(_10ExtendedFrequencyChannels, extended7Mapping));
        _Matrix.Add(GainHandleOptions.Extended6, new GainHandleData(_10ExtendedFrequencyChannels, extended6Mapping));
        _Matrix.Add(GainHandleOptions.Extended4, new GainHandleData(_10ExtendedFrequencyChannels, extended4Mapping));
        _Matrix.Add(GainHandleOptions.Extended3, new GainHandleData(_10ExtendedFrequencyChannels, extended3Mapping));
        _Matrix.Add(GainHandleOptions.Extended2, new GainHandleData(_10ExtendedFrequencyChannels, extended2Mapping));
    }

    /// <summary>
    /// Keys 200 and 315 share one array holding 250. Keys 7000 and 8000 both point at 8000, through
    /// separate arrays.
    /// </summary>
    private static GainHandleMapping GetExtended20Mapping()
    {
        var extended20Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended20Frequencies,
        };

        short[] _250MidGroup = [250];

        extended20Mapping.Grouping.Add(200, _250MidGroup);
        extended20Mapping.Grouping.Add(315, _250MidGroup);
        extended20Mapping.Grouping.Add(400, [500]);

        short[] _750MidGroup = [750];

        extended20Mapping.Grouping.Add(630, _750MidGroup);
        extended20Mapping.Grouping.Add(800, _750MidGroup);
        extended20Mapping.Grouping.Add(1200, [1000]);
        extended20Mapping.Grouping.Add(1600, [1500]);
        extended20Mapping.Grouping.Add(2500, [2000]);
        extended20Mapping.Grouping.Add(3100, [3000]);
        extended20Mapping.Grouping.Add(4400, [4000]);
        extended20Mapping.Grouping.Add(5000, [4000]);
        extended20Mapping.Grouping.Add(7000, [8000]);
        extended20Mapping.Grouping.Add(8000, [8000]);

        return extended20Mapping;
    }

    /// <summary>
    /// Matches the twenty-handle mapping except that it has no 315, 4400 or 5000 key, and key 200
    /// gets its own array.
    /// </summary>
    private static GainHandleMapping GetExtended16Mapping()
    {
        var extended16Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended16Frequencies,
        };

        extended16Mapping.Grouping.Add(200, [250]);
        extended16Mapping.Grouping.Add(400, [500]);

        short[] _750MidGroup = [750];

        extended16Mapping.Grouping.Add(630, _750MidGroup);
        extended16Mapping.Grouping.Add(800, _750MidGroup);
        extended16Mapping.Grouping.Add(1200, [1000]);
        extended16Mapping.Grouping.Add(1600, [1500]);
        extended16Mapping.Grouping.Add(2500, [2000]);
        extended16Mapping.Grouping.Add(3100, [3000]);
        extended16Mapping.Grouping.Add(7000, [8000]);
        extended16Mapping.Grouping.Add(8000, [8000]);

        return extended16Mapping;
    }

    /// <summary>
    /// From 400 up to 3100, each key points at a single channel. Key 8000 covers both 6000 and
    /// 8000.
    /// </summary>
    private static GainHandleMapping GetExtended12Mapping()
    {
        var extended12Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended12Frequencies,
        };

        extended12Mapping.Grouping.Add(400, [500]);
        extended12Mapping.Grouping.Add(800, [750]);
        extended12Mapping.Grouping.Add(1200, [1000]);
        extended12Mapping.Grouping.Add(1600, [1500]);
        extended12Mapping.Grouping.Add(2500, [2000]);
        extended12Mapping.Grouping.Add(3100, [3000]);
        extended12Mapping.Grouping.Add(8000, [6000, 8000]);

        return extended12Mapping;
    }

    /// <summary>
    /// Its Frequencies is Extended17Frequencies, and this one instance serves both Extended17 and
    /// Extended14, so both options get the same frequency list and groups.
    /// </summary>
    private static GainHandleMapping GetExtendedHigherTo10Mapping()
    {
        var extendedHigherTo10Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Extended17Frequencies,
        };

        extendedHigherTo10Mapping.Grouping.Add(315, [250]);
        extendedHigherTo10Mapping.Grouping.Add(400, [500]);

        short[] midGroup = [750];
        extendedHigherTo10Mapping.Grouping.Add(630, midGroup);
        extendedHigherTo10Mapping.Grouping.Add(800, midGroup);

        extendedHigherTo10Mapping.Grouping.Add(1200, [1000]);
        extendedHigherTo10Mapping.Grouping.Add(1600, [1500]);
        extendedHigherTo10Mapping.Grouping.Add(2500, [2000]);
        extendedHigherTo10Mapping.Grouping.Add(3100, [3000]);
        extendedHigherTo10Mapping.Grouping.Add(5000, [4000]);
        extendedHigherTo10Mapping.Grouping.Add(8000, [8000]);

        return extendedHigherTo10Mapping;
    }

    /// <summary>
    /// Registers eleven limited options, all on the ten-channel array, using the same three-part
    /// scheme of helper-built mappings for the larger handle counts and inline mappings for the
    /// smaller ones.
    /// </summary>
    private static void AddLimitedHandles()
    {
        var limited17Mapping = GetLimited17Mapping();

        var limitedHigherMapping = GetLimitedHigherMapping();

        var limited10Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited10Frequencies,
        };
        // Limited10 points key 2500 at the 3000 channel, and key 6000 covers 6000 and 8000.
        limited10Mapping.Grouping.Add(2500, [3000]);
        limited10Mapping.Grouping.Add(6000, [6000, 8000]);

        var limited9Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited9Frequencies,
        };
        // In the limited mappings, key 6000 covers 6000 and 8000, whereas the extended mappings
        // key the same pair by 8000.
        limited9Mapping.Grouping.Add(6000, [6000, 8000]);

        var limited8Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited8Frequencies,
        };
        limited8Mapping.Grouping.Add(500, [500, 750]);
        limited8Mapping.Grouping.Add(6000, [6000, 8000]);

        var limited7Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited7Frequencies,
        };
        limited7Mapping.Grouping.Add(500, [500, 750]);
        limited7Mapping.Grouping.Add(1000, [1000, 1500]);
        limited7Mapping.Grouping.Add(6000, [6000, 8000]);

        var limited6Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited6Frequencies,
        };
        limited6Mapping.Grouping.Add(500, [500, 750]);
        limited6Mapping.Grouping.Add(1000, [1000, 1500]);
        limited6Mapping.Grouping.Add(2000, [2000, 3000]);
        limited6Mapping.Grouping.Add(6000, [6000, 8000]);

        var limited4Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited4Frequencies,
        };
        // Lists the same channel groups as the four-handle extended mapping, but keys the top
        // group by 6000 instead of 8000.
        limited4Mapping.Grouping.Add(250, [250, 500, 750]);
        limited4Mapping.Grouping.Add(1000, [1000, 1500]);
        limited4Mapping.Grouping.Add(3000, [2000, 3000, 4000]);
        limited4Mapping.Grouping.Add(6000, [6000, 8000]);

        var limited3Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited3Frequencies,
        };
        limited3Mapping.Grouping.Add(250, [250, 500, 750]);
        limited3Mapping.Grouping.Add(1000, [1000, 1500, 2000]);
        // Key 6000 covers 3000 through 8000, so the key sits below the highest channel it covers.
        limited3Mapping.Grouping.Add(6000, [3000, 4000, 6000, 8000]);

        var limited2Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited2Frequencies,
        };
        limited2Mapping.Grouping.Add(250, [250, 500, 750, 1000, 1500]);
        // Key 6000 covers five channels starting at 2000, splitting the ten values five and five.
        limited2Mapping.Grouping.Add(6000, [2000, 3000, 4000, 6000, 8000]);

        // Limited14 and Limited12 share one mapping; Limited17 differs from it only in where the
        // 6300 handle goes.
        _Matrix.Add(GainHandleOptions.Limited17, new GainHandleData(_10ExtendedFrequencyChannels, limited17Mapping));
        _Matrix.Add(GainHandleOptions.Limited14, new GainHandleData(_10ExtendedFrequencyChannels, limitedHigherMapping));
        _Matrix.Add(GainHandleOptions.Limited12, new GainHandleData(_10ExtendedFrequencyChannels, limitedHigherMapping));
        _Matrix.Add(GainHandleOptions.Limited10, new GainHandleData(_10ExtendedFrequencyChannels, limited10Mapping));
        _Matrix.Add(GainHandleOptions.Limited9, new GainHandleData(_10ExtendedFrequencyChannels, limited9Mapping));
        _Matrix.Add(GainHandleOptions.Limited8, new GainHandleData(_10ExtendedFrequencyChannels, limited8Mapping));
        _Matrix.Add(GainHandleOptions.Limited7, new GainHandleData(_10ExtendedFrequencyChannels, limited7Mapping));
        _Matrix.Add(GainHandleOptions.Limited6, new GainHandleData(_10ExtendedFrequencyChannels, limited6Mapping));
        _Matrix.Add(GainHandleOptions.Limited4, new GainHandleData(_10ExtendedFrequencyChannels, limited4Mapping));
        _Matrix.Add(GainHandleOptions.Limited3, new GainHandleData(_10ExtendedFrequencyChannels, limited3Mapping));
        _Matrix.Add(GainHandleOptions.Limited2, new GainHandleData(_10ExtendedFrequencyChannels, limited2Mapping));
    }

    /// <summary>
    /// Up to key 5000, this mapping matches the higher limited mapping entry for entry.
    /// </summary>
    private static GainHandleMapping GetLimited17Mapping()
    {
        var limited17Mapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited17Frequencies,
        };

        limited17Mapping.Grouping.Add(315, [250]);
        limited17Mapping.Grouping.Add(400, [500]);

        short[] midGroup = [750];
        limited17Mapping.Grouping.Add(630, midGroup);
        limited17Mapping.Grouping.Add(800, midGroup);

        limited17Mapping.Grouping.Add(1200, [1000]);
        limited17Mapping.Grouping.Add(1600, [1500]);
        limited17Mapping.Grouping.Add(2500, [2000]);
        limited17Mapping.Grouping.Add(3100, [3000]);
        limited17Mapping.Grouping.Add(5000, [4000]);
        // In Limited17 the 6300 handle drives only 8000, leaving 6000 without a handle; the higher
        // mapping below drives both.
        limited17Mapping.Grouping.Add(6300, [8000]);

        return limited17Mapping;
    }

    private static GainHandleMapping GetLimitedHigherMapping()
    {
        // Also uses Limited17Frequencies, so Limited14 and Limited12 carry the same frequency list
        // as Limited17.
        var limitedHigherMapping = new GainHandleMapping
        {
            Frequencies = HandlesConstants.Limited17Frequencies,
        };

        limitedHigherMapping.Grouping.Add(315, [250]);
        limitedHigherMapping.Grouping.Add(400, [500]);

        short[] midGroup = [750];
        limitedHigherMapping.Grouping.Add(630, midGroup);
        limitedHigherMapping.Grouping.Add(800, midGroup);

        limitedHigherMapping.Grouping.Add(1200, [1000]);
        limitedHigherMapping.Grouping.Add(1600, [1500]);
        limitedHigherMapping.Grouping.Add(2500, [2000]);
        limitedHigherMapping.Grouping.Add(3100, [3000]);
        limitedHigherMapping.Grouping.Add(5000, [4000]);
        limitedHigherMapping.Grouping.Add(6300, [6000, 8000]);

        return limitedHigherMapping;
    }
}
