/*
 * Fires one reusable homing missile, the assigned homingMissile, whenever that missile is
 * inactive, the AI child can see the player and a frame-based timer has run out. On the first
 * Update outside edit mode, it casts one ray 15 units along its up axis, starting 2 units out. The
 * hit distance sets the launch strength and where the AI child is placed. Cannon children slide
 * out on each launch and ease back. In Start it registers itself and the missile's transform with
 * CheckpointHandlerScript.
 */
using UnityEngine;

public class MissileLauncherScript : MonoBehaviour
{
    public HomingMissileScript homingMissile;

    AiScript ai;
    Transform cannon1;
    Transform cannon2;
    /// <summary>
    /// Counts down by RootScript.timescale per Update, only while the missile is inactive. It
    /// starts at 10–40 and is reset to 60–80 after each launch.
    /// </summary>
    float fireTimer;
    /// <summary>
    /// Stays 1 if the ray misses; a hit gives distance/15*0.9, so a wall 7.5 units away gives 0.45.
    /// </summary>
    float launchStrength = 1f;

    float extendValue; //cannon animation

    /// <summary>
    /// Set after the first check and never cleared here, so the ray is cast only once.
    /// </summary>
    bool doneLaunchCheck;

    public AudioClip launchSound;

    // Start is called before the first frame update
    void Start()
    {
        ai = transform.Find("AI").GetComponent<AiScript>();
        cannon1 = transform.Find("Cannon1");
        cannon2 = cannon1.Find("Cannon2");
        fireTimer = Random.Range(10f, 40f);

        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.tranformsToHandle.Add(homingMissile.transform);
    }

    // Update is called once per frame
    void Update()
    {
        if (!LvlEditorScript.editMode)
        {

            if(!doneLaunchCheck)
            {
                float launchCheckDistance = 15f; //keep it in sync with the ai too
                RaycastHit2D hit = Physics2D.Raycast(transform.position + transform.up * 2f, transform.up, launchCheckDistance, (int)LayerMasks.solid);
                if (hit)
                {
                    Debug.DrawLine(hit.point, transform.position + transform.up * 2f, Color.green, 5f);
                    launchStrength = hit.distance / launchCheckDistance * 0.9f;
                    // The AI is placed 2 units short of the hit; on a miss it is placed 17 units
                    // out, which is the 2-unit offset plus the full 15-unit ray.
                    ai.transform.position = hit.point - (Vector2)transform.up * 2f;
                }
                else
                {
                    ai.transform.position = transform.position + transform.up * 17f;
                }
                doneLaunchCheck = true;
            }

            if(fireTimer>0f  && !homingMissile.gameObject.activeSelf)
            {
                fireTimer -= RootScript.timescale;
            }
            if(fireTimer<=0f && !homingMissile.gameObject.activeSelf && ai.canSeePlayer)
            {
                homingMissile.transform.position = transform.position + transform.up * 2f;
                homingMissile.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(homingMissile.transform.up.y, homingMissile.transform.up.x) * Mathf.Rad2Deg);
                // Velocity is up * ~0.8 * (0.2 + 0.8*strength) plus sideways jitter of up to
                // ±0.2*strength. At strength 1 the up part is ~0.8; at 0.45 it is ~0.8*0.56 ≈
                // 0.45.
                homingMissile.LaunchMissile(transform.up* Random.Range(0.78f,0.82f) * (0.2f+ launchStrength*0.8f) + transform.right*Random.Range(-0.2f, 0.2f)*launchStrength);

                SFX.Play(launchSound, transform.position, 0.8f, 1.2f, 0.7f, 1f, false, 128);

                fireTimer = 60f + Random.value * 20f;
                // Lerp clamps its t to 1, so starting at 2 keeps both cannons fully extended until
                // the value decays below 1.
                extendValue = 2f;
            }

            cannon1.localPosition = Vector3.up*Mathf.Lerp(0.6f,1f, extendValue);
            cannon2.localPosition = Vector3.up*Mathf.Lerp(0.13f, 0.7f, extendValue);
            if(extendValue>0f)
            {
                // Decay combines Damp toward 0 with a linear 0.05 per timescale unit, and Max
                // keeps the value from going below 0.
                extendValue = Dampen.Damp(0f, extendValue, 0.01f);
                extendValue = Mathf.Max(extendValue- 0.05f*RootScript.timescale, 0f);
            }
        }
    }
}
