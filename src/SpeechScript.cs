/*
 * Shows one speech box at a time. Speak loads a line and opens the box. Update then animates the
 * box open or closed, reveals the line character by character, counts the speech timer down and
 * handles the Interact button. Other scripts reach it through the static instance, and Speak needs
 * Start to have found the box's child objects first.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class SpeechScript : MonoBehaviour
{
    //Main
    public static SpeechScript instance;

    //Visibility
    [HideInInspector] internal bool activated;
    float activatedTransition;

    //References for animation
    RectTransform background;
    TextMeshProUGUI text;
    RectTransform nextButton;

    //Read&write speech
    string speakText;
    /// <summary>
    /// Index of the next character to reveal.
    /// </summary>
    int curChar;
    int totalChars;
    float charTimer;
    [HideInInspector] internal float speechTimer;
    /// <summary>
    /// Speak sets both to 20 plus 5 per character, so a 10-character line starts at 70 ticks of
    /// unscaled time.
    /// </summary>
    [HideInInspector] internal float initialSpeechTimer;

    //Active one
    [HideInInspector] internal SpeechTriggerScript activeSpeechTrigger;

    //Skip button
    bool skipButtonDown;
    /// <summary>
    /// Holds last frame's button state, so only the frame the button goes down counts as a press.
    /// </summary>
    bool prevSkipButtonDown;


    #region Functions
    public void Speak(string txt, SpeechTriggerScript speechTrigger = null)
    {
        //Set text
        speakText = txt;
        text.text = "";
        curChar = 0;
        totalChars = txt.Length;

        charTimer = 0f;

        //Speech time
        speechTimer = initialSpeechTimer = 20 + txt.Length * 5;

        //Set active
        activeSpeechTrigger = speechTrigger;

        //Audio
        SFX.instance.theAudioMixer.FindSnapshot("CinematicCloseUp").TransitionTo(0.5f);
        // Closing only clears activated; Update deactivates the background once the fade reaches
        // zero.
        background.gameObject.SetActive(true);
        activated = true;
    }

    public void CloseSpeech()
    {
        activated = false;
    }

    void enterEditMode()
    {
        CloseSpeech();
    }

    void enterPlayMode()
    {
        CloseSpeech();
    }
    #endregion


    private void Awake()
    {
        instance = this;
    }
    void Start()
    {
        background = transform.Find("Background").GetComponent<RectTransform>();
        text = background.Find("Mask/Text").GetComponent<TextMeshProUGUI>();
        nextButton = background.Find("Button").GetComponent<RectTransform>();

        activatedTransition = 0f;
        background.gameObject.SetActive(false);
        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    void Update()
    {
        //Open/close transition
        if ((activated && activatedTransition < 1f) || (!activated && activatedTransition > 0f))
        {
            // Steps 0.05 per unit of unscaled time, so a full open or close takes 20 frames at
            // timescale 1.
            activatedTransition = Mathf.Clamp01(activatedTransition + ((activated ? 1f : -1f) * 0.05f) * RootScript.unscaledTimescale);

            // The box reaches its full 800 width at 0.5, while its height grows from 0.25 to 0.75,
            // so it widens before it gets taller.
            background.sizeDelta = new Vector2(Mathf.Clamp01(activatedTransition * 2f) * 800f,
                                               Mathf.Clamp01((activatedTransition * 2f) - 0.5f) * 75f);
            text.color = Color.white * activatedTransition;
            nextButton.localScale = Vector3.one * activatedTransition;

            //Fully closed:
            if (activatedTransition <= 0f)
            {
                background.gameObject.SetActive(false);
            }
        }

        //Read input
        prevSkipButtonDown = skipButtonDown;
        skipButtonDown = PlayerScript.instance.playerInput.actions["Interact"].ReadValue<float>() > 0.5f;

        //Activated?
        if (activated)
        {
            //Switch action map
            if (!PauseMenuScript.instance.gameObject.activeSelf && PlayerScript.instance.playerInput.currentActionMap.name != "Player")
            {
                PlayerScript.instance.playerInput.SwitchCurrentActionMap("Player");
            }

            //Slowly writes out the speech
            if (curChar < totalChars)
            {
                charTimer -= RootScript.unscaledTimescale;

                if (charTimer <= 0f)
                {
                    if (speakText[curChar] == ' ')
                    {
                        // The delay follows the character just revealed: a space waits 3 ticks, a
                        // comma 4, a period 6 and any other character 1.
                        charTimer = 3f;
                    }
                    else if (speakText[curChar] == '.')
                    {
                        charTimer = 6f;
                    }
                    else if (speakText[curChar] == ',')
                    {
                        charTimer = 4f;
                    }
                    else
                    {
                        charTimer = 1f;
                    }

                    curChar++;

                    // The rich-text tag draws every unrevealed character in black, so the line
                    // keeps its final layout while it is being written.
                    text.text = speakText.Insert(curChar, "<color=black>");
                }
            }

            //Speech progress (complete speech)
            if (speechTimer > 0f)
            {
                speechTimer -= RootScript.unscaledTimescale;
            }

            //Player skip
            if (skipButtonDown && !prevSkipButtonDown)
            {
                // A first press shows the rest of the text at once. A press after that ends the
                // speech, stops the cinematic zoom and restores the gameplay audio snapshot.
                if (curChar < totalChars)
                {
                    text.text = speakText;
                    curChar = totalChars;
                }
                else
                {
                    speechTimer = 0f;

                    CinematicCoordinatorScript.instance.zoomIn = false;
                    SFX.instance.ReturnToCorrectGameplaySnapshot();
                    CloseSpeech();
                }
            }
        }
    }
}
