/*
 * Plays the avatar's CatchCard animation trigger each time the card selector reports a purchase,
 * and stays subscribed only while enabled.
 */
using QuateVia.avatar;
using UnityEngine;

public class ShopScreenAvatar : MonoBehaviour
{
    private Animator animator;

    public ShowCardSelector cardSelector;

    private void Start()
    {
        animator = transform.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
    }

    private void OnEnable()
    {
        cardSelector.CardBoughtListeners += CardBought;
    }

    private void OnDisable()
    {
        cardSelector.CardBoughtListeners -= CardBought;
    }

    private void CardBought(ShopCard card)
    {
        animator.ResetTrigger("CatchCard");
        animator.SetTrigger("CatchCard");
    }
}
