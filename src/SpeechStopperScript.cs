/*
 * Closes the current speech on every frame this object's IO input is active, and shows its icon
 * only in edit mode.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpeechStopperScript : MonoBehaviour
{
    IOScript ioScript;
    GameObject icon;

    private void enterEditMode()
    {
        icon.SetActive(true);
    }

    private void enterPlayMode()
    {
        icon.SetActive(false);
    }

    void Start()
    {
        ioScript = GetComponent<IOScript>();
        icon = transform.Find("Icon").gameObject;
        // Listeners are removed again in OnDestroy so a destroyed stopper is not called.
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
        if (ioScript.IsInputActive())
        {
            SpeechScript.instance.CloseSpeech();
        }
    }
}
