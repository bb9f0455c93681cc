/*
 * Loose email shape check: more than seven characters, an '@' that is not first, a later last '.',
 * and that dot not final.
 */
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.login
{
    public class EmailValidator
    {
        public static bool ValidateEmail(string email)
        {
            var indexAt = email.IndexOf('@');
            var lastIndexDot = email.LastIndexOf('.');
            var length = email.Length;
            return length > 7 && indexAt > 0 && indexAt < lastIndexDot && lastIndexDot < length - 1;
        }
    }
}
