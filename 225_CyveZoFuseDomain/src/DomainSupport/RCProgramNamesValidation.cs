using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.Domain.DomainSupport
{
	/// <summary>
	/// This class takes care of coordination between complex algorithm to fix Program Names.
	/// To reduce clutter and complexity, all methods related to Program Names have been moved to this class.
	/// </summary>
	public class RCProgramNamesValidation
	{
		private ISession _Session;
		public EarSide EarSide { get; set; }

		public RCProgramNamesValidation(ISession session) : this(session, EarSide.NO_EARS)
		{
		}
		public RCProgramNamesValidation(ISession session, EarSide earSide)
		{
			if (session == null)
			{
				throw new ArgumentNullException("Cannot instantiate a session validator with null session.");
			}
			_Session = session;
			EarSide = earSide;
		}

		public void ValidateProgramNames()
		{
			ActiveProduct product = FindActiveProductToValidate();
			if (product == null || product.AllSlots == null || product.AllSlots.Count() < 1)
			{
				return;
			}
			// Normal programs take keys 0..n-1 in slot order; UpdateSlotsNames repeats this same
			// filter and order to write the names back, so the two filters must stay identical.
			IEnumerable<string> normalNames = product.AllSlots
				.Where(s => s.IsActive && s.Program != null && s.AutoProgramType != "SAS" && s.AutoProgramType != "BTP")
				.Select(ps => ps.Program.DisplayName);

			// Count() on the lazy query reruns the filter; Select never yields null, so only a
			// zero count reaches the throw.
			if (normalNames == null || normalNames.Count() < 1)
			{
				throw new Exception("Normal Programs are not setup properly");
			}
			Dictionary<int, string> allProgramNames = new Dictionary<int, string>();

			for (int i = 0; i < normalNames.Count(); i++)
			{
				allProgramNames.Add(i, normalNames.ElementAt(i));
			}

			int indexSAS   = -1;
			int indexBTB   = -1;

			var psSAS = product.AllSlots.Find(s => s.IsActive && s.Program != null && s.AutoProgramType == "SAS");
			if (psSAS != null)
			{
				// The SAS block starts right after the normal names, e.g. 4 normal programs and
				// "A;B" give keys 4 and 5, and indexSAS is 4.
				indexSAS = allProgramNames.Count();
				List<string> SASNames = psSAS.Program.DisplayName.Split(new[] { ';' }).ToList();
				for (int i = 0; i < SASNames.Count(); i++)
				{
					allProgramNames.Add(allProgramNames.Count(), SASNames.ElementAt(i));
				}
			}

			var psBTB = product.AllSlots.Find(s => s.IsActive && s.Program != null && s.AutoProgramType == "BTP");
			if (psBTB != null)
			{
				// The BTP block follows SAS, so with 4 normal names and 2 SAS names indexBTB is 6;
				// without SAS it would be 4.
				indexBTB = allProgramNames.Count();
				List<string> BTBNames = psBTB.Program.DisplayName.Split(new[] { ';' }).ToList();
				for (int i = 0; i < BTBNames.Count(); i++)
				{
					allProgramNames.Add(allProgramNames.Count(), BTBNames.ElementAt(i));
				}
			}

			// Stripping earlier "(n)" suffixes first keeps repeated runs from stacking suffixes
			// such as "Music(1)(1)".
			allProgramNames = CleanUpOldNameSuffix(allProgramNames);
			allProgramNames = MakeUniqueName(allProgramNames);

			// Accessory names are rebuilt by position from the same split, so the number of ';'
			// parts must not change between collecting and writing back.
			UpdateSlotsNames(product, allProgramNames, psSAS, indexSAS, psBTB, indexBTB);
			// Runs after the names are rewritten, so the right ear receives the final unique names
			// from the left.
			UpdateRightEarNames();
		}

		private void UpdateSlotsNames(ActiveProduct ap, Dictionary<int, string> newNames, ProgramSlot psSAS, int indexSAS, ProgramSlot psBTB, int indexBTB)
		{
			IEnumerable<ProgramSlot> normalProgramSlots = ap.AllSlots
				.Where(s => s.IsActive && s.Program != null && s.AutoProgramType != "SAS" && s.AutoProgramType != "BTP");

			// newNames[i] relies on key i belonging to the i-th normal slot, as collected in
			// ValidateProgramNames.
			for (int i = 0; i < normalProgramSlots.Count(); i++)
			{
				normalProgramSlots.ElementAt(i).Program.DisplayName = newNames[i];
			}
			UpdateAccessoryProgram(newNames, psSAS, indexSAS);
			UpdateAccessoryProgram(newNames, psBTB, indexBTB);
		}

		private void UpdateAccessoryProgram(Dictionary<int, string> newNames, ProgramSlot ps, int slotIndex)
		{
			string resultName;

			if (ps != null && slotIndex != -1)
			{
				resultName = string.Empty;
				// The piece count comes from the current name, which still matches the count added
				// to the dictionary because it has not been rewritten yet.
				List<string> names = ps.Program.DisplayName.Split(new[] { ';' }).ToList();  // Split string into elements
				for (int i = 0; i < names.Count(); i++)
				{
					if (resultName == string.Empty)
					{
						resultName += newNames[slotIndex + i];
					}
					else
					{
						resultName += ";" + newNames[slotIndex + i];
					}
				}
				ps.Program.DisplayName = resultName;
			}
		}

		private Dictionary<int, string> MakeUniqueName(Dictionary<int, string> programNames)
		{
			if (programNames == null || programNames.Count() < 1)
			{
				throw new Exception("Program Names can't be null.");
			}

			// Grouping is by exact, case-sensitive text; within a group the items keep dictionary
			// insertion order, so the lowest key keeps its name.
			IEnumerable<IGrouping<string, KeyValuePair<int, string>>> queryDuplicate = programNames
				.GroupBy(item => item.Value)
				.Where(grps => grps.Count() > 1);

			foreach (var grp in queryDuplicate)
			{
				int index = 0;
				foreach (KeyValuePair<int, string> item in grp)
				{
					if (index != 0) //We keep the first one as is
					{
						string suffix = "(" + index.ToString() + ")";
						// Keeps the result at most 27 characters, e.g. a 25-character name with
						// "(1)" is cut to 24 characters plus the suffix.
						if ((item.Value.Length + suffix.Length) < 27)
						{
							programNames[item.Key] = item.Value + suffix;
						}
						else //For display purposes the length of the program display name does not exceed 27 chars.
						{
							int lengthToChop = (item.Value.Length + suffix.Length) - 27;
							string trimmedName = item.Value.Remove(item.Value.Length - lengthToChop);

							programNames[item.Key] = trimmedName + suffix;
						}
					}
					index++;
				}
			}
			return programNames;
		}

		private Dictionary<int, string> CleanUpOldNameSuffix(Dictionary<int, string> programNames)
		{
			//clear any suffix programname might have had before if any.
			for (int index = 0; index < programNames.Count(); index++)
			{
				// programNames[index] assumes the keys run 0..Count-1 with no gaps, as the builder
				// makes them.
				if (programNames[index] != null && programNames[index].Contains("(") && programNames[index].Contains(")"))
				{
					int idx = programNames.ElementAt(index).Value.LastIndexOf("(");
					int idy = programNames.ElementAt(index).Value.LastIndexOf(")");
					// ignore valid name
					if (programNames.ElementAt(index).Value != null && programNames.ElementAt(index).Value.Length > (idy + 1))
					{
						continue;
					}
					// Everything from the last '(' on is dropped, e.g. "Music(2)" becomes "Music".
					programNames[index] = programNames.ElementAt(index).Value.Remove(idx);
				}
			}
			return programNames;
		}

		private ActiveProduct FindActiveProductToValidate()
		{
			ActiveProduct ProductToValidate;
			// In a monaural session with a right product, that product is validated; otherwise the
			// left one is.
			if (!_Session.IsBinaural && _Session.ActiveProductRight != null)
			{
				ProductToValidate = _Session.ActiveProductRight;
			}
			else
			{
				ProductToValidate = _Session.ActiveProductLeft;
			}
			return ProductToValidate;
		}

		private void UpdateRightEarNames()
		{
			if (_Session.IsBinaural == true)
			{
				ActiveProduct apRight = _Session.ActiveProductRight;
				ActiveProduct apLeft = _Session.ActiveProductLeft;
				// Copying by index only runs when both ears have the same number of active slots;
				// otherwise the right ear is left unchanged.
				if (apRight == null || apLeft == null || apRight.AllSlots == null || apLeft.AllSlots == null ||
					apRight.AllSlots.Where(ps => ps.IsActive).Count() != apLeft.AllSlots.Where(ps => ps.IsActive).Count())
				{
					return;
				}
				for (int index = 0; index < apRight.AllSlots.Count() && index < apLeft.AllSlots.Count(); index++)
				{
					ProgramSlot psR = apRight.AllSlots[index];
					ProgramSlot psL = apLeft.AllSlots[index];
					if (psR.IsActive != psL.IsActive)
					{
						Logger.LogData("UpdateRightEarNames: Program setting wrong, left/right program IsActive properties are not identical for MFI product!");
					}
					if (psR != null && psR.IsActive && psR.Program != null && psL != null && psL.IsActive && psL.Program != null)
					{
						psR.Program.DisplayName = psL.Program.DisplayName;
					}
				}
			}
		}

		// This methods verifies if the Program Display Name, that is normal programs excluding the accessory programs (SAS and BTP). 
		// These are the programs shown in the program button on the remote control.
		// We only allow display names 27 characters in length and byte string size of at most 58 bytes.
		private string ValidateBLENormalProgramLength(string nameToValidate)
		{
			// The length cut runs before the byte check, so the byte limit is applied to the
			// string that is already at most 27 characters.
			ByteString bStr = new ByteString();
			string resultName = nameToValidate;
			if (resultName.Length > 27)
			{
				resultName = resultName.Substring(0, 27);
			}

			if (!bStr.IsStringWithinByteLimit(resultName, 58))
			{
				resultName = bStr.LimitStringByBytes(resultName, 58);
			}

			return resultName;
		}

		// This methods verifies if the Program Display Name for BLE will facilitate the transfers in the Remote
		// correctly. Mostly we are checking name is not empty etc.
		// We also have to deal with the data sent over as accessory programs SAS and BTB, however this method is more
		// generic to accomodate a solution.
		public string ValidateBLEProgramNameLength(string originalProgramName, string AutoProgramType, string defaultAppName)
		{
			ByteString bStr = new ByteString();
			var displayNameToValidate = defaultAppName;
			if (displayNameToValidate == null || displayNameToValidate == string.Empty)
			{
				displayNameToValidate = originalProgramName;
			}
			// Names under 3 characters, even when non-empty, are replaced with "Program".
			if (displayNameToValidate == null || displayNameToValidate == string.Empty || displayNameToValidate.Length < 3)
			{
				displayNameToValidate = "Program";
			}

			if (AutoProgramType != "SAS" && AutoProgramType != "BTP")
			{
				displayNameToValidate = ValidateBLENormalProgramLength(displayNameToValidate);
			}
			else
			{
				bool hasExceededStringLimit = false;
				// Accessory names are ';'-separated lists; if any one part exceeds 27 characters
				// or 58 bytes, the whole list is replaced with the fixed default for that type.
				List<string> namesToVerify = displayNameToValidate.Split(new[] { ';' }).ToList();  // Split string into elements
				foreach (string nameToVerify in namesToVerify)
				{
					if (nameToVerify.Length > 27 || (!bStr.IsStringWithinByteLimit(nameToVerify, 58)))
					{
						hasExceededStringLimit = true;
						break;
					}
				}
				if (hasExceededStringLimit && AutoProgramType == "BTP")
				{
					displayNameToValidate = "Smart Device;Phone Clip+";
				}
				if (hasExceededStringLimit && AutoProgramType == "SAS")
				{
					displayNameToValidate = "TV/MiniMic A;TV/MiniMic B;TV/MiniMic C";
				}
			}
			return displayNameToValidate;
		}
	}
}
