/*
 * Shows the selected inventory item as a large card with picture, title, description and use
 * button, and plays the animation for using it. Assigning SelectedItem fills the visuals and
 * switches them on through ShowCardContent, while null or a wearable switches them off.
 * PlayCardEffect chains RotateCard coroutines, each waiting on one GoKitLite tween: it turns the
 * card edge-on, hides it, calls the card's Use, clears the selection and turns it back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.avatar.items;
using Prime31.GoKitLite;
using QuateVia;

public class InventoryCard : MonoBehaviour
{
    [SerializeField]
    Image cardBackground;
    [SerializeField]
    Image cardPicture;
    [SerializeField]
    GameObject _useButton;
    public TextMeshProUGUI header;
    public TextMeshProUGUI description;

    public ParticleSystem particleEffect;

    private InventoryItem _selectedItem;
    public GameObject UseButton
    {
        get
        {
            return _useButton;
        }
    }

    public InventoryItem SelectedItem
    {
        get
        {
            return _selectedItem;
        }
        set
        {
            // Only non-wearable items fill the picture, texts and icon color and detail; the field
            // is stored in every case, so a wearable stays selected while hidden.
            if (value != null && value.Card.Category != CardCategory.WEARABLE)
            {
                bool hasItem = value != null;
                if (hasItem)
                {
                    cardPicture.sprite = value.Card.picture;
                    description.text = value.Card.TranslatedDescription;
                    header.text = value.Card.TranslatedTitle;
                    CardIconColor.ApplyColor(cardPicture, value.Card.gameObject);
                    CardIconDetail.ApplyDetailSprite(cardPicture, value.Card.gameObject);
                }
                ShowCardContent = hasItem;
            }
            else//Wearable card, no need to show detail
            {
                ShowCardContent = false;
            }
            _selectedItem = value;
        }
    }

    bool m_showCardContent = true;
    public bool ShowCardContent
    {
        get
        {
            return m_showCardContent;
        }
        set
        {
            m_showCardContent = value;
            cardBackground.enabled = value;
            cardPicture.enabled = value;
            _useButton.SetActive(value);
            // The description also stays off when research settings ask to hide item descriptions.
            description.enabled = (!QuateVia.game.GameSettings.researchSettings.hideItemDescription) && value;
            header.enabled = value;
        }
    }

    public bool EnableSelecting
    {
        get
        {
            return _useButton.activeSelf;
        }
        set
        {
            _useButton.SetActive(value);
        }
    }

    private IEnumerator PlayParticleEffect(float delay)
    {
        yield return new WaitForSeconds(delay);
        particleEffect.Play();
    }

    /// <summary>
    /// Animate using this card.
    /// </summary>
    public IEnumerator PlayCardEffect()
    {
        if (particleEffect != null)
        {
            StartCoroutine(PlayParticleEffect(0.2f));
        }

        // At 90 degrees the card is edge-on, so hiding its content at this point is not seen.
        yield return StartCoroutine(RotateCard(90, 0.40f, GoKitLiteEasing.Cubic.EaseIn));
        if (SelectedItem != null)
        {
            ShowCardContent = false;
        }
        // Snapping to -90 keeps the card edge-on, and the linear turn back to 90 sweeps it through
        // 0 with no content shown.
        transform.localEulerAngles = new Vector3(0, -90, 0);
        yield return StartCoroutine(RotateCard(90, 0.40f, GoKitLiteEasing.Linear.EaseNone));

        transform.localEulerAngles = new Vector3(0, -90, 0);

        // The item is still selected at this point, because the first use of SelectedItem in this
        // coroutine comes before it is set to null.
        SelectedItem.Card.Use();
        SelectedItem = null;

        yield return StartCoroutine(RotateCard(0, 0.4f, GoKitLiteEasing.Cubic.EaseOut));
    }

    IEnumerator RotateCard(float targetAngle, float duration, System.Func<float, float, float> easeFunction)
    {

        // The tween id is polled once per frame until GoKitLite reports it inactive, so a caller
        // yielding on this coroutine resumes only when the rotation ends.
        int tweenId = GoKitLite.instance.localRotationTo(transform, duration, new Vector3(0, targetAngle, 0), false).setEaseFunction(easeFunction).getId();
        while (GoKitLite.instance.isTweenActive(tweenId))
        {
            yield return null;
        }


    }

    void Awake()
    {
        SelectedItem = null;
    }
}
