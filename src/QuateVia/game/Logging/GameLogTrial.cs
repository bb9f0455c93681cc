/*
 * Represents a Trial log event that also holds the events of one trial and a snapshot of the items
 * shown in it. GameLog puts it in its top-level events at trial start, then appends TrialStart,
 * selections, TrialEnd and TrialFinished to trialEvents. LogTrialValues records the trial's
 * content settings and items, which GameLog writes out as trialItems.
 */
using System.Collections.Generic;
using QuateVia.adaptation;

namespace QuateVia.game.Logging
{
    public class GameLogTrial : GameLogEvent
    {
        public List<GameLogEvent> trialEvents;

        public List<TrialLogItem> trialLogItems;

        public GameLogTrial()

            : base(GameLogEventType.Trial, null)
        {
            // The base constructor received null, so the list is created here, which lets
            // LogTrialValues add to it directly.
            this.parameters = new List<LogEventParameter>();
            this.trialEvents = new List<GameLogEvent>();
        }

        public void LogTrialValues(Trial trial, List<TrialItem> trialItems)
        {
            // Only non-default values are added: contentType unless Undefined, itemCase unless
            // None, and practiceTrial when true. Parameters accumulate across calls, while
            // trialLogItems is rebuilt on each call.
            if (trial.contentType != ContentType.Undefined)
            {
                parameters.Add(new LogEventParameter("contentType", trial.contentType.ToString()));
            }

            if (trial.ItemCase != ItemCase.None)
            {
                parameters.Add(new LogEventParameter("itemCase", trial.ItemCase.ToString()));
            }

            if (trial.practiceTrial)
            {
                parameters.Add(new LogEventParameter("practiceTrial", true.ToString()));
            }

            trialLogItems = new List<TrialLogItem>();
            for (int i = 0; i < trialItems.Count; i++)
            {
                TrialItem item = trialItems[i];
                var gameItem = GetLogItem(item);
                trialLogItems.Add(gameItem);
            }
        }

        private TrialLogItem GetLogItem(TrialItem item)
        {
            var gameItem = new TrialLogItem();

            gameItem.name = item.name;
            if (item.RichText != item.name) // Only display richtext foor options that actually have rich text formatting
            {
                gameItem.text = item.RichText;
            }

            // image and target are copied as they are; GameLog writes image only when non-null and
            // target only when true.
            gameItem.image = item.Image;
            gameItem.target = item.isTarget;

            return gameItem;
        }

        public struct TrialLogItem
        {
            public bool target;
            public string name;
            public string text;
            public string image;
        }
    }
}
