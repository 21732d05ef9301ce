/*
 * Drives a swarm enemy made of a head object and 51 SwarmerScript children. A ring of 24 circle
 * casts records how far the swarm may spread in each direction. GetSwarmPos reads that ring by
 * blending neighbouring entries, and Update refreshes four entries per frame. Update runs one of
 * three modes: a death shake ending in an explosion, an attached mode in which the head flies back
 * to startParent and docks, or a detached mode. The detached mode revives the swarmers once,
 * steers the head and ends when every swarmer is dead. Kill, DetachHead and ResetForFinalBoss
 * switch between these modes from outside.
 */
using Facepunch.Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class SwarmScript : MonoBehaviour
{
    /// <summary>
    /// A boss starts docked on its parent and is not counted in the enemy totals. When its swarmers
    /// run out it returns to its parent instead of dying.
    /// </summary>
    public bool isBoss;
    /// <summary>
    /// True while the head should be, or is, docked on startParent; the detached branch of Update
    /// runs only while this is false.
    /// </summary>
    private bool attachHead;
    /// <summary>
    /// Guards the one-time setup of each mode change. Left set while attached, it makes the next
    /// detached frame revive the swarmers; cleared while detached, it makes the next attached frame
    /// switch the AI off once.
    /// </summary>
    private bool attachHeadDoOnce;
    /// <summary>
    /// Parent the head docks on; captured in Start for a boss and again in ResetForFinalBoss.
    /// </summary>
    internal Transform startParent;

    /// <summary>
    /// Time spent detached, in RootScript.timescale units; a boss re-docks once this passes 600.
    /// </summary>
    private float bossTimer;

    /// <summary>
    /// Ring of 24 samples written by SetPoint, one per direction from GetPointDir;
    /// circlePointDistance holds the free distance for each, at most swarmRadius.
    /// </summary>
    private Vector2[] circlePoints;
    private float[] circlePointDistance;
    private const int nrOfPoints = 24;
    /// <summary>
    /// Next ring index for SetPoint to refresh; advanced four steps per detached frame and wrapped
    /// at nrOfPoints.
    /// </summary>
    private int pointToUpdate;

    private AiScript ai;
    private FakePhysics fakePhysics;
    internal HitScript hitScript;

    internal bool dead;
    private float deadTimer;
    private Vector3 deadPos;

    /// <summary>
    /// Holds the "Swarmer" template child plus its 50 copies, 51 entries in all, filled once in
    /// Start.
    /// </summary>
    private List<SwarmerScript> swarmers = new List<SwarmerScript>();
    internal bool playerInRange;

    public float swarmRadius = 8;

    public AudioClip bulletHitSound;
    public AudioClip dyingSound;
    internal AudioSource idleSoundSource;

    /// <summary>
    /// Until this is set, Update only waits for ai.activated; a boss has it set from Start.
    /// </summary>
    internal bool hasBeenActivated;

    /// <summary>
    /// Releases a docked head. With attachHead cleared, the next Update takes the detached branch,
    /// whose first frame revives the swarmers. Reparenting to the root makes transform.parent
    /// differ from startParent, so a later re-dock has to fly back.
    /// </summary>
    public void DetachHead()
    {
        attachHead = false;
        transform.parent = transform.root;
    }

    /// <summary>
    /// Starts the death sequence that Update plays out; deadPos is the centre the shake jitters
    /// around. Only non-boss kills add to RootScript.nrOfEnemiesKilled, matching Start, which
    /// counts only non-boss enemies in nrOfEnemies.
    /// </summary>
    public void Kill()
    {
        if (!isBoss)
        {
            RootScript.nrOfEnemiesKilled++;
        }
        dead = true;
        SFX.Play(dyingSound, transform.position, 0.9f, 1.1f, 0.8f, 1, false, 128);
        deadPos = transform.position;
        deadTimer = 0;

    }

    /// <summary>
    /// Unit direction for ring index pIndex, the 24 directions spaced 15 degrees apart
    /// counterclockwise from +x; index 6 gives 6 / 24 * 360 = 90 degrees, straight up.
    /// </summary>
    private Vector2 GetPointDir(int pIndex)
    {
        float angle = pIndex / (float)nrOfPoints * 360;
        Vector2 dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)).normalized;
        return dir;
    }

    /// <summary>
    /// Casts a circle of radius 0.5 from the head toward ring direction pIndex, up to swarmRadius,
    /// against fakePhysics.layerMask. On a hit it stores the circle centre at contact and the
    /// distance travelled, so the stored distance stops short of the wall by the cast radius. With
    /// nothing in the way it stores the full swarmRadius.
    /// </summary>
    private void SetPoint(int pIndex)
    {
        Vector2 dir = GetPointDir(pIndex);
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, 0.5f, dir, swarmRadius, fakePhysics.layerMask);
        if (hit)
        {
            circlePoints[pIndex] = hit.centroid;
            circlePointDistance[pIndex] = hit.distance;
        }
        else
        {
            circlePoints[pIndex] = (Vector2)transform.position + dir * swarmRadius;
            circlePointDistance[pIndex] = swarmRadius;
        }

    }

    /// <summary>
    /// Returns a point at the given angle in degrees around the head, dist times as far out as the
    /// ring allows there. Angle 100 gives floatId 100 / 360 * 24 = 6.67, so the distances of
    /// samples 6 and 7 are blended with weight 0.67 toward 7. index1 indexes the arrays without
    /// wrapping, so angle must lie in [0, 360); index2 wraps, so index 23 pairs with 0.
    /// </summary>
    public Vector2 GetSwarmPos(float angle, float dist)
    {
        float floatId = angle / 360 * nrOfPoints;

        int index1 = Mathf.FloorToInt(floatId);
        int index2 = (int)Mathf.Repeat(index1 + 1, nrOfPoints);
        floatId -= index1;
        float distance1 = circlePointDistance[index1];
        float distance2 = circlePointDistance[index2];
        float finalDistance = Mathf.Lerp(distance1, distance2, floatId) * dist;
        return (Vector2)transform.position + new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad) * finalDistance, Mathf.Sin(angle * Mathf.Deg2Rad) * finalDistance);
    }

    /// <summary>
    /// Fills the whole ring once so GetSwarmPos has data before the first Update, then builds the
    /// swarm and sets the starting mode.
    /// </summary>
    private void Start()
    {
        ai = GetComponent<AiScript>();
        fakePhysics = GetComponent<FakePhysics>();
        hitScript = GetComponent<HitScript>();
        idleSoundSource = GetComponent<AudioSource>();

        circlePoints = new Vector2[nrOfPoints];
        circlePointDistance = new float[nrOfPoints];


        for (int i = 0; i < nrOfPoints; i++)
        {
            SetPoint(i);
        }

        // The existing "Swarmer" child stays a member of the swarm and also serves as the template
        // for 50 clones parented to the head.
        GameObject swarmerPrefab = transform.Find("Swarmer").gameObject;
        swarmers.Add(swarmerPrefab.GetComponent<SwarmerScript>());
        for (int i = 0; i < 50; i++)
        {
            GameObject newSwarmer = Instantiate(swarmerPrefab, transform);
            swarmers.Add(newSwarmer.GetComponent<SwarmerScript>());
        }

        // A boss begins docked. attachHead and attachHeadDoOnce are both true and its parent is
        // still startParent, so Update's attached branch changes nothing until DetachHead is
        // called.
        if (isBoss)
        {
            hasBeenActivated = true;
            startParent = transform.parent;
            foreach (var swarmer in swarmers)
            {
                swarmer.gameObject.SetActive(false);
            }
            ai.enabled = false;
            fakePhysics.enabled = false;
            attachHead = true;
            attachHeadDoOnce = true;
        }
        else
        {
            RootScript.nrOfEnemies++;
        }

        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    /// <summary>
    /// Puts the head back into the docked state on its current parent, half a unit above it, with
    /// swarmers hidden and AI and physics off. ai is assigned only in Start, so this does nothing
    /// before Start has run.
    /// </summary>
    public void ResetForFinalBoss()
    {
        if (ai != null)
        {
            startParent = transform.parent;
            transform.localPosition = Vector3.up * 0.5f;
            foreach (var swarmer in swarmers)
            {
                swarmer.gameObject.SetActive(false);
            }
            ai.enabled = false;
            fakePhysics.enabled = false;
            attachHead = true;
            attachHeadDoOnce = true;
        }
    }

    void Update()
    {
        // Death sequence: deadTimer grows by RootScript.timescale, and the return keeps the living
        // logic from running while dying.
        if (dead)
        {
            deadTimer += RootScript.timescale;

            // The shake ramps from 0 to 1 over 80 timescale units. Perlin noise moves the head up
            // to ±2.5 units times that amount around deadPos, while scale grows toward 1.4 and the
            // tilt range widens.
            float deadShakeAmount = Mathf.Clamp01(deadTimer / 80);
            transform.position = deadPos + new Vector3(
                (-2.5f + Mathf.PerlinNoise(deadTimer * 10, 3) * 5) * deadShakeAmount,
                (-2.5f + Mathf.PerlinNoise(deadTimer * 10, 4) * 5) * deadShakeAmount);
            transform.localScale = Vector3.one * (1 + deadShakeAmount * 0.4f);
            transform.rotation = Quaternion.Euler(0, 0, -5 + Mathf.PerlinNoise(deadTimer * 10, 5) * (10 + 20 * deadShakeAmount));
            // At full shake every live swarmer is hit, an explosion spawns at deadPos and the
            // whole object is deactivated.
            if (deadShakeAmount >= 1)
            {
                foreach (var swarmer in swarmers)
                {
                    if (swarmer.hitScript != null && !swarmer.dead)
                    {
                        swarmer.hitScript.DoHit(true, true, 1, (swarmer.transform.position - transform.position).normalized, Vector3.up, swarmer.transform.position, false, true, null, Random.Range(0f, 5f));
                    }
                }

                EffectsScript.instance.Explosion(deadPos, Vector3.up, false);
                gameObject.SetActive(false);
            }
            return;
        }

        // The swarm stays idle until the AI activates; the flag then latches, so later frames skip
        // this check.
        if (!hasBeenActivated)
        {

            if (ai.activated)
            {
                hasBeenActivated = true;
            }

            return;
        }

        // A boss measures straight-line distance to the player itself instead of taking
        // ai.playerDist.
        float dist;
        if (isBoss)
        {
            dist = Vector2.Distance(transform.position, PlayerScript.instance.transform.position);
        }
        else
        {
            dist = ai.playerDist;
        }

        playerInRange = dist < swarmRadius + 0.5f;
        if (playerInRange)
        {
            if (ai.canSeePlayer || isBoss)
            {
                // Contact damage: the player is hit within 2.5 units if the AI can see the player
                // or this is a boss. The direction passed points from the head to the player.
                if (dist < 2.5f)
                {
                    PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
                }
            }

        }


        // Blocks checkpoint saving on any frame in which this enemy can see the player.
        if (ai.canSeePlayer)
        {
            PlayerScript.instance.dontSaveCheckpoint = true;
        }

        if (attachHead)
        {
            // First attached frame after a detached phase: marks the player as seen, stops the AI
            // and idle sound, and turns physics on so the head can fly home. Setting
            // attachHeadDoOnce keeps this to one run and arms the revival block for the next
            // detach.
            if (!attachHeadDoOnce)
            {
                ai.hasSeenPlayer = true;
                ai.enabled = false;
                idleSoundSource.Stop();
                fakePhysics.enabled = true;

                attachHeadDoOnce = true;
            }

            if (transform.parent != startParent)
            {
                // The home target is half a unit along startParent's up axis, the same local
                // position the head snaps to when docking.
                ai.attentionPos = startParent.transform.position + startParent.up * 0.5f;
                float attentionDist = Vector2.Distance(transform.position, ai.attentionPos);


                // Within 2 units, physics is switched off and position and rotation are damped
                // toward the dock. Under 0.1 units the head is reparented and snapped to the exact
                // local pose, and every swarmer not yet dead is hit, so no swarmer survives
                // docking.
                if (attentionDist < 2)
                {

                    fakePhysics.enabled = false;

                    transform.position = Dampen.Damp((Vector3)ai.attentionPos, transform.position, 0.3f);

                    transform.rotation = Dampen.Damp(startParent.rotation, transform.rotation, 0.3f);



                    if (attentionDist < 0.1f)
                    {
                        transform.parent = startParent;
                        transform.localPosition = Vector3.up * 0.5f;
                        transform.localRotation = Quaternion.Euler(0, 0, 0);
                        foreach (var swarmer in swarmers)
                        {
                            if (!swarmer.dead)
                            {
                                {
                                    swarmer.hitScript.DoHit(true, true, 1, (swarmer.transform.position - transform.position).normalized, Vector3.up, swarmer.transform.position, false, true, null, Random.Range(0f, 5f));

                                }

                            }
                        }
                    }
                }
                else
                {
                    // Beyond 2 units the head flies home with a small circling force and a pull of
                    // 0.016 per timescale unit toward the target. Speed is capped at 0.16, twice
                    // the detached cap, and the return skips the ring refresh.
                    fakePhysics.speed += new Vector3(
                        Mathf.Cos(Time.time * 4) * 0.005f * RootScript.timescale,
                        Mathf.Sin(Time.time * 4) * 0.005f * RootScript.timescale);

                    fakePhysics.speed += ((Vector3)ai.attentionPos - transform.position).normalized * 0.016f * RootScript.timescale;
                    fakePhysics.speed = Vector3.ClampMagnitude(fakePhysics.speed, 0.16f);
                    return;
                }


            }

        }
        else
        {
            // First detached frame: every swarmer is revived at the head's position with its
            // collider and hit flag reset. AI and physics come back on, and bossTimer restarts
            // from 0.
            if (attachHeadDoOnce)
            {
                //Only do once
                foreach (var swarmer in swarmers)
                {
                    swarmer.dead = false;

                    if (swarmer.theCollider != null)
                    {
                        swarmer.theCollider.enabled = true;
                    }

                    swarmer.transform.position = transform.position;
                    if (swarmer.hitScript != null)
                    {
                        swarmer.hitScript.hit = false;

                    }
                    swarmer.gameObject.SetActive(true);

                }

                ai.enabled = true;
                fakePhysics.enabled = true;
                bossTimer = 0;

                hitScript.hit = false;
                idleSoundSource.Play();
                attachHeadDoOnce = false;
            }

            // With timescale 1, a boss re-docks after 600 frames detached even if swarmers
            // survive.
            if (isBoss)
            {
                bossTimer += RootScript.timescale;
                if (bossTimer > 600)
                {
                    attachHead = true;
                }
            }

            // When no swarmer is alive, a boss goes back to its dock, while any other swarm dies
            // through Kill.
            bool alive = false;
            foreach (var swarmer in swarmers)
            {
                if (!swarmer.dead)
                {
                    alive = true;
                    break;
                }
            }

            if (!alive)
            {
                if (isBoss)
                {
                    attachHead = true;
                }
                else
                {
                    Kill();
                }
            }

            // Steering adds a slow circling drift, then a pull of 0.01 per timescale unit toward
            // ai.attentionPos once the player has been seen. Speed is then capped at 0.08.
            fakePhysics.speed += new Vector3(
                        Mathf.Cos(Time.time * 3) * 0.003f * RootScript.timescale,
                        Mathf.Sin(Time.time * 3) * 0.003f * RootScript.timescale);

            if (ai.hasSeenPlayer)
            {
                //If has seen player, approach player
                fakePhysics.speed += ((Vector3)ai.attentionPos - transform.position).normalized * 0.01f * RootScript.timescale;
            }
            fakePhysics.speed = Vector3.ClampMagnitude(fakePhysics.speed, 0.08f);

            // Wall avoidance: each collider within 8 units on the layer mask gives its closest
            // point, and the head is pushed away by (1 - d / 8) divided by the collider count. The
            // vertical factor is 0.05 against 0.025 horizontally, so one wall 4 units to the right
            // pushes 0.5 * 0.025 = 0.0125 per timescale unit leftward. This runs after the cap, so
            // the push can carry speed past 0.08 for that frame.
            List<Vector2> colliderPoints = new List<Vector2>();
            foreach (var collider in Physics2D.OverlapCircleAll(transform.position, 8, fakePhysics.layerMask))
            {
                var cp = collider.ClosestPoint(transform.position);
                Debug.DrawLine(transform.position, cp, Color.blue);
                colliderPoints.Add(cp);
            }

            foreach (var point in colliderPoints)
            {
                Vector2 dir = point - (Vector2)transform.position;
                float fDist = Mathf.Clamp01(dir.magnitude / 8);
                if (fDist < 1)
                {
                    Vector2 normDir = dir.normalized;
                    fakePhysics.speed.x -= normDir.x * (1 - fDist) * (1f / colliderPoints.Count) * 0.025f * RootScript.timescale;
                    fakePhysics.speed.y -= normDir.y * (1 - fDist) * (1f / colliderPoints.Count) * 0.05f * RootScript.timescale; ;
                }
            }

            // A hit on the head knocks it back by 0.3 times the hit direction and kills just one
            // live swarmer, the first in list order. Only a non-boss clears the hit flag here.
            if (hitScript.hit)
            {
                fakePhysics.speed += hitScript.hitDirection * 0.3f;
                SFX.Play(bulletHitSound, transform.position, 0.7f, 1.4f, 0.7f, 1, false, 128);
                foreach (var swarmer in swarmers)
                {
                    if (swarmer.hitScript != null && !swarmer.dead)
                    {
                        swarmer.hitScript.DoHit(true, true, 1, (swarmer.transform.position - transform.position).normalized, Vector3.up, swarmer.transform.position, false, true, null, Random.Range(0f, 5f));
                        break;
                    }
                }
                if (!isBoss)
                {
                    hitScript.hit = false;
                }

            }
            // Tilts the head against its horizontal speed at 200 degrees per unit, so the 0.08 cap
            // gives about 16 degrees, plus a sway of up to 20 degrees.
            transform.rotation = Dampen.Damp(Quaternion.Euler(0, 0, -fakePhysics.speed.x * 200 + Mathf.Cos(1 + Time.time * 3) * -20), transform.rotation, 0.3f);

            // Refreshes four ring samples per frame, so all 24 are renewed every six detached
            // frames.
            for (int i = 0; i < 4; i++)
            {
                SetPoint(pointToUpdate);
                pointToUpdate = (int)Mathf.Repeat(pointToUpdate + 1, nrOfPoints);
            }
        }


    }
}
