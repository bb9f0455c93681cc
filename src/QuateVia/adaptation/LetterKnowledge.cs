/*
 * Plain data holders for letter adaptation: an item with its knowledge value, index and
 * initially-known flag, and a queue of distractor letters, each with a probability. They have no
 * behavior beyond ToString.
 */
using System.Collections.Generic;

namespace QuateVia.adaptation
{
    public class LetterAdaptationItemDistractor
    {
        public string letter;
        public float probability;        
    }

    public class LetterAdaptationItem
    {
        public TrialItem item;
        public float knowledge;
        public int index;
        public bool initiallyKnown;
        public List<LetterAdaptationItemDistractor> distractorQueue = new List<LetterAdaptationItemDistractor>(); //first one is chosen next

        public override string ToString()
        {
            return item.RichText;
        }
    }
 
}
