using System;
using System.Collections.Generic;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.game
{
    /**
     * Mapping between card prefab IDs, their archived data and the card prefabs.
     */
    public class CardsMap
    {
        // Card file that maps card IDs to card data
        // ("id|name|category|features|permanentType|sortingCategory|price" lines)
        public const string CARDS_MAP_RES_FILE = "CardsMap";

        // Map between card prefab ids and their archived data
        Dictionary<int, CardInfo> cardMap;

        // Card prefabs loaded so far
        Dictionary<int, Card> cardPrefabs = new Dictionary<int, Card>();

        static CardsMap _instance = null;

        /// <summary>
        /// The first access also loads the map from its resource, and only once.
        /// </summary>
        public static CardsMap Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CardsMap();
                    _instance.Load();
                }
                return _instance;
            }
        }

        /**
         * Get infos of the cards (and the non-default color cards) that the
         * game's card settings make available.
         */
        public void GetFilteredCardInfoList(ref List<CardInfo> cards)
        {
            // A given list is not cleared, so results are appended to what it already holds.
            if (cards == null)
            {
                cards = new List<CardInfo>();
            }

            CardSettings settings = GameSettings.cardSettings;
            var all = new List<CardInfo>(cardMap.Values);
            // Color cards come from ColorsMap, not from the CardsMap resource.
            all.AddRange(ColorsMap.Instance.GetNonDefaultColorCardInfos());

            foreach (CardInfo cardInfo in all)
            {
                // A card must share at least one category bit and one feature bit with the
                // settings. It is skipped if either share is empty.
                if ((cardInfo.cardCategory & settings.availableCardCategories) == 0
                    || (cardInfo.features & settings.availableCardFeatures) == 0)
                {
                    continue;
                }

                if (settings.BlacklistedCardIDs != null && settings.BlacklistedCardIDs.Contains(cardInfo.prefabID))
                {
                    continue;
                }

                cards.Add(cardInfo);
            }
        }

        /**
         * Get the card prefab of the card info
         */
        public Card GetCard(CardInfo cardInfo)
        {
            Card card;
            // A cached entry is reused only while it is not null, so a destroyed prefab is loaded
            // again.
            if (cardPrefabs.TryGetValue(cardInfo.prefabID, out card) && card != null)
            {
                return card;
            }

            // Only IDs read from the CardsMap resource are accepted. The name loaded is that of
            // the mapped info, not of the one passed in.
            if (!cardMap.ContainsKey(cardInfo.prefabID))
            {
                throw new ArgumentException("Card ID " + cardInfo.prefabID + " is not mapped");
            }

            CardInfo info = cardMap[cardInfo.prefabID];
            card = Resources.Load<Card>(info.name);
            // These values are set on the loaded prefab asset itself, so its later instances carry
            // them too.
            card.prefabID = info.prefabID;
            card.price = info.price;
            card.features = info.features;

            cardPrefabs[info.prefabID] = card;
            return card;
        }

        // Load the map of cards from the resource file
        void Load()
        {
            cardMap = new Dictionary<int, CardInfo>();

            TextAsset textFile = (TextAsset)Resources.Load(CARDS_MAP_RES_FILE);
            // A missing resource leaves the map empty.
            if (textFile != null)
            {
                // Blank lines are skipped. A line that cannot be parsed throws and stops the load.
                List<String> lines = FileOperations.ReadTextLinesList(textFile.bytes, true);
                for (int i = 0; i < lines.Count; i++)
                {
                    // Splits into at most 3 parts: id, name and the rest. For example,
                    // "7|Name|a|b|c|d|e" gives "7", "Name" and "a|b|c|d|e", and the third part is
                    // passed to CardInfo.Parse.
                    var tokens = lines[i].Split(new char[] { '|' }, 3);
                    var ci = CardInfo.Parse(Int32.Parse(tokens[0]), tokens[1], tokens[2]);
                    // A later line with the same ID replaces the earlier one.
                    cardMap[ci.prefabID] = ci;
                }
            }
            Resources.UnloadAsset(textFile);
        }
    }
}
