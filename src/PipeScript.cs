/*
 * Lets the player and bullets travel through chains of pipe tiles. The first pipe of a chain to
 * run Start finds its neighbours with physics overlap tests and gathers every linked pipe into one
 * shared PipeNetwork. It then orders that network from a start pipe to an end pipe and gives those
 * two ends a HitScript and a visible arrow. Outside edit mode, Update on an end pipe re-fires
 * bullets that hit it out of the opposite end. A pipe the player touches from an allowed side
 * becomes the static activePipe, and its Update then moves the player from pipe to pipe and
 * releases them past the far end.
 */
using System.Collections.Generic;
using UnityEngine;

public class PipeScript : MonoBehaviour
{
    /// <summary>
    /// A turn piece connects its back (-up) to its right side; a straight piece connects its back
    /// (-up) to its front (up).
    /// </summary>
    public bool isTurn = false;

    /// <summary>
    /// Shared by every pipe of one chain. A non-null value also marks the pipe as claimed, so
    /// CheckForConnectedPipe skips it and its own Start skips the network build.
    /// </summary>
    PipeNetwork partOfPipeNetwork;

    /// <summary>
    /// Set in the order pipes were found while the network was built; the ordered network list is
    /// later rebuilt from these links.
    /// </summary>
    PipeScript previousPipe;
    PipeScript nextPipe;

    HitScript hitScript;

    public AudioClip[] pipeEnterSounds;
    public AudioClip shootThroughSound;

    /// <summary>
    /// The single pipe currently carrying the player; while it is set, no other pipe starts a new
    /// trip.
    /// </summary>
    public static PipeScript activePipe;

    /// <summary>
    /// Samples one point two units from the pipe centre. Forward means along right for a turn and
    /// along up for a straight piece; backward is always along -up. Returns the PipeScript found
    /// there only if it is not yet in a network, unless ignoreNetworkCheck is set.
    /// </summary>
    PipeScript CheckForConnectedPipe(bool checkForward, bool ignoreNetworkCheck = false)
    {
        Collider2D coll = null;

        if(checkForward)
        {
            if(isTurn)
            {
                coll = Physics2D.OverlapPoint(transform.position + transform.right * 2);
            }
            else
            {
                coll = Physics2D.OverlapPoint(transform.position + transform.up * 2);
            }
        }
        else
        {
            coll = Physics2D.OverlapPoint(transform.position - transform.up * 2);
        }

        if(coll)
        {
            PipeScript pipe = coll.GetComponent<PipeScript>();

            if (pipe != null)
            {
                if (ignoreNetworkCheck || pipe.partOfPipeNetwork == null)
                {
                    return pipe;
                }
            }
        }

        return null;
    }

    void Awake()
    {
        // Pipes placed under the object named lvlHolder start with both arrows hidden; Start turns
        // one arrow back on for each chain end.
        if(transform.parent.name == "lvlHolder")
        {
            transform.Find("ArrowUp").gameObject.SetActive(false);
            transform.Find("ArrowDown").gameObject.SetActive(false);
        }
    }

