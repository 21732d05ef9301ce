/*
 * A boss state machine keyed on curMove: -2 waits for an IO input, -1 is an intro that opens the
 * health bar and shakes the screen, and 0 is the first move, which here only counts time. Once the
 * boss starts, the camera focuses on the boss area each frame. LateUpdate handles hits once the
 * boss has started, updates the health bar and marks the boss dead at zero health. Update then
 * shakes it in place, and after deadTimer passes 160 it fires the IO output, explodes and
 * deactivates.
 */
using UnityEngine;

public class BossTemplate : MonoBehaviour
{
    private int curMove = -2;
    private bool hasBeenActivated;
    private IOScript io;
    private BossAreaScript bossArea;
    private HitScript hitScript;
    private float health;
    private const float maxHealth = 1f * 160f;
    private bool dead;
    private float deadTimer;
    private Vector3 deadPos;
    private int prevMove;
    private int curMoveStage;
    private bool changeMoveDoOnce;
    private float timer;

    private void ChangeMove(int moveNr)
    {
        // Only positive moves are saved as prevMove, so -2, -1 and 0 are never saved.
        if (curMove > 0)
        {
            prevMove = curMove;
        }
        curMove = moveNr;
        curMoveStage = 0;
        changeMoveDoOnce = false;
        timer = 0f;
    }

    private void Start()
    {
        io = GetComponent<IOScript>();
        bossArea = GetComponent<BossAreaScript>();
        hitScript = GetComponent<HitScript>();
        health = maxHealth;
    }

    private void Update()
    {
        if (dead)
        {
            deadTimer += RootScript.timescale;
            // The death jitter of plus or minus 0.5 ramps up over 120 timescale units.
            transform.position = deadPos + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f)) * Mathf.Clamp01(deadTimer / (30f * 4f));
            if (deadTimer > maxHealth)
            {
                io.ActivateOutput();
                EffectsScript.instance.Explosion(transform.position, Vector3.up, false, 10f);
                gameObject.SetActive(false);
                return;
            }
        }
        else
        {
            if (curMove != -2)
            {
                CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up, new Vector2(0.5f, 0.65f), 0f);
            }
            if (curMove == -2)
            {
                if (io.IsInputActive())
                {
                    hasBeenActivated = true;
                    ChangeMove(-1);
                    return;
                }
            }
            else
            {
                if (curMove == -1)
                {
                    if (!changeMoveDoOnce)
                    {
                        BossHealthBarScript.instance.DoActivate("BOSS NAME");
                        changeMoveDoOnce = true;
                    }
                    timer += RootScript.timescale;
                    // The intro lasts 120 units, and the screen shakes during the first 60.
                    if (timer > 2f * 60f)
                    {
                        ChangeMove(0);
                    }
                    if (timer < 1f * 60f)
                    {
                        CameraScript.instance.Screenshake(0.4f);
                        return;
                    }
                }
                else
                {
                    if (curMove == 0)
                    {
                        if (!changeMoveDoOnce)
                        {
                            changeMoveDoOnce = true;
                        }
                        timer += RootScript.timescale;
                    }
                }
            }
        }
    }

    private void LateUpdate()
    {
        if (!dead && hitScript.hit)
        {
            // Hits before the boss starts are cleared without dealing damage.
            if (curMove != -2)
            {
                health -= hitScript.hitStrength;
                // Health is passed as a fraction; 120 of 160 fills three quarters of the bar.
                BossHealthBarScript.instance.SetHealth(health / maxHealth);
                EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);
                CameraScript.instance.Screenshake(0.05f);
                CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);
                if (health <= 0f)
                {
                    // Starts closing the health bar while the death animation plays.
                    BossHealthBarScript.instance.activated = false;
                    deadPos = transform.position;
                    dead = true;
                }
            }
            hitScript.hit = false;
        }
    }
}
