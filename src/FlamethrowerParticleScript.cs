/*
 * Turns particle collisions into hits: each collision event with an object that has a HitScript
 * becomes one DoHit call, with the direction taken from the inverted surface normal and the
 * position from the intersection point.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlamethrowerParticleScript : MonoBehaviour
{
    public ParticleSystem theParticleSystem;
    public List<ParticleCollisionEvent> collisionEvents;

    void Start()
    {
        theParticleSystem = GetComponent<ParticleSystem>();

        collisionEvents = new List<ParticleCollisionEvent>();
    }

    void OnParticleCollision(GameObject other)
    {
        int numCollisionEvents = theParticleSystem.GetCollisionEvents(other, collisionEvents);
        HitScript hs = other.GetComponent<HitScript>();

        for (int i = 0; i < numCollisionEvents; i++)
        {
            if (hs)
            {
                BulletScript bulletSc = null;
                // A target that accepts only bullet hits gets a bullet fired from the player along
                // aimDir, deactivated at once and passed to DoHit.
                if (hs.allowOnlyBulletHits)
                {
                    bulletSc = BulletScript.FireBullet(PlayerScript.instance.transform.position, PlayerScript.instance.aimDir, 1, 1, 1f, 1, 0, false, true, false);
                    bulletSc.gameObject.SetActive(false);
                }

                hs.DoHit(false, true, 1, -collisionEvents[i].normal, collisionEvents[i].normal, collisionEvents[i].intersection, false, false, bulletSc);
            }
        }
    }
}