    void Start()
    {
        // Only the first pipe of a chain to run Start builds the network; every pipe it claims
        // gets this field set and skips this block.
        if(partOfPipeNetwork == null)
        {
            partOfPipeNetwork = new PipeNetwork();

            partOfPipeNetwork.pipes.Add(this);

            // Makes two walks out from this pipe: the first prefers the forward neighbour and the
            // second the backward one, and each falls back to the other side. Claimed pipes are
            // never returned, so each walk stops when no unclaimed neighbour is left. Each newly
            // found pipe is linked after the pipe it was found from.
            for(int i = 0; i < 2; ++i)
            {
                PipeScript pipe = this;

                while (pipe != null || pipe == this)
                {
                    PipeScript prevPipe = pipe;
                    PipeScript nextPipe = pipe.CheckForConnectedPipe(i == 0);

                    if(nextPipe == null)
                    {
                        pipe = pipe.CheckForConnectedPipe(i != 0);
                    }
                    else
                    {
                        pipe = nextPipe;
                    }

                    if (pipe != null)
                    {
                        partOfPipeNetwork.pipes.Add(pipe);
                        pipe.partOfPipeNetwork = partOfPipeNetwork;
                        pipe.previousPipe = prevPipe;
                        prevPipe.nextPipe = pipe;
                    }
                }
            }

            Color debugNetworkColor = new Color(Random.value, Random.value, Random.value, 1);

            foreach (PipeScript p in partOfPipeNetwork.pipes)
            {
                // The first listed pipe with no next link becomes the start pipe and gets the
                // HitScript that catches bullets at that end.
                if (p.nextPipe == null)
                {
                    partOfPipeNetwork.startPipe = p;

                    p.hitScript = p.gameObject.AddComponent<HitScript>();
                    p.hitScript.emitStandardEffectsOnHit = false;
                    p.hitScript.associatedPipeScript = p;
                    break;
                }
            }

            // Rebuilds the chain as an ordered list by stepping from the start pipe to whichever
            // linked neighbour is not yet listed; the last pipe reached is the end pipe.
            List<PipeScript> pipes = new List<PipeScript>();

            pipes.Add(partOfPipeNetwork.startPipe);

            if (partOfPipeNetwork.startPipe.previousPipe != null)
            {
                pipes.Add(partOfPipeNetwork.startPipe.previousPipe);
            }

            PipeScript pipeToCheck = partOfPipeNetwork.startPipe.previousPipe;

            while (pipeToCheck != null)
            {
                if (pipeToCheck.previousPipe != null && (!pipes.Contains(pipeToCheck.previousPipe)))
                {
                    pipeToCheck = pipeToCheck.previousPipe;
                    pipes.Add(pipeToCheck);
                }
                else if (pipeToCheck.nextPipe != null && (!pipes.Contains(pipeToCheck.nextPipe)))
                {
                    pipeToCheck = pipeToCheck.nextPipe;
                    pipes.Add(pipeToCheck);
                }
                else
                {
                    pipeToCheck = null;
                }
            }

            partOfPipeNetwork.endPipe = pipes[pipes.Count - 1];

            // In a one-pipe chain the start and end are the same pipe, which already has its
            // HitScript.
            if(partOfPipeNetwork.endPipe != partOfPipeNetwork.startPipe)
            {
                partOfPipeNetwork.endPipe.hitScript = partOfPipeNetwork.endPipe.gameObject.AddComponent<HitScript>();
                partOfPipeNetwork.endPipe.hitScript.emitStandardEffectsOnHit = false;
                partOfPipeNetwork.endPipe.hitScript.associatedPipeScript = partOfPipeNetwork.endPipe;
            }

            // The arrow shown depends on whether any pipe sits behind the chain end, whether or
            // not that pipe is in this network.
            if(partOfPipeNetwork.startPipe.CheckForConnectedPipe(false, true))
            {
                partOfPipeNetwork.startPipe.transform.Find("ArrowUp").gameObject.SetActive(true);
            }
            else
            {
                partOfPipeNetwork.startPipe.transform.Find("ArrowDown").gameObject.SetActive(true);
            }

            if(partOfPipeNetwork.endPipe.CheckForConnectedPipe(false, true))
            {
                partOfPipeNetwork.endPipe.transform.Find("ArrowUp").gameObject.SetActive(true);
            }
            else
            {
                partOfPipeNetwork.endPipe.transform.Find("ArrowDown").gameObject.SetActive(true);
            }
            // From here on, index 0 is the start pipe and the last index is the end pipe;
            // ActivatePipe and Update rely on this.
            partOfPipeNetwork.pipes = pipes;
        }
    }

    /// <summary>
    /// Starts a trip at whichever end the player entered. From the end pipe the index counts down
    /// from Count - 1; from the start pipe it counts up from 0. The first leg lerps the player from
    /// their current position to that pipe's centre at speed 0.15 while the player shrinks toward
    /// half scale.
    /// </summary>
    void ActivatePipe()
    {
        SFX.Play(pipeEnterSounds, transform.position, 0.9f, 1.1f, 0.8f, 1f, false, 128);

        PlayerScript.instance.pipeTravelAudio.pitch = Random.Range(0.7f, 0.8f);
        PlayerScript.instance.pipeTravelAudio.volume = Random.Range(0.5f, 0.75f);
        PlayerScript.instance.pipeTravelAudio.Play();

        transitionAmount = 0;
        transitionSpeed = 0.15f;

        playerScaleAmount = 1f;
        targetPlayerScaleAmount = 0.5f;

        if(partOfPipeNetwork.endPipe == this)
        {
            curPipeInNetwork = partOfPipeNetwork.pipes.Count - 1;
            travelDir = -1;

            activePipe = this;
        }
        else if(partOfPipeNetwork.startPipe == this)
        {
            curPipeInNetwork = 0;
            travelDir = 1;

            activePipe = this;
        }

        transitionFrom = PlayerScript.instance.transform.position;
        transitionTo = partOfPipeNetwork.pipes[curPipeInNetwork].transform.position;
    }

