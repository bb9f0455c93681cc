/*
 * Shows a coin marker on a score bar at a bonus threshold, and awards or withdraws it at most
 * once. BonusLimit sets the threshold and, through GetCoinScore, the "+N" label. PositionCoin
 * places the marker proportionally along the bar. UpdateCorrect and UpdateWrong act only when the
 * value passed in equals the threshold while the bonus is still available, and either one uses up
 * the bonus and destroys the marker.
 */
using UnityEngine;
using Prime31.GoKitLite;
using UnityEngine.UI;

using QuateVia.sound;

public class CoinBonus : MonoBehaviour
{
    [SerializeField]
    RectTransform coinMarker;
    [SerializeField]
    AudioClip bonusSound;
    [SerializeField]
    AudioClip bonusLostSound;
    Text bonusText;

    int coinBonusValue = 20;
    int _bonusLimit = 2;
    private bool bonusAvailable = true;

    /// <summary>
    /// Awake must run before CoinBonusValue or ShowBonusValue is used, because both depend on the
    /// label found here under the marker's Text child.
    /// </summary>
    private void Awake()
    {
        if(coinMarker == null)
        {
           coinMarker = (RectTransform)transform.Find("CoinMarker");
        }
        coinMarker.gameObject.SetActive(true);
        bonusText = coinMarker.Find("Text").GetComponent<Text>();
    }

    public int CoinBonusValue
    {
        get {
            return coinBonusValue;
        }
        set {
            coinBonusValue = value;
            bonusText.text = "+"+ coinBonusValue.ToString();
        }
    }

    public void PositionCoin(int maxValue)
    {
        // Once the bonus is used up the marker is destroyed, and this check stops later calls from
        // touching it.
        if (bonusAvailable)
        {
            int position = Mathf.Clamp(_bonusLimit, 0, maxValue);
            RectTransform rect = (RectTransform)transform;
            float rectWidth = rect.rect.width;
            Vector2 pos = coinMarker.anchoredPosition;
            // The marker sits at the threshold's share of the bar width: a limit of 2, a max of 10
            // and a width of 400 give x = 2/10*400 = 80.
            pos.x = (float)position / (float)maxValue * rectWidth;
            coinMarker.anchoredPosition = pos;        
        }
    }

    public bool ShowBonusValue
    {
        get
        {
            return bonusText.gameObject.activeSelf;
        }
        set
        {
            bonusText.gameObject.SetActive(value);
        }
    }

    public int BonusLimit
    {
        get
        {
            return _bonusLimit;
        }
        set
        {
            _bonusLimit = value;
            // The label shows the coins gained by the step that reaches the limit. With a limit of
            // 2, GetCoinScore(2,2) is 30 and GetCoinScore(1,2) is 10, so the label reads +20.
            CoinBonusValue = GetCoinScore(value, value) - GetCoinScore(value - 1, value);
        }
    }

    public void UpdateCorrect(int CurrentValue)
    {
        if (CurrentValue == BonusLimit && bonusAvailable)
        {
            bonusAvailable = false;

            if (bonusSound != null)
            {
                SoundEngine.Instance.Play(bonusSound, 1, 1);
            }

            float coinDuration = 1.0f;
            // The coin rises three marker heights and grows to 1.5 times its size over one second,
            // and is destroyed when the tweens end.
            GoKitLite.instance.localPositionTo(coinMarker, coinDuration, coinMarker.localPosition + Vector3.up * coinMarker.rect.height * 3, false)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            GoKitLite.instance.scaleTo(coinMarker, coinDuration, coinMarker.localScale * 1.5f, false)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            GameObject.Destroy(coinMarker.gameObject, coinDuration);        
        }
    }

    public void UpdateWrong(int CurrentValue)
    {
        if (CurrentValue == BonusLimit && bonusAvailable)
        {
            bonusAvailable = false;
            if (bonusLostSound != null)
            {
                SoundEngine.Instance.Play(bonusLostSound, 1, 1);
            }
            GameObject.Destroy(coinMarker.gameObject);
        }
    }

    public static int GetCoinScore(int correct, int bonusLimit)
    {
        int baseBonus = 20;
        if (bonusLimit <= 0)
        {
            return 0;
        }
        // Each correct answer earns 20/limit coins, reaching the limit adds 20 minus one step, and
        // the result is capped at 50 and truncated to int. For example, a limit of 2 with 5
        // correct gives 50 + 10 = 60, capped to 50. A limit of 0 or less has already returned 0
        // above, which avoids dividing by zero.
        float bonusStep = (float)baseBonus / (float)bonusLimit;

        float coins = correct * bonusStep;

        if (correct >= bonusLimit)
        {
            coins += baseBonus - bonusStep; 
        }

        coins = Mathf.Min(coins, baseBonus * 2.5f);

        return (int)coins;
    }
}
