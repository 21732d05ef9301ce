/*
 * Sets up and animates one challenge row of the rating screen. SetStats fills in the text and
 * colors, resets the animation and hides the row; the rating screen activates it later. Once
 * active, Update plays a win or lose sound on its first frame. It then animates for about ten
 * unscaled ticks: a successful row pops in by scale, a failed row fades in faint and shakes
 * sideways.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RatingScreenItemScript : MonoBehaviour
{
    TextMeshProUGUI statsText;
    bool succeeded;
    float timer = 0;
    RectTransform theRectTransform;
    Vector2 startPos;

    CanvasGroup canvasGroup;
    Image theImage;
    Color startColor;

    Image frameImage;
    Color frameStartColor;

    bool playedSound = false;

    public void SetStats(string text, bool success)
    {
        // Setup runs on first use because statsText is only assigned there, so SetStats works even
        // before the row has ever been active.
        if (!statsText)
        {
            Setup();
        }

        // The x of 5 becomes startPos, the rest point that the failure shake offsets from.
        theRectTransform.anchoredPosition = new Vector2(5, theRectTransform.anchoredPosition.y);
        startPos = theRectTransform.anchoredPosition;

        playedSound = false;

        succeeded = success;

        timer = 0;
        canvasGroup.alpha = 0;

        if (succeeded)
        {
            theImage.color = startColor;
            frameImage.color = frameStartColor;
        }
        else
        {
            // A failed row paints both the inner image and the frame the same dark red; a later
            // successful call restores the colors captured in Setup.
            theImage.color = frameImage.color = new Color(0.6f, 0.1f, 0.1f, 0.8f);
        }

        statsText.text = text;

        gameObject.SetActive(false);
    }

    void Setup()
    {
        statsText = transform.Find("Stats").GetComponent<TextMeshProUGUI>();
        theRectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        theImage = transform.Find("Image").GetComponent<Image>();
        startColor = theImage.color;
        frameImage = GetComponent<Image>();
        frameStartColor = frameImage.color;
    }

    private void Update()
    {
        if (!playedSound)
        {
            if (succeeded)
            {
                SFX.Play(RatingScreenScript.instance.badgeWinSound, transform.position, 0.9f, 1.1f, 0.9f, 1, priority: 128);
            }
            else
            {
                SFX.Play(RatingScreenScript.instance.badgeLoseSound, transform.position, 0.9f, 1.1f, 0.9f, 1, priority: 128);
            }
            playedSound = true;
        }

        if (timer < 1)
        {
            // Each 60 fps tick of unscaled time adds 0.1, so at 60 fps the timer reaches 1 after
            // 10 frames. Unscaled time keeps it running while the rating screen holds the game
            // paused.
            timer = Mathf.Clamp01(timer + 0.1f * RootScript.unscaledTimescale);

            // Example: at timer 0.2 alpha is 0.6. A success reaches full opacity from about timer
            // 0.34; a failure never goes above 0.15.
            canvasGroup.alpha = Mathf.Clamp(timer * 3, 0, succeeded ? 1 : 0.15f);

            if (succeeded)
            {
                transform.localScale = Vector3.one * (1 + RatingScreenScript.instance.successAnimationCurve.Evaluate(timer));
            }
            else
            {
                // The shake is up to 50 units, scaled by 1 - timer, so it settles back on startPos
                // as timer reaches 1.
                theRectTransform.anchoredPosition = startPos + Vector2.right * Mathf.PerlinNoise(Time.unscaledTime * 3, timer * 5) * 50 * (1 - timer);
            }
        }
    }
}