    /// <summary>
    /// A turn sends input close to its up axis (dot above 0.99, within about 8 degrees) out along
    /// right, and sends anything else out along -up. A straight piece keeps the direction
    /// unchanged.
    /// </summary>
    public Vector2 GetOutgoingDir(Vector2 incomingDir)
    {
        incomingDir = incomingDir.normalized;

        if (isTurn)
        {
            if (Vector2.Dot(incomingDir, transform.up) > 0.99f)
            {
                return transform.right;
            }
            else
            {
                return -transform.up;
            }
        }
        else
        {
            return incomingDir;
        }
    }

    /// <summary>
    /// Trip state, meaningful only while this pipe is activePipe.
    /// </summary>
    int curPipeInNetwork;
    int travelDir;

    /// <summary>
    /// Player scale during the trip, damped toward targetPlayerScaleAmount every frame.
    /// </summary>
    internal float playerScaleAmount;
    float targetPlayerScaleAmount;

    Vector2 transitionFrom;
    Vector2 transitionTo;

    float transitionAmount;
    float transitionSpeed;

    Vector2 playerTouchDir;

    void Update()
    {
        if(!LvlEditorScript.editMode)
        {
            if (hitScript != null)
            {
                // hit is cleared after processing, so each hit reported by HitScript causes at
                // most one re-fire or one burst of sparks.
                if (hitScript.hit)
                {
                    // The hit normal points out of the surface, so its negation is the direction
                    // the bullet was travelling into the pipe.
                    if (IsDirAllowedToEnter(hitScript.hitNormal))
                    {
                        if (hitScript.hitBullet != null)
                        {
                            if (this == partOfPipeNetwork.startPipe)
                            {
                                // A bullet entering the start pipe leaves from the end pipe. The
                                // new bullet is placed 1.1 units out along the network's exit
                                // direction plus a random sideways offset between -0.5 and 0.5,
                                // and is reset to a plain main bullet.
                                Vector3 outgoingPos = partOfPipeNetwork.GetEndPipeExitDir(-hitScript.hitNormal);

                                BulletScript b = hitScript.hitBullet.FireNewBulletWithPreviousProperties(partOfPipeNetwork.endPipe.transform.position + outgoingPos * 1.1f + (Vector3)Vector2.Perpendicular(outgoingPos) * Random.Range(-0.5f, 0.5f), outgoingPos);
                                b.isMainBullet = true;
                                b.zigZagAngle = 0;
                                b.isSecondaryBullet = false;
                            }
                            else if(this == partOfPipeNetwork.endPipe)
                            {
                                Vector3 outgoingPos = partOfPipeNetwork.GetStartPipeExitDir(-hitScript.hitNormal);

                                BulletScript b = hitScript.hitBullet.FireNewBulletWithPreviousProperties(partOfPipeNetwork.startPipe.transform.position + outgoingPos * 1.1f + (Vector3)Vector2.Perpendicular(outgoingPos) * Random.Range(-0.5f, 0.5f), outgoingPos);
                                b.isMainBullet = true;
                                b.zigZagAngle = 0;
                                b.isSecondaryBullet = false;
                            }

                            SFX.Play(shootThroughSound, transform.position, 0.9f, 1.1f, 0.8f, 1f, false, 128);
                        }
                    }
                    else
                    {
                        // Hits on a side that is not an opening produce only sparks and smoke.
                        EffectsScript.instance.Sparks(hitScript.hitPos, -hitScript.hitDirection);
                        EffectsScript.instance.Smoke(hitScript.hitPos, hitScript.hitNormal);
                    }

                    hitScript.hit = false;
                }
            }

            if (activePipe == this)
            {
                // Shrinking uses damping factor 0.3; growing back to full size uses 0.5.
                playerScaleAmount = Dampen.Damp(targetPlayerScaleAmount, playerScaleAmount, targetPlayerScaleAmount == 1 ? 0.5f : 0.3f);

                // Progress and speed scale with RootScript.timescale. Speed grows by 0.015 per
                // frame from 0.15 and is capped at 0.3, so at timescale 1 it reaches the cap after
                // 10 frames.
                transitionAmount += transitionSpeed * RootScript.timescale;

                transitionSpeed = Mathf.Clamp(transitionSpeed + 0.015f * RootScript.timescale, 0, 0.3f);

                PlayerScript.instance.transform.position = Vector2.Lerp(transitionFrom, transitionTo, transitionAmount);

                // Zeroing the player's own speed every frame keeps their physics from moving them
                // off the path.
                PlayerScript.instance.fakePhysics.speed = Vector2.zero;

                // The leg ends each time progress passes 1. Subtracting 1 keeps the overshoot: for
                // example, 1.2 starts the next leg at 0.2.
                if (transitionAmount > 1)
                {
                    curPipeInNetwork += travelDir;
                    transitionAmount--;

                    // Direction of the leg just finished, used to choose the exit direction and
                    // the release velocity.
                    Vector2 dir = (transitionTo - transitionFrom).normalized;

                    transitionFrom = transitionTo;

                    const float speedFast = 0.45f;
                    const float speedSlow = 0.3f;

                    // While the index is in range, the next leg goes to that pipe's centre.
                    if (curPipeInNetwork >= 0 && curPipeInNetwork <= partOfPipeNetwork.pipes.Count - 1)
                    {
                        transitionTo = partOfPipeNetwork.pipes[curPipeInNetwork].transform.position;
                    }
                    else if(curPipeInNetwork >= -1 && curPipeInNetwork <= partOfPipeNetwork.pipes.Count)
                    {
                        // One step past either end (index -1 or Count), the leg leads 2.1 units
                        // outside the exit pipe. If a collider sits 1.1 units outside, travelDir
                        // flips and the player comes back through the chain; otherwise the player
                        // grows back to full size.
                        Vector2 exitDir;
                        Vector2 outsidePos;

                        if (travelDir == -1)
                        {
                            exitDir = partOfPipeNetwork.GetStartPipeExitDir(dir);
                            outsidePos = partOfPipeNetwork.startPipe.transform.position;

                            transitionTo = outsidePos + exitDir * 2.1f;
                        }
                        else
                        {
                            exitDir = partOfPipeNetwork.GetEndPipeExitDir(dir);
                            outsidePos = partOfPipeNetwork.endPipe.transform.position;

                            transitionTo = outsidePos + exitDir * 2.1f;
                        }

                        if (Physics2D.OverlapPoint(outsidePos + exitDir * 1.1f))
                        {
                            travelDir *= -1;
                        }
                        else
                        {
                            targetPlayerScaleAmount = 1f;
                        }
                    }
                    else
                    {
                        // Two steps past the end, the player is released along the last leg's
                        // direction and the trip ends. The release speed is 0.45 only when that
                        // direction was exactly up, and 0.3 otherwise.
                        if(dir == Vector2.up)
                        {
                            PlayerScript.instance.fakePhysics.speed = dir * speedFast;
                        }
                        else
                        {
                            PlayerScript.instance.fakePhysics.speed = dir * speedSlow;
                        }

                        activePipe = null;
                        SFX.Play(pipeEnterSounds, transform.position, 0.4f, 0.6f, 0.6f, 0.8f, false, 128);
                        PlayerScript.instance.pipeTravelAudio.Stop();
                    }
                }
            }
            else
            {
                // Entry needs no trip in progress, contact with this pipe, and a touch direction
                // that does not point along the player's last nonzero velocity (dot at most 0).
                // The touch direction must also be one of this pipe's openings.
                if (activePipe == null)
                {
                    if(PlayerScript.instance.IsTransformTouching(transform, out playerTouchDir))
                    {
                        if(Vector2.Dot(playerTouchDir, PlayerScript.instance.fakePhysics.prevSpeedThatWasntZero.normalized) <= 0)
                        {
                            if(IsDirAllowedToEnter(playerTouchDir))
                            {
                                ActivatePipe();
                            }                            
                        }
                    }
                }
            }
        }     
    }

    /// <summary>
    /// Every pipe accepts directions within dot 0.99 of -up; a straight piece also accepts up, and
    /// a turn also accepts right. For example, an unrotated turn accepts (1,0) and rejects (0,1).
    /// </summary>
    public bool IsDirAllowedToEnter(Vector2 inDir)
    {
        if (Vector2.Dot(inDir, -transform.up) > 0.99f)
        {
            return true;
        }

        if (!isTurn)
        {
            if (Vector2.Dot(inDir, transform.up) > 0.99f)
            {
                return true;
            }
        }
        else
        {
            if (Vector2.Dot(inDir, transform.right) > 0.99f)
            {
                return true;
            }
        }

        return false;
    }
}
