/*
 * Runs a singleton effect that bursts blood particles out from a start point and draws them into
 * an end point. Start clones two child templates into 32 particles and hides the object.
 * TriggerBloodMagic flashes, resets progress and shows the object. Each Update advances lerpValue
 * by 1/60 per timescale unit and lays the particles out again. Once every particle reaches the
 * target, the object deactivates and finishedAnim is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodMagicScript : MonoBehaviour
{
    public static BloodMagicScript instance;

    private List<Transform> bParticles = new List<Transform>();
    public AnimationCurve animCurve;
    float lerpValue = 0;
    Vector3 targetPos;
    internal bool finishedAnim = false;

    public void TriggerBloodMagic(Vector3 startPos, Vector3 endPos)
    {
        EffectsScript.instance.WhiteFlashBig(startPos + Vector3.back * 0.05f, Vector3.up);
        EffectsScript.instance.Sparks(startPos + Vector3.back * 0.06f, Vector3.up);

        finishedAnim = false;

        transform.position = startPos;
        lerpValue = 0;

        targetPos = endPos;
        CalculateParticles();
        gameObject.SetActive(true);
    }

    private void Awake()
    {
        instance = this;
    }
    void Start()
    {
        bParticles.Add(transform.Find("Blood1"));
        bParticles.Add(transform.Find("Blood2"));

        // Thirty clones, each picked at random from the two templates, plus the templates
        // themselves make 32 particles.
        for (int i = 0; i < 30; i++)
        {
            bParticles.Add(Instantiate(Random.value > 0.5f ? bParticles[0].gameObject : bParticles[1].gameObject, transform).transform);
        }

        gameObject.SetActive(false);
    }

    private void CalculateParticles()
    {
        bool allAtTarget = true;
        for (int i = 0; i < bParticles.Count; i++)
        {
            // Each particle starts later by a Perlin-based delay of up to about 1.2, so they
            // arrive staggered. For example, noise of 0.5 gives a 0.6 delay, so at lerpValue 1
            // that particle is at 0.4.
            float myLerpValue = Mathf.Clamp01(lerpValue - (Mathf.PerlinNoise(i * .14f, 10)) * 1.2f);
            if (myLerpValue < 1) allAtTarget = false;

            float angle = i * (360f / bParticles.Count) * Mathf.Deg2Rad;
            // The outward offset grows with progress at evenly spread angles while the Lerp toward
            // targetPos also grows, so particles fan out and then converge.
            Vector3 randomLocation = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0).normalized * myLerpValue * 40 * Mathf.PerlinNoise(i * .3f, 5);

            bParticles[i].position = Vector3.Lerp(transform.position + randomLocation, targetPos, myLerpValue);
            float f = animCurve.Evaluate(myLerpValue) * 5;
            bParticles[i].localScale = new Vector3(f, f, 1);
        }
        if (allAtTarget)
        {
            finishedAnim = true;
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        lerpValue += 1f / 60f * RootScript.timescale;
        CalculateParticles();
    }
}
