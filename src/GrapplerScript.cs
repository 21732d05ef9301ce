/*
 * Runs a grapple point: when its interaction fires outside edit mode it becomes the static
 * activeGrappler, draws a line to the player and pulls the player back whenever they move beyond
 * the configured range. Because activeGrappler is static, grabbing another grappler releases this
 * one. Releasing retracts the line over several frames and re-enables interaction. The
 * enterEditMode listener, which Start registers and OnDestroy removes, resets everything when edit
 * mode begins.
 */
using UnityEngine;
using UnityEngine.Events;

public class GrapplerScript : MonoBehaviour
{
    public static GrapplerScript activeGrappler;

    ObjSettingsScript objSettings;
    InteractScript interactScript;

    /// <summary>
    /// True while the attach setup has run for this grappler, so that interaction is toggled only
    /// once per attach and once per detach.
    /// </summary>
    bool activateDoOnce;

    Transform wheel, line;

    /// <summary>
    /// Taken from object setting 1 whenever the settings report an update; it stays 0 until then.
    /// </summary>
    float range;
    
    void enterEditMode()
    {
        activeGrappler = null;
        line.gameObject.SetActive(false);
        if (activateDoOnce) interactScript.enabled = true;
        activateDoOnce = false;
    }
    
    void Start()
    {
        objSettings = GetComponent<ObjSettingsScript>();
        interactScript = GetComponent<InteractScript>();

        wheel = transform.Find("Wheel");
        line = transform.Find("Line");

        line.gameObject.SetActive(false);

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
    }
    
    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            range = objSettings.GetOptionValue(1);
        }

        if (!LvlEditorScript.editMode)
        {
            if (activeGrappler == this)
            {
                if (!activateDoOnce)
                {
                    interactScript.enabled = false;
                    line.gameObject.SetActive(true);
                    activateDoOnce = true;
                }

                // The line is rotated toward the player and stretched along y to the distance, so
                // a player 5 units away gives a scale of 5.
                Vector2 vec = PlayerScript.instance.transform.position - transform.position;
                float mag = vec.magnitude;
                vec = vec.normalized;

                line.up = vec;
                line.localScale = new Vector3(1, mag, 1);

                // Past the range, the player's speed is damped toward the point at range distance
                // along the same direction, then decays by 0.99 per timescale unit. With range 4
                // and the player 6 units away, the target lies 4 units out.
                if (mag > range)
                {
                    Vector3 thePos = transform.position + (Vector3)vec * range;
                    PlayerScript.instance.fakePhysics.speed += Dampen.DampAdd(thePos, PlayerScript.instance.transform.position, 0.01f);
                    PlayerScript.instance.fakePhysics.speed *= Mathf.Pow(0.99f, RootScript.timescale);
                    PlayerScript.instance.isShootJumping = false;
                }

                // The wheel turns 100 degrees per unit of line length, so it winds and unwinds
                // with the line.
                wheel.localRotation = Quaternion.Euler(0, 0, mag * 100f);
                InteractScript.forceShowInteractPrompt = true;

                if (Input.GetButtonDown("XButton"))
                {
                    activeGrappler = null;
                }
            }
            else
            {
                if (activateDoOnce)
                {
                    interactScript.enabled = true;
                    activateDoOnce = false;
                }

                // Retracts 1 unit per timescale step while unwinding the wheel, and hides the line
                // once it reaches 0.
                if (line.localScale.y > 0)
                {
                    line.localScale = new Vector3(1, Mathf.Max(line.localScale.y - 1 * RootScript.timescale, 0), 1);
                    wheel.localRotation = Quaternion.Euler(0, 0, line.localScale.y * 100f);

                    if (line.localScale.y <= 0)
                    {
                        line.gameObject.SetActive(false);
                    }
                }

                // The interaction is consumed here, so it attaches only once per press.
                if(interactScript.isInteracting)
				{
                    activeGrappler = this;
                    interactScript.isInteracting = false;
                }
            }
        }
    }
}
