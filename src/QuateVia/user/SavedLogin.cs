/*
 * Immutable after construction: holds a user ID with its authentication token characters.
 */
namespace QuateVia.user
{
    public class SavedLogin
    {
        public SavedLogin(long userID, char[] authToken)
        {
            UserID = userID;
            // The array reference is stored as is, so the caller and this object share the same
            // characters.
            AuthToken = authToken;
        }

        public long UserID { get; private set; }

        public char[] AuthToken { get; private set; }
    }
}
