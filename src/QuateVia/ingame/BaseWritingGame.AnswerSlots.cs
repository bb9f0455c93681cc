using System.Text;

namespace QuateVia.ingame
{
    public partial class BaseWritingGame
    {
        //the word formed by the blocks in the answer slots, in slot order
        protected internal string GetAnswer()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < answer.Count; i++)
            {
                if (answer[i] == null)
                    continue;
                sb.Append((string)answer[i].gameObject.GetInternalData(OBJECT_TEXT));
            }
            // Empty slots add nothing, and every '-' is removed afterwards, so slots holding "su-"
            // and "si" read as "susi".
            return sb.Replace("-", string.Empty).ToString();
        }

        //the index of the next empty answer slot (filled from the right in right-to-left writing), -1 if all are filled
        public int GetFreeAnswerSlot()
        {
            if (rightToLeft)
            {
                // In right-to-left writing the scan starts at the last slot, so the rightmost
                // empty slot is filled first.
                for (int i = answer.Count - 1; i >= 0; i--)
                {
                    if (answer[i] == null)
                        return i;
                }
                return -1;
            }
            for (int i = 0; i < answer.Count; i++)
            {
                if (answer[i] == null)
                    return i;
            }
            return -1;
        }

        //puts a block placed by the player into an answer slot, checking and logging the answer once all slots are filled
        public void MoveToAnswerSlot (WordFormingItem block, int freeAnswerSlot)
        {
            // Player placements always check and log. Preview parts are placed through the
            // four-argument overload with both turned off.
            MoveToAnswerSlot(block, freeAnswerSlot, true, true);
        }

        //allows or ignores collisions with both the answer and the choice blocks
        internal void IgnoreBlockCollisions (WordFormingItem block, bool ignore)
        {
            // Sets the same flag for both groups. Collisions with the block itself and with empty
            // slots are never touched.
            IgnoreBlockCollisions(block, ignore, ignore);
        }
    }
}
