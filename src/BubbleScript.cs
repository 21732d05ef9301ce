/*
 * Simulates a floating bubble the player can board. When the player comes within range and no
 * bubble is active, this instance becomes the shared active bubble, grows, and is pulled toward
 * the player each frame. Bubbles push one another apart through the static list of enabled
 * instances. Their scale wobbles on a damped spring, and a bubble bursts (deactivates) when a
 * circle overlap against layers 6 and 9 finds something. Bubbles flagged as spawning at Start
 * first grow out from their start point along spawnDir, and entering edit mode destroys spawned
 * bubbles and resets placed ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class BubbleScript : MonoBehaviour
{
    /// <summary>
    /// The one bubble currently holding the player, or null. It is shared by all instances, so only
    /// one bubble can be boarded at a time.
    /// </summary>
    public static BubbleScript activeBubble;

    internal FakePhysics fakePhysics;
    private Transform outside;
    private Transform inside;
    private float targetScale;
    [HideInInspector]
    internal Vector2 scale;
    [HideInInspector]
    internal Vector2 scaleSpeed;
    /// <summary>
    /// Multiplies the burst-check radius. Boarding sets it to 0.1 and it climbs back to 1, so a
    /// freshly boarded bubble near a wall does not burst at once.
    /// </summary>
    private float initialBoardingScale;
    private Vector3 startPos;
    [HideInInspector]
    internal bool isSpawning;
    [HideInInspector]
    internal Vector3 spawnDir;
    [HideInInspector]
    internal float spawnTimer;
    private bool isSpawned;
    private float ranTimeOffset;
    private LayerMask layerMask;
    /// <summary>
    /// Every enabled bubble, kept in step by OnEnable and OnDisable, and used for mutual repulsion
    /// in Update.
    /// </summary>
    static List<BubbleScript> allBubbles = new List<BubbleScript>();

    public AudioClip enterSound;
    public AudioClip burstSound;

    /// <summary>
    /// Spawned bubbles only exist at play time, so they are destroyed here; placed bubbles return
    /// to their starting state instead.
    /// </summary>
    void enterEditMode()
    {
        activeBubble = null;

        if (isSpawned)
            Destroy(gameObject);
        else
            ResetBubble();
    }

    void OnEnable()
    {
        allBubbles.Add(this);
    }
    void OnDisable()
    {
        allBubbles.Remove(this);
    }
    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        CheckpointHandlerScript.componentsToHandle.Remove(this);
    }

    void Start()
    {
        fakePhysics = GetComponent<FakePhysics>();
        outside = transform.Find("Outside");
        inside = transform.Find("Inside");
        // 2^6 + 2^9 = 64 + 512, a mask holding layers 6 and 9.
        layerMask = (int)Mathf.Pow(2,6) + (int)Mathf.Pow(2,9);
        ranTimeOffset = Random.Range(0f, 10f);

        // startPos must be captured before ResetBubble, which moves the bubble back to it.
        startPos = transform.position;
        ResetBubble();
        // isSpawning is read as it stands at Start, so isSpawned stays true after the spawn
        // animation clears isSpawning. A spawned bubble then starts at scale 0.05.
        isSpawned = isSpawning;
        if (isSpawned)
        {
            targetScale = 0.05f;
            scale = Vector2.one * targetScale;
            UpdateBubbleGraphics();
        }

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void ResetBubble()
    {
        initialBoardingScale = 1f;

        targetScale = 1f;
        scale = Vector2.one * targetScale;

        transform.position = startPos;
        // The chained assignment zeroes both the movement speed and the scale spring speed.
        fakePhysics.speed = scaleSpeed = Vector2.zero;

        UpdateBubbleGraphics();

        // Re-enables a bubble that was hidden by BurstBubble.
        gameObject.SetActive(true);
    }

    public void BurstBubble()
    {
        if (activeBubble == this)
            activeBubble = null;

        SFX.Play(burstSound, transform.position, 0.6f, 1.4f, 0.7f, 1f);

        gameObject.SetActive(false);
    }
    
    public void UpdateBubbleGraphics()
    {
        // This can be called before Start has looked up the children, so they are found on first
        // use.
        if (outside == null)
        {
            outside = transform.Find("Outside");
            inside = transform.Find("Inside");
        }
        outside.localScale = new Vector3(scale.x, scale.y, 1);
        // The inner part is 0.05 smaller on each axis than the outer one, leaving a rim.
        inside.localScale = new Vector3(scale.x-0.05f, scale.y-0.05f, 1);
    }

    void Update()
    {
        if (!LvlEditorScript.editMode)
        {
            if (isSpawning)
            {
                // The timer rises by 1/120 per unit of timescale, so at timescale 1 the spawn
                // takes 120 frames before the clamp holds it at 1.
                spawnTimer = Mathf.Clamp01(spawnTimer + 1f / 120 * RootScript.timescale);
                transform.position = startPos + spawnDir * transform.localScale.magnitude * spawnTimer;
                targetScale = 0.05f + spawnTimer;

                scaleSpeed.x += Random.Range(-0.01f, 0.01f);
                scaleSpeed.y += Random.Range(-0.01f, 0.01f);

                if (spawnTimer >= 1f)
                {
                    // Once grown, the bubble drifts on along spawnDir at 0.01 per frame.
                    fakePhysics.speed = spawnDir * 1f / 100;
                    isSpawning = false;
                }
            }
            else
            {
                if (activeBubble == this)
                {
                    targetScale = 2;
                    fakePhysics.speed += Dampen.DampAdd(PlayerScript.instance.transform.position, transform.position, 0.2f);
                    // Raising the damping to the power of timescale keeps the decay consistent:
                    // speed loses 20% at timescale 1 and 36% at timescale 2.
                    fakePhysics.speed *= Mathf.Pow(0.8f, RootScript.timescale);
                    if (initialBoardingScale < 1)
                        initialBoardingScale = Mathf.Clamp01(initialBoardingScale + 0.05f * RootScript.timescale);
                }
                else
                {
                    targetScale = 1f;
                    fakePhysics.speed *= Mathf.Pow(0.95f, RootScript.timescale);

                    // Boarding range is 1 unit while the player is on the ground and 2 units while
                    // airborne.
                    if (activeBubble == null && Vector2.Distance(PlayerScript.instance.transform.position, transform.position) < (PlayerScript.instance.onGround ? 1 : 2))
                    {
                        PlayerScript.instance.isShootJumping = false;
                        PlayerScript.instance.fakePhysics.speed *= Mathf.Pow(0.4f, RootScript.timescale);
                        initialBoardingScale = 0.1f;
                        // On boarding, every collider on the mask within 3 units replaces the
                        // player's speed with pushes of 1/40 away from its closest point.
                        var hits = Physics2D.OverlapCircleAll(transform.position, 3f, layerMask);
                        if (hits.Length != 0)
                            PlayerScript.instance.fakePhysics.speed = Vector3.zero;
                        foreach (Collider2D c in hits)
                            PlayerScript.instance.fakePhysics.speed += (transform.position - (Vector3)c.ClosestPoint(transform.position)).normalized * 1f / 40;
                        SFX.Play(enterSound, transform.position, 0.6f, 1.4f, 0.7f, 1f);
                        activeBubble = this;
                    }
                }

                foreach (BubbleScript bubble in allBubbles)
                {
                    if (bubble != this && bubble != null)
                    {
                        Vector2 dif = transform.position - bubble.transform.position;
                        // f compares the distance with the sum of both target scales minus 0.2.
                        // Two bubbles of target 1 repel below 1.8 units apart; at 0.9 apart f is
                        // 0.5, giving a push of 0.005 per timescale.
                        float f = Mathf.Clamp01(dif.magnitude / (targetScale + bubble.targetScale - 0.2f));
                        if (f < 1)
                            fakePhysics.speed += (Vector3)dif.normalized * (1-f) * 1f / 100 * RootScript.timescale;
                    }
                }

                transform.position += fakePhysics.speed * RootScript.timescale;
                // The burst radius shrinks while boarding. An active bubble just boarded checks 2
                // * 0.1 - 0.1 = 0.1.
                if (Physics2D.OverlapCircle(transform.position, targetScale * initialBoardingScale - 0.1f, layerMask))
                    BurstBubble();
            }
            // Two sine waves with different rates and a random phase give each bubble its own
            // wobble.
            scaleSpeed += new Vector2(Mathf.Sin(ranTimeOffset + Time.time * 2), Mathf.Sin(ranTimeOffset * 0.5f + Time.time * 2.3f)) * 0.014f * RootScript.timescale;
            // Both terms are negative, so faster movement squashes the scale on that axis.
            var stretch = new Vector2(-Mathf.Abs(fakePhysics.speed.x), -Mathf.Abs(fakePhysics.speed.y));
            scaleSpeed += stretch * 0.08f * RootScript.timescale;
        }

        // The spring also runs in edit mode, so the scale still settles toward targetScale.
        scaleSpeed += Dampen.DampAdd(Vector2.one * targetScale, scale, 0.2f);
        scaleSpeed *= Mathf.Pow(0.8f, RootScript.timescale);
        scale += scaleSpeed * RootScript.timescale;

        UpdateBubbleGraphics();
    }
}
