/*
 * Types out the TextMeshPro's text one character at a time and plays the intro's typing sound at a
 * random pitch and volume on each step. It can also show a blinking "|" cursor. Start captures the
 * authored text as the source and clears the visible text; each level builder mode switch clears
 * it again. writeText starts the typing and showWriteIndicator turns the cursor on or off. Both
 * timers count down by RootScript.unscaledTimescale, so the effect is unaffected by game slowdown.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;


public class IntroTextTyperScript : MonoBehaviour
{
    public float writeSpeed = 3;

    public bool writeText;

    public bool showWriteIndicator;
    bool showWriteIndicatorDoOnce;

    TextMeshPro txt;

    float textTimer;
    string textToWrite;
    int curChar;

    float writeIndicatorTimer;

    void enterEditMode()
    {
        txt.text = "";
    }

    void enterPlayMode()
    {
        txt.text = "";
    }

    void Start()
    {
        txt = GetComponent<TextMeshPro>();
        textToWrite = txt.text;
        txt.text = "";

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    void Update()
    {
        // curChar runs from 0 to the text length inclusive. The first step shows an empty string
        // and the last shows the whole text. For example, "Hi" takes three steps: the first is
        // immediate because textTimer starts at 0, and the next two each come writeSpeed later.
        if (writeText && curChar <= textToWrite.Length)
        {
            textTimer -= RootScript.unscaledTimescale;
            if (textTimer <= 0)
            {
                txt.text = textToWrite.Substring(0, curChar);

                IntroScript.instance.typingSound.pitch = Random.Range(0.85f, 1.1f);
                IntroScript.instance.typingSound.volume = Random.Range(0.6f, 1);
                IntroScript.instance.typingSound.Play();

                if (showWriteIndicator)
                {
                    txt.text += "|";
                }

                curChar++;
                textTimer = writeSpeed;
                // Each typed step restarts the blink timer, so the cursor stays solid while
                // characters are appearing.
                writeIndicatorTimer = 30;
            }
        }

        if (showWriteIndicator)
        {
            if (!showWriteIndicatorDoOnce)
            {
                // A zero timer forces the cursor to toggle on the very first frame it is enabled.
                writeIndicatorTimer = 0.0f;
                showWriteIndicatorDoOnce = true;
            }
            writeIndicatorTimer -= RootScript.unscaledTimescale;
            if (writeIndicatorTimer <= 0)
            {
                // Blinks by toggling a trailing "|": it is removed if present and appended if not,
                // every 30 units.
                if(txt.text.Length > 0 && txt.text[txt.text.Length - 1] == "|"[0])
                {
                    txt.text = txt.text.Substring(0, txt.text.Length - 1);
                }
                else
                {
                    txt.text += "|";
                }

                writeIndicatorTimer = 30;
            }
        }
        else
        {
            // When the cursor is switched off, any trailing "|" is stripped once. Clearing the
            // flag re-arms the immediate toggle for the next time the cursor is turned on.
            if (showWriteIndicatorDoOnce)
            {
                if (txt.text.Length > 0 && txt.text[txt.text.Length - 1] == "|"[0])
                {
                    txt.text = txt.text.Substring(0, txt.text.Length - 1);
                }
                showWriteIndicatorDoOnce = false;
            }
            
        }
    }
}
