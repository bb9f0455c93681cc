namespace QuateVia.adaptation
{
    /// <summary>
    /// Item of a memory-span trial that must be clicked in a given order: it is the target only when its turn has come.
    /// </summary>
    public class TrialItemWithOrder : TrialItem
    {
        /// <summary>Number of items clicked so far in the running trial, i.e. the order whose turn it is.</summary>
        public static int globalOrder;

        /// <summary>Place of the item in the click order; -1 when the item is not to be clicked.</summary>
        public int correctOrder = -1;

        /// <summary>
        /// Fields are copied one by one. Only the first sound of the source is kept, and reading it
        /// runs any deferred lookup.
        /// </summary>
        public TrialItemWithOrder(TrialItem source)
            : base(source.name, source.RichText, source.Image)
        {
            presetSoundName = source.presetSoundName;
            itemType = source.itemType;
            base.isTarget = source.isTarget;
            canClick = source.canClick;
            originalIndex = source.originalIndex;
            logicalPosition = source.logicalPosition;
            SoundFolder = source.SoundFolder;
            SetShowItemBackground(source.GetShowItemBackground());
            SetItemSound(source.FirstItemSound);
        }

        public override bool isTarget
        {
            // Example: correctOrder 2 is the target only after two clicks, and correctOrder -1
            // uses the stored flag. globalOrder is static, so all instances share it.
            get { return correctOrder >= 0 ? correctOrder == globalOrder : base.isTarget; }
            set { base.isTarget = value; }
        }
    }
}
