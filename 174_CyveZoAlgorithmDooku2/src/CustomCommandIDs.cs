/*
 * Declares a blackboard component whose body is empty, so all of its data is set through
 * attributes. Each Property attribute gives a key, a type, FromConfiguration = true and a default.
 * The short command ID defaults run from 0 to 16 in sequence, then 42, 43, 46 and 47. One further
 * string[] property holds list names.
 */
using System.CodeDom.Compiler;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
	#region CustomCommandIDs
	// The numbering has gaps between 16 and 42 and between 43 and 46. Check any new default
	// against every value here so that no ID repeats. CustomListId's default is a single
	// concatenated string, although the property type is string[]. It is wrapped in braces and
	// separated by commas with no spaces, so keep that exact shape when adding a name.
	[Property("InitialGainCommandId",                     typeof(short), FromConfiguration = true, DefaultValue = (short)0)]
    [Property("TargetGainCommandId",                      typeof(short), FromConfiguration = true, DefaultValue = (short)1)]
    [Property("OutputKneePointCommandId",                 typeof(short), FromConfiguration = true, DefaultValue = (short)2)]
    [Property("ActiveVentCommandId",                      typeof(short), FromConfiguration = true, DefaultValue = (short)3)]
    [Property("BalanceCommandId",                         typeof(short), FromConfiguration = true, DefaultValue = (short)4)]
    [Property("MuteCommandId",                            typeof(short), FromConfiguration = true, DefaultValue = (short)5)]
    [Property("MelodyPlayer.CommandId",                   typeof(short), FromConfiguration = true, DefaultValue = (short)6)]
	[Property("FineTunerVolumeCommandId",                 typeof(short), FromConfiguration = true, DefaultValue = (short)7)]
	[Property("FineTunerPseudoGainDepthCommandId",        typeof(short), FromConfiguration = true, DefaultValue = (short)8)]
	[Property("FineTunerMinMaxVolumeCommandId",           typeof(short), FromConfiguration = true, DefaultValue = (short)9)]
	[Property("TsgNoiseLevelCommandId",                   typeof(short), FromConfiguration = true, DefaultValue = (short)10)]
	[Property("MpoLevelOffsetCommandId",                  typeof(short), FromConfiguration = true, DefaultValue = (short)11)]
	[Property("ImpulseNoiseReductionGainCommandId",       typeof(short), FromConfiguration = true, DefaultValue = (short)12)]
	[Property("AdaptiveAgcoCommandId",                    typeof(short), FromConfiguration = true, DefaultValue = (short)13)]
	[Property("AutoPhoneLevelCommandId",                  typeof(short), FromConfiguration = true, DefaultValue = (short)14)]
	[Property("SatisfyCommandId",                         typeof(short), FromConfiguration = true, DefaultValue = (short)15)]
	[Property("MieBlendingCommandId",                     typeof(short), FromConfiguration = true, DefaultValue = (short)16)]
	[Property("FrequencyLoweringSyscalCommandId",         typeof(short), FromConfiguration = true, DefaultValue = (short)42)]
	[Property("FrequencyLoweringMaxGainLimitationCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)43)]
	[Property("InvocationCommandId",						typeof(short), FromConfiguration = true, DefaultValue = (short)46)]
	[Property("DirectReadCommandId",						typeof(short), FromConfiguration = true, DefaultValue = (short)47)]
	[Property("CustomListId",                             typeof(string[]), FromConfiguration = true, DefaultValue =
		"{ugl_autophonelevelList," +
		"tsg_levelList," +
		"adaptive_agco_limitsList," +
        "melodyplayer_playid_list," +
		"satisfy_progress_list," +
		"ft_volumes_list," +
		"ft_pseudo_gain_depths_list," +
		"ft_min_max_volume_list," +
		"frequencylowering_syscal_list," +
		"frequencylowering_maxgainlimitation_list," +
		"mie_blending_list}")]

	public class CustomCommandIDs : BlackboardComponent
	{
	}
	#endregion CustomCommandIDs
}
