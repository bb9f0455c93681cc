/*
 * Assigns each kind of saved player progress a fixed ushort identifier from 1 to 42. Every number
 * is written explicitly, so reordering or inserting members does not shift the existing IDs.
 */
using System;

namespace QuateVia.player
{
    public enum ProgressID : ushort
    {
        /// <summary>
        /// Numbering starts at 1, so zero is not a valid ID and default(ProgressID) names no entry.
        /// </summary>
        itemCase = 1,
        levelQueue = 2,
        lastAssessment = 3,
        disallowedLevels = 4,
        helpPlayed = 5,
        rewardLevels = 6,
        taskCoinCount = 7,
        flowGameProgress = 8,
        starGameProgress = 9,
        starGamePatterId = 10,
        mapScreenProgress = 11,
        mapScreenPlayerPosition = 12,
        playerInventory = 13,
        unlockedHairColors = 14,
        unlockedClothesColors = 15,
        levelsPlayedWhenVisitedShopScreen = 16,
        avatarScalerData = 17,
        /// <summary>
        /// These IDs keep their numbers but are marked obsolete, so any use triggers a compiler
        /// warning pointing to shopProgressData (27).
        /// </summary>
        [Obsolete("Use shopProgressData instead!")]
        shopScreenProgress = 18,
        [Obsolete("Use shopProgressData instead!")]
        playersShopScreenProgress = 19,
        levelsPlayedBeforeShowingNextShopScreen = 20,
        adaptationItemKnowledgeLimit = 21,
        adaptationTrigger = 22,
        stickerBook = 23,
        hasPlayed = 24,
        pendingCoins = 25,
        gameFinished = 26,
        shopProgressData = 27,
        treasureChest = 28,
        playerPicture = 29,
        playerPictureTimeStamp = 30,
        letterCase = 31,
        playerTutorial = 32,
        
        EkapeliAlkuWordAdaptationIndex = 33,
        SeenDemosCount = 34,
        readingLevelSetting = 35,
        EkapeliAlkuWordAdaptationDistractorCount = 36, 
        AdaptiveReadingSpeed = 37, 
        EkapeliMaahanmuuttajaContentLanguage = 38,
        LevelToBeRemovedFromQueue = 39,
        MapHasQueuedLevel = 40,
        AuditoryDurationAnswerHistory = 41,
        /// <summary>
        /// 42 is the highest ID in use.
        /// </summary>
        taskCoinCountLastResetTime = 42
    }
}
