/*
 * Shows an integer price as gold and silver parts, with 100 silver to one gold, and hides the gold
 * text and coin when there is no whole gold.
 */
using UnityEngine;
using TMPro;

public class PriceTag : MonoBehaviour
{
    public TextMeshProUGUI gold, silver;
    public GameObject goldCoin;

    private int _price;

    public int Price
    {
        get { return _price; }
        set
        {
            _price = value;

            // For example, 250 gives gold 2 and silver 50, and 75 gives gold 0 and silver 75. A
            // negative price keeps its sign in both parts.
            int silverValue = _price % 100;
            int goldValue = _price / 100;


            // A price below 100 hides both the gold label and its coin icon. Only the silver
            // amount is shown.
            if (goldValue <= 0) {
                gold.gameObject.SetActive(false);
                goldCoin.SetActive(false);
            }
            else {
                gold.gameObject.SetActive(true);
                goldCoin.SetActive(true);
                gold.text = goldValue.ToString();
            }
            silver.text = silverValue.ToString();
        }
    }
}
