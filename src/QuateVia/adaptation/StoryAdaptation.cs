/*
 * Loads the content's grouped sets as pages, and on loading initializes every item's sound and
 * makes "--" items models. Each trial is the next page, its items cloned in page order without
 * shuffling. Only a cancel replays a page, from the stored previousTrial.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Story levels: the grouped sets of the content are the pages of the story, shown in order, one trial each,
    /// with their item sounds. Items written "--" are shown but cannot be clicked. A cancelled page is shown again.
    /// </summary>
    public class StoryAdaptation : AdaptationBase
    {
        private List<List<TrialItem>> pages;
        private Trial previousTrial;
        private bool repeatPreviousTrial;

        public StoryAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            repeatPreviousTrial = false;
        }

        public override void SetContent(IList<string> content)
        {
            pages = ParseGroupedSets(content);
            foreach (List<TrialItem> page in pages)
            {
                foreach (TrialItem item in page)
                {
                    // Sounds are initialized once at loading, before any page is cloned for a
                    // trial.
                    item.InitItemSound(true);
                    // The text must be exactly "--".
                    if (item.RichText == "--")
                    {
                        item.itemType = ItemType.MODEL;
                    }
                }
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // A pending replay counts as one page, because the page has already been removed.
            return TrialsLeft(pages.Count + (repeatPreviousTrial ? 1 : 0), includePracticeTrials);
        }

        public override Trial GetNextTrialInternal()
        {
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                return previousTrial.Clone();
            }
            if (pages.Count == 0)
            {
                return null;
            }

            // Items are added in page order and not shuffled, so the layout follows the content.
            Trial trial = new Trial();
            foreach (TrialItem item in pages[0])
            {
                trial.AddItem(item.Clone());
            }
            pages.RemoveAt(0);
            trial.ItemCase = GetItemCase();

            previousTrial = trial;
            return trial.Clone();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                // Other results go straight on to the next page. A wrong answer does not bring a
                // page back.
                repeatPreviousTrial = true;
            }
        }
    }
}
