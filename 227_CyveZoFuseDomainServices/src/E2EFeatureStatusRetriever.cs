/*
 * Builds E2EFeatureStatus records for a fixed set of ear-to-ear feature ids. Each record pairs
 * texts looked up in the string service with availability and enabled flags. BuildFeatureStatus
 * picks a per-feature builder by id. Each builder computes its flags from BooleanFeatureRetriever
 * reads, predicate queries over all programs of each side, checks on the session's left and right
 * active products, or the satisfy service. Every dependency is fixed in the constructor and only
 * read afterwards. BuildFeatureStatus then clears the enabled flag whenever the feature is
 * reported unavailable.
 */
using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using Assembly = CyveZo.Fuse.DomainServices.Assembly;

namespace CyveZo.Fuse.DomainServices
{
	public class E2EFeatureStatusRetriever
	{
		public static readonly string[] MultiButtonFeatureIds =
		{
			"Os.VolumeDownShortEvent",
			"Os.ButtonShortEvent",
			"Os.VolumeDownLongEvent",
			"Os.ButtonLongEvent",
			"Os.VolumeUpShortEvent",
			"Os.VolumeUpLongEvent"
		};

		private readonly ArgumentValidator _Validator = new ArgumentValidator();

		readonly ISession _Session;
		private readonly IStringServiceManager _StringService;
		readonly IDeviceOptionsService _DeviceOptionsService;
		private readonly BooleanFeatureRetriever _BoolRetriever;
		private readonly IProgramLevelFeatureService _AllProgramsFeatureService;
		private readonly ISatisfyService _SatisfyService;

		/// <summary>
		/// Takes the device-options, boolean-retriever and all-program services out of e2eService
		/// once, so every later query shares the same instances. The satisfy service comes from a
		/// basic service factory built on the same session.
		/// </summary>
		public E2EFeatureStatusRetriever(ISession session, IE2EService e2eService, IStringServiceManager stringService)
		{
			_Validator.VerifyParamsNonNull(session, stringService, e2eService.GetAllProgramSettingService(), e2eService.GetDeviceOptionsService());
			_Session = session;
			_StringService = stringService;
			_DeviceOptionsService = e2eService.GetDeviceOptionsService();
			_BoolRetriever = e2eService.GetBooleanFeatureRetriever();
			_AllProgramsFeatureService = e2eService.GetAllProgramSettingService();
			var serviceFactory = new Assembly.ServiceFactoryBasicImpl(_Session, null);
			_SatisfyService = serviceFactory.GetSatisfyService();
		}

		/// <summary>
		/// Applying &amp;= to the enabled flag hides any enabled state that can't be used. For
		/// example, available false with enabled true gives enabled false, while available true
		/// keeps whatever enabled value was read.
		/// </summary>
		public E2EFeatureStatus BuildFeatureStatus(string featureId)
		{
			E2EFeatureStatus status = BuildStatusObjectBasedOnFeatureType(featureId);
			status.IsFeatureEnabled &= status.IsFeatureAvailable;
			return status;
		}

		/// <summary>
		/// Any id not listed here throws ArgumentException naming featureId. Each builder sets
		/// FeatureID to the same id it was chosen by.
		/// </summary>
		private E2EFeatureStatus BuildStatusObjectBasedOnFeatureType(string featureId)
		{
			switch (featureId)
			{
				case "E2E.IsMSPBEnabled":
					return GetProgramSyncStatus();
				case "E2E.EVFT.Synchronized":
					return GetClassifierSyncStatus();
				case "E2E.IsMSVCEnabled":
					return GetVolumeSyncStatus();
				case "E2E.SynchronizedAutosteering":
					return GetDirectionalityStatus();
				case "NaturalDirectionality":
					return GetSpatialHearingLiteStatus();
				case "E2E.TSG.EnvironmentalSynchronized":
					return GetTsgSyncStatus();
				case "AdaptiveDirectionality":
					return GetSoftswitchingStatus();
				case "AutoPhoneLevel":
					return GetAsymmetricPhoneStatus();
				case "Satisfy.SyncEnabled":
					return GetSatisfySynchStatus();
				default:
					throw new ArgumentException("This is not a valid sync feature for ear to ear master", "featureId");
			}
		}

