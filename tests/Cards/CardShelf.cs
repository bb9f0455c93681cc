using System.Collections.Generic;
using System.Linq;
using QuateVia.game;
using QuateVia.player;

namespace QuateVia.Tests
{
    // The cards of the shipped catalogue, put into a player's inventory as the shop puts them; a player read back from disk.
    static class CardShelf
    {
        /// <summary>
        /// Throws unless exactly one card in the filtered catalogue has this name.
        /// </summary>
        public static CardInfo Info(string name)
        {
            var cards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
            return cards.Single(c => c.name == name);
        }

        public static PlayerInventory Inventory(Player player)
        {
            return player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
        }

        public static void Give(Player player, params Card[] cards)
        {
            PlayerInventory inventory = Inventory(player);
            foreach (Card card in cards)
                inventory.AddCard(card);
            // Set back after adding, so progress holds the cards even when the inventory was the
            // fresh default.
            player.progress.SetSetting(ProgressID.playerInventory, inventory);
        }

        // The player's data as saved on disk, loaded as the player selector loads it.
        public static Player ReadBack(Player player)
        {
            PlayerDataSaver.Instance.SaveToDisk();
            // Loading before the writes finish could read the file as it was before the save.
            GameRun.WaitForFileWrites();
            Player loaded = new Player(player.playerID);
            loaded.LoadLocalData();
            return loaded;
        }
    }
}
