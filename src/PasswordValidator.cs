/*
 * Accepts a password of 8 to 72 characters that differs from the e-mail, ignoring case, and that
 * scores at least three strength points.
 */
using System;
using System.Linq;

public class PasswordValidator {

    public const int MIN_PW_LEN = 8;
    public const int MAX_PW_LEN = 72; 

    public static bool ValidatePassword(string password, string email)
    {
        // Email alone is not ok
        if (password.Equals(email, StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

	    if (password.Length < MIN_PW_LEN || password.Length > MAX_PW_LEN)
	    {
            return false;
        }
	    int strong = 0;
        if (password.Length >= 16)
        {
            strong++;
        }
        if (password.Length >= 24)
        {
            strong++;
        }
        if (password.Any(char.IsUpper))
        {
            strong++;
        }
        if (password.Any(char.IsLower))
        {
            strong++;
        }
        if (password.Any(char.IsDigit))
        {
            strong++;
        }
        if (!password.All(char.IsLetterOrDigit))
        {
            // Special characters count more
            strong += 2;
        }
	    // Points are one each for length 16 or more, length 24 or more, an uppercase letter, a
	    // lowercase letter and a digit, plus two for any other character; "Abcdefg1" scores 3 and
	    // passes, while "abcdefgh" scores 1 and fails.
	    return strong >= 3;
	}
}
