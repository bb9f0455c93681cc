using System.Collections.Generic;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Picks the target of a trial among the candidates. A candidate that is in the list several times is picked more often.
    /// </summary>
    public class TargetSelector
    {
        public TargetSelector()
        {
        }

        /// <summary>
        /// A random candidate, or default(T) if there are none.
        /// </summary>
        public T GetTarget<T>(List<T> candidates, System.Random rnd)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return default(T);
            }
            // rnd.Next(n) returns 0 to n-1, so every list entry is equally likely. A candidate
            // listed 2 times out of 4 entries is picked half the time.
            return candidates[rnd.Next(candidates.Count)];
        }
    }
}
