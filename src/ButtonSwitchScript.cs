/*
 * Drives a two-position switch. A hit whose normal matches the switch's up direction toggles it,
 * and a player in the zone above it sets the state by which half they stand on. The shown state is
 * activated combined with the invert option; it decides the flipper's angle, the aim-assist offset
 * and whether IOScript's output fires this frame. activated is stored on checkpoint save and
 * restored on load.
 */
using UnityEngine;

public class ButtonSwitchScript : MonoBehaviour
{
    ObjSettingsScript objSettings;
    HitScript hitScript;
    Transform flipper;
    IOScript io;
    AimAssistScript aimAssist;
    private bool invert;
    bool activated;
    bool activatedSavedState;
    bool prevActivated;
    public AudioClip onSound;
    public AudioClip offSound;

    void CheckpointSaved()
    {
        activatedSavedState = activated;
    }
    void CheckpointLoaded()
    {
        activated = activatedSavedState;
    }

    void Start()
    {
        objSettings = GetComponent<ObjSettingsScript>();
        hitScript = GetComponent<HitScript>();
        flipper = transform.Find("Flipper");
        io = GetComponent<IOScript>();
        aimAssist = GetComponent<AimAssistScript>();

        CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
    }

    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
    }

    void Update()
    {
        // Option 2 above 50 counts as inverted; it is re-read only when the settings report a
        // change.
        if (objSettings.optionsHaveBeenUpdated)
            invert = objSettings.GetOptionValue(2) > 50;

        if (hitScript.hit)
        {
            if (hitScript.hitNormal == transform.up)
                activated = !activated;
            hitScript.hit = false;
        }

        // The player's position in the switch's local space, so the zone follows the switch's
        // rotation.
        Vector2 pos = transform.InverseTransformPoint(PlayerScript.instance.transform.position);
        if (pos.y > 0)
        {
            aimAssist.enabled = true;
            // The zone spans local y from 0 to 2.1 and x from -1 to 3, split at x = 1. With invert
            // off, a player at local (2, 1) turns the switch on.
            if (pos.y < 2.1f && pos.x > -1 && pos.x < 3)
            {
                if (pos.x > 1)
                    activated = !invert;
                else
                    activated = invert;
            }
        }
        else
            aimAssist.enabled = false;

        // Equivalent to activated != invert.
        if ((!invert && activated) || (invert && !activated))
        {
            flipper.localRotation = Dampen.Damp(Quaternion.Euler(0, 0, -24.4f), flipper.localRotation, 0.3f);
            aimAssist.aimOffset.x = 0;
            io.ActivateOutput();
        }
        else
        {
            flipper.localRotation = Dampen.Damp(Quaternion.identity, flipper.localRotation, 0.3f);
            aimAssist.aimOffset.x = 2;
        }

        // The sound follows changes to activated itself, not to the shown state.
        if (prevActivated != activated)
        {
            SFX.Play(activated ? onSound : offSound, transform.position, 0.95f, 1.05f, 0.8f);
            prevActivated = activated;
        }
    }
}
