/*
 * Acts as a toggle: each interaction flips activated, and while it is on, the IOScript output
 * fires every frame; entering edit mode turns it off.
 */
using UnityEngine;

public class ButtonScript : MonoBehaviour
{
    private IOScript io;
    private InteractScript interactScript;
    private bool activated;

    void enterEditMode()
    {
        activated = false;
    }

    void Start()
    {
        io = GetComponent<IOScript>();
        interactScript = GetComponent<InteractScript>();

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
    }

    void Update()
    {
        if (interactScript.isInteracting)
        {
            activated = !activated;
            // Clearing the flag consumes the interaction, so one press flips the state only once.
            interactScript.isInteracting = false;
        }

        if (activated)
            io.ActivateOutput();
    }
}
