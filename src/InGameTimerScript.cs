/*
 * Drives the in-game timer HUD each frame: it shows or hides an accessibility indicator from a
 * static flag, shows run time only in Game mode, and shows the current level's time. It finds its
 * three child objects in Awake.
 */
using TMPro;
using UnityEngine;

public class InGameTimerScript : MonoBehaviour
{
    public static InGameTimerScript instance;
    public static bool accessibilityOptionsOn = false;

    TextMeshProUGUI totalTimeText;
    TextMeshProUGUI currentTimeText;
    GameObject accessibilityIndicator;

    void Awake()
    {
        instance = this;
        totalTimeText = transform.Find("TotalTimer").GetComponent<TextMeshProUGUI>();
        currentTimeText = transform.Find("CurrentTimer").GetComponent<TextMeshProUGUI>();
        accessibilityIndicator = transform.Find("AccessibilityIndicator").gameObject;
        accessibilityIndicator.SetActive(false);
    }

    void Update()
    {
        // SetActive is called only when the flag and the indicator's state differ, so nothing is
        // re-applied on frames where nothing changed.
        if (accessibilityOptionsOn && !accessibilityIndicator.activeSelf)
            accessibilityIndicator.SetActive(true);
        else if (!accessibilityOptionsOn && accessibilityIndicator.activeSelf)
            accessibilityIndicator.SetActive(false);

        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
        {
            // Total time counts from when the first level was built. Outside Game mode "-" is
            // written once and left as is.
            totalTimeText.text = RootScript.ConvertFloatToTime(Time.time - LvlBuilderScript.instance.firstLvlBuiltAtTime, true, true);
        }
        else if (totalTimeText.text != "-")
        {
            totalTimeText.text = "-";
        }

        // While the rating screen is open, the stored best time is shown instead of a running
        // clock.
        if (RatingScreenScript.instance.gameObject.activeSelf)
            currentTimeText.text = RootScript.ConvertFloatToTime(RootScript.activeLevelChallengeState.bestTime, true, false);
        else
            currentTimeText.text = RootScript.ConvertFloatToTime(Time.time - LvlBuilderScript.instance.lvlBuiltAtTime, true, false);
    }
}
