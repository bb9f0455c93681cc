using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Knowledge of the current player per item (letter, syllable, word or content key): how well the item is known,
    /// how many times it has been shown and with how many distractors it is asked. Kept in the player's analysis data.
    /// </summary>
    public static class PlayerKnowledge
    {
        /// <summary>
        /// Reads the current player's data; the overload below reads any given player.
        /// </summary>
        public static float GetItemKnowledge(string item)
        {
            return GetItemKnowledge(PlayerHandler.CurrentPlayer, item);
        }

        public static float GetItemKnowledge(Player player, string item)
        {
            return player.analysisData.GetItemKnowledge(item).knowledge;
        }

        /// <summary>
        /// Adds the change to the knowledge of the item; knowledge does not go below 0.
        /// </summary>
        public static void ChangeKnowledge(string item, float knowledgeChange)
        {
            // Every change here reads the record, changes one field and writes it back with Set,
            // in that order.
            ProtoItemKnowledge knowledge = Get(item);
            // Clamped at 0: knowledge 0.5 with a change of -2 becomes 0, not -1.5.
            knowledge.knowledge = Mathf.Max(0f, knowledge.knowledge + knowledgeChange);
            Set(item, knowledge);
        }

        public static void IncreaseItemKnowledge(string item, int amount)
        {
            // The whole-number amount goes through ChangeKnowledge, so the same floor of 0
            // applies.
            ChangeKnowledge(item, amount);
        }

        public static void ResetItemKnowledge(string item)
        {
            ProtoItemKnowledge knowledge = Get(item);
            knowledge.knowledge = 0f;
            Set(item, knowledge);
        }

        public static int GetDistractorsCount(string item)
        {
            return Get(item).distractorsCount;
        }

        public static void SetDistractorsCount(string item, int count)
        {
            ProtoItemKnowledge knowledge = Get(item);
            knowledge.distractorsCount = count;
            Set(item, knowledge);
        }

        public static void IncreaseDistractorsCount(string item, int delta)
        {
            ProtoItemKnowledge knowledge = Get(item);
            knowledge.distractorsCount += delta;
            Set(item, knowledge);
        }

        public static int GetShownCount(string item)
        {
            return Get(item).shownCount;
        }

        public static void IncreaseShownCount(string item, int amount = 1)
        {
            ProtoItemKnowledge knowledge = Get(item);
            knowledge.shownCount += amount;
            Set(item, knowledge);
        }

        public static void ResetShownCount(string item)
        {
            ProtoItemKnowledge knowledge = Get(item);
            knowledge.shownCount = 0;
            Set(item, knowledge);
        }

        /// <summary>
        /// Get and Set act only on PlayerHandler.CurrentPlayer, unlike the GetItemKnowledge
        /// overload that takes a player.
        /// </summary>
        private static ProtoItemKnowledge Get(string item)
        {
            return PlayerHandler.CurrentPlayer.analysisData.GetItemKnowledge(item);
        }

        private static void Set(string item, ProtoItemKnowledge knowledge)
        {
            PlayerHandler.CurrentPlayer.analysisData.SetItemKnowledge(item, knowledge);
        }
    }
}
