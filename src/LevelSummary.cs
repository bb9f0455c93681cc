/*
 * Shows an end-of-level summary. ShowReward starts the star animation, picks a passed or failed
 * localized heading and resets the coin text to zero. Update then counts the coins up to the final
 * amount over at most 1.5 seconds. PlayRandom calls ShowReward with random stars and coins.
 */
using UnityEngine;
using TMPro;

public class LevelSummary : MonoBehaviour {

    [SerializeField]
    private TMP_Text coinsText;
    [SerializeField]
    private TMP_Text passedText;
    [SerializeField]
    private StarsAnim starsAnim;
    [SerializeField]
    private GameObject coinsHolder;
    [SerializeField]
    private GameObject starsHolder;

    private int maxCoins;
    private bool animating;
    private float timer;
    private float coinCountTime;

    public void PlayRandom() {
        if (Random.value >= 0.5f)
        {
            int stars = Random.Range(0, 4);
            // Integer Random.Range excludes its upper bound, so this gives 0 to 3 stars out of 3
            // and 0 to 50 coins.
            ShowReward(stars, 3, Random.Range(0, 51), stars > 0);
        }
        else
        {
            int stars = Random.Range(0, 2);
            ShowReward(stars, 1, Random.Range(0, 51), stars > 0);
        }
    }

    public void ShowReward(int stars, int maxStars, int coins, bool passed)
    {
        starsHolder.SetActive(true);
        StartCoroutine(starsAnim.GiveStars(stars, maxStars));
        if (stars > 0)
        {
            passedText.text = Language.Get("level_passed", null);
        }
        else
        {
            passedText.text = Language.Get("level_failed", null);
        }
        passedText.gameObject.SetActive(true);
        passedText.GetComponent<Animation>().Play();

        coinsText.text = "0";
        maxCoins = coins;
        if (maxCoins > 0)
        {
            animating = true;
            // 0.05 s per coin, capped at 1.5 s: 20 coins take 1.0 s and 50 coins take 1.5 s.
            coinCountTime = Mathf.Min(1.5f, maxCoins * 0.05f);
        }
        coinsHolder.SetActive(true);
        coinsHolder.GetComponentInChildren<Animation>().Play();
    }

    private void Update()
    {
        if (animating)
        {
            timer += Time.deltaTime;
            // Linear share of the total: at 0.5 s of 1.0 s with 20 coins it shows 10, and Min
            // keeps the last frame from going past maxCoins.
            int currentCoins = Mathf.Min((int)(timer / coinCountTime * maxCoins), maxCoins);
            coinsText.SetText("{0}", currentCoins);
            if (timer >= coinCountTime)
            {
                // Clearing timer lets the next ShowReward count from zero.
                timer = 0;
                animating = false;
            }
        }
    }
}
