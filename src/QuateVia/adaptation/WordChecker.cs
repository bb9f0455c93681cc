using System;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Tells whether items shown side by side spell a word that must not appear on the screen.
    /// </summary>
    public class WordChecker
    {
        private static readonly string[] inappropriateWords = new string[]
        {
            "fag", "cum", "ass", "tit",
            "kusi", "paska", "pillu", "perse", "vittu", "kyrpä", "homo"
        };

        public WordChecker()
        {
        }

        /// <summary>
        /// True when the texts, read in the given order, contain an inappropriate word.
        /// </summary>
        public bool IsInappropriate(string[] texts)
        {
            // Texts are joined without separators, so a word split over neighbouring items is
            // found. Null entries count as empty, and a null array throws.
            string joined = string.Concat(texts);
            for (int i = 0; i < inappropriateWords.Length; i++)
            {
                // This is a substring match that ignores case, so a listed word inside a longer
                // text also matches.
                if (joined.IndexOf(inappropriateWords[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
