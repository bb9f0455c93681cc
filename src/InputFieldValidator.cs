using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Validates the UI input field in place according to provided text validator function.
/// 
/// Active images in slots valid image and invalid image are instantiated according to
/// validity of the value.
///
/// Update changes the border color of the input field to match the validity.
/// </summary>
public class InputFieldValidator : MonoBehaviour
{
    /// <summary>
    /// Delegate for a function that validates a string.
    /// </summary>
    /// <param name="text">The text to validate.</param>
    /// <returns>True if the text is valid, false otherwise.</returns>
    public delegate bool TextValidator(string text);

    public InputField inputField;
    public Image validImage;
    public Image invalidImage;
    public TextValidator textValidator;
    public bool invalidIfEmpty;

    /// <summary>
    /// Starts false and changes only through SetValid.
    /// </summary>
    public bool isValid { get; private set; }

    private Color normalColor = Color.white;
    private Color invalidColor = new Color32(0xFF, 0xDC, 0xDC, 0xFF);

    void Start()
    {
        Validate();
    }

    /// <summary>
    /// Revalidates on every enable, so text changed while disabled is rechecked.
    /// </summary>
    void OnEnable()
    {
        Validate();
    }

    public void Validate()
    {
        // With no validator assigned, isValid and the visuals keep their previous state.
        if (textValidator != null)
        {
            SetValid(textValidator(inputField.text));
        }
    }

    public void SetValid(bool valid)
    {
        isValid = valid;
        if (valid)
        {
            if (invalidImage != null)
            {
                invalidImage.gameObject.SetActive(false); 
            }
            if (validImage != null)
            {
                validImage.gameObject.SetActive(true); 
            }
            inputField.image.color = normalColor;
        }
        else
        {
            // A failing empty field is marked invalid only when invalidIfEmpty is set; otherwise
            // both images hide and the border stays normal.
            bool invalidColoring = invalidIfEmpty || !string.IsNullOrEmpty(inputField.text);
            if (invalidImage != null)
            {
                invalidImage.gameObject.SetActive(invalidColoring);
            }
            if (validImage != null)
            {
                validImage.gameObject.SetActive(false);
            }
            inputField.image.color = invalidColoring ? invalidColor : normalColor;
        }
    }
}