		/// <summary>
		/// Both flags are read with BOTH_EARS, so each one is true only when the right and left
		/// ears both report true.
		/// </summary>
		private E2EFeatureStatus GetProgramSyncStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "E2E.IsMSPBEnabled",
				DisplayName = _StringService.GetString("6945"),
				Tooltip = _StringService.GetString("6951"),
				DisableWarningMsg = _StringService.GetString("6960"),
				IsFeatureAvailable = _BoolRetriever.IsFeatureAvailable("E2E.IsMSPBEnabled", EarSide.BOTH_EARS),
				IsFeatureEnabled = _BoolRetriever.GetFeatureValue("E2E.IsMSPBEnabled", EarSide.BOTH_EARS)
			};
		}

		private E2EFeatureStatus GetClassifierSyncStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "E2E.EVFT.Synchronized",
				DisplayName = _StringService.GetString("6944"),
				Tooltip = _StringService.GetString("6952"),
				DisableWarningMsg = _StringService.GetString("6961"),
				IsFeatureAvailable = _BoolRetriever.IsFeatureAvailable("E2E.EVFT.Synchronized", EarSide.BOTH_EARS),
				IsFeatureEnabled = _BoolRetriever.GetFeatureValue("E2E.EVFT.Synchronized", EarSide.BOTH_EARS)
			};
		}

		private E2EFeatureStatus GetDirectionalityStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "E2E.SynchronizedAutosteering",
				DisplayName = GetDirectionalityString(),
				Tooltip = _StringService.GetString("6953"),
				DisableWarningMsg = _StringService.GetString("6962"),
				IsFeatureAvailable = IsBassSyncAvailable(),
				IsFeatureEnabled = IsBassSyncEnabled()
			};
		}

		/// <summary>
		/// The display name depends on whether the session's bass controller reports bass4 support.
		/// The tooltip and warning keys stay the same either way.
		/// </summary>
		private ObjectName GetDirectionalityString()
		{
			return _Session.BassController.HasBass4Supported()
				? _StringService.GetString("8661")
				: _StringService.GetString("6946");
		}

		private E2EFeatureStatus GetSpatialHearingLiteStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "NaturalDirectionality",
				DisplayName = GetSpatialHearingLiteString(),
				Tooltip = _StringService.GetString("8973"),
				DisableWarningMsg = _StringService.GetString("8974"),
				IsFeatureAvailable = IsSpatialHearingLiteAvailable(),
				IsFeatureEnabled = IsSpatialHearingLiteEnabled()
			};
		}

		private ObjectName GetSpatialHearingLiteString()
		{
			return _StringService.GetString("8578");
		}

		private E2EFeatureStatus GetVolumeSyncStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "E2E.IsMSVCEnabled",
				DisplayName = _StringService.GetString("6947"),
				Tooltip = _StringService.GetString("6954"),
				DisableWarningMsg = _StringService.GetString("6963"),
				IsFeatureAvailable = _BoolRetriever.IsFeatureAvailable("E2E.IsMSVCEnabled", EarSide.BOTH_EARS),
				IsFeatureEnabled = _BoolRetriever.GetFeatureValue("E2E.IsMSVCEnabled", EarSide.BOTH_EARS)
			};
		}

		/// <summary>
		/// Availability also requires E2E.IsMSPBEnabled to be available on both ears. IsTsgEnabled
		/// repeats IsTsgAvailable but not that extra check, so BuildFeatureStatus's masking is what
		/// ties the enabled flag to it.
		/// </summary>
		private E2EFeatureStatus GetTsgSyncStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "E2E.TSG.EnvironmentalSynchronized",
				DisplayName = _StringService.GetString("6950"),
				Tooltip = _StringService.GetString("6957"),
				DisableWarningMsg = _StringService.GetString("6966"),
				IsFeatureAvailable = IsTsgAvailable() && _BoolRetriever.IsFeatureAvailable("E2E.IsMSPBEnabled", EarSide.BOTH_EARS),
				IsFeatureEnabled = IsTsgEnabled()
			};
		}

		private E2EFeatureStatus GetSoftswitchingStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "AdaptiveDirectionality",
				DisplayName = _StringService.GetString("7847"),
				Tooltip = _StringService.GetString("6955"),
				DisableWarningMsg = _StringService.GetString("6964"),
				IsFeatureAvailable = IsSoftswitchingAvailable(),
				IsFeatureEnabled = IsSoftswitchingEnabled()
			};
		}

		private E2EFeatureStatus GetAsymmetricPhoneStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "AutoPhoneLevel",
				DisplayName = _StringService.GetString("6949"),
				Tooltip = _StringService.GetString("6956"),
				DisableWarningMsg = _StringService.GetString("6965"),
				IsFeatureAvailable = IsAutophoneAvailable(),
				IsFeatureEnabled = IsAutophoneEnabled()
			};
		}

		/// <summary>
		/// Both flags need the satisfy service and the Satisfy.SyncEnabled feature to agree.
		/// Because &amp;&amp; short-circuits, the boolean retriever is not queried when the satisfy
		/// service already returns false.
		/// </summary>
		private E2EFeatureStatus GetSatisfySynchStatus()
		{
			return new E2EFeatureStatus
			{
				FeatureID = "Satisfy.SyncEnabled",
				DisplayName = _StringService.GetString("8049"),
				Tooltip = _StringService.GetString("8050"),
				DisableWarningMsg = _StringService.GetString("8051"),
				IsFeatureAvailable = _SatisfyService.IsSatisfyAvailable(EarSide.BOTH_EARS)
					&& _BoolRetriever.IsFeatureAvailable("Satisfy.SyncEnabled", EarSide.BOTH_EARS),
				IsFeatureEnabled = _SatisfyService.IsSatisfyEnabled(EarSide.BOTH_EARS)
					&& _BoolRetriever.GetFeatureValue("Satisfy.SyncEnabled", EarSide.BOTH_EARS)
			};
		}

		/// <summary>
		/// Both sides must carry the same level. Left FocusEar3 with right FocusEar3 is true, and
		/// so is FocusEar4 on both sides. Left FocusEar3 with right FocusEar4 is false.
		/// </summary>
		private bool IsBassSyncAvailable()
		{
			bool bass3OnBothSides = _Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar3")
				&& _Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar3");
			return bass3OnBothSides
				|| (_Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar4")
					&& _Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar4"));
		}

		private bool IsSpatialHearingLiteAvailable()
		{
			return _Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "SpatialHearingLite")
				&& _Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "SpatialHearingLite");
		}

		/// <summary>
		/// Passes two predicates to IsTrueForAny for each side. One matches
		/// E2E.SynchronizedAutosteering turned on, and the other matches NaturalDirectionality set
		/// to any Ear3 or Ear4 focus or monitor value. The left side is queried first, and the
		/// right side is skipped if the left fails.
		/// </summary>
		private bool IsBassSyncEnabled()
		{
			return _AllProgramsFeatureService.IsTrueForAny(EarSide.LEFT_EAR,
					fea => IsFeatureBassSyncAndTurnedOn(fea),
					fea => fea.ID == "NaturalDirectionality" && IsFeatureSetToBass3OrBass4(fea))
				&& _AllProgramsFeatureService.IsTrueForAny(EarSide.RIGHT_EAR,
					fea => IsFeatureBassSyncAndTurnedOn(fea),
					fea => fea.ID == "NaturalDirectionality" && IsFeatureSetToBass3OrBass4(fea));
		}

		/// <summary>
		/// Uses the same shape as IsBassSyncEnabled and reuses the autosteering sync predicate.
		/// Only the NaturalDirectionality value test changes, to SpatialHearingLite.
		/// </summary>
		private bool IsSpatialHearingLiteEnabled()
		{
			return _AllProgramsFeatureService.IsTrueForAny(EarSide.LEFT_EAR,
					fea => IsFeatureBassSyncAndTurnedOn(fea),
					fea => fea.ID == "NaturalDirectionality" && IsFeatureSetToSpatialHearingLite(fea))
				&& _AllProgramsFeatureService.IsTrueForAny(EarSide.RIGHT_EAR,
					fea => IsFeatureBassSyncAndTurnedOn(fea),
					fea => fea.ID == "NaturalDirectionality" && IsFeatureSetToSpatialHearingLite(fea));
		}

		/// <summary>
		/// Each side's programs are queried with the soft-switching feature test plus a predicate
		/// matching the E2E.SynchronizedAutosteering id. The result is true only when both the left
		/// and right queries return true.
		/// </summary>
		private bool IsSoftswitchingAvailable()
		{
			return _AllProgramsFeatureService.IsTrueForAny(EarSide.LEFT_EAR,
					fea => IsFeatureASoftswitchingFeature(fea),
					fea => fea.ID == "E2E.SynchronizedAutosteering")
				&& _AllProgramsFeatureService.IsTrueForAny(EarSide.RIGHT_EAR,
					fea => IsFeatureASoftswitchingFeature(fea),
					fea => fea.ID == "E2E.SynchronizedAutosteering");
		}

		private bool IsSoftswitchingEnabled()
		{
			return _Session.IsSoftSwitchingSetOnBothSidesForAnyProgram();
		}

		private bool IsTsgAvailable()
		{
			return _AllProgramsFeatureService.IsTrueForAny(EarSide.LEFT_EAR,
					fea => fea.ID == "E2E.TSG.EnvironmentalSynchronized",
					fea => fea.ID == "TSG.Enabled")
				&& _AllProgramsFeatureService.IsTrueForAny(EarSide.RIGHT_EAR,
					fea => fea.ID == "E2E.TSG.EnvironmentalSynchronized",
					fea => fea.ID == "TSG.Enabled");
		}

		/// <summary>
		/// This method is public, unlike the other checks, and requires TSG availability first.
		/// Then IsTrueOnBothSides is asked with one predicate for the TSG sync flag turned on and
		/// one for TSG.Enabled turned on.
		/// </summary>
		public bool IsTsgEnabled()
		{
			return IsTsgAvailable()
				&& _AllProgramsFeatureService.IsTrueOnBothSides(
					fea => IsFeatureTsgSyncAndSetToOn(fea),
					fea => IsFeatureTsgAndSetToOn(fea));
		}

		/// <summary>
		/// Returns false immediately unless both products have a Magnet accessory program. After
		/// that, some program on each side must pass IsFeatureAutoPhoneEnabled.
		/// </summary>
		private bool IsAutophoneAvailable()
		{
			if (!DoesPhoneSlotExist(_Session.ActiveProductLeft) || !DoesPhoneSlotExist(_Session.ActiveProductRight))
			{
				return false;
			}
			bool leftEnabled = _AllProgramsFeatureService.IsTrueForAny(EarSide.LEFT_EAR, fea => IsFeatureAutoPhoneEnabled(fea));
			bool rightEnabled = _AllProgramsFeatureService.IsTrueForAny(EarSide.RIGHT_EAR, fea => IsFeatureAutoPhoneEnabled(fea));
			return leftEnabled && rightEnabled;
		}

		/// <summary>
		/// Requires the Magnet program to be active on both products and program sync
		/// (E2E.IsMSPBEnabled) to be true on both ears. The checks run in that order and stop at
		/// the first false.
		/// </summary>
		private bool IsAutophoneEnabled()
		{
			return IsPhoneSlotProgramActive(_Session.ActiveProductLeft)
				&& IsPhoneSlotProgramActive(_Session.ActiveProductRight)
				&& _BoolRetriever.GetFeatureValue("E2E.IsMSPBEnabled", EarSide.BOTH_EARS);
		}

		/// <summary>
		/// Only a boxed bool true counts. A null feature, another id, or a non-bool value all give
		/// false.
		/// </summary>
		private static bool IsFeatureBassSyncAndTurnedOn(IFeature feature)
		{
			return feature != null
				&& feature.ID == "E2E.SynchronizedAutosteering"
				&& feature.Value is bool
				&& (bool)feature.Value;
		}

		/// <summary>
		/// The value must be an IFeatureValue whose id is one of four accepted values. A plain bool
		/// or any other type in Value gives false.
		/// </summary>
		private static bool IsFeatureSetToBass3OrBass4(IFeature feature)
		{
			if (feature == null)
			{
				return false;
			}
			var featureValue = feature.Value as IFeatureValue;
			return featureValue != null
				&& (featureValue.FeatureValueId == "FocusEar3"
					|| featureValue.FeatureValueId == "MonitorEar3"
					|| featureValue.FeatureValueId == "FocusEar4"
					|| featureValue.FeatureValueId == "MonitorEar4");
		}

		private static bool IsFeatureSetToSpatialHearingLite(IFeature feature)
		{
			if (feature == null)
			{
				return false;
			}
			var featureValue = feature.Value as IFeatureValue;
			return featureValue != null && featureValue.FeatureValueId == "SpatialHearingLite";
		}

		/// <summary>
		/// Returns true when an AdaptiveDirectionality or NaturalDirectionality feature has a
		/// SoftSwitching key in its Values map.
		/// </summary>
		private static bool IsFeatureASoftswitchingFeature(IFeature feature)
		{
			return (feature != null
					&& feature.ID == "AdaptiveDirectionality"
					&& feature.Values != null
					&& feature.Values.ContainsKey("SoftSwitching"))
				|| (feature.ID == "NaturalDirectionality"
					&& feature.Values != null
					&& feature.Values.ContainsKey("SoftSwitching"));
		}

		private static bool IsFeatureTsgSyncAndSetToOn(IFeature feature)
		{
			return feature != null
				&& feature.ID == "E2E.TSG.EnvironmentalSynchronized"
				&& feature.Value is bool
				&& (bool)feature.Value;
		}

		private static bool IsFeatureTsgAndSetToOn(IFeature feature)
		{
			return feature != null
				&& feature.ID == "TSG.Enabled"
				&& feature.Value is bool
				&& (bool)feature.Value;
		}

		/// <summary>
		/// A feature in the AdvancedFeature category counts as enabled whatever its value.
		/// Otherwise only an int 0 disables it. For example, 0 gives false, 2 gives true, and a
		/// null or non-int value gives true.
		/// </summary>
		private static bool IsFeatureAutoPhoneEnabled(IFeature feature)
		{
			if (feature == null || feature.ID != "AutoPhoneLevel")
			{
				return false;
			}
			if (feature.UICategory == "AdvancedFeature")
			{
				return true;
			}
			return !(feature.Value is int && (int)feature.Value == 0);
		}

		/// <summary>
		/// A null product or a null accessory list gives false rather than throwing. Otherwise the
		/// result is whether any accessory program has AutoProgramType Magnet.
		/// </summary>
		private static bool DoesPhoneSlotExist(ActiveProduct product)
		{
			if (product == null || product.AccessoryPrograms == null)
			{
				return false;
			}
			return product.AccessoryPrograms.Any(pr => pr.AutoProgramType == "Magnet");
		}

		/// <summary>
		/// The DoesPhoneSlotExist guard lets First find a match instead of throwing. Only the first
		/// Magnet program is used, and it counts as active when its CurrentEnvironment is non-null.
		/// </summary>
		private static bool IsPhoneSlotProgramActive(ActiveProduct product)
		{
			if (!DoesPhoneSlotExist(product))
			{
				return false;
			}
			ProgramSlot phoneSlot = product.AccessoryPrograms.First(pr => pr.AutoProgramType == "Magnet");
			return phoneSlot.CurrentEnvironment != null;
		}
	}
}
