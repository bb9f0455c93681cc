using System.Collections.Generic;
using System.Text;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One question of a level: the items (targets and distractors), the sound and text instructions,
    /// and how the game should treat it (practice, retries, demo).
    /// </summary>
    public class Trial
    {
        public ContentType contentType;
        public bool practiceTrial;
        /// <summary>How many times this trial has been repeated after a failure (0 = first time).</summary>
        public int tryCount;
        /// <summary>Demo shown before the trial, or null.</summary>
        public Trial demo;

        private List<TrialItem> items = new List<TrialItem>();
        private List<RandomSound> instructions = new List<RandomSound>();
        private string trialFont;

        public List<TrialItem> Items
        {
            get { return items; }
        }

        /// <summary>True when the trial has several correct answers.</summary>
        public bool IsMultipleChoice { get; set; }

        public ItemCase ItemCase { get; set; }

        public string TextInstruction { get; set; }

        /// <summary>
        /// The first item, in list order, whose isTarget is true at the time of the call. For
        /// order-driven items this changes as clicks are counted. Null when no item is a target.
        /// </summary>
        public TrialItem firstTarget
        {
            get
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].isTarget)
                    {
                        return items[i];
                    }
                }
                return null;
            }
        }

        /// <summary>True when all the targets have the same text.</summary>
        public bool IdenticalTargetTexts
        {
            get
            {
                // A trial without any target counts as not identical.
                TrialItem first = firstTarget;
                if (first == null)
                {
                    return false;
                }
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].isTarget && items[i].PlainText != first.PlainText)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void AddItem(TrialItem item)
        {
            items.Add(item);
        }

        public void AddItems(IEnumerable<TrialItem> newItems)
        {
            items.AddRange(newItems);
        }

        /// <summary>
        /// The target items, added to the given list (a new list when null).
        /// </summary>
        public List<TrialItem> GetTargets(List<TrialItem> targets = null)
        {
            // A given list is added to, not cleared, so the targets of several trials can be
            // gathered in one list.
            if (targets == null)
            {
                targets = new List<TrialItem>();
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].isTarget)
                {
                    targets.Add(items[i]);
                }
            }
            return targets;
        }

        /// <summary>
        /// The answer choices that are not targets (models, previews, texts and instructions are left out).
        /// </summary>
        public List<TrialItem> GetDistractors()
        {
            List<TrialItem> distractors = new List<TrialItem>();
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];
                if (!item.isTarget && (item.itemType == ItemType.SELECTION || item.itemType == ItemType.DISTRACTOR))
                {
                    distractors.Add(item);
                }
            }
            return distractors;
        }

        /// <summary>True when an item of the trial has this name (letter case ignored).</summary>
        public bool Contains(string itemText)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // This compares the item name, not the shown text. A null name matches a null
                // itemText.
                if (string.Equals(items[i].name, itemText, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The item texts in display order.</summary>
        public string[] getTexts()
        {
            string[] texts = new string[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                // An entry is null for an item without text.
                texts[i] = items[i].PlainText;
            }
            return texts;
        }

        public void AddSoundInstruction(RandomSound sound)
        {
            // Null sounds are skipped, so the instruction count counts only real sounds.
            if (sound != null)
            {
                instructions.Add(sound);
            }
        }

        public void AddSoundInstruction(IEnumerable<RandomSound> sounds)
        {
            // The sequence itself must not be null, or the foreach throws.
            foreach (RandomSound sound in sounds)
            {
                AddSoundInstruction(sound);
            }
        }

        public void RemoveSoundInstructions()
        {
            instructions.Clear();
        }

        public bool HasInstructions()
        {
            return instructions.Count > 0;
        }

        public int GetInstructionCount()
        {
            return instructions.Count;
        }

        public List<RandomSound> GetInstructions()
        {
            // This is the live list, so a caller that changes it changes this trial's
            // instructions.
            return instructions;
        }

        /// <summary>Shows the correct answers highlighted (or back to normal).</summary>
        public void SetHighlightCorrect(bool highlight)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // isTarget is read at call time, so among ordered items only the one whose turn it
                // is gets highlighted.
                if (items[i].isTarget)
                {
                    items[i].SetHighlight(highlight);
                }
            }
        }

        public void SetTrialFont(string fontName)
        {
            trialFont = fontName;
        }

        public string GetTrialFont()
        {
            return trialFont;
        }

        /// <summary>A copy with copies of the items, so changing the copy leaves this trial as it is.</summary>
        public Trial Clone()
        {
            // The member-wise copy shares demo, the font and the RandomSound objects. Only the
            // item and instruction lists are new, so adding or removing on the copy leaves this
            // trial unchanged.
            Trial copy = (Trial)MemberwiseClone();
            copy.items = new List<TrialItem>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                // TrialItem.Clone keeps the runtime type, so a TrialItemWithOrder stays one, with
                // its correctOrder.
                copy.items.Add(items[i].Clone());
            }
            copy.instructions = new List<RandomSound>(instructions);
            return copy;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Trial [");
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(items[i]);
            }
            sb.Append("]");
            return sb.ToString();
        }
    }
}
