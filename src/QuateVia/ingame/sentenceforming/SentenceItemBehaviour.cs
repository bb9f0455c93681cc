/*
 * Passes the formed sentence and whether it was correct to itemEvents as a trial-selected event.
 */
using QuateVia.adaptation;
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceItemBehaviour : BaseItemBehaviour
    {
        internal void SentenceFormed(string formedSentence, bool correct)
        {
            itemEvents.InvokeTrialSelectedEvent(formedSentence, correct);
        }
    }
}
