/*
 * Tints UI graphics with their button's selected color while that button holds event-system focus,
 * and restores their starting colors otherwise. Start finds the button, using the parent's Button
 * when none is assigned. It then records the first colors of whichever legacy Text,
 * TextMeshProUGUI, Image or RawImage sit on the same object. Update rewrites those colors every
 * frame. Text and image kinds keep separate stored colors, so one object can carry one of each.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class CopyColorFromParentScript : MonoBehaviour
{
    public Button parentButton;
    Text textOldUI;
    TextMeshProUGUI text;
    Image image;
    RawImage rawImage;

    /// <summary>
    /// When both text kinds are present, the TextMeshProUGUI color is stored because Start reads it
    /// second; in the same way RawImage wins over Image.
    /// </summary>
    Color orgTextColor;
    Color orgImageColor;

    public bool ignoreAlpha;

    // Start is called before the first frame update
    void Start()
    {
        // The fallback needs the Button to be on the direct parent; with no Button found there,
        // Update does nothing.
        if (parentButton == null) 
        {
            parentButton = transform.parent.GetComponent<Button>();
        }

        textOldUI = GetComponent<Text>();
        text = GetComponent<TextMeshProUGUI>();
        image = GetComponent<Image>();
        rawImage = GetComponent<RawImage>();

        if (textOldUI)
        {
            orgTextColor = textOldUI.color;
        }

        if(text)
        {
            orgTextColor = text.color;
        }

        if (image)
        {
            orgImageColor = image.color;
        }

        if (rawImage)
        {
            orgImageColor = rawImage.color;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(parentButton != null)
        {
            // Selection means the event system's selected object, not hover, so only focus on the
            // button itself turns the tint on.
            if(EventSystem.current.currentSelectedGameObject == parentButton.gameObject)
            {
                if (textOldUI)
                {
                    // Only RGB comes from the button; each graphic keeps its current alpha, so
                    // alpha set elsewhere survives selection.
                    textOldUI.color = new Color(parentButton.colors.selectedColor.r, parentButton.colors.selectedColor.g, parentButton.colors.selectedColor.b, textOldUI.color.a);
                }

                if (text)
                {
                    text.color = new Color(parentButton.colors.selectedColor.r, parentButton.colors.selectedColor.g, parentButton.colors.selectedColor.b, text.color.a);
                }

                if (image)
                {
                    image.color = new Color(parentButton.colors.selectedColor.r, parentButton.colors.selectedColor.g, parentButton.colors.selectedColor.b, image.color.a);
                }

                if (rawImage)
                {
                    rawImage.color = new Color(parentButton.colors.selectedColor.r, parentButton.colors.selectedColor.g, parentButton.colors.selectedColor.b, rawImage.color.a);
                }
            }
            else
            {
                // With ignoreAlpha set, the restore also keeps the current alpha; without it, the
                // full stored color including alpha is put back, which undoes any alpha change
                // made while the button is unselected.
                if (ignoreAlpha)
                {
                    if (textOldUI)
                    {
                        textOldUI.color = new Color(orgTextColor.r, orgTextColor.g, orgTextColor.b, textOldUI.color.a);
                    }

                    if (text)
                    {
                        text.color = new Color(orgTextColor.r, orgTextColor.g, orgTextColor.b, text.color.a);
                    }

                    if (image)
                    {
                        image.color = new Color(orgImageColor.r, orgImageColor.g, orgImageColor.b, image.color.a);
                    }

                    if (rawImage)
                    {
                        rawImage.color = new Color(orgImageColor.r, orgImageColor.g, orgImageColor.b, rawImage.color.a);
                    }
                }
                else
                {
                    if (textOldUI)
                    {
                        textOldUI.color = orgTextColor;
                    }

                    if (text)
                    {
                        text.color = orgTextColor;
                    }

                    if (image)
                    {
                        image.color = orgImageColor;
                    }

                    if (rawImage)
                    {
                        rawImage.color = orgImageColor;
                    }
                }

            }
        }
    }
}
