/*
 * Keeps the player's cards as a list of CardInfo and turns it into bytes and back. Both AddCard
 * overloads refuse a second copy of a permanent card by prefabID. The Card overload first uses a
 * use-on-acquire card and keeps it only if it is permanent, then converts it to CardInfo.
 * Serialize writes a version byte and the count, then for each card its ID, name and ToString
 * text. Deserialize reads these back in the same order and builds each entry through
 * CardInfo.Parse.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuateVia.ValtaNix.serialization;

/**
 * Cards owned by the player. Stored in the player progress
 * (ProgressID.playerInventory).
 */
public class PlayerInventory : IGraphoSerializable
{
    private const int INVENTORY_BINARY_VERSION = 1;

    private List<CardInfo> cards;

    public PlayerInventory()
    {
        cards = new List<CardInfo>();
    }

    /// <summary>
    /// Returns the inventory's own list, so changes a caller makes to it change the inventory.
    /// </summary>
    public List<CardInfo> GetCardList()
    {
        return cards;
    }

    public List<CardInfo> GetCardsOfCategory(CardCategory category)
    {
        // A bit test: a card matches if it shares any flag with category, so a combined category
        // returns cards of each part.
        return cards.FindAll(c => (c.cardCategory & category) != 0);
    }

    /**
     * Adds an acquired card. A card used on acquire is used now and kept
     * only if it is permanent. A permanent card is owned only once.
     * Returns true if the card was added to the inventory.
     */
    public bool AddCard(Card card)
    {
        // Checked before Use so that a permanent card already owned is not used again.
        if (card.IsPermanent && HasCard(card.prefabID))
        {
            return false;
        }

        if (card.Category == CardCategory.USE_ON_ACQUIRE)
        {
            card.Use();
            if (!card.IsPermanent)
            {
                return false;
            }
        }

        BaseCardBehaviour behaviour = card.CardBehaviour;
        return AddCard(new CardInfo(card.prefabID, card.name, card.Category, card.features,
            behaviour.GetPermanentType(), behaviour.GetSortingCategory(), card.price));
    }

    public bool AddCard(CardInfo cardInfo)
    {
        if (cardInfo.IsPermanent() && HasCard(cardInfo.prefabID))
        {
            return false;
        }

        cards.Add(cardInfo);
        return true;
    }

    /**
     * Removes one copy of the card. Returns true if the player had it.
     */
    public bool RemoveCard(Card card)
    {
        // Only the first card with a matching prefabID is removed; other copies stay.
        int index = cards.FindIndex(c => c.prefabID == card.prefabID);
        if (index < 0)
        {
            return false;
        }

        cards.RemoveAt(index);
        return true;
    }

    private bool HasCard(int prefabID)
    {
        return cards.Exists(c => c.prefabID == prefabID);
    }

    public GraphoSerializableID GetSerializableID()
    {
        return GraphoSerializableID.PlayerInventory;
    }

    public byte[] Serialize()
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write((byte)INVENTORY_BINARY_VERSION);
                writer.Write(cards.Count);

                for (int i = 0; i < cards.Count; i++)
                {
                    CardInfo card = cards[i];
                    writer.Write(card.prefabID);
                    writer.Write(card.name);
                    writer.Write(card.ToString());
                }
            }
            return stream.ToArray();
        }
    }

    public void Deserialize(byte[] bytes)
    {
        // The old list is replaced before reading, so an exception partway leaves only the cards
        // read so far.
        cards = new List<CardInfo>();

        using (var stream = new MemoryStream(bytes))
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8))
            {
                reader.ReadByte(); // version
                int count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    int prefabID = reader.ReadInt32();
                    string name = reader.ReadString();
                    cards.Add(CardInfo.Parse(prefabID, name, reader.ReadString()));
                }
            }
        }
    }
}
