/*
 * Runs a floating ammo pickup. While it is available it grows from zero scale to full size and
 * bobs around its start position. When the player comes within 4 units of that start position, it
 * refills both weapons, plays a sound and flies into the player while shrinking. A 120-unit
 * countdown then brings it back at zero scale to grow in again. It registers with the checkpoint
 * handler, and on checkpoint load it sets renderer visibility from pickedUp.
 */
using UnityEngine;

public class AmmoPickupScript : MonoBehaviour
{

    MeshRenderer theMeshRenderer;

    Vector3 startPos;
    void ResetAmmo()
    {
        theMeshRenderer.enabled = true;
        // Zero scale lets the grow-in branch of Update animate the pickup's return.
        transform.localScale = Vector3.zero;
        pickedUpTransition = 0;
        pickedUp = false;
    }

    void CheckpointLoaded()
    {
        theMeshRenderer.enabled = !pickedUp;
    }
    bool pickedUp = false;
    float pickedUpTransition = 0;
    Vector3 pickedUpPos = Vector3.zero;

    float randomTimeOffset = 0;
    float resetTimer = 0;

    public AudioClip pickupSound;

    void Start()
    {
        theMeshRenderer = GetComponent<MeshRenderer>();
        startPos = transform.position;
        randomTimeOffset = Random.value * 100;

        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.tranformsToHandle.Add(transform);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
    }

    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
    }

    void Update()
    {
        if (!pickedUp)
        {
            if (transform.localScale.x < 1)
            {
                float newScale = transform.localScale.x + .05f * RootScript.timescale;
                // Adds 0.05 per timescale unit, damps toward 1 and clamps, so the scale settles at
                // 1 and this branch stops running.
                newScale = Mathf.Clamp01(Dampen.Damp(1, newScale, 0.2f));
                transform.localScale = Vector3.one * newScale;
            }

            // The random offset keeps pickups out of step with each other. Different sine and
            // cosine rates trace a 0.3-unit wobble on each axis.
            transform.position = startPos + new Vector3(Mathf.Sin(randomTimeOffset + RootScript.rootInstance.time * 3f) * .3f, Mathf.Cos(randomTimeOffset + RootScript.rootInstance.time * 4f) * .3f);
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Sin(randomTimeOffset + .5f + RootScript.rootInstance.time * 3) * 10);

            // Distance is measured from startPos, not from the bobbing position, so the pickup
            // radius does not move with the animation.
            if (Vector2.Distance(PlayerScript.instance.transform.position, startPos) < 4)
            {
                PlayerScript.instance.ReloadPrimary();
                PlayerScript.instance.ReloadSecondary();
                SFX.Play(pickupSound, transform.position, 0.9f, 1.1f);

                pickedUpPos = transform.position;
                pickedUpTransition = 0;

                // The countdown runs alongside the fly-in and calls ResetAmmo when it reaches
                // zero.
                resetTimer = 2 * 60;
                pickedUp = true;
            }
        }
        else
        {
            if (pickedUpTransition < 1)
            {
                // Reaches 1 after about 20 units at timescale 1. The end point is the player's
                // current position, so the pickup chases a moving player.
                pickedUpTransition = Mathf.Clamp01(pickedUpTransition += .05f * RootScript.timescale);
                transform.position = Vector3.Lerp(pickedUpPos, PlayerScript.instance.transform.position, pickedUpTransition);

                transform.localScale = Dampen.Damp(Vector3.Lerp(Vector3.one * 2, Vector3.zero, pickedUpTransition), transform.localScale, .3f);
                transform.rotation = transform.rotation * Quaternion.Euler(0, 0, 30 * pickedUpTransition * RootScript.timescale);
                if (pickedUpTransition >= 1) theMeshRenderer.enabled = false;
            }

            if (resetTimer > 0)
            {
                resetTimer -= RootScript.timescale;
                if (resetTimer <= 0) ResetAmmo();
            }

        }
    }
}
