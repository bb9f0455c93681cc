using System.Globalization;
using System.Text;
/// <summary>
/// Word structure class.
/// </summary>
namespace QuateVia.ValtaNix.Content {
	public class WordStructure {

        /// <summary>
        /// Gets an individual word structure: each consonant is
        /// marked 'C', each single vowel 'V' and each vowel that
        /// is doubled 'L'. Other characters are kept as they are.
        /// 
        /// Returns null if the 'text' is not a valid word (has one character
        /// or less).
        /// </summary>
        public static string GetStructure(string text) {
            if (text == null || text.Length <= 1) {
                return null;
            }
            
            // Get natural language characters.
            string lowerCaseWord = text.ToLower(CultureInfo.CreateSpecificCulture("en-US"));

            // The result has exactly one character for each character of the lowercased word.
            StringBuilder results = new StringBuilder();
            for (int i = 0; i < lowerCaseWord.Length; i++) {

                // Digits, spaces and punctuation are copied through unchanged.
                if (!char.IsLetter(lowerCaseWord[i])) {
                    results.Append(lowerCaseWord[i]);
                    continue;
                }

                string letter = char.ToString(lowerCaseWord[i]);

                // 'y', 'ä', 'ö' and 'å' count as vowels; every other letter, including other
                // accented ones, is marked 'C'.
                if (letter.Equals("a") || letter.Equals("e") || letter.Equals("i") || letter.Equals("o") || letter.Equals("u") || letter.Equals("y") || letter.Equals("ä") || letter.Equals("ö") || letter.Equals("å")) {
                    // Only an identical neighbour makes a vowel long, and both of the pair are
                    // marked: "saa" gives "CLL", "aaa" gives "LLL", but "ae" gives "VV".
                    if ((i > 0 && lowerCaseWord[i - 1] == lowerCaseWord[i]) || (i < (lowerCaseWord.Length - 1) && lowerCaseWord[i + 1] == lowerCaseWord[i])) {
                        // Same vowel before or after, hence a long vowel.
                        results.Append('L');
                    } else {
                        results.Append('V');
                    }
                } else {
                    results.Append('C');
                }

            }
            return results.ToString();
        }
    }
}
