namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.Fuse2.Domain;
    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse2.StringService;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Helpers;

    internal class RCProgramNamesValidation
    {
        #region Private fields

        /// <summary>
        /// Dictionary key where Telecoil (program 6) sub-names start. Keys 6 to 8 are free for them
        /// because normal programs only use 0 to 5.
        /// </summary>
        private const int _FixedSASStartIndex = 6;
        /// <summary>
        /// Dictionary key where streamer (program 7) sub-names start. This leaves room for three
        /// Telecoil sub-names before it.
        /// </summary>
        private const int _FixedBTBStartIndex = 9;
        private ISession _Session;
        private FittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Constructor for non Binaural support
        /// </summary>
        /// <param name="session"></param>
        /// <param name="crosBiCrosHandler"></param>
        public RCProgramNamesValidation(ISession session, FittingAPICrosBiCrosHandler crosBiCrosHandler) : this(session, EarSide.None, crosBiCrosHandler)
        {
        }

        /// <summary>
        /// Constructor for Binaural support
        /// </summary>
        /// <param name="session"></param>
        /// <param name="earSide"></param>
        /// <param name="crosBiCrosHandler"></param>
        public RCProgramNamesValidation(ISession session, EarSide earSide, FittingAPICrosBiCrosHandler crosBiCrosHandler)
        {
            if (session == null)
            {
                throw new ArgumentNullException("Cannot instantiate a session validator with null session.");
            }

            _Session = session;
            this.EarSide = earSide;
            _CrosBiCrosHandler = crosBiCrosHandler;
        }

        #endregion Constructors

        public EarSide EarSide { get; set; }

        /// <summary>
        /// Steps run in a fixed order: collect names, strip old suffixes, number duplicates, write
        /// the names back, then copy them to the other ear. If no product or no programs are found,
        /// nothing is changed.
        /// </summary>
        public void ValidateProgramNames()
        {
            ActiveProduct activeProduct = this.FindActiveProductToValidate();
            if (activeProduct == null || activeProduct.AllPrograms == null || activeProduct.AllPrograms.Count < 1)
            {
                return;
            }

            // Only program indices 0 to 5 are normal programs; 6 and 7 are accessory programs
            // whose display names hold several ';'-separated names and are handled below.
            IEnumerable<KeyValuePair<int, string>> ProgramItem = activeProduct.AllPrograms.Where(p => p.ProgramIndex <= 5).Select(ps => new KeyValuePair<int, string>(ps.ProgramIndex, ps.DisplayName));
            if (ProgramItem == null || !ProgramItem.Any())
            {
                throw new Exception("Normal Programs are not setup properly");
            }

            // add normal programs to a new dictionary
            Dictionary<int, string> programNames = new Dictionary<int, string>();
            foreach (KeyValuePair<int, string> item in ProgramItem)
            {
                programNames.Add(item.Key, item.Value);
            }

            //ASIA-5256: For CI Callano Implant, Telecoil is an accessory program consisting of one sub program and
            //the iPhone application is powerless to create additional name fields inside its specific editor, Therefore, 
            //fitting API creates additional names internally to support, there's always 2 telecoils as sub programs for CI

            Program progTCA = activeProduct.AllPrograms.Find(p => p.ProgramIndex == 6) as Program;
            int progTCAIndex = -1;
            int progTCALength = 0;
            List<string> CohlearImplantTCAPrograms = null;
            if ((null != progTCA) && (null != progTCA.DisplayName))
            {
                progTCAIndex = 6; // Telecoil program index value
                CohlearImplantTCAPrograms = progTCA.DisplayName.Split(';').ToList();
                progTCALength = CohlearImplantTCAPrograms.Count;
                for (int i = 0; i < progTCALength; i++)
                {
                    // Telecoil sub-names get keys 6, 7, 8 and so on. They cannot clash with normal
                    // programs, which stop at 5. A fourth Telecoil name takes key 9, and the
                    // streamer keys then start after the last Telecoil key.
                    programNames.Add(_FixedSASStartIndex + i, CohlearImplantTCAPrograms.ElementAt(i));
                }
            }

            Program progStreamer = activeProduct.AllPrograms.Find(p => p.ProgramIndex == 7) as Program;
            int progStreamerIndex = -1;
            int progStreamerLength = 0;
            List<string> CohlearImplantStreamingPrograms = null;
            if ((null != progStreamer) && (null != progStreamer.DisplayName))
            {
                progStreamerIndex = Math.Max(_FixedBTBStartIndex, _FixedSASStartIndex + progTCALength); // Streamer program index value
                CohlearImplantStreamingPrograms = progStreamer.DisplayName.Split(';').ToList();
                progStreamerLength = CohlearImplantStreamingPrograms.Count;
                for (int i = 0; i < progStreamerLength; i++)
                {
                    // Streamer sub-names get keys starting at progStreamerIndex, for example "A;B"
                    // becomes keys 9 and 10. UpdateProgramNames later reads back the same range from
                    // progStreamerIndex and progStreamerLength.
                    programNames.Add(progStreamerIndex + i, CohlearImplantStreamingPrograms.ElementAt(i));
                }
            }

            // Old suffixes are handled before new ones are assigned, so that a name saved earlier
            // as "Music(1)" can be grouped again with "Music" when the numbering is rebuilt.
            programNames = this.CleanUpOldNameSuffix(programNames);

            // Sub-names of accessory programs take part in this check as separate entries. A
            // Telecoil sub-name that matches a normal program name is therefore numbered as well.
            programNames = this.MakeUniqueName(programNames);

            this.UpdateProgramNames(activeProduct, programNames, progTCAIndex, progTCALength, progStreamerIndex, progStreamerLength);

            this.UpdateRightEarNames();
        }

        private void UpdateProgramNames(ActiveProduct ap, Dictionary<int, string> newNames, int iSASIndex, int iSASCount, int iBTBIndex, int iBTBCount)
        {
            foreach (Program program in ap.AllPrograms)
            {
                switch (program.ProgramIndex)
                {
                    case 6:
                        this.UpdateAccessoryProgram(newNames, program, iSASIndex, iSASCount);
                        break;

                    case 7:
                        this.UpdateAccessoryProgram(newNames, program, iBTBIndex, iBTBCount);
                        break;

                    case 5:
                        program.DisplayName = newNames[5];
                        break;

                    default:
                        // Every program index other than 6 and 7 must be a key in newNames,
                        // otherwise the indexer throws KeyNotFoundException.
                        program.DisplayName = newNames[program.ProgramIndex];
                        break;
                }
            }
        }

        private void UpdateAccessoryProgram(Dictionary<int, string> newNames, Program program, int iAccessoryProgramIndex, int iAccessoryProgramNameCount)
        {
            if (null != program)
            {
                string name = string.Empty;
                // With a count of 0, the loop does not run and DisplayName becomes an empty
                // string.
                for (int i = iAccessoryProgramIndex; i < iAccessoryProgramIndex + iAccessoryProgramNameCount; i++)
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        name += newNames[i];
                    }
                    else
                    {
                        name += ';' + newNames[i];
                    }
                }
                program.DisplayName = name;
            }
        }

        private Dictionary<int, string> MakeUniqueName(Dictionary<int, string> programNames)
        {
            if (programNames == null || programNames.Count < 1)
            {
                throw new Exception("Program Names can't be null.");
            }
            // Null names are grouped together as well, but they are skipped below and stay null.
            var duplicateNames = programNames.GroupBy(item => item.Value).Where(grps => grps.Count() > 1);
            foreach (var name in duplicateNames)
            {
                int suffix = 0;
                // The first name in each group keeps its text, and later ones get (1), (2) and so
                // on. For example, three entries named "Music" become "Music", "Music(1)" and
                // "Music(2)".
                foreach (var item in name)
                {
                    if (0 != suffix)
                    {
                        if (null != item.Value)
                        {
                            string suffixString = "(" + suffix.ToString() + ")";
                            // Names are capped at 27 characters. A name whose total length would
                            // reach 27 or more goes through the cut branch. With a cut of 0 it
                            // still ends up exactly 27 characters long.
                            if (item.Value.Length + suffixString.Length < 27)
                            {
                                programNames[item.Key] = item.Value + suffixString;
                            }
                            else
                            {
                                // For example, a 25-character name plus "(1)" gives 28, so
                                // cutLength is 1. The name is trimmed to 24 characters, and with
                                // the suffix the result is 27.
                                int cutLength = item.Value.Length + suffixString.Length - 27;
                                programNames[item.Key] = item.Value.Remove(item.Value.Length - cutLength) + suffixString;
                            }
                        }
                    }

                    suffix++;
                }
            }
            return programNames;
        }

        /// <summary>
        /// This method is to clean up the same string assiciate with the old suffix
        /// i.e. XXXXXXXX(1) , XXXXXXXX(2) to XXXXXXXX
        /// </summary>
        /// <param name="progrmaNames"></param>
        /// <returns></returns>
        private Dictionary<int, string> CleanUpOldNameSuffix(Dictionary<int, string> progrmaNames)
        {
            for (int i = 0; i < progrmaNames.Count; i++)
            {
                if (progrmaNames.ElementAt(i).Value != null)
                {
                    if (progrmaNames.ElementAt(i).Value.Contains("("))
                    {
                        if (progrmaNames.ElementAt(i).Value.Contains(")"))
                        {
                            // Only the last "(" and ")" pair is considered, and only when the ")"
                            // is the final character of the name.
                            int indexPareStart = progrmaNames.ElementAt(i).Value.LastIndexOf("(");
                            int indexPareEnd = progrmaNames.ElementAt(i).Value.LastIndexOf(")");
                            if (progrmaNames.ElementAt(i).Value.Length <= indexPareEnd + 1)
                            {
                                progrmaNames[progrmaNames.ElementAt(i).Key] = progrmaNames.ElementAt(i).Value.Remove(indexPareStart);
                            }
                        }
                    }
                }
            }
            return progrmaNames;
        }

        private ActiveProduct FindActiveProductToValidate()
        {
            ActiveProduct activeProduct;
            // && binds tighter than ||. The right ear is used for a non-binaural session that has
            // a right product, or when the BiCROS setup points to the right. In all other cases
            // the left ear is used.
            if (!_Session.IsBinaural && _Session.RightActiveProduct != null || UseRightBasedOnCros())
            {
                activeProduct = _Session.RightActiveProduct as ActiveProduct;
            }
            else
            {
                activeProduct = _Session.LeftActiveProduct as ActiveProduct;
            }

            return activeProduct;
        }

        private void UpdateRightEarNames()
        {
            if (_Session.IsBinaural)
            {
                ActiveProduct activeProdcutRight = _Session.RightActiveProduct as ActiveProduct;
                ActiveProduct activeProdcutLeft = _Session.LeftActiveProduct as ActiveProduct;

                // Names are copied only when both ears have program lists of the same length.
                // Otherwise the right and left ears keep their own names.
                if ((activeProdcutRight == null || activeProdcutLeft == null)
                    || (activeProdcutRight.AllPrograms == null || activeProdcutLeft.AllPrograms == null)
                    || (activeProdcutRight.AllPrograms.Count != activeProdcutLeft.AllPrograms.Count))
                {
                    return;
                }

                foreach (Program programRight in activeProdcutRight.AllPrograms)
                {
                    Program programLeft = activeProdcutLeft.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programRight.ProgramIndex) as Program;
                    if (null != programLeft)
                    {
                        // The ear that was validated is the source, and the other ear receives its
                        // names. That is right to left for BiCROS with a right-side transmitter,
                        // and left to right in all other cases.
                        if (UseRightBasedOnCros())
                        {
                            programLeft.DisplayName = programRight.DisplayName;
                        }
                        else
                        {
                            programRight.DisplayName = programLeft.DisplayName;
                        }
                    }
                }
            }
        }

        private bool UseRightBasedOnCros()
        {
            // Only BiCROS fittings can make the right ear the leading ear.
            if (_Session.FittingType == FittingTypes.CROS)
            {
                return _CrosBiCrosHandler?.TxSide == EarSide.Right || (_CrosBiCrosHandler != null && _CrosBiCrosHandler.MonauralToCrosTx(EarSide.Left));
            }
            else
            {
                return false;
            }
        }

        private string ValidateBLENormalProgramLength(string nameToValidate)
        {
            // Limits are 58 bytes and 27 characters, which is the same limit used for the
            // accessory sub-names below.
            return ByteString.LimitStringByBytes(nameToValidate, 58, 27);
        }

        /// <summary>
        /// Validate Program Nmes to SesscionModel for saving - 27 chars (58 bytes UTF-16) per name
        /// for normal and accessory programs (ASIA-4734). Also auto corrects if it fails
        /// validation (ASIA-6233)
        /// </summary>
        /// <param name="originalProgramName">- validate this name</param>
        /// <param name="defaultAppName">- default name to use if orginal name is null or empty</param>
        /// <param name="programIndex">- pass it to check if its 0-5 or 6-7 interavl program</param>
        /// <returns>returns validated name</returns>
        public string ValidateBLEProgramNameLength(string originalProgramName, string defaultAppName, int programIndex)
        {
            string validProgramName = originalProgramName;

            // The fallback order is the original name, then defaultAppName, then "Program". A name
            // shorter than 3 characters is also replaced with "Program".
            if (string.IsNullOrEmpty(validProgramName))
            {
                validProgramName = defaultAppName;
            }
            if (string.IsNullOrEmpty(validProgramName) || validProgramName.Length < 3)
            {
                validProgramName = "Program";
            }

            //if its basic program name, just check for 27 chars UTF-16 without ';' separation
            if (programIndex <= 5)
            {
                validProgramName = this.ValidateBLENormalProgramLength(validProgramName);
            }

            //else if it is Accessory program (e.g. TV or Streamer), seperate through (';')
            //and check if every name is within 27 chars for UTF-16
            //Do this business for force replacement only!!!
            else
            {
                // Each ';'-separated sub-name is checked on its own against the 27-character,
                // 58-byte limit.
                List<string> programNames = validProgramName.Split(';').ToList();

                bool isAccessoryProgramReplaceableForced = programNames.Any(s => !ByteString.IsStringWithinByteLimit(s, 58, 27));

                // Accessory names are never shortened. If any one sub-name is over the limit, the
                // whole field is replaced with fixed defaults. For indices other than 6 and 7, the
                // name is returned unchanged even when it is over the limit.
                if (isAccessoryProgramReplaceableForced)
                {
                    //if its cohlear implant streaming program
                    if (programIndex == 7)
                    {
                        validProgramName = "Smart Device;Phone Clip+";
                    }
                    //If its cohlear implant TCA program
                    else if (programIndex == 6)
                    {
                        validProgramName = "TV/MiniMic A;TV/MiniMic B;TV/MiniMic C";
                    }
                }
            }
            return validProgramName;
        }
    }
}
