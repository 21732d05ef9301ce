/*
 * Combines two IOScript inputs each frame. If both report active input, or either does when
 * isOrGate is set, it triggers mainIO's output. The "Icon" child is shown in edit mode and hidden
 * in play mode through LvlBuilderScript's static events. These are subscribed in Start and removed
 * in OnDestroy, so destroyed gates do not stay registered.
 */
using UnityEngine;

public class LogicGateScript : MonoBehaviour
{
    public IOScript mainIO;
    public IOScript secondaryIO;

    public bool isOrGate;

    private GameObject icon;

    private void enterEditMode()
    {
        icon.SetActive(true);
    }

    private void enterPlayMode()
    {
        icon.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        icon = transform.Find("Icon").gameObject;

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    // Update is called once per frame
    void Update()
    {
        if (!isOrGate)
        {
            // When the condition fails, nothing is called; the output is never switched off here.
            if (mainIO.IsInputActive() && secondaryIO.IsInputActive())
                mainIO.ActivateOutput();
        }
        else
        {
            if (mainIO.IsInputActive() || secondaryIO.IsInputActive())
                mainIO.ActivateOutput();
        }
    }

    
}
