/*
 * Runs a bumper object that reacts to bullets that have not bounced. When the player is in range,
 * it launches the player away from it, or toward it when isAttractor is set. It also plays two
 * circle effects and snaps a ring to a new scale. The range is 25 for a repeller and 45 for an
 * attractor. The ring then eases back to scale 1 every frame.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



public class KnockBackScript : MonoBehaviour
{
    public bool isAttractor;

    public ConsistentLineCircleScript circle;
    public ConsistentLineCircleScript circle2;

    HitScript hitScript;
    Transform ring;

    public AudioClip fireSound;

    void Start()
    {
        hitScript = GetComponent<HitScript>();
        ring = transform.Find("Ring");
    }

    void Update()
    {
        if (hitScript.hit)
        {
            // Hits from bounced bullets have no effect, but the hit flag is cleared in every case.
            if (!hitScript.hitBullet.haveBounced)
            {
                float dist = Vector2.Distance(PlayerScript.instance.transform.position, transform.position);
                if (isAttractor)
                {
                    if(dist < 45)
                    {
                        SFX.Play(fireSound, transform.position, 0.7f, 1.2f, 0.7f, 1);
                        // Attractor strength is 2.3 × dist/20, clamped to 0.1–1. For example, dist
                        // 10 gives 1.15 and dist 30 gives 2.3. The second argument is dist - 10
                        // beyond 10 units, so dist 30 passes 20.
                        float strength = 2.3f * Mathf.Clamp(dist / 20.0f, 0.1f, 1);
                        PlayerScript.instance.ForceShootJump(-(PlayerScript.instance.transform.position - transform.position).normalized, dist > 10 ? dist - 10 : dist, strength);
                        circle.TriggerCircle(30, 5);

                        circle2.TriggerCircle(dist + 20, Mathf.Max(dist - 20, 3), 1.3f, 0.4f);

                        // The attractor ring snaps small, to 0.05, and grows back toward 1.
                        ring.localScale = Vector3.one * 0.05f;
                    }
                }
                else
                {
                    if (dist < 25)
                    {
                        SFX.Play(fireSound, transform.position, 0.7f, 1.2f, 0.7f, 1);
                        float strength = 2.3f;
                        // The repeller pushes along the direction from the bumper to the player
                        // with 30 - dist, so closer players get more. For example, dist 10 gives
                        // 20.
                        PlayerScript.instance.ForceShootJump((PlayerScript.instance.transform.position - transform.position).normalized, 30 - dist, strength);
                        circle.TriggerCircle(5, 30);
                        circle2.TriggerCircle(Mathf.Max(dist - 20, 0), dist + 20, 1.3f, 0.4f);
                        ring.localScale = Vector3.one * 3;
                    }
                }
            }
            hitScript.hit = false;
        }

        //knockback animation

        float size = ring.localScale.x;
        // The ring eases back by damping toward 1 plus a constant 0.005 step per timescale unit.
        // The constant step lets it reach exactly 1, where the clamp stops it. The attractor grows
        // from below; the repeller shrinks from above, clamped to 1–5.
        if (isAttractor)
        {
            if(size < 1)
            {
                size = Dampen.Damp(1, size, 0.05f);
                size = Mathf.Clamp(size + 0.005f * RootScript.timescale, 0, 1);
                ring.localScale = Vector3.one * size;
            }
        }
        else
        {
            if (size > 1)
            {
                size = Dampen.Damp(1, size, 0.055f);
                size = Mathf.Clamp(size - 0.005f * RootScript.timescale, 1, 5);
                ring.localScale = Vector3.one * size;
            }
        }
    }
}
