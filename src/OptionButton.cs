/*
 * A button that plays a click sound, then runs the action given to DoSetup, which also sets its
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionButton : MonoBehaviour
{
    private System.Action onClick;
    public void InteractedWithButton()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
        // Requires DoSetup to have been called first.
        onClick();
    }

    public void DoSetup(string buttonText, System.Action doOnClick)
    {
        onClick = doOnClick;
        transform.Find("Text").GetComponent<TextMeshProUGUI>().text = buttonText;
    }
}
