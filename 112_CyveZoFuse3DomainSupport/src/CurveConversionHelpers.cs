using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>Used to convert from a Fuse specific object to a generic XPlatform.Curves.DomainCurve</summary>
    public static class CurveConversionHelpers
    {
        /// <summary>Converts the provided Fuse VentOffsetCurve to a DomainCurve</summary>
        public static DomainCurve ConvertToDomainCurve(VentOffsetCurve ventOffsetCurve, ILogger logger)
        {
            // Stays null when the input is null, so callers must handle a null result rather than
            // an empty curve.
            DomainCurve domainCurve = null;

            if (ventOffsetCurve != null)
            {
                // Regardless of what the input level says, we know it's a VStream!
                domainCurve = new DomainCurve(CurveType.VStream, InputLevel.None);
                
                // Remove any original saved curve points. Fuse doesn't deal with 2 curve points with the same frequency
                domainCurve.CurvePoints.Clear();

                // Convert string into array of frequencies and offsets
                string[] voDetails = ventOffsetCurve.Value.Split(new string[] { "(", " ", ")" }, StringSplitOptions.RemoveEmptyEntries);
                // The split drops parentheses and spaces, so "(250 1.0) (500 2.6)" becomes the
                // tokens 250, 1.0, 500, 2.6, read in frequency/intensity pairs.
                domainCurve = CreateDomainCurveFromArray(voDetails, domainCurve, logger);
            }
            
            return domainCurve;
        }

        /// <summary>Converts the provided Fuse SoundInputLevel to a DomainCurve</summary>
        public static DomainCurve ConvertToDomainCurve(SoundInputLevel inputLevelCurve, ILogger logger, CurveType type = CurveType.Offset)
        {
            // Null input gives a null curve; ConvertToDomainCurves relies on this to skip entries.
            DomainCurve domainCurve = null;

            if (inputLevelCurve != null)
            {
                // The stored decibel level is folded into the smaller XPlatform level set, so the
                // two directions of mapping are not exact inverses.
                InputLevel inputLevel = GetInputLevel(inputLevelCurve.SoundLevel);
                domainCurve = new DomainCurve(type, inputLevel);

                // Remove any original curve points. Fuse doesn't deal with 2 curve points with the same frequency
                domainCurve.CurvePoints.Clear();

                // Convert string into array of frequencies and offsets
                string[] slOffsets = inputLevelCurve.Value.Split(new string[] { "(", " ", ")" }, StringSplitOptions.RemoveEmptyEntries);
                // The passed curve type is kept, while the input level comes from SoundLevel,
                // unlike the vent offset overload, which always forces VStream and None.
                domainCurve = CreateDomainCurveFromArray(slOffsets, domainCurve, logger);
            }

            return domainCurve;
        }
        
        /// <summary>Converts the provided XPlatform.Curves.DomainCurve to a Fuse SoundInputLevel</summary>
        public static SoundInputLevel ConvertToSoundInputLevelCurve(DomainCurve curve, PowerBands curveConfig)
        {
            SoundInputLevel slCurve = null;

            if (curve != null)
            {
                slCurve = new SoundInputLevel();
                slCurve.SoundLevel = GetInputLevelDecibels(curve.SoundInputLevel, curveConfig);
                // A fixed "." separator keeps the stored text independent of the machine culture,
                // matching the invariant parse on the read side.
                NumberFormatInfo format = new NumberFormatInfo();
                format.NumberDecimalSeparator = ".";

                StringBuilder curvePoints = new StringBuilder();

                // Creaet string of all points on curve in format 250 (1.0) 500 (2.6) etc
                foreach (var freq in curve.AssignedFrequencies)
                {
                    // Only the first point per frequency is written, so duplicate frequencies
                    // collapse to one entry in the stored text.
                    IPoint point = curve.CurvePoints.FirstOrDefault(p => p.Frequency == freq);
                    if (point != null)
                    {
                        // Each pair gets a leading space, giving for example " (250 1) (500 2.6)";
                        // the reader splits on spaces and parentheses, so the extra spaces are
                        // harmless.
                        curvePoints.AppendFormat(" ({0} {1})", freq, point.Intensity.ToString(format));
                    }
                }

                slCurve.Value = curvePoints.ToString();
            }

            return slCurve;
        }

        /// <summary>Converts the provided XPlatform.Curves.CurveCollection to a list of Fuse SoundInputLevels representing those curves</summary>
        public static List<SoundInputLevel> ConvertToSoundInputLevelCurves(CurveCollection curves, PowerBands curveConfig)
        {
            // Null or empty input returns null, not an empty list.
            List<SoundInputLevel> curveList = null;
            if ((curves != null) && (curves.Count > 0))
            {
                curveList = new List<SoundInputLevel>();

                foreach (DomainCurve curve in curves)
                {
                    SoundInputLevel slCurve = ConvertToSoundInputLevelCurve(curve, curveConfig);
                    if (slCurve != null)
                    {
                        curveList.Add(slCurve);
                    }
                }
            }

            return curveList;

        }

        /// <summary>
        /// Converts a list of Fuse SoundInputLevel instances to an XPlatform.Curves.CurveCollection
        /// </summary>
        public static CurveCollection ConvertToDomainCurves(List<SoundInputLevel> levelCurves, ICyveZoLogger logger, CurveType type = CurveType.Offset)
        {
            // Unlike the reverse conversion, an empty list gives an empty collection here rather
            // than null.
            CurveCollection curves = null;
            if (levelCurves != null)
            {
                curves = new CurveCollection();
                foreach (SoundInputLevel curve in levelCurves)
                {
                    DomainCurve domainCurve = ConvertToDomainCurve(curve, logger, type);
                    if (domainCurve != null)
                    {
                        curves.Add(domainCurve);
                    }
                }
            }
            return curves;
        }

        /// <summary>Gets the input level as an XPlatform Enum for use elsewhere</summary>
        public static InputLevel GetInputLevel(InputLevelDecibels decibels)
        {
            // Decibel values not listed in the switch, including None, map to InputLevel.None.
            InputLevel inputLevel = InputLevel.None;

            /*From the Active Curve plugin
            Input Level  Old Curve config New Curve Config
            65 dB        PresetAndNC     HA3Preset and HA3Preset + NC
                         HA3NC           HA3NC
            70 dB        HA3P_NC         HA3NC
                         HA3P            HA3Preset

            80 dB        PresetAndNC     HA3Preset and HA3Preset + NC
                         HA3Final        HA3NC
            90 dB        HA3P_NC         HA3NC
                         HA3P            HA3 Preset
            */
            switch (decibels)
            {
                case InputLevelDecibels.DB50:
                    {
                        inputLevel = InputLevel.Quiet; // HA3Preset and HA3Preset + HA3NC
                        break;
                    }
                // Two decibel levels map to one input level, so converting back picks only one of
                // them, based on the power band.
                case InputLevelDecibels.DB65:
                case InputLevelDecibels.Medium:
                    {
                        inputLevel = InputLevel.Soft; //65 and 70 are basically the same curve             
                        break;
                    }
                case InputLevelDecibels.DB80:
                case InputLevelDecibels.VeryLoud:
                    {
                        inputLevel = InputLevel.Loud; //80 and 90 are basically the same curve
                        break;
                    }
            }

            return inputLevel;
        }

        /// <summary>Gets the input level as a Fuse Enum for use elsewhere</summary>
        public static InputLevelDecibels GetInputLevelDecibels(InputLevel level, PowerBands curveConfig)
        {
            // When the power band is not listed for the level, None is returned rather than a
            // fallback value.
            InputLevelDecibels inputLevel = InputLevelDecibels.Undefined;
            switch (level)
            {
                case InputLevel.Quiet:
                    {
                        // 50 dB is the only supported, regardless of factory gain config
                        if ((curveConfig == PowerBands.HA3Final)
                            || (curveConfig == PowerBands.HA4Final)
                            || (curveConfig == PowerBands.HA3Preset)
                            || (curveConfig == PowerBands.BTE))
                        {
                            inputLevel = InputLevelDecibels.DB50;
                        }
                        break;
                    }

                case InputLevel.Soft:
                    {
                        if ((curveConfig == PowerBands.HA3Final) 
                            || (curveConfig == PowerBands.HA4Final) 
                            || (curveConfig == PowerBands.HA3P_NC))
                        {
                            inputLevel = InputLevelDecibels.DB65;
                        }
                        else if ((curveConfig == PowerBands.HA3Preset) || (curveConfig == PowerBands.HA4Preset))
                        {
                            inputLevel = InputLevelDecibels.Medium;
                        }
                        break;
                    }

                case InputLevel.Loud:
                    {
                        if ((curveConfig == PowerBands.HA3Final) || (curveConfig == PowerBands.HA4Final) || (curveConfig == PowerBands.HA3NC))
                        {
                            inputLevel = InputLevelDecibels.DB80;
                        }
                        else if ((curveConfig == PowerBands.HA3Preset) || (curveConfig == PowerBands.HA4Preset))
                        {
                            inputLevel = InputLevelDecibels.VeryLoud;
                        }
                        break;
                    }
                // Any level outside Quiet, Soft and Loud, including None, maps to the all-in-one
                // value.
                default: // 255 SoundInputLevels and HI and HIPub both have a soundlevel of 255.
                    {
                        inputLevel = InputLevelDecibels.ALL_IN_ONE_NO_SEPARATE_CURVES;
                        break;
                    }
            }

            return inputLevel;
        }

        /// <summary>
        /// Creates the output filter curve data structure from the stored text extracted from the SISC or MSG
        /// </summary>
        /// <param name="slOffsets">Input level specific frequency offset curve text</param>
        /// <param name="curveDomain">Input level specific DomainCurve object</param>
        /// <param name="logger">The logger to provide logging information.</param>
        /// <returns>Output filter in a CurveDomain type object for the given input level</returns>
        private static DomainCurve CreateDomainCurveFromArray(string[] slOffsets, DomainCurve curveDomain, ILogger logger)
        {
            // Tokens are consumed in pairs: index holds the frequency and nextIndex the intensity;
            // an odd trailing token is ignored by the loop condition.
            int index = 0;
            int end = slOffsets.Length;
            int nextIndex = index + 1; // For VentOffsetCurve we split on ( because we don't have any spaces, so they end up ( frequency intensity ), And therefore
                                       // we need to skip the starting parenthis and ending parenthis, and starting space, hence the +1
                                       // that we would normally do when processing InputLevels, which are created with a full space between them

            while (nextIndex < end)
            {
                string nextChar = slOffsets[nextIndex];

                // Intensities written with a comma or apostrophe decimal separator are rewritten
                // to "." in place, so the caller's array is modified.
                if (nextChar?.Contains(",") == true)
                {
                    logger?.Log("Intensity was saved with locale specific decimal symbol (,) : " + nextChar, Category.Warning);
                    slOffsets[nextIndex] = nextChar.Replace(",", ".");
                    logger?.Log("Converted Intensity value : " + slOffsets[nextIndex], Category.Debug);
                }
                else if (nextChar?.Contains("'") == true)
                {
                    logger?.Log("Intensity was saved with locale specific decimal symbol (') : " + nextChar, Category.Warning);
                    slOffsets[nextIndex] = nextChar.Replace("'", ".");
                    logger?.Log("Converted Intensity value : " + slOffsets[nextIndex], Category.Debug);
                }

                short frequency;
                double intensity;

                // A pair that fails to parse is skipped silently, and the loop moves on to the
                // next pair.
                if (Int16.TryParse(slOffsets[index], out frequency) && double.TryParse(slOffsets[nextIndex], NumberStyles.Any, CultureInfo.InvariantCulture, out intensity))
                {
                    // Check if value is above the maximum intensity allowed in FuseIII
                    if (intensity >= 10000)
                    {
                        // Example: 12000 becomes 120. The divided value is then checked again by
                        // the test below.
                        intensity /= 100;
                    }

                    // Check if its over 150db -> which means that it was saved with one less zero.
                    if (intensity > 150)
                    {
                        // Example: 1200 becomes 120, and 15000 becomes 150 after the first
                        // division only.
                        intensity /= 10;
                    }

                    DomainPoint point = new DomainPoint(frequency, intensity);
                    curveDomain.CurvePoints.Add(point);
                }

                // Step to the next pair; the frequency always sits at an even index.
                index = index + 2;
                nextIndex = index + 1;
            }

            return curveDomain;
        }
    }
}
