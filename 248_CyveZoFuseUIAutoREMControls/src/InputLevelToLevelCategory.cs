/*
 * Keeps a one-to-one pairing between level categories and input levels. Register builds it up, and
 * it can be queried in both directions, with a different missing-entry behaviour for each.
 */
using CyveZo.Fuse.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    public class InputLevelToLevelCategory
    {
	    /// <summary>
	    /// Throws ArgumentOutOfRangeException when no category was registered for the level,
	    /// whereas GetLevel returns Undefined for a missing category.
	    /// </summary>
	    public LevelCategory GetCategory(InputLevels level)
	    {
		    var result = _Mapping.FirstOrDefault(x => x.Item2 == level);
		    if (result != null)
		    {
			    return result.Item1;
		    }

		    throw new ArgumentOutOfRangeException(nameof(level));
	    }

	    public void Register(LevelCategory category, InputLevels level)
	    {
		    // Removing every pair that shares the category or the level keeps the mapping
		    // one-to-one. For example, registering category A with level X and then A with level Y
		    // leaves only A with Y.
		    _Mapping.RemoveAll(x => x.Item1 == category);
		    _Mapping.RemoveAll(x => x.Item2 == level);
		    _Mapping.Add(new Tuple<LevelCategory, InputLevels>(category, level));
	    }

	    public InputLevels GetLevel(LevelCategory medium)
	    {
		    var result = _Mapping.FirstOrDefault(x => x.Item1 == medium);
		    if (result != null)
		    {
			    return result.Item2;
		    }

		    return InputLevels.Undefined;
	    }

	    private readonly List<Tuple<LevelCategory, InputLevels>> _Mapping = new List<Tuple<LevelCategory, InputLevels>>();
    }
}
