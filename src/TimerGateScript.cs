/*
 * While its input is active, opens its output for onTime seconds out of every onTime + offTime,
 * shifted by timerOffset. The three settings are option values divided by 10, so 25 means 2.5
 * seconds. The timer advances only while the input is active, keeps its value when the input
 * drops, and restarts at 0 on every switch between edit and play mode.
 */
using UnityEngine;

public class TimerGateScript : MonoBehaviour
{
    GameObject icon;
    IOScript ioScript;
    ObjSettingsScript objSettings;

    float timer;
    float onTime;
    float offTime;
    float timerOffset;

    void enterEditMode()
    {
        icon.SetActive(true);
        timer = 0;
    }

    void enterPlayMode()
    {
        icon.SetActive(false);
        timer = 0;
    }

    void Start()
    {
        ioScript = GetComponent<IOScript>();
        icon = transform.Find("Icon").gameObject;
        objSettings = GetComponent<ObjSettingsScript>();
        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);



        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }


    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            onTime = objSettings.GetOptionValue(3) / 10f;
            offTime = objSettings.GetOptionValue(4) / 10f;
            timerOffset = objSettings.GetOptionValue(5) / 10f;
        }


        if (ioScript.IsInputActive())
        {
            timer += RootScript.deltaTime;
            // Example with onTime 1, offTime 2 and offset 0.5: timer 0.3 wraps to 0.8, so the
            // output is on. Timer 1.0 gives 1.5, so it is off. Timer 2.6 gives 3.1, which wraps to
            // 0.1, so it is on again.
            if (Mathf.Repeat(timerOffset + timer, onTime + offTime) <= onTime)
            {
                ioScript.ActivateOutput();
            }
        }
    }
}
