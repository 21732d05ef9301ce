/*
 * Keeps one highlight image over whatever UI object the EventSystem has selected. Each frame it
 * damps its pivot, position and size toward the target and pulses its pixelsPerUnitMultiplier. The
 * long condition in Update decides on which screens it may show. Elsewhere, or when nothing active
 * is selected, HideHighlighter turns it off and zeroes its alpha, so the next time it shows it
 * fades back in to the colour recorded in Start. A select sound plays whenever the selected object
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHighlighterScript : MonoBehaviour
{
    public bool usedInLevelEditor;

    private Image theImage;
    private Color theImageStartColor;
    private float colorTransition;

    private RectTransform rectTransform;

    private GameObject targetGameObject;
    private RectTransform targetRectTransform;

    void Start()
    {
        theImage = GetComponent<Image>();
        theImageStartColor = theImage.color;
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // Shown only while the upload screen and the rebind screen are both closed, and then only
        // if one of these holds: the mode is neither WorldMap nor EditMode (EditMode is allowed
        // when usedInLevelEditor is set); the options menu is open; a menu prompt is active and
        // this is not the editor highlighter; or the mode is UGCRating.
        if (!UploadProgressScript.instance.gameObject.activeSelf && !ControlsHelperScript.instance.rebindScreen.activeSelf && (((usedInLevelEditor || ModeSelectorScript.instance.activeMode != ModeSelectorScript.ActiveMode.EditMode) && ModeSelectorScript.instance.activeMode != ModeSelectorScript.ActiveMode.WorldMap) || GameOptionsHandler.instance.gameObject.activeSelf || (!usedInLevelEditor && MenuPromptsScript.IsPromptActive()) || ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.UGCRating))
        {
            if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                if (theImage.enabled)
                {
                    HideHighlighter();
                }
            }
            else
            {
                if (EventSystem.current.currentSelectedGameObject != targetGameObject)
                {
                    targetGameObject = EventSystem.current.currentSelectedGameObject;
                    targetRectTransform = targetGameObject.GetComponent<RectTransform>();
                    // The sound plays only on a change of target, not every frame the highlight is
                    // shown.
                    SFX.Play(SFX.instance.selectSimpleAudio, transform.position, 0.8f, 1.2f, 1f, 1f, true, 128);
                }


                if (!theImage.enabled)
                {
                    theImage.enabled = true;
                }

                if (theImage.color.a < theImageStartColor.a)
                {
                    // colorTransition grows by 0.05 per unscaled step and also serves as the lerp
                    // fraction, so the fade-in speeds up and lands exactly on the start colour
                    // once it reaches 1, after about 20 frames.
                    colorTransition = Mathf.Clamp01(colorTransition + 0.05f * RootScript.unscaledTimescale);
                    theImage.color = Color.Lerp(theImage.color, theImageStartColor, colorTransition);
                }

                rectTransform.pivot = Dampen.DampUnscaled(targetRectTransform.pivot, rectTransform.pivot, 0.4f);
                rectTransform.position = Dampen.DampUnscaled(targetRectTransform.position, rectTransform.position, 0.4f);
                rectTransform.sizeDelta = Dampen.DampUnscaled(targetRectTransform.rect.size, rectTransform.sizeDelta, 0.4f);
                // The multiplier swings between 0.8 and 1.0 as the sine runs from 1 to -1.
                theImage.pixelsPerUnitMultiplier = 1f - 0.1f * (1f + Mathf.Sin(Time.unscaledTime * 4f));
            }
        }
        else
        {
            if (theImage.enabled)
            {
                HideHighlighter();
            }
        }
    }

    void HideHighlighter()
    {
        theImage.enabled = false;
        // White with zero alpha, so the alpha check in Update starts a fresh fade-in the next time
        // the highlight shows.
        theImage.color = new Color(1f, 1f, 1f, 0f);
        colorTransition = 0f;
    }
}
