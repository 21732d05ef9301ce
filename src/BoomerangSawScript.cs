/*
 * Runs a spinning saw whose behaviour depends on its MeshRenderer being enabled: the first enabled
 * frame turns on its collider, and the first disabled frame puts it back at its start position.
 * While not launched, it hits solid and living-enemy colliders within a 1-unit circle every 3
 * timescale units and sends back bullets that hit it. LaunchSaw flings it outward until it passes
 * 20 units from an attach point above its parent, after which the allowed radius shrinks to reel
 * it in. A launch is ignored while one is already in flight.
 */
using UnityEngine;

public class BoomerangSawScript : MonoBehaviour
{
    private MeshRenderer theMeshRenderer;
    private bool theMeshRendererEnabledDoOnce;
    private CircleCollider2D theCollider;
    private HitScript hitScript;
    private float attackTimer;
    private Vector3 startPos;
    private Vector3 speed;
    internal bool launched;
    private Vector3 fakePos;
    private Vector3 launchedFromPos;
    private bool doReturn;
    private float maxRadius;

    public void LaunchSaw(Vector3 dir)
    {
        if (!launched)
        {
            // The speed per timescale unit is 1.5 times dir, so the length of dir also scales it.
            speed = dir * 1.5f;
            fakePos = transform.position;
            launchedFromPos = transform.position;
            doReturn = false;
            maxRadius = 20f;
            launched = true;
        }
    }

    private void Start()
    {
        theMeshRenderer = GetComponent<MeshRenderer>();
        theCollider = GetComponent<CircleCollider2D>();
        theCollider.enabled = false;
        startPos = transform.localPosition;
        hitScript = GetComponent<HitScript>();
    }

    private void LateUpdate()
    {
        if (theMeshRenderer.enabled)
        {
            if (!theMeshRendererEnabledDoOnce)
            {
                theCollider.enabled = true;
                theMeshRendererEnabledDoOnce = true;
            }

            transform.localRotation = transform.localRotation * Quaternion.Euler(0f, 0f, 12f * RootScript.timescale);
            if (launched)
            {
                // The flight position is kept in fakePos and written to the transform each frame.
                fakePos += speed * RootScript.timescale;
                
                // The attach point is 1.3 units along the parent's up axis and moves with the
                // parent.
                Vector3 attachPos = transform.parent.position + transform.parent.up * 1.3f;

                if (Vector2.Distance(fakePos, attachPos) > maxRadius)
                {
                    doReturn = true;
                }

                if (doReturn)
                {
                    // The radius shrinks 1.5 per unit, so from 20 the reel-in takes about 13.3
                    // units; the saw keeps its direction from the attach point while being pulled
                    // in.
                    maxRadius = Mathf.Max(maxRadius - 1.5f * RootScript.timescale, 0);
                    fakePos = attachPos + (fakePos - attachPos).normalized * maxRadius;
                    if (maxRadius <= 0)
                    {
                        transform.localPosition = startPos;
                        fakePos = transform.position;
                        launched = false;
                    }
                }

                transform.position = fakePos;

                // Returning here skips the contact attack and bullet return while the saw is in
                // flight.
                return;
            }
            attackTimer -= RootScript.timescale;
            if (attackTimer <= 0f)
            {
                // Both layer masks are combined so one overlap test finds solids and living
                // enemies.
                Collider2D[] touching = Physics2D.OverlapCircleAll(transform.position, 1f, (int)LayerMasks.solid | (int)LayerMasks.livingEnemy);
                for (int i = 0; i < touching.Length; i++)
                {
                    if (touching[i] != theCollider)
                    {
                        HitScript targetHit = touching[i].GetComponent<HitScript>();
                        if (targetHit)
                        {
                            // The hit direction is the player's aim direction, not the direction
                            // from the saw to the target.
                            targetHit.DoHit(false, true, 4f, PlayerScript.instance.aimDir, -PlayerScript.instance.aimDir, transform.position, false, false, null);
                        }
                    }
                }
                attackTimer = 3f;
            }
            if (hitScript.hit)
            {
                if (hitScript.hitBullet != null)
                {
                    // The returned bullet is fired opposite the incoming bullet's travel, starting
                    // 0.1 units back along its path.
                    Vector3 travel = -hitScript.hitBullet.travelDir;
                    BulletScript.FireBullet(hitScript.hitBullet.transform.position + travel * 0.1f, travel, 0.9f, 1f, 1f, 15f, Random.Range(-5f, 5f), false, true, true);
                }
                hitScript.hit = false;
                return;
            }
        }
        else if (theMeshRendererEnabledDoOnce)
        {
            // Runs once when the renderer turns off: resets position, cancels any launch and
            // disables the collider.
            transform.localPosition = startPos;
            launched = false;
            theCollider.enabled = false;
            theMeshRendererEnabledDoOnce = false;
        }
    }
}
