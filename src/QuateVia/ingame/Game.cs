/*
 * Names every in-game module type and the layout orientations a screen can use. Only
 * LayoutOrientation is marked serializable.
 */
using System;

namespace QuateVia.ingame
{
    public enum IngameModule
    {
        /// <summary>
        /// Generic is zero, so a module field that is never set reads as Generic.
        /// </summary>
        Generic,
        ClassicGame,
        PlainClassicGame,
        WordFormingGame,
        PirateGame,
        LadderGameClassic,
        LadderGameModern,
        StoryGame,
        FrogGame,
        LetterSoundTest,
        ShootingRangeGame,
        BaseWritingGame,
        FlowGame,
        DiggingGame,
        StarGame,
        BalloonGameClassic,
        BalloonGameContinuous,
        JoinDemo,
        StoryDemo,
        AuditoryDetection,
        QuizGame,
        PhonologyTest,
        PhonologyTestLarge,
        FluencyTest,
        MemoryTaskColours,
        SentenceForming,
        LetterSoundTestGrouped,
        SelectionDemo,
        SegmentationTask,
        SectionPicking,
        DialogueGame,
        FlashlightGame,
        FlashingTextGame,
        PictureMatchingGame,
        Karaoke
    }

    [Serializable]
    public enum LayoutOrientation
    {
        /// <summary>
        /// AUTOMATIC is the zero value, so an unset orientation defaults to automatic.
        /// </summary>
        AUTOMATIC,
        HORIZONTAL,
        VERTICAL
    }
}
