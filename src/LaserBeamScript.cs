/*
 * Stretches its transform along transform.up to the first thing a 200-unit raycast hits, jittering
 * the thickness randomly each frame. Anything at the hit point with a HitScript takes a hit of
 * strength 1. A FakePhysicsCollisionDetectionScript on the same object, if present, reports
 * fake-physics collisions. These receive a strength-2 hit, and the player is also pushed along the
 * surface normal. The pitch of the beam audio rises with beam length.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



public class LaserBeamScript : MonoBehaviour
{
    public bool hitEnemy = true;
    public float beamThickness = 1;
    public float beamWiggle = 0.075f;

    LayerMask layerMask;

    FakePhysicsCollisionDetectionScript collisionDetection;

    AudioSource beamAudioSource;

    public AudioClip beamHitSound;

    private void OnEnable()
    {
        // Clears a collision left over from before the object was disabled. On the first enable
        // collisionDetection is still null, because Start has not run yet.
        if(collisionDetection != null)
        {
            collisionDetection.collided = false;
        }
    }

    void Start()
    {
        collisionDetection = GetComponent<FakePhysicsCollisionDetectionScript>();

        beamAudioSource = transform.Find("LaserAudio").GetComponent<AudioSource>();

        if (hitEnemy)
        {
            // hitEnemy decides whether living enemies stop the beam and get hit. Without it, the
            // beam passes through them.
            layerMask = (int)LayerMasks.solid | (int)LayerMasks.livingEnemy | (int)LayerMasks.gib | (int)LayerMasks.playerExplo;
        }
        else
        {
            layerMask = (int)LayerMasks.solid | (int)LayerMasks.gib | (int)LayerMasks.playerExplo;
        }
    }

    void Update()
    {
        float raycastLength = 200;
        var hit = Physics2D.Raycast(transform.position, transform.up, raycastLength, layerMask);
        if (hit)
        {
            // The y scale becomes the hit distance, so the beam ends at the hit point.
            transform.localScale = new Vector3(beamThickness + Random.Range(-beamWiggle, beamWiggle), hit.distance, 1);

            HitScript hitScript = hit.transform.GetComponent<HitScript>();
            if(hitScript != null)
            {
                hitScript.DoHit(true, true, 1, transform.up, hit.normal, hit.point);

                // The sound plays only when the hit registered, the hit was allowed from the
                // beam's direction and the player is not dead.
                if (hitScript.hit && hitScript.IsHitAllowedFromDirection(transform.up) && !PlayerScript.instance.dead)
                {
                    SFX.Play(beamHitSound, hitScript.transform.position, 0.6f, 1.2f, 0.5f, 1);
                }
            }
        }
        else
        {
            transform.localScale = new Vector3(beamThickness + Random.Range(-beamWiggle, beamWiggle), raycastLength, 1);
        }

        // Pitch goes from 0.5 at zero length to 1.2 at length 15 or more. For example, 7.5 gives
        // 0.85.
        beamAudioSource.pitch = 0.5f + Mathf.Clamp01(transform.localScale.y / 15) * 0.7f;

        if(collisionDetection != null)
        {
            if (collisionDetection.collided)
            {
                HitScript hitScript = collisionDetection.collidedFakePhysics.GetComponent<HitScript>();
                if(hitScript != null)
                {
                    hitScript.DoHit(true, true, 2, transform.up, collisionDetection.collidedRayHit.normal, collisionDetection.collidedRayHit.point);

                    if (hitScript.hit && hitScript.IsHitAllowedFromDirection(transform.up) && !PlayerScript.instance.dead)
                    {
                        SFX.Play(beamHitSound, collisionDetection.collidedRayHit.transform.position, 0.6f, 1.2f, 0.5f, 1);
                    }

                    if(hitScript == PlayerScript.instance.hitScript)
                    {
                        // A player caught by a reported collision gets a speed of 0.5 along the
                        // surface normal.
                        PlayerScript.instance.fakePhysics.speed = collisionDetection.collidedRayHit.normal * 0.5f;
                    }
                }
                // The flag is consumed, so each reported collision is handled once.
                collisionDetection.collided = false;
            }
        }
    }
}
