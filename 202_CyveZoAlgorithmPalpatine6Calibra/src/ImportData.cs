/*
 * Turns a MATLAB-style key/value export into a list of blackboard properties, and checks the
 * directional filter settings in that export. The constructor stores the export and a converter.
 * It can convert each row into Data, and it then runs the static validation over the same export.
 * Validation first collects the 47 filter keys it knows into locals. It then checks the total tap
 * budget, that tap counts are even, the array sizes and the scaled coefficient magnitudes,
 * throwing on the first broken rule. Coefficient strings are parsed by a helper that reads a
 * brace-delimited list into a fixed 32-element array.
 */
namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    using System.Collections.Generic;

    using Algorithm.Core;

    /// <summary>
    /// Holds the properties produced from one export. The converter is kept so that later calls to
    /// the public fill method use the same mapping the constructor was given.
    /// </summary>
    public class ImportData
    {
        /// <summary>
        /// Export handed to the constructor. After construction only the validation call reads this
        /// field; the fill method takes its export as a parameter instead.
        /// </summary>
        private MatLabImportData       matLabImportData;
        /// <summary>
        /// Maps one key/value row to a property or to null. Rows that map to null are dropped by
        /// the fill method.
        /// </summary>
        private ImportDataConverter    importDataConverter;

        /// <summary>
        /// Public list of converted properties, created empty by the constructor. It stays empty
        /// when autoFill is false until the fill method is called. Because it is a public field a
        /// caller can replace it, and if it is set to null, Add discards items without any error.
        /// </summary>
        public List<AlgorithmBlackboardProperty> Data;

        /// <summary />
        public ImportData(
            MatLabImportData        matLabImportData, 
            ImportDataConverter     importDataConverter,
            bool                    autoFill)
        {
            // The list is created before filling so that Add has somewhere to put properties. Add
            // checks for null and would otherwise drop every converted row.
            this.Data = new List<AlgorithmBlackboardProperty>();
            this.matLabImportData     = matLabImportData;
            this.importDataConverter = importDataConverter;

            // With autoFill false no conversion happens here, but the validation below still runs,
            // so an inconsistent datafile is rejected either way.
            if (autoFill)
            {
                this.AddMatLabImportDataAsPropertiesToBlackboard(matLabImportData);
            }

            // Validation runs after filling. If it throws, the constructor fails and the filled
            // list is never handed to a caller.
            ValidateImportedPreBlackboardProperties(this.matLabImportData);
        }

        /// <summary>
        /// Reads the export once and keeps only the filter keys it recognises. The switch matches
        /// keys exactly and case-sensitively, and all other keys are ignored. Checks then run in a
        /// fixed order: presence count, then tap budget, then the pinna restoration, fixed
        /// directionality, monitor pattern and focus pattern groups. Each group checks tap-count
        /// evenness, array length and coefficient range, and any failure throws System.Exception
        /// with a "Datafile error" message.
        /// </summary>
        private static void ValidateImportedPreBlackboardProperties(MatLabImportData importedMatlabData)
        {
            // Every local starts at null or zero and changes only when its key is matched. The
            // count check below requires 47 matches before any array is dereferenced.
            double[] pr_FrontFilterCoefs = null;
            int pr_FrontFilterNumberOfTaps = 0;
            double[] pr_RearFilterCoefs = null;
            int pr_RearFilterNumberOfTaps = 0;
            int pr_OutputScaling = 0;

            double[] fd_FrontFilterCoefsHighBB = null;
            double[] fd_RearFilterCoefsHighBB = null;
            int fd_OutputScalingHighBB = 0;

            double[] fd_FrontFilterCoefsMediumBB = null;
            double[] fd_RearFilterCoefsMediumBB = null;
            int fd_OutputScalingMediumBB = 0;

            double[] fd_FrontFilterCoefsMildBB = null;
            double[] fd_RearFilterCoefsMildBB = null;
            int fd_OutputScalingMildBB = 0;

            double[] fd_FrontFilterCoefsLowBB = null;
            double[] fd_RearFilterCoefsLowBB = null;
            int fd_OutputScalingLowBB = 0;

            int fd_FrontFilterNumberOfTaps = 0;
            int fd_RearFilterNumberOfTaps = 0;

            int monitorPattern_FrontFilterNumberOfTaps = 0;
            int monitorPattern_RearFilterNumberOfTaps = 0;

            double[] monitorPattern_FrontFilterCoefsHighBB = null;
            double[] monitorPattern_RearFilterCoefsHighBB = null;
            int monitorPattern_OutputScalingHighBB = 0;

            double[] monitorPattern_FrontFilterCoefsMediumBB = null;
            double[] monitorPattern_RearFilterCoefsMediumBB = null;
            int monitorPattern_OutputScalingMediumBB = 0;

            double[] monitorPattern_FrontFilterCoefsMildBB = null;
            double[] monitorPattern_RearFilterCoefsMildBB = null;
            int monitorPattern_OutputScalingMildBB = 0;

            double[] monitorPattern_FrontFilterCoefsLowBB = null;
            double[] monitorPattern_RearFilterCoefsLowBB = null;
            int monitorPattern_OutputScalingLowBB = 0;

            int focusPattern_FrontFilterNumberOfTaps = 0;
            int focusPattern_RearFilterNumberOfTaps = 0;

            double[] focusPattern_FrontFilterCoefsHighBB = null;
            double[] focusPattern_RearFilterCoefsHighBB = null;
            int focusPattern_OutputScalingHighBB = 0;

            double[] focusPattern_FrontFilterCoefsMediumBB = null;
            double[] focusPattern_RearFilterCoefsMediumBB = null;
            int focusPattern_OutputScalingMediumBB = 0;

            double[] focusPattern_FrontFilterCoefsMildBB = null;
            double[] focusPattern_RearFilterCoefsMildBB = null;
            int focusPattern_OutputScalingMildBB = 0;

            double[] focusPattern_FrontFilterCoefsLowBB = null;
            double[] focusPattern_RearFilterCoefsLowBB = null;
            int focusPattern_OutputScalingLowBB = 0;

            // Counts matches, not distinct keys, so a key that appears twice in the export adds
            // two to the count.
            int foundSettings = 0;

            // Each matched value is parsed as soon as it is seen. A malformed number makes
            // int.Parse or the coefficient parser throw its own exception here, before any
            // "Datafile error" check is reached.
            foreach (KeyValuePair<string, string> pair in importedMatlabData.Data)
            {
                switch (pair.Key)
                {
                    // Pinna restoration group has five keys: front and rear coefficient lists,
                    // their two tap counts, and one output scaling that both lists share.
                    case "Dir.fd.pinnaRestoration.bblFixed.filters.front.filterCoefs":
                        pr_FrontFilterCoefs = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.pinnaRestoration.bblFixed.filters.front.filterNumberOfTaps":
                        pr_FrontFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.pinnaRestoration.bblFixed.filters.rear.filterCoefs":
                        pr_RearFilterCoefs = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.pinnaRestoration.bblFixed.filters.rear.filterNumberOfTaps":
                        pr_RearFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.pinnaRestoration.bblFixed.fdOutputScaling":
                        pr_OutputScaling = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    // Fixed directionality group has a front list, a rear list and a scaling for
                    // each of four bands (High, Medium, Mild, Low), which makes twelve keys. Its
                    // two tap counts are given once for all bands, further down.
                    case "Dir.fd.fixedDirectionality.bblHigh.filters.front.filterCoefs":
                        fd_FrontFilterCoefsHighBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblHigh.filters.rear.filterCoefs":
                        fd_RearFilterCoefsHighBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblHigh.fdOutputScaling":
                        fd_OutputScalingHighBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblMedium.filters.front.filterCoefs":
                        fd_FrontFilterCoefsMediumBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblMedium.filters.rear.filterCoefs":
                        fd_RearFilterCoefsMediumBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.fixedDirectionality.bblMedium.fdOutputScaling":
                        fd_OutputScalingMediumBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblMild.filters.front.filterCoefs":
                        fd_FrontFilterCoefsMildBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblMild.filters.rear.filterCoefs":
                        fd_RearFilterCoefsMildBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.fixedDirectionality.bblMild.fdOutputScaling":
                        fd_OutputScalingMildBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblLow.filters.front.filterCoefs":
                        fd_FrontFilterCoefsLowBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.fixedDirectionality.bblLow.filters.rear.filterCoefs":
                        fd_RearFilterCoefsLowBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.fixedDirectionality.bblLow.fdOutputScaling":
                        fd_OutputScalingLowBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    // These two tap counts bound the range checks of every fixed directionality
                    // band. They are also counted a second time in the tap budget.
                    case "Dir.fd.fixedDirectionality.filters.front.filterNumberOfTaps":
                        fd_FrontFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;
                    case "Dir.fd.fixedDirectionality.filters.rear.filterNumberOfTaps":
                        fd_RearFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    // Monitor pattern group uses the same layout as fixed directionality: two tap
                    // counts and twelve per-band keys, fourteen in all.
                    case "Dir.fd.monitorPattern.filters.front.filterNumberOfTaps":
                        monitorPattern_FrontFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;
                    case "Dir.fd.monitorPattern.filters.rear.filterNumberOfTaps":
                        monitorPattern_RearFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblHigh.filters.front.filterCoefs":
                        monitorPattern_FrontFilterCoefsHighBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblHigh.filters.rear.filterCoefs":
                        monitorPattern_RearFilterCoefsHighBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblHigh.fdOutputScaling":
                        monitorPattern_OutputScalingHighBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblMedium.filters.front.filterCoefs":
                        monitorPattern_FrontFilterCoefsMediumBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblMedium.filters.rear.filterCoefs":
                        monitorPattern_RearFilterCoefsMediumBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.monitorPattern.bblMedium.fdOutputScaling":
                        monitorPattern_OutputScalingMediumBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblMild.filters.front.filterCoefs":
                        monitorPattern_FrontFilterCoefsMildBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblMild.filters.rear.filterCoefs":
                        monitorPattern_RearFilterCoefsMildBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.monitorPattern.bblMild.fdOutputScaling":
                        monitorPattern_OutputScalingMildBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblLow.filters.front.filterCoefs":
                        monitorPattern_FrontFilterCoefsLowBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.monitorPattern.bblLow.filters.rear.filterCoefs":
                        monitorPattern_RearFilterCoefsLowBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.monitorPattern.bblLow.fdOutputScaling":
                        monitorPattern_OutputScalingLowBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    // Focus pattern group has the same fourteen-key layout. Adding 5 + 14 + 14 +
                    // 14 gives the 47 expected below.
                    case "Dir.fd.focusPattern.filters.front.filterNumberOfTaps":
                        focusPattern_FrontFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;
                    case "Dir.fd.focusPattern.filters.rear.filterNumberOfTaps":
                        focusPattern_RearFilterNumberOfTaps = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblHigh.filters.front.filterCoefs":
                        focusPattern_FrontFilterCoefsHighBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblHigh.filters.rear.filterCoefs":
                        focusPattern_RearFilterCoefsHighBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblHigh.fdOutputScaling":
                        focusPattern_OutputScalingHighBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblMedium.filters.front.filterCoefs":
                        focusPattern_FrontFilterCoefsMediumBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblMedium.filters.rear.filterCoefs":
                        focusPattern_RearFilterCoefsMediumBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.focusPattern.bblMedium.fdOutputScaling":
                        focusPattern_OutputScalingMediumBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblMild.filters.front.filterCoefs":
                        focusPattern_FrontFilterCoefsMildBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblMild.filters.rear.filterCoefs":
                        focusPattern_RearFilterCoefsMildBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.focusPattern.bblMild.fdOutputScaling":
                        focusPattern_OutputScalingMildBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblLow.filters.front.filterCoefs":
                        focusPattern_FrontFilterCoefsLowBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;

                    case "Dir.fd.focusPattern.bblLow.filters.rear.filterCoefs":
                        focusPattern_RearFilterCoefsLowBB = parseDoubleString(pair.Value);
                        foundSettings++;
                        break;
            
                    case "Dir.fd.focusPattern.bblLow.fdOutputScaling":
                        focusPattern_OutputScalingLowBB = int.Parse(pair.Value);
                        foundSettings++;
                        break;

                    // Keys outside the filter set, such as data meant only for the blackboard, are
                    // skipped and not counted.
                    default:
                        break;
                }
            }

            // If no FDPR settings then possibly just OMNI data - thus no further checking
            if (foundSettings == 0)
            {
                // Returning here leaves every array null, which is why none of the checks below
                // may run in this case.
                return;
            }
            else if (foundSettings != 47)
            {
                // A partial set, for example 46 of the 47 keys, is rejected here, before the
                // still-null arrays are touched.
                throw new System.Exception("Datafile error: Datafile does not contain all relevant FDPR filter settings");
            }

            // Front budget is the largest front tap count over the four groups. Example: fd 16, pr
            // 20, monitor 12 and focus 10 gives 20.
            int FDfilterBank0 = System.Math.Max(System.Math.Max(System.Math.Max(fd_FrontFilterNumberOfTaps, pr_FrontFilterNumberOfTaps), monitorPattern_FrontFilterNumberOfTaps), focusPattern_FrontFilterNumberOfTaps);
            // Rear budget is built the same way, one Math.Max per group, so that every group is
            // included.
            int FDfilterBank1 = System.Math.Max(fd_RearFilterNumberOfTaps, pr_RearFilterNumberOfTaps);
            FDfilterBank1 = System.Math.Max(FDfilterBank1, monitorPattern_RearFilterNumberOfTaps);
            FDfilterBank1 = System.Math.Max(FDfilterBank1, focusPattern_RearFilterNumberOfTaps);
            // The fixed directionality counts are added again on top of both maxima. Example:
            // front maximum 20, rear maximum 24, fd front 16 and fd rear 16 give 20 + 24 + 32 =
            // 76.
            int tapSum = FDfilterBank0 + FDfilterBank1 + (fd_FrontFilterNumberOfTaps + fd_RearFilterNumberOfTaps);
            // The limit is inclusive. With fd front and fd rear both at 32 and being the maxima,
            // the sum is 32 + 32 + 64 = 128 and passes; one more tap pair would throw.
            if (tapSum > 128)
            {
                throw new System.Exception("Datafile error: Total number of taps is " + tapSum + " but shall not exceed " + 128 + " in order to limit the cycles consumption of FDPR algorithm in firmware");
            }

            #region pr_FrontFilterNumberOfTaps
            // Odd tap counts are rejected. C# % keeps the sign, so a negative odd count such as -3
            // gives -1 and is rejected too, while negative even counts pass this check.
            if ((pr_FrontFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.PRfrontFilterNumberOfTaps shall be an even number");
            }
            // The coefficient parser always allocates 32 elements, so this compares the array with
            // that fixed size.
            if (pr_FrontFilterCoefs.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.PRfrontFilterCoefs shall have 54 elements in the array");
            }
            // Only the first tap-count elements are range-checked, and coefficients past that
            // index are not inspected. A tap count above 32 would index past the array and raise
            // IndexOutOfRangeException rather than a "Datafile error".
            for (int i = 0; i < pr_FrontFilterNumberOfTaps; i++)
            {
                // Each coefficient is divided by the integer scaling in double arithmetic and must
                // lie within -1 to 1, with exactly ±1 allowed. Example: coefficient 3.0 with
                // scaling 4 gives 0.75 and passes, while 5.0 gives 1.25 and throws. A scaling of
                // zero makes any nonzero coefficient infinite, so it fails.
                if ((System.Math.Abs(pr_FrontFilterCoefs[i] / pr_OutputScaling)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.PRfrontFilterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region pr_RearFilterNumberOfTaps
            // The rear pinna restoration checks repeat the front ones and divide by the same
            // single output scaling.
            if ((pr_RearFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.PRrearFilterNumberOfTaps shall be an even number");
            }
            // The rear list has its own length check even though it shares its parser and scaling
            // with the front list.
            if (pr_RearFilterCoefs.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.PRrearFilterCoefs shall have" + 32 + "elements in the array");
            }
            // The loop is bounded by the rear tap count, which may differ from the front count
            // checked above.
            for (int i = 0; i < pr_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(pr_RearFilterCoefs[i] / pr_OutputScaling)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.PRrearFilterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region fd_FrontFilterNumberOfTaps
            // The fixed directionality tap counts are checked for evenness once, before the eight
            // per-band arrays that they bound.
            if ((fd_FrontFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.FDfrontFilterNumberOfTaps shall be an even number");
            }
            #endregion

            #region fd_RearFilterNumberOfTaps
            // The rear count must also be even, because it bounds all four rear band arrays below.
            if ((fd_RearFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.FDrearFilterNumberOfTaps shall be an even number");
            }
            #endregion

            #region High BB
            #region fd_FrontFilterCoefsHighBB
            // High band front array: a length check, then the first front-tap-count elements, each
            // divided by the High band scaling.
            if (fd_FrontFilterCoefsHighBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsHighBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_FrontFilterCoefsHighBB[i] / fd_OutputScalingHighBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsHighBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region fd_RearFilterCoefsHighBB
            // The High band rear array uses the same High band scaling as its front array, but is
            // bounded by the rear tap count.
            if (fd_RearFilterCoefsHighBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsHighBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_RearFilterCoefsHighBB[i] / fd_OutputScalingHighBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsHighBB: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion High BB

            #region Medium BB
            #region fd_FrontFilterCoefsMediumBB
            // Medium band repeats the High band checks and uses only its own scaling value, so one
            // band's scaling never affects another band.
            if (fd_FrontFilterCoefsMediumBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsMediumBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_FrontFilterCoefsMediumBB[i] / fd_OutputScalingMediumBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsMediumBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region fd_RearFilterCoefsMediumBB
            // The Medium band rear array is bounded by the shared fixed directionality rear tap
            // count.
            if (fd_RearFilterCoefsMediumBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsMediumBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_RearFilterCoefsMediumBB[i] / fd_OutputScalingMediumBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsMediumBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Medium BB

            #region Mild BB
            #region fd_FrontFilterCoefsMildBB
            // Mild band front array: same rules, with the Mild band scaling as the divisor.
            if (fd_FrontFilterCoefsMildBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsMildBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_FrontFilterCoefsMildBB[i] / fd_OutputScalingMildBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsMildBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region fd_RearFilterCoefsMildBB
            // Mild band rear array, checked against the rear tap count and the Mild scaling.
            if (fd_RearFilterCoefsMildBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsMildBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_RearFilterCoefsMildBB[i] / fd_OutputScalingMildBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsMildBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Mild BB

            #region Low BB
            #region fd_FrontFilterCoefsLowBB
            // Low band front array is the last fixed directionality front check; it uses the Low
            // band scaling.
            if (fd_FrontFilterCoefsLowBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsLowBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_FrontFilterCoefsLowBB[i] / fd_OutputScalingLowBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDfrontFilterCoefsLowBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region fd_RearFilterCoefsLowBB
            // Low band rear array closes the fixed directionality group. Monitor pattern checks
            // follow.
            if (fd_RearFilterCoefsLowBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsLowBB shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < fd_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(fd_RearFilterCoefsLowBB[i] / fd_OutputScalingLowBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.FDrearFilterCoefsLowBB : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Low BB

            #region monitorPattern_FrontFilterNumberOfTaps
            // Monitor pattern tap counts are checked for evenness before the eight monitor band
            // arrays that they bound.
            if ((monitorPattern_FrontFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.filters.front.filterNumberOfTaps shall be an even number");
            }
            #endregion

            #region monitorPattern_RearFilterNumberOfTaps
            // The monitor rear count bounds every monitor rear band loop below.
            if ((monitorPattern_RearFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.filters.rear.filterNumberOfTaps shall be an even number");
            }
            #endregion

            #region High BB
            #region monitorPattern_FrontFilterCoefsHighBB
            // Monitor High band front array: its length must be 32, and its leading elements are
            // divided by the monitor High scaling.
            if (monitorPattern_FrontFilterCoefsHighBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblHigh.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_FrontFilterCoefsHighBB[i] / monitorPattern_OutputScalingHighBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblHigh.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region monitorPattern_RearFilterCoefsHighBB
            // The monitor High band rear array shares the monitor High scaling with the front
            // array above.
            if (monitorPattern_RearFilterCoefsHighBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblHigh.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_RearFilterCoefsHighBB[i] / monitorPattern_OutputScalingHighBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblHigh.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion High BB

            #region Medium BB
            #region monitorPattern_FrontFilterCoefsMediumBB
            // The monitor Medium band uses its own scaling, separate from the fixed directionality
            // Medium scaling.
            if (monitorPattern_FrontFilterCoefsMediumBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMedium.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_FrontFilterCoefsMediumBB[i] / monitorPattern_OutputScalingMediumBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMedium.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region monitorPattern_RearFilterCoefsMediumBB
            // Monitor Medium rear array, bounded by the monitor rear tap count.
            if (monitorPattern_RearFilterCoefsMediumBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMedium.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_RearFilterCoefsMediumBB[i] / monitorPattern_OutputScalingMediumBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMedium.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Medium BB

            #region  Mild BB
            #region monitorPattern_FrontFilterCoefsMildBB
            // Monitor Mild front array, divided by the monitor Mild scaling.
            if (monitorPattern_FrontFilterCoefsMildBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMild.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_FrontFilterCoefsMildBB[i] / monitorPattern_OutputScalingMildBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMild.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region monitorPattern_RearFilterCoefsMildBB
            // Monitor Mild rear array, bounded by the monitor rear tap count.
            if (monitorPattern_RearFilterCoefsMildBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMild.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_RearFilterCoefsMildBB[i] / monitorPattern_OutputScalingMildBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblMild.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Mild BB

            #region Low BB
            #region monitorPattern_FrontFilterCoefsLowBB
            // Monitor Low front array, divided by the monitor Low scaling.
            if (monitorPattern_FrontFilterCoefsLowBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblLow.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_FrontFilterCoefsLowBB[i] / monitorPattern_OutputScalingLowBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblLow.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region monitorPattern_RearFilterCoefsLowBB
            // The monitor Low rear array is the last monitor check. Focus pattern checks follow in
            // the same order.
            if (monitorPattern_RearFilterCoefsLowBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblLow.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < monitorPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(monitorPattern_RearFilterCoefsLowBB[i] / monitorPattern_OutputScalingLowBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.monitorPattern.bblLow.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Low BB

            #region focusPattern_FrontFilterNumberOfTaps
            // Focus pattern tap counts must be even. They also took part in the tap budget maxima
            // above.
            if ((focusPattern_FrontFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.filters.front.filterNumberOfTaps shall be an even number");
            }
            #endregion

            #region focusPattern_RearFilterNumberOfTaps
            // The focus rear count bounds all four focus rear band loops.
            if ((focusPattern_RearFilterNumberOfTaps % 2) != 0)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.filters.rear.filterNumberOfTaps shall be an even number");
            }
            #endregion

            #region High BB
            #region focusPattern_FrontFilterCoefsHighBB
            // Focus High band front array: the same length and range rules, divided by the focus
            // High scaling.
            if (focusPattern_FrontFilterCoefsHighBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblHigh.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_FrontFilterCoefsHighBB[i] / focusPattern_OutputScalingHighBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblHigh.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region focusPattern_RearFilterCoefsHighBB
            // The focus High rear array shares the focus High scaling with the front array.
            if (focusPattern_RearFilterCoefsHighBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblHigh.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_RearFilterCoefsHighBB[i] / focusPattern_OutputScalingHighBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblHigh.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion High BB

            #region Medium BB
            #region focusPattern_FrontFilterCoefsMediumBB
            // Focus Medium front array, divided by its own focus Medium scaling.
            if (focusPattern_FrontFilterCoefsMediumBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMedium.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_FrontFilterCoefsMediumBB[i] / focusPattern_OutputScalingMediumBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMedium.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region focusPattern_RearFilterCoefsMediumBB
            // Focus Medium rear array, bounded by the focus rear tap count.
            if (focusPattern_RearFilterCoefsMediumBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMedium.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_RearFilterCoefsMediumBB[i] / focusPattern_OutputScalingMediumBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMedium.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Medium BB

            #region Mild BB
            #region focusPattern_FrontFilterCoefsMildBB
            // Focus Mild front array, divided by the focus Mild scaling.
            if (focusPattern_FrontFilterCoefsMildBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMild.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_FrontFilterCoefsMildBB[i] / focusPattern_OutputScalingMildBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMild.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region focusPattern_RearFilterCoefsMildBB
            // Focus Mild rear array, bounded by the focus rear tap count.
            if (focusPattern_RearFilterCoefsMildBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMild.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_RearFilterCoefsMildBB[i] / focusPattern_OutputScalingMildBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblMild.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Mild BB

            #region Low BB
            #region focusPattern_FrontFilterCoefsLowBB
            // Focus Low front array, divided by the focus Low scaling.
            if (focusPattern_FrontFilterCoefsLowBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblLow.filters.front.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_FrontFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_FrontFilterCoefsLowBB[i] / focusPattern_OutputScalingLowBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblLow.filters.front.filterCoefs : None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion

            #region focusPattern_RearFilterCoefsLowBB
            // Last check. Reaching the end of the method without an exception means every
            // recognised group passed.
            if (focusPattern_RearFilterCoefsLowBB.Length != 32)
            {
                throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblLow.filters.rear.filterCoefs shall have" + 32 + "elements in the array");
            }
            for (int i = 0; i < focusPattern_RearFilterNumberOfTaps; i++)
            {
                if ((System.Math.Abs(focusPattern_RearFilterCoefsLowBB[i] / focusPattern_OutputScalingLowBB)) > 1.0d)
                {
                    throw new System.Exception("Datafile error: Dir.fd.focusPattern.bblLow.filters.rear.filterCoefs: None of the elements shall be bigger than 1 and less than -1 after scaling");
                }
            }
            #endregion
            #endregion Low BB
        }

        /// <summary>
        /// Converts each row in order and appends the non-null results to Data. Data is not cleared
        /// first, so calling this again, or calling it after the constructor already filled the
        /// list, appends a second copy of the properties. This method does no validation of its
        /// own.
        /// </summary>
        public void AddMatLabImportDataAsPropertiesToBlackboard(MatLabImportData importedMatlabData)
        {
            foreach (KeyValuePair<string, string> importedRow in importedMatlabData.Data)
            {
                // The converter decides which rows become properties. A null return marks a row
                // that it does not map.
                AlgorithmBlackboardProperty property = this.importDataConverter.ToProperty(importedRow);

                if (property != null)
                {
                    this.Add(property);
                }
            }
        }

        /// <summary>
        /// Appends only when Data exists. If Data has been set to null, the item is lost without an
        /// error.
        /// </summary>
        private void Add(AlgorithmBlackboardProperty item)
        {
            if (this.Data != null)
            {
                this.Data.Add(item);
            }
        }

        /// <summary>
        /// Parses a brace-delimited list whose entries are separated by a comma and a space, such
        /// as "{0.5, -0.25, ..., 0.125}", into exactly 32 doubles. Invariant culture is used, so
        /// the period is the decimal separator. Tokens after the 32nd are ignored, and fewer than
        /// 32 space-separated tokens make the indexing throw IndexOutOfRangeException.
        /// </summary>
        private static double[] parseDoubleString(string item)
        {
            string[] coeffArray = item.Split(' ');
            // Index of the last element, 31. The first and last tokens carry the braces, so they
            // are handled outside the loop.
            int tempLoopLength = 32 - 1;
            double[] intArray = new double[32];

            // Trace for a first token "{0.5,": splitting on ',' gives "{0.5", and splitting that
            // on '{' and taking index 1 gives "0.5". A first token without '{' has no index 1 and
            // throws.
            string tempStr = coeffArray[0].Split(',')[0];
            intArray[0] = System.Convert.ToDouble(tempStr.Split('{')[1], System.Globalization.CultureInfo.InvariantCulture);
            // Middle tokens 1 to 30, such as "-0.25,", keep only the part before the comma.
            for (int i = 1; i < tempLoopLength; i++)
            {
                intArray[i] = System.Convert.ToDouble(coeffArray[i].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture);
            }
            // The last token, "0.125}" in the example, has no comma, and taking the part before
            // '}' gives "0.125". When the list runs past 32 values, this token is a middle entry
            // such as "0.3,". The comma split then removes the comma, and the remaining values are
            // dropped.
            tempStr = coeffArray[tempLoopLength].Split(',')[0];
            intArray[tempLoopLength] = System.Convert.ToDouble(tempStr.Split('}')[0], System.Globalization.CultureInfo.InvariantCulture);

            // The returned array always has length 32, whatever tap counts the export declares.
            return intArray;
        }
    }
}
