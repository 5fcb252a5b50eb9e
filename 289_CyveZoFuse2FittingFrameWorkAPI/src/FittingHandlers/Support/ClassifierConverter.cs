/*
 * Converts a classifier Feature between a layout with separate entries at array indexes 1 and 2
 * (speech) and 3 and 4 (speech in noise) and a five-entry layout in which each pair is one entry.
 * The Feature given to the constructor stays the reference layout. Convert7To5 rewrites a clone of
 * it and re-parses its current value. Get7ClassifiersValue expands a five-value int array by
 * walking the reference feature's values. Get5ClassifiersValue collapses a double array by
 * position alone.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.FittingHandlers.Support
{
    internal class ClassifierConverter
    {
        /// <summary>
        /// String IDs given to merged entries as their FeatureValueStringId.
        /// </summary>
        private const string SPEECH_TEXT = "10111";
        private const string SPEECHINNOISE_TEXT = "10112";
        private Feature _ClassifierFeature;
        /// <summary>
        /// Array indexes that collapse into one entry; the first index of each pair is kept and the
        /// second is dropped.
        /// </summary>
        private readonly List<int> _SpeechArrays = new List<int>() { 1, 2 };
        private readonly List<int> _SpeechInNoiseArrays = new List<int>() { 3, 4 };

        public ClassifierConverter(Feature classifierFeature)
        {
            _ClassifierFeature = classifierFeature;
        }

        /// <summary>
        /// Converts classifier feature values to a classifier feature with merged speech or speechInNoise classifiers for 5 classifier
        /// </summary>
        internal Feature Convert7To5()
        {
            if (_ClassifierFeature == null)
            {
                return null;
            }

            // A clone that is not a Feature becomes null and is returned as such.
            var retVal = _ClassifierFeature.Clone() as Feature;
            if (retVal != null && retVal.FeatureValues != null)
            {
                var newFeatureValues = new List<FeatureValue>();
                for (int i = 0; i < retVal.FeatureValues.Count; i++)
                {
                    var value = retVal.FeatureValues[i];
                    // Null entries are dropped from the new list.
                    if (value != null)
                    {
                        if (_SpeechArrays.Contains(value.ArrayIndex))
                        {
                            // Arguments are evaluated left to right. Both list arguments read
                            // position i, then i advances, so the name is looked up by the next
                            // list position, and the loop's own increment skips the partner entry.
                            // For example, position 1 uses name index 2 and gets SPEECH_TEXT.
                            newFeatureValues.Add(MergeTwoClassifiers(retVal.FeatureValues[i], retVal.FeatureValues[i++], GetCombinedClassifierName(i)));
                        }
                        else if (_SpeechInNoiseArrays.Contains(value.ArrayIndex))
                        {
                            newFeatureValues.Add(MergeTwoClassifiers(retVal.FeatureValues[i], retVal.FeatureValues[i++], GetCombinedClassifierName(i)));
                        }
                        else
                        {
                            newFeatureValues.Add(retVal.FeatureValues[i]);
                        }
                    }
                }

                retVal.FeatureValues = newFeatureValues;
                // Must run after the list is replaced, because it walks the new, shorter list.
                SetMergedClassifierValues(retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Converts a classifier value in 5 classifier format to a classifier value with 7 classifiers
        /// </summary>
        /// <param name="new5ClassifierValue"> The classifier value with 5 classifiers (with merge speech or speechInNoise)</param>
        /// <returns>The classifier value converted to 7 classifiers </returns>
        internal int[] Get7ClassifiersValue(int[] new5ClassifierValue)
        {
            if (new5ClassifierValue == null || _ClassifierFeature == null)
            {
                return null;
            }

            var retVal = new List<int>();
            int i = 0;
            foreach (var value in _ClassifierFeature.FeatureValues)
            {
                if (i >= new5ClassifierValue.Length)
                {
                    break;
                }
                if (_SpeechArrays[0] == value.ArrayIndex || _SpeechInNoiseArrays[0] == value.ArrayIndex)
                {
                    retVal.Add(new5ClassifierValue[i]);
                    retVal.Add(new5ClassifierValue[i]);
                }
                else if (_SpeechArrays[1] == value.ArrayIndex || _SpeechInNoiseArrays[1] == value.ArrayIndex)
                {
                    continue;
                }
                else
                {
                    retVal.Add(new5ClassifierValue[i]);
                }

                i++;
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// List positions or array indexes outside 1–4 give an empty string.
        /// </summary>
        internal string GetCombinedClassifierName(int index)
        {
            if (_SpeechArrays.Contains(index))
            {
                return SPEECH_TEXT;
            }
            if (_SpeechInNoiseArrays.Contains(index))
            {
                return SPEECHINNOISE_TEXT;
            }

            return string.Empty;
        }

        /// <summary>
        /// Works by array position only. Positions 1 and 3 take their value and skip the next one,
        /// so [v0..v6] gives [v0,v1,v3,v5,v6]. The output always has length five, and shorter input
        /// leaves zeros at the end.
        /// </summary>
        internal double[] Get5ClassifiersValue(double[] classifiersValues)
        {
            var retVal = new double[5];
            int j = 0;
            for (int i = 0; i < classifiersValues.Length; i++)
            {
                if (_SpeechArrays.Contains(i))
                {
                    retVal[j] = classifiersValues[i++];
                }
                else if (_SpeechInNoiseArrays.Contains(i))
                {
                    retVal[j] = classifiersValues[i++];
                }
                else
                {
                    retVal[j] = classifiersValues[i];
                }

                j++;
            }

            return retVal;
        }

        /// <summary>
        /// Keeps the first value and renames its string ID in place. A null on either side gives
        /// null, and the caller adds that null to its list.
        /// </summary>
        private FeatureValue MergeTwoClassifiers(FeatureValue value1, FeatureValue value2, string stringId)
        {
            FeatureValue retVal = null;
            if (value1 != null && value2 != null)
            {
                retVal = value1;
                retVal.FeatureValueStringId = stringId;
            }
            return retVal;
        }

        /// <summary>
        /// Rebuilds the int[] FeatureValue from CurrentFeatureValue, which still holds one token
        /// per original entry. After a merged entry's token, the next token is skipped. Example:
        /// tokens 5,7,7,2,2,9,1 with entries at indexes 0,1,3,5,6 give [5,7,2,9,1]. The first token
        /// that does not parse stops the loop and leaves the remaining values at zero.
        /// </summary>
        private void SetMergedClassifierValues(Feature classifiers)
        {
            if (classifiers != null && classifiers.FeatureValue != null && classifiers.FeatureValue is int[] && classifiers.FeatureValues != null && classifiers.CurrentFeatureValue != null)
            {
                var value = new int[classifiers.FeatureValues.Count];
                var strValue = classifiers.CurrentFeatureValue.ConvertStringToArray();
                var strIndex = 0;
                var index = 0;
                foreach (var f in classifiers.FeatureValues)
                {
                    if (!int.TryParse(strValue[strIndex++], out int val)) break;
                    value[index++] = val;
                    if (_SpeechArrays.Contains(f.ArrayIndex) || _SpeechInNoiseArrays.Contains(f.ArrayIndex))
                        strIndex++;
                }
                classifiers.FeatureValue = value;
            }
        }
    }
}
