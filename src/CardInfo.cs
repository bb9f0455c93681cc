/*
 * Describes one card and converts it to and from a pipe-separated text form.
 */
using System;
using System.Text;
using UnityEngine;

public struct CardInfo
{
    public static CardInfo defaultCard;

    public int prefabID;

    public string name;

    public CardCategory cardCategory;

    public CardFeature features;

    public CardPermanentType cardPermanentType;

    public string sortingCategory;

    public int price;

    public bool locked;

    public CardInfo(int prefabID, String name, CardCategory cardCategory,
        CardFeature cardFeatures, CardPermanentType cardPermanentType,
        string sortingCategory, int price)
    {
        this.prefabID = prefabID;
        this.name = name;
        this.cardCategory = cardCategory;
        this.features = cardFeatures;
        this.cardPermanentType = cardPermanentType;
        this.sortingCategory = sortingCategory;
        this.price = price;
        this.locked = false;
    }

    /// <summary>
    /// True for every permanent type other than NOT_PERMANENT.
    /// </summary>
    public bool IsPermanent()
    {
        return !(this.cardPermanentType == CardPermanentType.NOT_PERMANENT);
    }

    /// <summary>
    /// Enums are written as integers. prefabID, name and locked are left out because Parse receives
    /// the id and name separately. Example: category 1, features 5, type 0, sorting category
    /// "ColorHair" and price 100 give "1|5|0|ColorHair|100".
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append((int)this.cardCategory);
        builder.Append('|');
        builder.Append((int)this.features);
        builder.Append('|');
        builder.Append((int)this.cardPermanentType);
        builder.Append('|');
        builder.Append(this.sortingCategory);
        builder.Append('|');
        builder.Append(this.price);
        return builder.ToString();
    }

    public static CardInfo Parse(int id, String name, String str)
    {
        CardInfo ci;

        // locked is not part of the text form, so a parsed card always starts unlocked.
        ci = new CardInfo();
        string[] fields = str.Split('|');
        int i = 0;

        ci.prefabID = id;
        ci.name = name;

        // Fields are read in the same order ToString writes them.
        ci.cardCategory = (CardCategory)int.Parse(fields[i++]);
        ci.features = (CardFeature)int.Parse(fields[i++]);
        ci.cardPermanentType = (CardPermanentType)int.Parse(fields[i++]);
        ci.sortingCategory = fields[i++];
        ci.price = int.Parse(fields[i++]);

        return ci;
    }
}
