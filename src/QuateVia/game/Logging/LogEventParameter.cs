/*
 * Holds a string key and value; the object constructor stores each argument's ToString(), so a
 * null argument throws NullReferenceException.
 */
namespace QuateVia.game.Logging
{
    public struct LogEventParameter
    {
        public string key;
        public string value;
        public LogEventParameter(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
        public LogEventParameter(object key, object value)
        {
            this.key = key.ToString();
            this.value = value.ToString();
        }
    }
}
