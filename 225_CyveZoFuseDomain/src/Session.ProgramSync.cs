/*
 * Session members that look up and cache preferences, launch and reuse external tools, keep the
 * left and right wireless products' program lists aligned, and export fitting targets as text.
 * Preference reads go through FindPreference over the Preferences list, and results are cloned
 * into cached fields that later calls reuse. Launched processes are kept in fields so a second
 * request brings the running window forward instead of starting another copy. The two
 * SynchronizePrograms overloads set IsProgramSyncInProgress for the whole run and always clear it
 * and re-enable auto steering on the way out, even after an exception.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
#endregion

namespace CyveZo.Fuse.Domain
{
	/// <summary>
	/// Summary description for Session.
	/// </summary>
	public sealed partial class Session : DomainBase, ISession
	{
		#region Public Methods
		/// <summary>
		/// Builds the comm device preference once and caches it in _CommDevicePreference; later
		/// calls return the same object, so changes to the source preference after the first call
		/// are not seen here.
		/// </summary>
		public PreferenceEnum GetCommDevicePreference()
		{
			if (_CommDevicePreference == null)
			{
				// Get the Enums from the Device Prefs and clone it
				_CommDevicePreference = new PreferenceEnum();
				// The source comes from Instance, not from this session's own Preferences list,
				// and a missing source is a critical error.
				var srcPref = (PreferenceEnum)Instance.FindPreference("CommDevices");
				if (srcPref == null)
					throw new DFuseException("No CommDevice Preference", ExceptionSeverity.Critical, 0);

				// The session works on a clone so that setting Value and DefaultValue below leaves
				// the source preference unchanged.
				_CommDevicePreference = (Utils.Clone(srcPref) as PreferenceEnum);
				if (_CommDevicePreference == null)
					throw new DFuseException("No CommDevice Preference cloned", ExceptionSeverity.Critical, 0);

				// Find the default value otherwise choose the first one
				PreferenceValue prefDefaultValue = null;
				// The default is found again by ID inside the clone, because the source's
				// DefaultValue object belongs to the source and not to the cloned Values list.
				if (srcPref.DefaultValue != null)
					prefDefaultValue = _CommDevicePreference.Values.Find(p => p.ID == srcPref.DefaultValue.ID);

				if (prefDefaultValue != null)
				{
					_CommDevicePreference.DefaultValue = prefDefaultValue;
					_CommDevicePreference.Value = prefDefaultValue;
				}
				else
				{
					// Fallback when the source has no default or its ID is not in the clone: the
					// first value becomes both default and current; with an empty Values list both
					// stay as cloned.
					Logger.LogData("ComDevice preference missing, use first one");
					if (_CommDevicePreference.Values != null && _CommDevicePreference.Values.Count > 0)
						_CommDevicePreference.DefaultValue = _CommDevicePreference.Value = _CommDevicePreference.Values.FirstOrDefault();
				}
			}

			return _CommDevicePreference;
		}

		/// <summary>
		/// Gets the user experience pref.
		/// </summary>
		/// <returns></returns>
		public Preference GetUserExperiencePref()
		{
			return FindPreference("ExperienceLevel");
		}

		public Preference GetUserHIExperiencePref()
		{
			return FindPreference("HIExperience");
		}

		/// <summary>
		/// Get the autorelate save to hi option. 
		/// Based on General Preference.
		/// </summary>
		/// <returns></returns>
		public PreferenceValue GetAutorelateSaveOption()
		{
			// Cached on first success only; while the preference is missing the method returns
			// null and tries again on the next call.
			if (_AutorelateSaveOption == null)
			{
				var pref = FindPreference("AutorelateSaveOption") as PreferenceEnum;

				if (pref != null)
				{
					_AutorelateSaveOption = new PreferenceValue();
					// Caches a clone of the current value, so later edits to the preference's
					// Value are not reflected until the field is cleared.
					_AutorelateSaveOption = Utils.Clone(pref.Value) as PreferenceValue;
				}
				else
					return null;
			}

			return _AutorelateSaveOption;
		}

		/// <summary>
		/// Initialize the QNC Free preference
		/// Must do this when exiting the Preferences dialog
		/// </summary>
		public void InitializeInitFreePreference()
		{
			// Refreshes _AlwaysPromptCalibration from the preference's text; it has to run again
			// after the preference changes, since the field is not updated on its own.
			var pref = FindPreference("AlwaysPromptCalibration");
			if (pref != null && pref.Value != null)
			{
				var curreValue = false;
				// TryParse accepts only "True" or "False" in any casing; any other text leaves
				// curreValue false, so a missing, null or unparsable value all give false.
				bool.TryParse(pref.Value.ToString(), out curreValue);
				_AlwaysPromptCalibration = curreValue;
			}
			else
				_AlwaysPromptCalibration = false;
		}

		/// <summary>
		/// Finds the preference.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public Preference FindPreference(String key)
		{
			// Returns the first preference whose ID equals key with an ordinal, case-sensitive
			// comparison, or null when none matches.
			return Preferences.Find(p => p.ID == key);
		}

		/// <summary>
		/// Setups the rave!
		/// </summary>
		/// <returns></returns>
		public bool SetUpRave()
		{

			// A calibration process that is still running is brought to the foreground and counts
			// as success, so only one instance is started.
			if (procSetUpRave != null && procSetUpRave.HasExited == false)
			{
				Win32.SetForegroundWindow(procSetUpRave.MainWindowHandle);
				return true;
			}

			// An empty BinPath means there is nowhere to look for the tool, and the method returns
			// false without starting anything.
			String strBinPath = ConfigMan.Instance.GetAppPreference("BinPath");

			if (strBinPath.Length > 0)
			{
				String strCalibrationPath = Path.Combine(strBinPath, "Calibration\\Calibration.exe");

				String strCalibrationLanguage = "";

				// The UI language's culture name is tested for each language prefix in this order,
				// and the first match wins; for example "de-DE" matches "de-" and passes "German",
				// and a culture with none of these prefixes passes "NoLang".
				if (_StringServiceManager.Language.Contains("zh-"))
					strCalibrationLanguage = "Chinese";
				else if (_StringServiceManager.Language.Contains("hr-"))
					strCalibrationLanguage = "Croatian";
				else if (_StringServiceManager.Language.Contains("cs-"))
					strCalibrationLanguage = "Czech";
				else if (_StringServiceManager.Language.Contains("da-"))
					strCalibrationLanguage = "Danish";
				else if (_StringServiceManager.Language.Contains("nl-"))
					strCalibrationLanguage = "Dutch";
				else if (_StringServiceManager.Language.Contains("en-"))
					strCalibrationLanguage = "English";
				else if (_StringServiceManager.Language.Contains("fi-"))
					strCalibrationLanguage = "Finnish";
				else if (_StringServiceManager.Language.Contains("fr-"))
					strCalibrationLanguage = "French";
				else if (_StringServiceManager.Language.Contains("de-"))
					strCalibrationLanguage = "German";
				else if (_StringServiceManager.Language.Contains("el-"))
					strCalibrationLanguage = "Greek";
				else if (_StringServiceManager.Language.Contains("hu-"))
					strCalibrationLanguage = "Hungarian";
				else if (_StringServiceManager.Language.Contains("it-"))
					strCalibrationLanguage = "Italian";
				else if (_StringServiceManager.Language.Contains("ja-"))
					strCalibrationLanguage = "Japanese";
				else if (_StringServiceManager.Language.Contains("ko-"))
					strCalibrationLanguage = "Korean";
				else if (_StringServiceManager.Language.Contains("nn-"))
					strCalibrationLanguage = "Norwegian";
				else if (_StringServiceManager.Language.Contains("pl-"))
					strCalibrationLanguage = "Polish";
				else if (_StringServiceManager.Language.Contains("pt-"))
					strCalibrationLanguage = "Portugese";
				else if (_StringServiceManager.Language.Contains("ru-"))
					strCalibrationLanguage = "Russian";
				else if (_StringServiceManager.Language.Contains("es-"))
					strCalibrationLanguage = "Spanish";
				else if (_StringServiceManager.Language.Contains("sv-"))
					strCalibrationLanguage = "Swedish";
				else
					strCalibrationLanguage = "NoLang";


				// The new process replaces the stored one, so the running check above applies to
				// this launch from now on; the result is Process.Start's return value.
				procSetUpRave = new Process();
				procSetUpRave.StartInfo.FileName = strCalibrationPath;
				procSetUpRave.StartInfo.Arguments = strCalibrationLanguage;

				return procSetUpRave.Start();
			}
			else
				return false;
		}		
		/// <summary>
		/// Ensures product list has same amount of programs available.
		/// </summary>
		/// <remarks>
        /// Notification of suspecious call: this method is (only even) called
        /// when RAVE fits are successfully completed. RAVE fits can only be
        /// completed for aided program, in which case the program count doesnt
        /// change.
        /// </remarks>
		public void SynchronizePrograms()
		{
			try
			{
				// The flag stays true for the whole synchronization and is reset only in the
				// finally block.
				IsProgramSyncInProgress = true;

				// Synchronization needs both products and applies only when both are wireless;
				// otherwise nothing changes and no event is raised.
				if (ActiveProductRight != null &&
					ActiveProductLeft != null)
				{
					var restrictions = ProgramRestrictionType.None;

					if (ActiveProductLeft.ProductStore.IsWireless &&
						ActiveProductRight.ProductStore.IsWireless)
					{
						int intReferenceCount;
						// The side with more active programs is cut from the end down to the other
						// side's count; for example left 3 and right 5 removes right slots 4 and
						// then 3 (zero-based), leaving 3 on each side.
						if (ActiveProductLeft.AvailablePrograms.ActiveCount < ActiveProductRight.AvailablePrograms.ActiveCount)
						{
							restrictions |= ProgramRestrictionType.NumberOfProgramsAvailable;
							// If a removed slot held the current program, the current program is
							// cleared first so it never points at a removed slot; it is chosen
							// again further down.
							for (int i = ActiveProductRight.AvailablePrograms.ActiveCount; i > ActiveProductLeft.AvailablePrograms.ActiveCount; i--)
							{
								if (ActiveProductRight.CurrentProgram != null &&
									ActiveProductRight.CurrentProgram == ActiveProductRight.AvailablePrograms[i - 1].Program)
									ActiveProductRight.CurrentProgram = null;
								ActiveProductRight.AvailablePrograms.Remove(ActiveProductRight.AvailablePrograms[i - 1]);
							}
						}
						else if (ActiveProductRight.AvailablePrograms.ActiveCount < ActiveProductLeft.AvailablePrograms.ActiveCount)
						{
							restrictions |= ProgramRestrictionType.NumberOfProgramsAvailable;
							for (int i = ActiveProductLeft.AvailablePrograms.ActiveCount; i > ActiveProductRight.AvailablePrograms.ActiveCount; i--)
							{
								if (ActiveProductLeft.CurrentProgram != null &&
									ActiveProductLeft.CurrentProgram == ActiveProductLeft.AvailablePrograms[i - 1].Program)
									ActiveProductLeft.CurrentProgram = null;

								ActiveProductLeft.AvailablePrograms.Remove(ActiveProductLeft.AvailablePrograms[i - 1]);
							}
						}

						// The larger program limit is lowered to the smaller one, and the slot
						// list's MaxSlots is set to the same value so the product and its list
						// agree.
						if (ActiveProductLeft.MaximumPrograms < ActiveProductRight.MaximumPrograms)
						{
							restrictions |= ProgramRestrictionType.TypeOfProgramsAvailable;
							ActiveProductRight.MaximumPrograms = ActiveProductRight.AvailablePrograms.MaxSlots = ActiveProductLeft.MaximumPrograms;
						}
						else if (ActiveProductRight.MaximumPrograms < ActiveProductLeft.MaximumPrograms)
						{
							restrictions |= ProgramRestrictionType.TypeOfProgramsAvailable;
							ActiveProductLeft.MaximumPrograms = ActiveProductLeft.AvailablePrograms.MaxSlots = ActiveProductRight.MaximumPrograms;
						}

						// Synchronize accessory programs
						{
							// Slots are compared by position up to the longer list; positions past
							// the end of the shorter list have no program and are skipped by the
							// check below.
							intReferenceCount = Math.Max(ActiveProductLeft.AllSlots.Count(), ActiveProductRight.AllSlots.Count());

							for (int x = 0; x < intReferenceCount; x++)
							{
								Program productLeftProgram = null;
								Program productRightProgram = null;

								if (ActiveProductLeft.AllSlots.Count() > x)
									productLeftProgram = ActiveProductLeft.AllSlots[x].Program;
								if (ActiveProductRight.AllSlots.Count() > x)
									productRightProgram = ActiveProductRight.AllSlots[x].Program;
								// Where both sides hold accessory programs at the same position
								// with different names, the right takes the left's name; this
								// counts as ReorderedPrograms.
								if (productLeftProgram != null && ActiveProductLeft.IsAccessory(productLeftProgram) &&
									productRightProgram != null && ActiveProductRight.IsAccessory(productRightProgram) &&
									productLeftProgram.DisplayName != productRightProgram.DisplayName)
								{
									restrictions |= ProgramRestrictionType.ReorderedPrograms;
									productRightProgram.DisplayName = productLeftProgram.DisplayName;
								}
							}
						}

						// When either side lost its current program, both sides move to their
						// first slot that holds a program, and a side whose user had chosen mute
						// is unmuted.
						if ((ActiveProductRight != null && ActiveProductRight.CurrentProgram == null) ||
						   (ActiveProductLeft != null && ActiveProductLeft.CurrentProgram == null))
						{
							if (ActiveProductRight != null)
							{
								ProgramSlot programSlotRight = ActiveProductRight.AvailablePrograms.FirstOrDefault(s => s.Program != null);
								if (programSlotRight != null)
								{
									ActiveProductRight.CurrentProgram = programSlotRight.Program;
								}

                                if (ActiveProductRight.UserSelectedMuteState)
                                {
									ActiveProductRight.Mute = false;
                                }
							}
							if (ActiveProductLeft != null)
							{
								ProgramSlot programSlotLeft = ActiveProductLeft.AvailablePrograms.FirstOrDefault(s => s.Program != null);
								if (programSlotLeft != null)
								{
									ActiveProductLeft.CurrentProgram = programSlotLeft.Program;
								}

                                if (ActiveProductLeft.UserSelectedMuteState)
                                {
									ActiveProductLeft.Mute = false;
                                }
							}
						}

						// The event fires for any flag set that contains a count or limit change;
						// ReorderedPrograms alone, or no change at all, raises nothing.
						switch (restrictions)
						{
							case ProgramRestrictionType.None:
							case ProgramRestrictionType.ReorderedPrograms:
								break;
							default:
								RaiseEvent(AdjustingBinauralWLProgramsHandler, restrictions);
								break;
						}
					}
				}
			}
			catch (Exception fe)
			{
				// Exceptions are passed to the handler and not rethrown, so callers get no sign of
				// a failed synchronization.
				ExceptionHandler.HandleException(fe);
			}
			finally
			{
				// Runs on every exit path, including early exits and exceptions, so the
				// in-progress flag cannot stay set.
				IsProgramSyncInProgress = false;
				EnableAutoSteeringInEnvironmentsForSyncSoftSwitching();
			}
		}
		/// <summary>
		/// Ensures product list has same amount of programs available.
		/// </summary>
		public void SynchronizePrograms(EarSide addedSide)
		{
			// Only a single added ear is handled; for any value that is not monaural the method
			// returns before the flag is set or the finally block runs.
			if (!addedSide.IsMonaural())
				return;

			try
			{
				IsProgramSyncInProgress = true;

				// otherSide is the ear that was already present; for example adding LEFT_EAR makes
				// RIGHT_EAR the existing side.
				var otherSide = addedSide == EarSide.LEFT_EAR ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
				if (ActiveProductRight != null &&
					ActiveProductLeft != null)
				{
					var restrictions = ProgramRestrictionType.None;

					if (ActiveProductLeft.ProductStore.IsWireless &&
						ActiveProductRight.ProductStore.IsWireless)
					{
						int intReferenceCount;
						if (ActiveProductLeft.AvailablePrograms.ActiveCount < ActiveProductRight.AvailablePrograms.ActiveCount)
						{
							// When the newly added left side has fewer programs, it gains programs
							// to match the existing right side instead of the right being cut, and
							// no count restriction is flagged.
							if (otherSide == EarSide.RIGHT_EAR)
							{
								SynchronizeToExistingPrograms(ActiveProductRight, ActiveProductLeft);
							}
							else
							{
								restrictions |= ProgramRestrictionType.NumberOfProgramsAvailable;
								for (var i = ActiveProductRight.AvailablePrograms.ActiveCount; i > ActiveProductLeft.AvailablePrograms.ActiveCount; i--)
								{
									if (ActiveProductRight.CurrentProgram != null &&
										ActiveProductRight.CurrentProgram == ActiveProductRight.AvailablePrograms[i - 1].Program)
										ActiveProductRight.CurrentProgram = null;
									ActiveProductRight.AvailablePrograms.Remove(ActiveProductRight.AvailablePrograms[i - 1]);
								}
							}
						}
						else if (ActiveProductRight.AvailablePrograms.ActiveCount < ActiveProductLeft.AvailablePrograms.ActiveCount)
						{
							// Mirror case: the newly added right side has fewer programs, so it is
							// filled from the left; the cut in the else branch applies only when
							// the existing side is the shorter one.
							if (otherSide == EarSide.LEFT_EAR)
							{
								SynchronizeToExistingPrograms(ActiveProductLeft, ActiveProductRight);
							}
							else
							{
								restrictions |= ProgramRestrictionType.NumberOfProgramsAvailable;
								for (int i = ActiveProductLeft.AvailablePrograms.ActiveCount; i > ActiveProductRight.AvailablePrograms.ActiveCount; i--)
								{
									if (ActiveProductLeft.CurrentProgram != null &&
										ActiveProductLeft.CurrentProgram == ActiveProductLeft.AvailablePrograms[i - 1].Program)
										ActiveProductLeft.CurrentProgram = null;

									ActiveProductLeft.AvailablePrograms.Remove(ActiveProductLeft.AvailablePrograms[i - 1]);
								}
							}
						}

						// From here the steps match the parameterless overload: limits are
						// aligned, accessory names are copied, current programs are reselected and
						// the event is raised.
						if (ActiveProductLeft.MaximumPrograms < ActiveProductRight.MaximumPrograms)
						{
							restrictions |= ProgramRestrictionType.TypeOfProgramsAvailable;
							ActiveProductRight.MaximumPrograms = ActiveProductRight.AvailablePrograms.MaxSlots = ActiveProductLeft.MaximumPrograms;
						}
						else if (ActiveProductRight.MaximumPrograms < ActiveProductLeft.MaximumPrograms)
						{
							restrictions |= ProgramRestrictionType.TypeOfProgramsAvailable;
							ActiveProductLeft.MaximumPrograms = ActiveProductLeft.AvailablePrograms.MaxSlots = ActiveProductRight.MaximumPrograms;
						}

						// Synchronize accessory programs
						{
							intReferenceCount = Math.Max(ActiveProductLeft.AllSlots.Count(), ActiveProductRight.AllSlots.Count());

							for (int x = 0; x < intReferenceCount; x++)
							{
								Program productLeftProgram = null;
								Program productRightProgram = null;

								if (ActiveProductLeft.AllSlots.Count() > x)
									productLeftProgram = ActiveProductLeft.AllSlots[x].Program;
								if (ActiveProductRight.AllSlots.Count() > x)
									productRightProgram = ActiveProductRight.AllSlots[x].Program;
								if (productLeftProgram != null && ActiveProductLeft.IsAccessory(productLeftProgram) &&
									productRightProgram != null && ActiveProductRight.IsAccessory(productRightProgram) &&
									productLeftProgram.DisplayName != productRightProgram.DisplayName)
								{
									restrictions |= ProgramRestrictionType.ReorderedPrograms;
									productRightProgram.DisplayName = productLeftProgram.DisplayName;
								}
							}
						}

						if ((ActiveProductRight != null && ActiveProductRight.CurrentProgram == null) ||
						   (ActiveProductLeft != null && ActiveProductLeft.CurrentProgram == null))
						{
							if (ActiveProductRight != null)
							{
								var programSlotRight = ActiveProductRight.AvailablePrograms.FirstOrDefault(s => s.Program != null);
								if (programSlotRight != null)
								{
									ActiveProductRight.CurrentProgram = programSlotRight.Program;
								}

								if (ActiveProductRight.UserSelectedMuteState)
								{
									ActiveProductRight.Mute = false;
								}
							}
							if (ActiveProductLeft != null)
							{
								var programSlotLeft = ActiveProductLeft.AvailablePrograms.FirstOrDefault(s => s.Program != null);
								if (programSlotLeft != null)
								{
									ActiveProductLeft.CurrentProgram = programSlotLeft.Program;
								}

								if (ActiveProductLeft.UserSelectedMuteState)
								{
									ActiveProductLeft.Mute = false;
								}
							}
						}

						switch (restrictions)
						{
							case ProgramRestrictionType.None:
							case ProgramRestrictionType.ReorderedPrograms:
								break;
							default:
								RaiseEvent(AdjustingBinauralWLProgramsHandler, restrictions);
								break;
						}
					}
				}
			}
			catch (Exception fe)
			{
				ExceptionHandler.HandleException(fe);
			}
			finally
			{
				IsProgramSyncInProgress = false;
				EnableAutoSteeringInEnvironmentsForSyncSoftSwitching();
			}
		}

		/// <summary>
		/// Synchronizes to existing programs.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="target">The target.</param>
		private void SynchronizeToExistingPrograms(ActiveProduct source, ActiveProduct target)
		{
			// Does nothing unless both products and both program lists exist.
			if (source == null || source.AvailablePrograms == null || target == null || target.AvailablePrograms == null)
				return;

			if (source.AvailablePrograms.ActiveCount > target.AvailablePrograms.ActiveCount)
			{
				// Each extra source index from the target's count up to the source's count adds at
				// most one program to the target; for example target 2 and source 4 tries indices
				// 2 and 3.
				for (int i = target.AvailablePrograms.ActiveCount; i < source.AvailablePrograms.ActiveCount; i++)
				{
					if (target.AvailablePrograms.NextAvailableSlot != null)
					{
						var slot = target.AvailablePrograms.NextAvailableSlot;
						if (slot != null &&
							source.AvailablePrograms[i].Program != null)
						{
							var env = source.AvailablePrograms[i].Program.Environment;
							if (env != null)
							{
								// The new program keeps the source program's environment when the
								// target's next free slot supports that environment ID, and
								// otherwise gets the slot's first environment.
								if (slot.Environments != null &&
									slot.Environments.FirstOrDefault(p => p.ID == env.ID) != null)
								{
									target.AvailablePrograms.AddNewProgramSetEnvironment(env.ID);
								}
								else
								{
									// First() throws if the slot's Environments list is empty.
									target.AvailablePrograms.AddNewProgramSetEnvironment(slot.Environments.First().ID);
								}
							}
						}
					}
				}

				// The rules are applied once, after every program has been added.
				target.ApplyDAIRules();
			}
		}
		public bool LaunchCounselingTool()
		{
			// As with calibration, a counseling tool that is already running is brought forward
			// instead of being started again.
			if (procCounselingTool != null && procCounselingTool.HasExited == false)
			{
				Win32.SetForegroundWindow(procCounselingTool.MainWindowHandle);
				return true;
			}

			if (IsCounselingToolAvailable == true)
			{
				this.procCounselingTool = new Process();
				procCounselingTool.StartInfo.FileName = CounselingToolPath;
				return procCounselingTool.Start();
			}

			return false;
		}

		public static string CounselingToolPath
		{
			get
			{
				String strCounselingToolPath = "";

				String strCounselingToolRegPath = ConfigMan.Instance.GetAppPreference("CounselingToolRegPath");

				if (strCounselingToolRegPath.Length > 0)
				{
					// Both values come from the HKEY_LOCAL_MACHINE key named by the
					// CounselingToolRegPath setting; Registry.GetValue returns null when the key
					// is missing and the "" default when only the value is missing.
					String strRootPath = (String)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\" + strCounselingToolRegPath, "RootPath", "");
					String strExePath = (String)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\" + strCounselingToolRegPath, "Exe", "");
					// With the key missing the path stays empty; with both values empty
					// Path.Combine gives "", which IsCounselingToolAvailable treats as
					// unavailable.
					if (strRootPath != null && strExePath != null)
					{
						strCounselingToolPath = Path.Combine(strRootPath, strExePath);
					}
				}

				return strCounselingToolPath;
			}
		}

		public static bool IsCounselingToolAvailable
		{
			get
			{
				// Reads the registry and checks the file system on every call; true needs both a
				// non-empty path and an existing file.
				String strCounselingToolPath = CounselingToolPath;
				if (strCounselingToolPath.Length > 0 && File.Exists(strCounselingToolPath))
					return true;
				return false;
			}
		}

		public void LaunchLogWatcherForDevelopers(string filename)
		{
			// Nothing is launched unless at least one network interface is up; it returns after
			// the first such interface for which the log watcher executable exists under BinPath.
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (ni.OperationalStatus == OperationalStatus.Up)
				{
					ni.GetIPProperties();
					string strFuseLogWatcherPath = Path.Combine(CyveZo.Fuse.Config.ConfigMan.Instance.GetAppPreference("BinPath"),@"Logwatcher.exe");

					if (File.Exists(strFuseLogWatcherPath))
					{
						// A LogWatcher process that is already running is adopted as _LogWatcher
						// instead of starting a second one, and the filename is not passed to it.
						var logWatcher = Process.GetProcessesByName("LogWatcher");
						if(logWatcher.Any())
						{
							_LogWatcher = logWatcher[0];
							return;
						}

						Process procLogWatcher = new Process();
						procLogWatcher.StartInfo.FileName = strFuseLogWatcherPath;
						// The filename goes right after /f, in double quotes with no space, so a
						// path with spaces stays one argument.
						procLogWatcher.StartInfo.Arguments = $"/f\"{filename}\"";
						procLogWatcher.Start();
						_LogWatcher = procLogWatcher;
						return;
					}
				}
			}
		}

		public bool IsAccessoryUpdaterAvailable
		{
			get
			{
				// Always returns false; it does not check the path that LaunchAccessoryUpdater
				// uses.
				return false;
			}
		}


		private string GetAccessoryUpdaterPath()
		{
			String strBinPath = ConfigMan.Instance.GetAppPreference("BinPath");
			String strAccessoryUpdaterName = ConfigMan.Instance.GetAppPreference("AccessoryUpdater");
			// The executable name comes from the AccessoryUpdater setting and is joined to
			// BinPath.
			return Path.Combine(strBinPath, strAccessoryUpdaterName);
		}

		public void LaunchAccessoryUpdater()
		{
			try
			{
				string fullpath = GetAccessoryUpdaterPath();
				if (File.Exists(fullpath))
				{
					// The updater gets the UI culture name after /L:, for example "/L:fr-FR"; a
					// missing executable is only logged.
					string arg = String.Format("/L:{0}", _StringServiceManager.Language);
					Process procAccessoryUpdater = new Process
												{
													StartInfo = {FileName = fullpath, Arguments = arg}
												};					
					procAccessoryUpdater.Start();
				}
				else
				{
					Logger.LogDebugData("Session.LaunchAccessoryUpdater: Unable to find the Accessory Updater at: " + fullpath);
				}
			}
			catch (Exception fe)
			{
				ExceptionHandler.HandleException(fe);
			}
		}

		public void CloseLogWatcher()
		{
			if (_LogWatcher != null && _LogWatcher.HasExited == false)
			{
				IntPtr mainWindowHandle = _LogWatcher.MainWindowHandle;
				// Asks the log watcher to close by posting a message to its main window instead of
				// ending the process; nothing happens when no watcher is tracked or it has already
				// exited.
				Win32.PostMessage(mainWindowHandle, 1025u, 0, 0);
			}
		}

		/// <summary>
		/// Extracts the rem targets from Active Products
		/// It is based on IExtract interface for the RAVE GUI
		/// Extract Current Fitting method format
		/// </summary>
		/// <returns></returns>
		public string ExtractRemTargets()
		{
			// Builds INI-style text: a [Settings] header, then a [Left] or [Right] section for
			// each side that has a product, filled from that side's current program.
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("[Settings]");
			sb.AppendLine("Version=1.00");

			foreach(var currentSide in ActiveProductsMap.Keys)
			{
				if (ActiveProductsMap[currentSide] != null)
				{
					sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "[{0}]", currentSide == EarSide.LEFT_EAR ? "Left" : "Right"));

					var currentProgram = ActiveProductsMap[currentSide].CurrentProgram;

					// Each section lists its number of targets and the fitting rule name, then
					// numbered key groups for each target.
					sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "NoOfSignalLevels={0}", currentProgram.FittingRule.Targets.Count));
					sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "FittingRule={0}", currentProgram.RuleInfo.Name));

					foreach (var target in currentProgram.FittingRule.Targets)
					{
						// Key numbers are 1-based, taken from the target's position in the Targets
						// list.
						int index = currentProgram.FittingRule.Targets.IndexOf(target) + 1;

						// Levels are written times ten in invariant culture, for example an input
						// level of 6.5 becomes "65".
						sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "TargetSignalLevel_{0}={1}", index, target .GetInputLevel()*10));
						sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "SignalType_{0}=st_Tone", index));
						sb.AppendFormat("TargetpointF_{0}=", index);
						// Frequencies are truncated to integers and each one is followed by a
						// comma, including the last, for example "250,500,1000,".
						foreach (double f in target.Pairs.Keys)
							sb.AppendFormat("{0}{1}", (int)f, ",");
						sb.AppendLine();

						sb.AppendFormat("TargetpointL_{0}=", index);
						// The cast runs before the multiplication, so each intensity is truncated
						// and then multiplied by ten; 62.7 becomes 620.
						foreach (double l in target.GetIntensities())
							sb.AppendFormat("{0}{1}", (int)l *10, ",");
						sb.AppendLine();
					}
				}
			}

			return sb.ToString();
		}


		public bool IsRemActive()
		{
			// REM counts as active in either of the two HA-on states.
			return this.RemState == RemStates.HA1On || this.RemState == RemStates.HA2On;
		}

		/// <summary>
		/// Detect if E2E is enabled and fitting is in progress in activeproductright & left.
		/// </summary>
		/// <returns>true if e2e is enabled and fitting is in progress in activeproductright & left.</returns>
		public bool IsE2EEnabledFittingInProgress()
		{
			// True only when both products exist and each reports E2E enabled; both are tested the
			// same way, so which local holds which side does not change the result.
			ActiveProduct activeProductLeft = this.ActiveProductRight;
			ActiveProduct activeProductRight = this.ActiveProductLeft;

			if (activeProductLeft == null || activeProductRight == null)
				return false;
			if (!activeProductLeft.IsE2EEnabled() || !activeProductRight.IsE2EEnabled())
				return false;

			return true;
		}

		public bool IsE2EAvailable()
		{
			bool returnValue = false;

			ActiveProduct activeProductLeft = this.ActiveProductRight;
			ActiveProduct activeProductRight = this.ActiveProductLeft;

			if (activeProductLeft != null && activeProductRight != null)
			{
				returnValue = activeProductLeft.IsE2EAvailable() && activeProductRight.IsE2EAvailable();
			}

			return returnValue;
		}

		public void UpdateDates()
		{
			if (Patient != null)
				Patient.UpdateDates();
			if (Audiograms != null)
				Audiograms.UpdateDates();
		}

		/// <summary>
		/// Determines whether one side is connected and other side simulated.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if [is one side connected and other side simulated]; otherwise, <c>false</c>.
		/// </returns>
		public bool IsOneSideConnectedOneSideSimulated(EarSide side = EarSide.BOTH_EARS)
		{
            // A side with no product contributes false.
            bool returnValue = false;

			// Both sides are checked for EarSide.BOTH_EARS, and the result is true if either side is
			// simulated.
			if (side.ContainsSide(EarSide.RIGHT_EAR))
			{
				returnValue |= IsOneSideConnectedOneSideSimulated(this.ActiveProductRight);
			}

			if (side.ContainsSide(EarSide.LEFT_EAR))
			{
				returnValue |= IsOneSideConnectedOneSideSimulated(this.ActiveProductLeft);
			}

			return returnValue;
		}

		public bool IsOneSideConnectedOneSideSimulated(IActiveProduct product)
		{
			// Checks only that this product is simulated; it does not check whether the other side
			// is connected.
			return product != null && product.State == ActiveProductState.Simulated;
		}


		public void ApplyMutePreference()
		{
			var pref = FindPreference("MuteHIWhenFitting");
			if (pref != null)
			{
				// The preference value must be a boxed bool; any other type makes the cast throw.
				if ((bool)pref.Value)
				{
					// Only connected products are muted or unmuted; a missing preference leaves
					// mute unchanged on both sides.
					if (this.ActiveProductLeft != null && this.ActiveProductLeft.IsConnected)
						this.ActiveProductLeft.Mute = true;
					if (this.ActiveProductRight != null && this.ActiveProductRight.IsConnected)
						this.ActiveProductRight.Mute = true;
				}
				else
				{
					if (this.ActiveProductLeft != null && this.ActiveProductLeft.IsConnected)
						this.ActiveProductLeft.Mute = false;
					if (this.ActiveProductRight != null && this.ActiveProductRight.IsConnected)
						this.ActiveProductRight.Mute = false;
				}
			}
		}

		#endregion

		public DetectedDeviceInformation? GetDeviceInfoFromActiveProduct(EarSide side)
		{
			DetectedDeviceInformation? deviceInformation = null;

			ActiveProduct ap = GetActiveProduct(side);
			// Returns null when the side has no product or the product has no serial number.
			if (ap != null && !string.IsNullOrEmpty(ap.SerialNumber))
			{
				DetectedDeviceInformation dd = new DetectedDeviceInformation();
				dd.SerialNumber = ap.SerialNumber;
				dd.ConnectedSide = side;
				if (!string.IsNullOrEmpty(ap.NetworkAddress))
				{
					// int.Parse throws on non-numeric text, so a non-empty NetworkAddress must
					// hold an integer.
					dd.NetworkAddress = int.Parse(ap.NetworkAddress);
				}
				// Upgraded products report the name of the device they replaced rather than their
				// own.
				dd.DeviceName = ((ap.ProductStore != null) && ap.ProductStore.IsUpgraded == true) ?
									ap.ProductStore.GetReplacedDeviceName() :
									ap.GetDeviceName();
				dd.OptionsForDevice = ap.Options;
				if (!string.IsNullOrEmpty(ap.OtherNetworkAddress))
				{
					// The other ear's address is converted only when present; otherwise it keeps
					// its default value.
					dd.OtherNetworkAddress = Convert.ToInt32(ap.OtherNetworkAddress);
				}
				deviceInformation = dd;
			}

			return deviceInformation;
		}
	}
}
