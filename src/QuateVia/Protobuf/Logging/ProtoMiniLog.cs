/*
 * Protobuf record of one played level for the mini log: its start, level name, level time and the
 * list of trials. Two helpers walk that list to total the trial times and count correct answers.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuateVia.Protobuf.Logging
{
    [ProtoContract]
    public class ProtoMiniLog
    {
        [ProtoMember(1, IsRequired = true)]
        public long startDate;

        [ProtoMember(2, IsRequired = false)]
        public string levelName;

        [ProtoMember(3, IsRequired = true)]
        public float levelTime;

        [ProtoMember(4, IsRequired = false)]
        [DefaultValue(null)]
        public List<ProtoMiniLogTrial> trials = new List<ProtoMiniLogTrial>();

        /// <summary>
        /// Sums trialTime over every trial in order; an empty list gives 0.
        /// </summary>
        public float GetTotalTrialTime()
        {
            float total = 0;
            for (int i = 0; i < trials.Count; i++)
            {
                total += trials[i].trialTime;
            }
            return total;
        }

        /// <summary>
        /// Counts the trials whose answerWasCorrect is set, so an empty list or all-wrong answers
        /// give 0.
        /// </summary>
        public int GetCorrectTrialCount()
        {
            int count = 0;
            for (int i = 0; i < trials.Count; i++)
            {
                if (trials[i].answerWasCorrect)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
