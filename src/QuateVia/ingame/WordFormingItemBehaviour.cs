/*
 * Passes clicks on a word-forming item to the item-selected event, and reports a formed word with
 * its correctness.
 */
using QuateVia.game;

namespace QuateVia.ingame
{
    public class WordFormingItemBehaviour : BaseItemBehaviour
	{
		internal override void ItemClicked(BaseEvent e)
		{
			global::BaseTrialObject behaviour = e.sender.GetComponent<global::BaseTrialObject>();
			
			itemEvents.InvokeItemSelectedEvent(behaviour);
		}

		internal void WordFormed(string slotString, bool correct)
		{
			itemEvents.InvokeTrialSelectedEvent(slotString, correct);
		}
    }
}
