/*
 * Declares configuration-backed settings through Property attributes on an otherwise empty
 * BlackboardComponent. Each setting is a short command ID with FromConfiguration set and a
 * DefaultValue. A further string-array property, CustomListId, carries a default of eleven list
 * names. The names given in these attributes, such as MelodyPlayer.CommandId, are the keys by
 * which each setting is declared, and the class itself adds no members or behaviour. The default
 * for CustomListId is written as a single brace-enclosed, comma-separated string, although the
 * declared type is string[].
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
	// The default IDs run from 0 to 15 with 11 unused, then 42, 43, 46 and 47. No two defaults are
	// the same, so a changed default should not reuse a value that is already taken.
	[Property("InitialGainCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0)]
	[Property("TargetGainCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)1)]
	[Property("OutputKneePointCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)2)]
	[Property("VolumeChangeCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)3)]
	[Property("BalanceCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)4)]
	[Property("MuteCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)5)]
	[Property("MelodyPlayer.CommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)6)]
	[Property("FineTunerVolumeCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)7)]
	[Property("FineTunerPseudoGainDepthCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)8)]
	[Property("FineTunerMinMaxVolumeCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)9)]
	[Property("TsgNoiseLevelCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)10)]
	[Property("ImpulseNoiseReductionGainCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)12)]
	[Property("AdaptiveAgcoCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)13)]
	[Property("AutoPhoneLevelCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)14)]
	[Property("SatisfyCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)15)]
	[Property("FrequencyLoweringSyscalCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)42)]
	[Property("FrequencyLoweringMaxGainLimitationCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)43)]
	[Property("InvocationCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)46)]
	[Property("DirectReadCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)47)]

	[Property("CustomListId", typeof(string[]), FromConfiguration = true,
		DefaultValue = "{ugl_autophonelevelList,tsg_levelList,adaptive_agco_limitsList,melodyplayer_playid_list,satisfy_progress_list,ft_volumes_list,ft_pseudo_gain_depths_list,ft_min_max_volume_list,iad_ea_test_list,frequencylowering_syscal_list,frequencylowering_maxgainlimitation_list}")]

	public class CustomCommandIDs : BlackboardComponent
	{
	}
}
