/*
 * Plays one configured speech line the first time its IO input becomes active in play mode. With
 * zoom on it goes through the cinematic coordinator, otherwise through the speech box directly.
 * The say-something-cool setting asks the coordinator for that instead. Settings are reread from
 * the object's options whenever they change, and entering edit mode re-arms the trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpeechTriggerScript : MonoBehaviour
{
    /// <summary>
    /// Option 2 indexes this array; an index at or past its length only prints an error when
    /// triggered.
    /// </summary>
    [TextArea] public string[] speechText;

    //References
    IOScript ioScript;
    ObjSettingsScript objSettings; 
    GameObject icon;

    //Settings
    int speechId;
    bool saySomethingCool;
    bool zoomIn;
    bool disableWhenInputDisables;

    //State
    bool beenTriggered;

    //Setup
    private void enterEditMode()
    {
        icon.SetActive(true);
        // Re-arms the trigger so it can fire once in the next play session.
        beenTriggered = false;
    }
    private void enterPlayMode()
    {
        icon.SetActive(false);
    }
    void Start()
    {
        ioScript = GetComponent<IOScript>();
        objSettings = GetComponent<ObjSettingsScript>();
        icon = transform.Find("Icon").gameObject;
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
        //Obj settings
        if (objSettings.optionsHaveBeenUpdated)
        {
            speechId = objSettings.GetOptionValue(2);
            // Options 3 to 5 are on/off switches that count as on above 50.
            zoomIn = objSettings.GetOptionValue(3) > 50;
            disableWhenInputDisables = objSettings.GetOptionValue(4) > 50;
            saySomethingCool = objSettings.GetOptionValue(5) > 50;

            //Early error check for dropdownIndex
            if (!saySomethingCool && speechId < speechText.Length)
            {
                // Prints the chosen line only when the index is in range, as an early check in the
                // console.
                print($"Speech text: {speechText[speechId]}");
            }
        }

        //Disable during edit mode
        if (!LvlEditorScript.editMode)
        {
            //Say speech
            if (!beenTriggered && ioScript.IsInputActive())
            {
                //Say something cool
                if (saySomethingCool)
                {
                    CinematicCoordinatorScript.instance.SaySomethingCool();
                }

                //Normal speech
                else if (speechId < speechText.Length)
                {
                    if (zoomIn)
                    {
                        CinematicCoordinatorScript.instance.Trigger(speechText[speechId], this, PlayerScript.instance.transform.position, false);
                    }
                    else
                    {
                        SpeechScript.instance.Speak(speechText[speechId], this);
                    }
                }
                else
                {
                    print($"!!! Speech option {speechId} not available !!!");
                }

                //Switch state
                beenTriggered = true;
            }

            //Disable speech if this speech stopped triggering
            if (disableWhenInputDisables && SpeechScript.instance.activeSpeechTrigger == this && beenTriggered && SpeechScript.instance.activated && !ioScript.IsInputActive())
            {
                // Only closes a speech this trigger started, because Speak records its caller in
                // activeSpeechTrigger; a speech opened by another trigger stays up.
                SpeechScript.instance.CloseSpeech();
            }
        }
    }
}
