/*
 * Runs one settings row in one of three modes chosen by DoSetup, which must run first: a 0–100
 * slider, a choice from a string list, or an on/off toggle. Mouse clicks reach OnClick and held
 * navigation input in Update reaches OnArrowKey; both end in FinishedChangingValue. That method
 * saves the value unless saving is deferred, sounds a click if the value differs from the previous
 * frame, raises FinishedChangingValueEvent and redraws. Another row can listen to that event to
 * fade and lock this one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class GameOption : MonoBehaviour
{
    bool isMultiOption;
    bool isSlider;
    RectTransform sliderInside;
    RectTransform sliderInsideMeasurePoint;
    List<string> options;
    internal bool executeWhenPressingApplyButton;

    /// <summary>
    /// Slider percent 0–100, index into options, or a toggle where any value above 0 counts as on.
    /// </summary>
    internal int curValue;
    /// <summary>
    /// Written at the end of every Update, so FinishedChangingValue compares against last frame's
    /// value. During a mouse drag, the click sound plays only on frames where the percent actually
    /// changes.
    /// </summary>
    int prevValue;

    internal string saveString;

    TextMeshProUGUI displayOption;

    Image tick;

    GameOption uninteractiveCheckGameOption;
    int disableOnUninteractiveCheckGameOptionValue;
    CanvasGroup theCanvasGroup;

    public static int GetOptionValue(string optionName)
    {
        // Values are stored under the name prefixed with "Option" and read as 0 when absent.
        return SaveHandler.GetInt("Option" + optionName, 0);
    }

    public static void SetOptionValue(string optionName, int value)
    {
        SaveHandler.SetInt("Option" + optionName, value);
    }

    public static bool HasKey(string optionName)
    {
        return SaveHandler.HasKey("Option" + optionName);
    }

    public void OnArrowKey(int rightMultiplier)
    {
        if (isSlider)
        {
            curValue = Mathf.Clamp(curValue + rightMultiplier, 0, 100);
        }
        else if(isMultiOption)
        {
            // Arrow keys stop at the first and last choice, whereas OnClick wraps around.
            curValue = Mathf.Clamp(curValue + rightMultiplier, 0, options.Count - 1);
        }
        else
        {
            // Flips the toggle; any positive value becomes 0.
            curValue = curValue > 0 ? 0 : 1;
        }
        FinishedChangingValue();
    }


    public void OnClick()
    {
        if (isSlider)
        {
            if (RootScript.lastInputWasKeyboardNotMouse)
            {
                //increase by 10 but clamp between 0-100, if at 100 then set back to 0
                if (curValue == 100)
                {
                    curValue = 0;
                }
                else
                {
                    // Steps by 10 and snaps to a multiple of 10. For example, 37 becomes 47, then
                    // 4.7, rounded to 5, giving 50; 95 clamps to 100, and a further press wraps to
                    // 0.
                    curValue = Mathf.RoundToInt(Mathf.Clamp(curValue + 10f, 0, 100) / 10) * 10;
                }
            }
            else
            {
                // Maps the mouse x onto the span from Inside's position to MeasurePoint's. A point
                // halfway along gives 50, and points beyond either end clamp to 0 or 100.
                curValue = Mathf.RoundToInt(Mathf.Clamp((Input.mousePosition.x - sliderInside.position.x) / (sliderInsideMeasurePoint.position.x - sliderInside.position.x) * 100f, 0, 100));
            }
        }
        else if(isMultiOption)
        {
            if(RootScript.lastInputWasKeyboardNotMouse)
            {
                //just increase by one
                curValue = (int)(Mathf.Repeat(curValue + 1, options.Count));
            }
            else
            {
                // Clicking right of the row's position steps forward and clicking left steps back,
                // wrapping 0 − 1 to the last option.
                if (Input.mousePosition.x > transform.position.x)
                {
                    curValue = (int)(Mathf.Repeat(curValue + 1, options.Count));
                }
                else
                {
                    curValue = (int)(Mathf.Repeat(curValue - 1, options.Count));
                }
            }
            

        }
        else
        {
            curValue = curValue > 0 ? 0 : 1;
        }
        FinishedChangingValue();
    }

    void FinishedChangingValue()
    {
        // Deferred options neither save nor raise applyEvent here, so their value stays only in
        // curValue.
        if (!executeWhenPressingApplyButton)
        {
            SetOptionValue(saveString, curValue);
            GameOptionsHandler.applyEvent.Invoke();
        }

        if(prevValue!=curValue)
        {
            SFX.Play(isSlider ? SFX.instance.clickSimpleAudio : SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
        }

        // Raised even when the value did not change.
        FinishedChangingValueEvent.Invoke();
        RefreshVisuals();
    }

    public UnityEvent FinishedChangingValueEvent = new UnityEvent();

    public void DoSetup(string optionName, string saveStringToUse, bool executeWithApplyButton = false, List<string> theOptions = null, int overrideCurOption = -1, bool slider = false, GameOption uninteractiveCheckOption = null, int uninteractiveCheckOptionValue = -1)
    {
        // A slider takes priority over a list. Each mode expects its own child objects
        // (OptionText, Slider/Inside and Slider/MeasurePoint, or Tick/Fill), and Header is
        // required in every mode.
        transform.Find("Header").GetComponent<TextMeshProUGUI>().text = optionName;

        saveString = saveStringToUse;
        executeWhenPressingApplyButton = executeWithApplyButton;
        if(slider)
        {
            isSlider = true;
            displayOption = transform.Find("OptionText").GetComponent<TextMeshProUGUI>();
            sliderInside = transform.Find("Slider/Inside").GetComponent<RectTransform>();
            sliderInsideMeasurePoint = transform.Find("Slider/MeasurePoint").GetComponent<RectTransform>();
        }
        else if(theOptions != null)
        {
            isMultiOption = true;
            options = theOptions;
            displayOption = transform.Find("OptionText").GetComponent<TextMeshProUGUI>();
        }
        else
        {
            isMultiOption = false;
            tick = transform.Find("Tick/Fill").GetComponent<Image>();
        }

        // −1 means load the saved value, which is 0 if none is stored.
        if (overrideCurOption == -1)
        {
            curValue = GetOptionValue(saveString);
        }
        else
        {
            curValue = overrideCurOption;
        }

        if(uninteractiveCheckOption!=null)
        {
            SetupMakeUninteractiveLogic(uninteractiveCheckOption, uninteractiveCheckOptionValue);
        }

        RefreshVisuals();
    }

    public void RefreshVisuals()
    {
        if(isSlider)
        {
            displayOption.text = curValue.ToString()+"%";
            // Scales the fill bar horizontally; for example, 25 gives 0.25.
            sliderInside.localScale = new Vector3(curValue / 100f, 1, 1);
        }
        else if(isMultiOption)
        {
            displayOption.text = options[curValue];
        }
        else
        {
            // Multiplying Color.white also scales alpha, so an off toggle shows at 0.15 brightness
            // and opacity.
            tick.color = Color.white * (curValue > 0 ? 1 : 0.15f);
        }
    }

    void SetupMakeUninteractiveLogic(GameOption targetGameOption, int valueCheck)
    {
        uninteractiveCheckGameOption = targetGameOption;
        disableOnUninteractiveCheckGameOptionValue = valueCheck;
        // Applies the state at once and then follows every change of the watched option.
        theCanvasGroup = gameObject.AddComponent<CanvasGroup>();
        MakeUninteractiveLogic();
        targetGameOption.FinishedChangingValueEvent.AddListener(MakeUninteractiveLogic);
    }

    void MakeUninteractiveLogic()
    {
        // This row fades to 0.06 and ignores input while the watched option holds the given value,
        // for example when a toggle it depends on is 0.
        if (uninteractiveCheckGameOption.curValue == disableOnUninteractiveCheckGameOptionValue)
        {
            theCanvasGroup.interactable = false;
            theCanvasGroup.blocksRaycasts = false;
            theCanvasGroup.alpha = 0.06f;
        }
        else
        {
            theCanvasGroup.interactable = true;
            theCanvasGroup.blocksRaycasts = true;
            theCanvasGroup.alpha = 1;
        }
    }

    float tickTimer, tickInterval;
    void Update()
    {
        if (EventSystem.current.currentSelectedGameObject == this.gameObject)
        {
            //define arrow key lag with "tickTimer" and "tickInterval"
            if (isSlider && !RootScript.lastInputWasKeyboardNotMouse && !RootScript.gamepad)
            {
                // Mouse dragging on a slider re-runs OnClick every frame while the left button is
                // held.
                if (Input.GetMouseButton(0))
                {
                    OnClick();
                }
            }
            else
            {
                Vector2 inputV = RootScript.rootInstance.playerInput.actions["Navigate"].ReadValue<Vector2>();
                // A push must exceed 0.2 to count as held but 0.3 to step, so between those the
                // repeat timer runs without stepping.
                if (Mathf.Abs(inputV.x) > 0.2f)
                {
                    // Key repeat: the first frame of a push steps at once, and tickTimer then
                    // accumulates. With the 20-unit interval set on release, the next step comes
                    // about 20 frames later at unscaled timescale 1. After that, tickTimer
                    // restarts at 1 and steps repeat every 4 (slider) or 10 units.
                    bool doArrowKey = tickTimer == 0;
                    tickTimer += RootScript.unscaledTimescale;
                    if (tickTimer > tickInterval)
                    {
                        doArrowKey = true;
                        tickTimer = 1;
                        tickInterval = isSlider ? 4 : 10;
                    }
                    if (inputV.x > 0.3f && doArrowKey)
                    {
                        OnArrowKey(1);
                    }
                    else if(inputV.x < -0.3f && doArrowKey)
                    {
                        OnArrowKey(-1);
                    }
                }
                else
                {
                    // Releasing the input restores the long first-repeat delay and arms an
                    // immediate step for the next push.
                    tickInterval = 20;
                    tickTimer = 0;
                }
            }
           
        }

        prevValue = curValue;
    }
}
