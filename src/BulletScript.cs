/*
 * Pools and simulates bullets. FireBullet takes the next instance from one of two static ring
 * buffers (60 regular, 160 slow, filled in Awake by the first instance), resets every per-shot
 * property and activates it. Each frame a live bullet advances along travelDir, stretches its z
 * scale toward bulletLength as a trail, and linecasts from its previous position to the new one.
 * The target's HitScript decides whether the bullet stops, loses strength or passes. A stopping
 * bullet can fire follow-up bullets for bounce, splinter, homing chain or zig-zag, then its trail
 * shrinks until z reaches 0 and it deactivates. Because the buffers wrap, firing past a pool's
 * size reuses a bullet that may still be in flight.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletScript : MonoBehaviour
{
    /// <summary>
    /// The first instance to run Awake; it builds both pools.
    /// </summary>
    public static BulletScript instance;
    static BulletScript[] bullets;
    /// <summary>
    /// Index of the next regular bullet to hand out; it wraps around the array.
    /// </summary>
    static int curBullet = 0;
    static BulletScript[] slowBullets;
    static int curSlowBullet = 0;
    public bool isSlowBullet;
    public Transform slowBulletInside;
    float timeOffset;
    Vector3 prevPos;
    [HideInInspector]
    internal float bulletSpeed;
    float bulletLength;
    float bulletStrength;
    [HideInInspector]
    internal float bulletStrengthInitial;
    Vector3 bulletOrigin;
    float bulletMaxDist;
    [HideInInspector]
    internal bool hitFriendly;
    [HideInInspector]
    internal bool hitUnfriendly;
    LayerMask layerMask;
    [HideInInspector]
    internal Vector3 travelDir;
    [HideInInspector]
    internal bool bounceOnImpact = false;
    [HideInInspector]
    internal bool haveBounced = false;
    [HideInInspector]
    internal bool explodeOnImpact = false;
    [HideInInspector]
    internal bool splinterOnImpact = false;
    [HideInInspector]
    internal int nrOfHomingEnemyBounces = 0;
    [HideInInspector]
    internal List<EnemyScript> homingEnemyBouncesIgnoreList;
    [HideInInspector]
    internal float zigZagDist = 0;
    [HideInInspector]
    internal float zigZagAngle = 0;
    [HideInInspector]
    internal float bulletWidth;
    [HideInInspector]
    internal bool forcePenetrate = false;
    HitScript ignoreHitScript;
    [HideInInspector]
    internal bool isMainBullet;
    [HideInInspector]
    internal bool isSecondaryBullet;
    [HideInInspector]
    internal bool hardPushSlideBlocks;
    bool hasHit;

    /// <summary>
    /// angleOffset rotates dir about the z axis in degrees before normalizing. A zero direction
    /// falls back to Vector3.right.
    /// </summary>
    public static BulletScript FireBullet(Vector3 origin, Vector3 dir, float speed, float strength, float length, float maxDist, float angleOffset = 0, bool hitFriendly = false, bool hitUnfriendly = true, bool slowBullet = false)
    {
        BulletScript bullet;
        if (slowBullet)
        {
            bullet = slowBullets[curSlowBullet];
            // Mathf.Repeat wraps the index, so 159 + 1 becomes 0 in the 160-slot slow pool.
            curSlowBullet = (int)Mathf.Repeat(curSlowBullet + 1, slowBullets.Length);
            bullet.timeOffset = Random.value;
        }
        else
        {
            bullet = bullets[curBullet];
            curBullet = (int)Mathf.Repeat(curBullet + 1, bullets.Length);
        }

        bullet.travelDir = (Quaternion.AngleAxis(angleOffset, Vector3.forward) * dir).normalized;
        if (bullet.travelDir == Vector3.zero)
            bullet.travelDir = Vector3.right;

        // prevPos is set to origin so the first linecast starts at the muzzle and not at the
        // pooled object's old position.
        bullet.transform.position = bullet.bulletOrigin = bullet.prevPos = origin;

        if (!slowBullet)
            bullet.transform.forward = bullet.travelDir;

        bullet.bulletSpeed = speed;
        bullet.bulletStrength = bullet.bulletStrengthInitial = strength;
        // A z scale of 0 starts the trail empty; Update grows it frame by frame.
        bullet.transform.localScale = new Vector3(1, 1, 0);
        bullet.bulletLength = length;
        bullet.bulletMaxDist = maxDist;
        bullet.hitFriendly = hitFriendly;
        bullet.hitUnfriendly = hitUnfriendly;
        bullet.bounceOnImpact = false;
        bullet.haveBounced = false;
        bullet.explodeOnImpact = false;
        bullet.splinterOnImpact = false;
        bullet.nrOfHomingEnemyBounces = 0;
        // Each shot gets a fresh list, so a reused pool slot does not keep an old chain's targets.
        bullet.homingEnemyBouncesIgnoreList = new List<EnemyScript>();
        bullet.zigZagDist = 0;
        bullet.zigZagAngle = 0;
        bullet.bulletWidth = 1;
        bullet.forcePenetrate = false;
        bullet.ignoreHitScript = null;
        bullet.isMainBullet = true;
        bullet.isSecondaryBullet = false;
        bullet.hardPushSlideBlocks = false;

        // Layers 6 and 10 are always hit; layer 3 is added for hitFriendly and layer 7 for
        // hitUnfriendly.
        if (hitFriendly && hitUnfriendly)
            bullet.layerMask = (int)Mathf.Pow(2, 3) + (int)Mathf.Pow(2, 6) + (int)Mathf.Pow(2, 7) + (int)Mathf.Pow(2, 10);
        else if (hitFriendly)
            bullet.layerMask = (int)Mathf.Pow(2, 3) + (int)Mathf.Pow(2, 6) + (int)Mathf.Pow(2, 10);
        else if (hitUnfriendly)
            bullet.layerMask = (int)Mathf.Pow(2, 6) + (int)Mathf.Pow(2, 7) + (int)Mathf.Pow(2, 10);
        else
            bullet.layerMask = (int)Mathf.Pow(2, 6) + (int)Mathf.Pow(2, 10);
        bullet.hasHit = false;

        bullet.gameObject.SetActive(true);
        return bullet;
    }

    /// <summary>
    /// Uses the current bulletStrength, which earlier hits may have lowered. The homing ignore list
    /// is shared by reference, so the new bullet and this one update the same list.
    /// </summary>
    public BulletScript FireNewBulletWithPreviousProperties(Vector3 origin, Vector3 dir)
    {
        var a = FireBullet(origin, dir, bulletSpeed, bulletStrength, bulletLength, bulletMaxDist, 0, hitFriendly, hitUnfriendly, isSlowBullet);
        a.bounceOnImpact = bounceOnImpact;
        a.explodeOnImpact = explodeOnImpact;
        a.splinterOnImpact = splinterOnImpact;
        a.nrOfHomingEnemyBounces = nrOfHomingEnemyBounces;
        a.homingEnemyBouncesIgnoreList = homingEnemyBouncesIgnoreList;
        a.zigZagDist = zigZagDist;
        a.zigZagAngle = zigZagAngle;
        a.bulletWidth = bulletWidth;
        a.forcePenetrate = forcePenetrate;
        a.ignoreHitScript = ignoreHitScript;
        a.isMainBullet = isMainBullet;
        a.isSecondaryBullet = isSecondaryBullet;
        a.hardPushSlideBlocks = hardPushSlideBlocks;
        return a;
    }

    /// <summary>
    /// Only the first instance builds the pools. It becomes bullets[0] and is cloned 59 times while
    /// inactive, so the clones also start inactive and skip this block once instance is set.
    /// </summary>
    void Awake()
    {
        if (!instance)
        {
            instance = this;

            gameObject.SetActive(false);

            Transform BulletHolder = new GameObject("BulletHolder").transform;
            BulletHolder.parent = GameObject.Find("GameAssets").transform;
            transform.parent = BulletHolder;

            bullets = new BulletScript[60];
            bullets[0] = this;
            for (int i = 1; i < bullets.Length; i++)
                bullets[i] = Instantiate(gameObject, BulletHolder).GetComponent<BulletScript>();

            slowBullets = new BulletScript[160];
            var slowBulletPrefab = Resources.Load("SlowBullet") as GameObject;
            for (int i = 0; i < slowBullets.Length; i++)
            {
                slowBullets[i] = Instantiate(slowBulletPrefab, BulletHolder).GetComponent<BulletScript>();
                slowBullets[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Loading a checkpoint or rebuilding the level clears any bullet in flight.
    /// </summary>
    void CheckpointLoad()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoad);
        LvlBuilderScript.levelJustBuilt.AddListener(CheckpointLoad);
    }

    void Update()
    {
        if (!hasHit)
        {
            transform.position += travelDir * bulletSpeed * RootScript.timescale;

            if (isSlowBullet)
            {
                // Perlin noise sampled with each bullet's random timeOffset makes slow bullets
                // pulse out of step with each other.
                float f = 1 + Mathf.PerlinNoise(Time.time * 10, 1 + timeOffset) * 0.6f;
                transform.localScale = new Vector3(f, f, 1);
                f = 0.5f + Mathf.PerlinNoise(Time.time * 10, 4 + timeOffset) * 0.5f;
                slowBulletInside.localScale = new Vector3(f, f, 1);
            }
            else
                transform.localScale = new Vector3(1, bulletWidth, Mathf.Clamp(transform.localScale.z + bulletSpeed * RootScript.timescale, 0, bulletLength));

            // The linecast covers the whole path travelled this frame, so a fast bullet cannot
            // skip thin colliders. Results come back nearest first.
            var hits = Physics2D.LinecastAll(prevPos, transform.position, layerMask);
            foreach (RaycastHit2D hit in hits)
            {
                bool doHitEffects = true;
                bool destroyBullet = true;
                var hitScript = hit.transform.GetComponent<HitScript>();
                // ignoreHitScript stops the same target being hit twice, for example on
                // consecutive frames while penetrating, or by a homing bullet leaving the enemy it
                // was fired from.
                if (hitScript && ignoreHitScript != hitScript)
                {
                    // -hit.normal is the direction the bullet arrived from.
                    if (hitScript.IsHitAllowedFromDirection(-hit.normal))
                    {
                        ignoreHitScript = hitScript;
                        // Explosive bullets deal strength 3 whatever their bulletStrength.
                        hitScript.DoHit(hitFriendly, hitUnfriendly, explodeOnImpact ? 3 : bulletStrength, travelDir, hit.normal, hit.point, false, false, this);
                        doHitEffects = hitScript.emitStandardEffectsOnHit;
                    }
                    else
                    {
                        if (hitScript.registerHitFromOtherDirsButDontDestroyBullet)
                            hitScript.DoHit(hitFriendly, hitUnfriendly, explodeOnImpact ? 3 : bulletStrength, travelDir, hit.normal, hit.point, false, false, this);
                        // A hit from a disallowed side lets the bullet pass, though the target may
                        // still register it.
                        destroyBullet = false;
                    }

                    if (forcePenetrate && !hitScript.stopForcePenetrateBullets && !hitScript.allowOnlyExplosiveHits)
                    {
                        // Force-penetrating bullets shorten their trail by the overshoot and jump
                        // 0.2 past the hit point, so the next linecast begins beyond the surface.
                        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z - Vector2.Distance(transform.position, hit.point));
                        transform.position = hit.point + (Vector2)travelDir * 0.2f;
                        destroyBullet = false;
                    }
                    else
                    {
                        // On targets that allow it, weak bullets (strength 1 or less) pass freely
                        // and strong ones lose 1 strength each. A strength-3 bullet passes two
                        // such targets and then, at 1, depends on destroyRegularBulletOnHit.
                        if (!hitScript.destroyRegularBulletOnHit && bulletStrength <= 1)
                            destroyBullet = false;
                        if (!hitScript.destroyStrongBulletOnHit && bulletStrength > 1)
                        {
                            bulletStrength--;
                            destroyBullet = false;
                        }
                    }
                }
                if (destroyBullet)
                {
                    // Follow-ups and effects are skipped when the target's pipe accepts entry from
                    // this normal.
                    if (hitScript == null || (hitScript != null && (hitScript.associatedPipeScript == null || !hitScript.associatedPipeScript.IsDirAllowedToEnter(hit.normal))))
                    {
                        // The bounce starts 0.05 back from the impact along the reflected
                        // direction. Its range drops by 75% of the distance already covered: a max
                        // of 20 hit at 8 leaves 14.
                        if (bounceOnImpact && Vector2.Distance(transform.position, bulletOrigin) < bulletMaxDist)
                        {
                            var b = FireNewBulletWithPreviousProperties(hit.point - (Vector2)travelDir * 0.05f, Vector2.Reflect(travelDir, hit.normal));
                            b.bulletMaxDist -= Vector2.Distance(transform.position, bulletOrigin) * 0.75f;
                            b.bounceOnImpact = true;
                            b.haveBounced = true;
                        }
                        if (explodeOnImpact)
                            EffectsScript.instance.ExplosionSmall(hit.point - (Vector2)travelDir * 0.1f, -travelDir, true, 5, false, false, true);
                        if (splinterOnImpact)
                        {
                            // i runs from 0 to 8, giving nine splinters fanned from -80 to +80
                            // degrees around the normal in 20-degree steps, each with ±10 degrees
                            // of jitter.
                            for (int i = 0; i <= 8; i++)
                            {
                                var b = FireBullet(hit.point - (Vector2)travelDir * 0.2f, hit.normal, Random.Range(1.8f, 2.2f), 1, Random.Range(3.8f, 4.3f), 20, -80 + i * 20 + Random.Range(-10f, 10f), false, true, false);
                                b.isSecondaryBullet = true;
                            }
                        }
                        // Picks the nearest living enemy other than the one hit and not yet in the
                        // chain. It must lie within bulletMaxDist and have a clear layer-6 line
                        // from a point 0.5 back along the path.
                        if (nrOfHomingEnemyBounces > 0 && hitScript != null && hitScript.GetComponent<EnemyScript>() != null)
                        {
                            EnemyScript nextTarget = null;
                            float nextTargetDist = float.MaxValue;
                            Vector2 savedBulletOrigin = hit.point - (Vector2)travelDir * 0.5f;
                            foreach (EnemyScript es in EnemyScript.allEnemyScripts)
                            {
                                float dist = Vector2.Distance(savedBulletOrigin, es.transform.position);
                                if (!es.dead && es.hitScript != hitScript && !homingEnemyBouncesIgnoreList.Contains(es) && dist < bulletMaxDist && dist < nextTargetDist && !Physics2D.Linecast(es.transform.position, savedBulletOrigin, (int)Mathf.Pow(2,6)))
                                {
                                    nextTarget = es;
                                    nextTargetDist = dist;
                                }
                            }
                            if (nextTarget != null)
                            {
                                Vector2 newTravelDir = ((Vector2)nextTarget.transform.position - (Vector2)hitScript.transform.position).normalized;
                                // The chained bullet starts 1 unit from the hit enemy toward the
                                // next target, at speed 4, with length equal to its range.
                                Vector2 bulletOrigin = (Vector2)hitScript.transform.position + newTravelDir * 1f;
                                EffectsScript.instance.WhiteFlash(hitScript.transform.position + Vector3.back * 0.15f, newTravelDir);
                                EffectsScript.instance.Sparks(hitScript.transform.position + Vector3.back * 0.17f, newTravelDir);
                                var b = BulletScript.FireBullet(bulletOrigin, newTravelDir, 4, bulletStrength, bulletMaxDist, bulletMaxDist, 0, false, true, false);
                                // Adding the target to the shared list before handing it on keeps
                                // every later link from choosing this enemy again.
                                homingEnemyBouncesIgnoreList.Add(nextTarget);
                                b.homingEnemyBouncesIgnoreList = homingEnemyBouncesIgnoreList;
                                b.nrOfHomingEnemyBounces = nrOfHomingEnemyBounces - 1;
                                b.bulletWidth = bulletWidth;
                                b.ignoreHitScript = hitScript;
                            }
                            // After a homing bounce, this bullet's trail retracts at 1.2 per
                            // timescale and is drawn 4 wide.
                            bulletSpeed = 1.2f;
                            bulletWidth = 4;
                        }
                        if (doHitEffects)
                        {
                            SFX.Play(SFX.instance.impactSounds, hit.point, 0.9f, 1.1f, 0.8f, 1f, false, 200);
                            EffectsScript.instance.Sparks(hit.point, -travelDir);
                            EffectsScript.instance.Smoke(hit.point, hit.normal);
                        }
                    }

                    // hasHit stops movement. The trail is shortened by the overshoot, the head
                    // snaps to the impact point, and the break ignores any farther hits.
                    hasHit = true;
                    transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z - Vector2.Distance(hit.point, transform.position));
                    transform.position = hit.point;

                    break;
                }
            }
            // Range limits are checked only on frames whose linecast found nothing.
            if (hits.Length == 0)
            {
                var dist = Vector2.Distance(transform.position, bulletOrigin);
                // A zig-zag segment stops exactly at zigZagDist and fires a continuation rotated
                // by zigZagAngle with the sign flipped each time. With a distance of 5, an angle
                // of 30 and a range of 20, segments alternate +30 and -30 and the next one gets a
                // range of 15.
                if (zigZagDist > 0 && dist > zigZagDist)
                {
                    transform.position = bulletOrigin + Vector3.ClampMagnitude(transform.position - bulletOrigin, zigZagDist);
                    transform.localScale = new Vector3(1, bulletWidth, Mathf.Clamp(transform.localScale.z, 0, zigZagDist));
                    hasHit = true;
                    var b = FireNewBulletWithPreviousProperties(transform.position, Quaternion.Euler(0, 0, zigZagAngle) * travelDir);
                    b.zigZagDist = zigZagDist;
                    b.zigZagAngle = -zigZagAngle;
                    b.bulletMaxDist = bulletMaxDist - zigZagDist;
                }
                else if (dist > bulletMaxDist)
                {
                    // Clamps the head to exactly bulletMaxDist from the origin.
                    transform.position = bulletOrigin + Vector3.ClampMagnitude(transform.position - bulletOrigin, bulletMaxDist);
                    transform.localScale = new Vector3(1, bulletWidth, Mathf.Clamp(transform.localScale.z, 0, bulletMaxDist));
                    hasHit = true;
                }
            }
        }
        else
        {
            // After a hit, the trail retracts at bulletSpeed per timescale and the bullet
            // deactivates, back in the pool, once z reaches 0.
            transform.localScale = new Vector3(1, bulletWidth, Mathf.Clamp(transform.localScale.z - bulletSpeed * RootScript.timescale, 0, bulletLength));
            if (transform.localScale.z <= 0)
                gameObject.SetActive(false);
        }
        // Updated in both branches so the next linecast starts where the bullet now is.
        prevPos = transform.position;
    }
}
