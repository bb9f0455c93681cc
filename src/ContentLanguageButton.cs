/*
 * Holds an icon and two text labels, name and description, for other code to fill; it has no logic
 * of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContentLanguageButton : MonoBehaviour
{
    public Image icon;
    public TMP_Text nameText;
    public TMP_Text descriptionText;
}
