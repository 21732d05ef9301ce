/*
 * Animates an eye: the iris eases toward a target point and grows as the target nears, and the eye
 * squashes shut and open at random intervals. Idle, the target is a random nearby point; engaged,
 * it alternates between small random shifts and following the player.
 */
using UnityEngine;

public class SawBossEyeScript : MonoBehaviour
{
	public bool engaged;

    Transform eye;
    Transform iris;

	float blinkTimer;

	Vector2 eyeTarget;
	float eyeTimer;
	bool lookAtPlayer;

    void Start()
    {
        eye = transform;
        iris = eye.Find("Iris");
    }

    void Update()
    {
        if (eyeTimer > 0)
        {
            if (lookAtPlayer)
            {
                eyeTarget = PlayerScript.instance.transform.position;
            }
            eyeTimer -= RootScript.timescale;
        }
        else
        {
            // When the timer runs out: not engaged picks a point within 10 units for 40–80 ticks.
            // Engaged, it either shifts the target up to 5 units for 20–60 ticks or tracks the
            // player for 30–120 ticks, each with even odds.
            if (!engaged || Random.value > .5)
            {
                if (!engaged)
                {
                    eyeTarget = new Vector2(transform.position.x + Random.Range(-10f, 10f), transform.position.y + Random.Range(-10f, 10f));
                    eyeTimer = Random.Range(40f, 80f); ;
                }
                else
                {
                    eyeTarget.x += Random.Range(-5f, 5f);
                    eyeTarget.y += Random.Range(-5f, 5f);
                    eyeTimer = Random.Range(20f, 60f);
                }
                lookAtPlayer = false;
            }
            else
            {
                lookAtPlayer = true;
                eyeTimer = Random.Range(30f, 120f);
            }
        }

        Vector2 dif = eyeTarget - (Vector2)transform.position;
        float dist = Vector2.Distance(eyeTarget, transform.position);

        // Offset scaled by 0.02 and capped at 0.5, with vertical movement flattened to 30%; a
        // target 20 units right gives an iris offset of 0.4.
        dif *= .02f;
        Vector3 targetPos = Vector3.ClampMagnitude(new Vector3(dif.x, dif.y, 0f), .5f);
        targetPos.y *= .3f;
        iris.localPosition = Dampen.Damp(targetPos, iris.localPosition, .5f);
        // At distance 0 the iris scales to 1.5 × 0.95, and at 30 units or more it scales to 0.8 ×
        // 0.9.
        float dif2 = 1 - Mathf.Clamp01(dist / 30f);
        iris.localScale = Dampen.Damp(new Vector3(.8f + dif2 * .7f, .9f + dif2 * .15f, 1f), iris.localScale, .05f);

        blinkTimer -= RootScript.timescale;
        if (blinkTimer < 0f)
        {
            // As blinkTimer runs from 0 to -4, the height shrinks by |sin(t·π/4)|, fully closed at
            // -2; at -4 it reopens and the next blink is set 30–240 ticks ahead.
            eye.localScale = new Vector3(1f, 1f - (Mathf.Clamp01(Mathf.Abs(Mathf.Sin(-blinkTimer / 4 * Mathf.PI)))), 1f);
            if (blinkTimer <= -4f)
            {
                eye.localScale = Vector3.one;
                blinkTimer = Random.Range(30f, 240f);
            }
        }
    }
}
