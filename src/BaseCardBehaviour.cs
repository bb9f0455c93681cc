/*
 * Base for card components that sit next to a Card: it finds and caches that Card on first access,
 * leaves Use and GetCategory to subclasses, and by default is always usable and not permanent.
 */
using UnityEngine;

[RequireComponent(typeof(Card))]
public abstract class BaseCardBehaviour : MonoBehaviour
{
    private Card card;

    public Card Card
    {
        get
        {
            if (card == null)
            {
                card = GetComponent<Card>();
            }
            return card;
        }

        set
        {
            card = value;
        }
    }

    public abstract bool Use();

    public abstract CardCategory GetCategory();
    
    public virtual bool CanUse()
    {
        return true;
    }

    public virtual CardPermanentType GetPermanentType()
    {
        return CardPermanentType.NOT_PERMANENT;
    }

    /// <summary>
    /// Uses the runtime subclass name, so all cards of the same concrete type sort together.
    /// </summary>
    public string GetSortingCategory()
    {
        return GetType().Name;
    }
}
