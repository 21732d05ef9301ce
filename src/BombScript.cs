/*
 * Runs a pickup-able bomb that grows in after spawning, lights its fuse when picked up or lightly
 * hit, and explodes when hit hard, hit while lit, squished, or when its fuse runs out. Update
 * drives the countdown and spawn growth and then reacts to the shared HitScript hit flag.
 * ResetBomb returns a reused bomb to an unlit, zero-scale state at a new position, and LateUpdate
 * keeps the fuse tip at the end of the scaled fuse. The timer counts down in timescale units from
 * maxTimer and also sets fuse length, fuse audio pitch and the late pulsing.
 */
using UnityEngine;

public class BombScript : MonoBehaviour
{
    private HitScript hitScript;
    private Transform shine;
    private Transform fuse;
    private Transform fuseTip;
    internal float invincibilityTimer;
    private bool ignited;
    internal float timer;
    /// <summary>
    /// 600 timescale units, the full fuse length.
    /// </summary>
    private const float maxTimer = 10f * 60f;
    private ParticleSystem particles;
    internal float spawnScale;
    private Collider2D theCollider;
    private FakePhysics fakePhysics;
    private PickUpObjectScript pickupScript;

    public AudioClip igniteSound;
    private AudioSource fuseAudio;

    public void ResetBomb(Vector3 pos)
    {
        fuseAudio.Stop();

        fakePhysics.TeleportToPos(pos);
        fakePhysics.enabled = true;
        ignited = false;
        timer = BombScript.maxTimer;
        pickupScript.isThrowing = false;
        pickupScript.touchedSinceThrow = true;
        pickupScript.ResetFakePhysics();

        theCollider.enabled = true;

        particles.gameObject.SetActive(false);
        // Zero scale with spawnScale 0 makes Update grow the bomb back in; until spawnScale
        // reaches 1, hits and squishing are ignored.
        transform.localScale = new Vector3(0f, 0f, 1f);
        spawnScale = 0f;
        CalculateFuse();
        gameObject.SetActive(true);
    }

    public void Ignite()
    {
        particles.gameObject.SetActive(true);

        fuseAudio.pitch = 0.8f;
        fuseAudio.Play();

        SFX.Play(igniteSound, transform.position, 0.9f, 1.1f, 0.8f);

        ignited = true;
    }

    private void CalculateFuse()
    {
        // Fuse length is the remaining fraction of the timer times 0.8, so timer 300 gives 0.4 and
        // a spent fuse has zero length.
        fuse.localScale = new Vector3(1f, Mathf.Clamp01(timer / BombScript.maxTimer * 1.0f) * 0.8f, 1f);
    }

    private void Awake()
    {
        hitScript = GetComponent<HitScript>();
        shine = transform.Find("Shine");
        fuse = transform.Find("Fuse");
        fuseTip = transform.Find("FuseTip");
        particles = fuseTip.Find("Particles").GetComponent<ParticleSystem>();
        particles.gameObject.SetActive(false);
        fakePhysics = GetComponent<FakePhysics>();
        theCollider = GetComponent<Collider2D>();
        pickupScript = GetComponent<PickUpObjectScript>();
        fuseAudio = GetComponent<AudioSource>();

        timer = BombScript.maxTimer;
        // Bombs placed in the scene start at full size; only ResetBomb starts the grow-in.
        spawnScale = 1f;
        CalculateFuse();

        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);
    }

    private void Update()
    {
        if (invincibilityTimer > 0f)
        {
            invincibilityTimer -= RootScript.timescale;
        }

        if (spawnScale < 1f)
        {
            // Damping toward 1 and then adding a fixed 0.05 step makes the grow-in finish in
            // finite time; the clamp stops it exactly at 1.
            spawnScale = Dampen.Damp(1f, spawnScale, 0.05f);
            spawnScale = Mathf.Clamp01(spawnScale + 0.05f * RootScript.timescale);
            transform.localScale = new Vector3(spawnScale, spawnScale, 1f);
        }
        else
        {
            if (fakePhysics.isSquished)
            {
                // A squished, fully grown bomb drops its fuse to zero so the ignited branch below
                // detonates it this same frame.
                invincibilityTimer = 0f;
                ignited = true;
                timer = 0f;
            }
        }

        // The !ignited check keeps Ignite from restarting the fuse audio every frame while the
        // bomb is held.
        if (!ignited && PickUpObjectScript.currentlyPickedUp != null && PickUpObjectScript.currentlyPickedUp.transform == transform)
        {
            Ignite();
        }

        if (ignited)
        {
            timer -= RootScript.timescale;
            CalculateFuse();

            // Pitch falls linearly from 1 at a full fuse to 0.4 at zero; timer 300 gives 0.7.
            fuseAudio.pitch = 1f - (1f - timer / BombScript.maxTimer) * 0.6f;

            // The last 30% of the fuse, below 180 units.
            if (timer < BombScript.maxTimer * 0.3f)
            {
                // The pulse amplitude is zero until the timer drops below 130 and grows to 0.4 at
                // zero, while the phase term speeds up the wobble as the fuse burns down.
                float pulseScale = 1f + Mathf.Sin(timer + (1f - Mathf.Clamp01(timer / (0.3f * BombScript.maxTimer))) * 30f) * ((1f - Mathf.Clamp01(timer / 130f)) * 0.4f);
                transform.localScale = new Vector3(pulseScale, pulseScale, 1f);

                fuseAudio.pitch += (pulseScale - 1f) * 0.4f;
            }
            if (timer <= 0f)
            {
                // Releases the bomb from the player's hold before it detonates itself through its
                // own HitScript.
                if (PickUpObjectScript.currentlyPickedUp == pickupScript)
                {
                    PickUpObjectScript.currentlyPickedUp = null;
                }
                hitScript.DoHit(true, true, 1f, Vector3.up, Vector3.up, transform.position, true, true);
            }
        }
        // Keeps the shine fixed in world rotation however the bomb turns.
        shine.rotation = Quaternion.Euler(0f, 0f, 0f);

        if (hitScript.hit)
        {
            // Hits during the invincibility window or the grow-in are consumed with no effect.
            if (invincibilityTimer <= 0f && spawnScale >= 1f)
            {
                // A hit stronger than 1, or any hit while lit, explodes the bomb; a weaker hit on
                // an unlit bomb lights it, nudges it 0.1 along the hit and 0.1 up, and cuts the
                // fuse to 180.
                if (hitScript.hitStrength > 1f || ignited)
                {
                    EffectsScript.instance.Explosion(transform.position, hitScript.hitDirection, true, 7f);
                    gameObject.SetActive(false);
                }
                else
                {
                    Ignite();

                    fakePhysics.speed += hitScript.hitDirection.normalized * (2f / 20f) + Vector3.up * (2f / 20f);
                    timer = BombScript.maxTimer * 0.3f;
                }
            }
            // Clearing the flag makes each hit handled once.
            hitScript.hit = false;
        }
    }

    private void LateUpdate()
    {
        // Places the tip at the fuse's end; multiplying by the bomb's own y-scale keeps it
        // attached during the grow-in and the pulse.
        fuseTip.position = fuse.position + fuse.up * fuse.localScale.y * transform.localScale.y;
        fuseTip.rotation = fuse.rotation;
    }
}
