/*
 * Makes a spike a hazard in play mode whenever its collision detector reports a hit on the spike's
 * top face. Any other physics object with a HitScript is hit and bounced away. The player is
 * bounced and hurt, at most once per 0.1 seconds across all spikes. The detector's collided flag
 * is cleared after each report, so every collision is handled once.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpikeScript : MonoBehaviour
{
    //Statics
    static float hitTimeStamp;

    //Local stuff
    Vector2 touchDir;

    FakePhysicsCollisionDetectionScript colDetection;

    //Sound
    public AudioClip hurtSound;

    void Start()
    {
        colDetection = GetComponent<FakePhysicsCollisionDetectionScript>();
    }

    void Update()
    {
        //Disable during edit mode
        if (!LvlEditorScript.editMode)
        {
            //We have collided with a fakephysics20 thing
            if (colDetection.collided)
            {
                //We did not hit the player, unfortunately!
                if (colDetection.collidedFakePhysics.transform != PlayerScript.instance.transform)
                {
                    //From the top only
                    if (Vector2.Dot(colDetection.collidedRayHit.normal, transform.up) > 0.9f)
                    {
                        HitScript hitScript = colDetection.collidedFakePhysics.GetComponent<HitScript>();
                        
                        //The box has a hitscript
                        if (hitScript)
                        {
                            hitScript.DoHit(true, true, 1f, colDetection.collidedFakePhysics.speed.normalized, Vector2.up, colDetection.collidedFakePhysics.transform.position, false, false, null, 0f);
                            // Adds half the inverted hit normal to the speed, reflects it, and
                            // then caps it at 0.3 plus up to 0.15 for upward normals. For example,
                            // an object falling at (0, -0.2) onto an upward normal reflects to (0,
                            // 0.7) and is capped to (0, 0.45). It leaves at 0.55 once the 0.1
                            // below is added.
                            colDetection.collidedFakePhysics.speed = Vector2.ClampMagnitude(Vector2.Reflect(colDetection.collidedFakePhysics.speed + (-(Vector3)colDetection.collidedRayHit.normal * 0.5f), -colDetection.collidedRayHit.normal), 0.3f + (Mathf.Clamp01(Vector2.Dot(colDetection.collidedRayHit.normal, Vector2.up)) * 0.15f));
                            colDetection.collidedFakePhysics.speed.y += 0.1f;
                        }
                    }
                }
                else
                {
                    //Don't deal "spam" damage to the player!
                    if (Time.time - hitTimeStamp > 0.1f)
                    {
                        //From the top only
                        if (Vector2.Dot(colDetection.collidedRayHit.normal, transform.up) > 0.9f)
                        {
                            //Sound
                            if (PlayerScript.instance.invincibilityTimer <= 0f)
                            {
                                // The hurt sound plays only while the player is not invincible,
                                // but the bounce and the HurtPlayer call still run.
                                SFX.Play(hurtSound, transform.position, 1.1f, 1.5f, 0.5f, 0.6f);
                            }

                            //Actions
                            PlayerScript.instance.isShootJumping = false;
                            // Uses the same bounce as for other objects, but takes the spike's up
                            // direction in place of the hit normal.
                            PlayerScript.instance.fakePhysics.speed = Vector2.ClampMagnitude(Vector2.Reflect(PlayerScript.instance.fakePhysics.speed + (-transform.up * 0.5f), -transform.up), 0.3f + (Mathf.Clamp01(Vector2.Dot(transform.up, Vector2.up)) * 0.15f));
                            PlayerScript.instance.fakePhysics.speed.y += 0.1f;

                            PlayerScript.instance.HurtPlayer(1f, 2f);

                            // Stored only after a top hit, so a side touch does not start the
                            // wait.
                            hitTimeStamp = Time.time;
                        }
                    }
                }
                

                //Reset col detection
                colDetection.collided = false;
            }
        }

    }
}
