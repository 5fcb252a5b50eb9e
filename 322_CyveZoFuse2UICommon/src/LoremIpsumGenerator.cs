using System;
using System.Text;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    ///     Helper class to generate lorem ipsum text
    /// </summary>
    public class LoremIpsumGenerator
    {
        /// <summary>
        /// The first five entries are the fixed opening "lorem ipsum dolor sit amet" and must stay
        /// in this order, since GenerateWords indexes them by position.
        /// </summary>
        private readonly string[] _LoremIpsumWords;
        private readonly RandomCrypto _RandomCrypto;

        public LoremIpsumGenerator()
        {
            _RandomCrypto = new RandomCrypto();
            _LoremIpsumWords = new[]
                                {
                                    "lorem", "ipsum", "dolor", "sit", "amet", "consectetuer", "adipiscing", "elit", "sed", "diam", "nonummy", "nibh", "euismod",
                                    "tincidunt", "ut", "laoreet", "dolore", "magna", "aliquam", "erat"
                                };
        }

        /// <summary>
        ///     Given a start and end bounds for number of words and sentences generate lorem ipsum
        /// </summary>
        /// <param name="minWords">minimum number of words to generate per sentence</param>
        /// <param name="maxWords">maximum number of words to generate per sentence</param>
        /// <param name="minSentences">minimum number of sentences to generate</param>
        /// <param name="maxSentences">maximum number of sentences to generate</param>
        /// <param name="numParagraphs">number of paragraphs to generate</param>
        /// <param name="startWithLoremIpsum">if true, the first paragraph will start with "Lorem Ipsum" exactly</param>
        /// <returns></returns>
        public string GenerateParagraph(int minWords = 1, int maxWords = 10, int minSentences = 1, int maxSentences = 5, int numParagraphs = 1,
                                        bool startWithLoremIpsum = true)
        {
            StringBuilder paragraphs = new StringBuilder();
            if (numParagraphs < 1)
            {
                numParagraphs = 1;
            }

            for (int loop = 0; loop < numParagraphs; loop++)
            {
                paragraphs.AppendLine(GenerateSentences(minWords, maxWords, minSentences, maxSentences, loop == 0 && startWithLoremIpsum));
                if (loop < numParagraphs - 1)
                {
                    paragraphs.AppendLine();
                }
            }

            return paragraphs.ToString();
        }

        /// <summary>
        ///     Given a start and end bounds generate lorem ipsum sentences
        /// </summary>
        /// <param name="minWords">minimum number of words to generate per sentence</param>
        /// <param name="maxWords">maximum number of words to generate per sentence</param>
        /// <param name="minSentences">minimum number of sentences to generate</param>
        /// <param name="maxSentences">maximum number of sentences to generate</param>
        /// <param name="startWithLoremIpsum">whether the sentences should start with "lorem ipsum"</param>
        /// <returns></returns>
        public string GenerateSentences(int minWords = 1, int maxWords = 10, int minSentences = 1, int maxSentences = 5, bool startWithLoremIpsum = true)
        {
            StringBuilder sentences = new StringBuilder();

            if (minSentences < 1)
            {
                minSentences = 1;
            }

            if (maxSentences < 1)
            {
                maxSentences = 1;
            }

            if (minSentences > maxSentences)
            {
                minSentences = maxSentences;
            }

            // Sentence count falls in [minSentences, maxSentences), assuming RandomCrypto.Next(n)
            // is exclusive like Random.Next; with min 1 and max 5 the result is 1 to 4.
            int loopMax = _RandomCrypto.Next(maxSentences - minSentences) + minSentences;
            for (int loop = 0; loop < loopMax; loop++)
            {
                string words = GenerateWords(minWords, maxWords, loop == 0 && startWithLoremIpsum);
                // Words never end in ", " here, so this branch does not run for generated text.
                if (words.EndsWith(", "))
                {
                    // Replace strips every ", " in the string, not only a trailing one.
                    words = words.Replace(", ", string.Empty);
                }

                sentences.Append(words);

                // Each sentence ends with ". ", so the result always carries a trailing space.
                sentences.Append(". ");
            }

            return sentences.ToString();
        }

        /// <summary>
        ///     Given a start and end bounds for number of words to generate, return a lorem ipsum string
        /// </summary>
        /// <param name="minWords">Minimum number of words allowed</param>
        /// <param name="maxWords">Maximum number of words allowed</param>
        /// <param name="startWithLoremIpsum">Whether the lorem ipsum string should start with lorem ipsum</param>
        /// <returns></returns>
        public string GenerateWords(int minWords = 1, int maxWords = 10, bool startWithLoremIpsum = true)
        {
            var answer = new StringBuilder();

            if (minWords < 1)
            {
                minWords = 1;
            }

            // The maximum is lifted to at least 2 so that maxWords - minWords stays non-negative
            // once minWords is clamped to 1.
            if (maxWords < 2)
            {
                maxWords = 2;
            }

            if (minWords > maxWords)
            {
                minWords = maxWords;
            }

            int startingWordNumber = 0;
            // As with sentences, the count lies in [minWords, maxWords); the defaults 1 and 10
            // give 1 to 9 words.
            int loopMax = _RandomCrypto.Next(maxWords - minWords) + minWords;
            for (int loop = 0; loop < loopMax; loop++)
            {
                if (loop > 0)
                {
                    answer.Append(" ");
                }

                string nextWord;
                // The fixed opening is emitted only while fewer than five words are used, so a
                // two-word sentence starts with "Lorem ipsum" and stops there.
                if (startWithLoremIpsum && startingWordNumber < 5)
                {
                    nextWord = _LoremIpsumWords[startingWordNumber];

                    if (startingWordNumber == 4)
                    {
                        // The comma after "amet" belongs to the word, so the next separator makes
                        // "amet, consectetuer".
                        nextWord += ",";
                    }

                    startingWordNumber += 1;
                }
                else
                {
                    nextWord = _LoremIpsumWords[_RandomCrypto.Next(_LoremIpsumWords.Length)];
                }

                if (loop == 0)
                {
                    // Only the first word of each sentence is capitalised, for example "lorem"
                    // becomes "Lorem".
                    nextWord = nextWord.Substring(0, 1).Trim().ToUpper() + nextWord.Substring(1);
                }

                answer.Append(nextWord);
            }

            return answer.ToString();
        }
    }
}
