/*
 * Animates the marker drawn at a level's start or end: three orbiting circles joined by lines, a
 * centre ring, a triangle, particles and, for end points, sound. Each frame the player's distance
 * sets an open amount. That amount spreads the circles, grows the triangle, swaps a wobbling spin
 * for a spring that settles the ring, and fades audio in. A start point also adds distance over
 * time until it closes and deactivates itself.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class StartEndPointVisualsScript : MonoBehaviour
{
    //Settings
    public bool isStartPoint;

    float startTimer;
    float startTimerNormalized;
    /// <summary>
    /// Stays 1 for end points; start points scale every size and distance by it as they fade out.
    /// </summary>
    float startTimerNormalizedInverted = 1f;
    float angleOffset;
    float angleOffsetSpeed;

    //Local circles
    ConsistentLineCircleScript lineCircle;
    List<Circle> circles = new List<Circle>();
    Transform triangle;
    ParticleSystem theParticles;
    AudioSource openAudio, loopAudio;
    bool openAudioDoOnce, loopAudioDoOnce;

    private void Start()
    {
        lineCircle = transform.Find("ConsistentLineCircle").GetComponent<ConsistentLineCircleScript>();
        circles.Add(new Circle(transform.Find("Circle1")));
        circles.Add(new Circle(transform.Find("Circle2")));
        circles.Add(new Circle(transform.Find("Circle3")));
        triangle = transform.Find("Triangle");
        theParticles = transform.Find("Particles").GetComponent<ParticleSystem>();

        if (!isStartPoint)
        {
            openAudio = transform.Find("Open").GetComponent<AudioSource>();
            loopAudio = transform.Find("Loop").GetComponent<AudioSource>();
        }
    }

    //Circle visuals
    class Circle
    {
        public Transform transform;
        Transform outer, inner;
        public Transform line;
        static float outlineThickness = 0.1f;

        //Constructor
        public Circle(Transform circleHolder)
        {
            transform = circleHolder;
            outer = circleHolder.Find("Outer");
            inner = circleHolder.Find("Inner");
            line = circleHolder.Find("Line");
        }

        public void SetSize(float size)
        {
            // The outer disc is 0.1 larger than the inner one, leaving an outline around it.
            outer.localScale = new Vector3(size + outlineThickness, size + outlineThickness, 1);
            inner.localScale = new Vector3(size, size, 1);
        }

        public void SetPosition(float centerDistance, float angle)
        {
            transform.localPosition = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad) * centerDistance,
                                                  Mathf.Sin(angle * Mathf.Deg2Rad) * centerDistance);
        }

        public void SetLine(Vector3 targetPos)
        {
            Vector3 dif = targetPos - line.position;
            line.up = dif.normalized;
            // Points the line's up axis at the target and sets its y scale to the world distance
            // between them.
            line.localScale = new Vector3(1, dif.magnitude, 1);
        }
    }

    void Update()
    {
        float distFromPlayer = Vector2.Distance(PlayerScript.instance.transform.position, transform.position);

        //Start settings
        if (isStartPoint)
        {
            startTimer += RootScript.timescale;
            // Holds at 0 for 30 ticks and then rises to 1 over the next 60. A start point
            // therefore vanishes 90 ticks after it starts updating, and looks up to 20 units
            // further away on the way.
            startTimerNormalized = Mathf.Clamp(-30f + startTimer, 0f, 60f) / 60f;
            startTimerNormalizedInverted = 1f - startTimerNormalized;

            if (startTimerNormalizedInverted <= 0f) gameObject.SetActive(false);

            distFromPlayer += startTimerNormalized * 20f;
        }

        //Open
        float openAmount = 1 - Mathf.Clamp01((distFromPlayer - 4) / 10f);

        //Close
        float closeAmount = 1 - openAmount;

        //Other better values
        float circleDist = Mathf.Lerp(1f + (Mathf.Sin(Time.time * 1.8f) * 0.5f), 2f, openAmount) * startTimerNormalizedInverted;
        // The open amount is 1 within 4 units of the player and 0 beyond 14, so 9 units gives 0.5.
        // When closed, the circles pulse between 0.5 and 1.5 from the centre, and as the amount
        // rises they settle at 2.
        float circleDistOuter = Mathf.Lerp(1f + (Mathf.Sin(-1.1f + (Time.time * 1.8f)) * 0.5f), 2f, openAmount) * startTimerNormalizedInverted;

        lineCircle.SetCircleSize(circleDist, 1 - (openAmount * 0.5f), openAmount, 2);

        //Triangle pop-up
        float triangleSize = Mathf.Clamp01(-0.6f + (openAmount * 1.6f));
        // The triangle appears once the open amount passes 0.375, reaches full size at 1, and
        // points at the second circle.
        triangle.localScale = new Vector3(triangleSize, triangleSize, 1);
        triangle.up = circles[1].transform.localPosition;

        //Close rotation
        if (openAmount < 0.5f)
        {
            angleOffsetSpeed = (1f + (1f + Mathf.Sin(Time.time * 3.6f)) * 0.6f) * closeAmount;
            angleOffset += angleOffsetSpeed * RootScript.timescale;
            // While mostly closed, the spin speed swings between 1 and 2.2 times the close amount,
            // and the angle is kept between 0 and 360.
            angleOffset = Mathf.Repeat(angleOffset, 360f);
        }
        else //Open rotation
        {
            // Once half open, a damped spring pulls the angle toward 360. This lines the circles
            // up again at their base angles of -30, 90 and 210 degrees.
            angleOffsetSpeed += Dampen.DampAdd(360f, angleOffset, 0.005f);
            angleOffsetSpeed *= Mathf.Pow(0.9f, RootScript.timescale);
            angleOffset += angleOffsetSpeed * RootScript.timescale;
        }

        //Particles
        if (openAmount > 0.8f)
        {
            if (!theParticles.isPlaying)
            {
                theParticles.Play();
            }

            //Open audio (Do once)
            if (!openAudioDoOnce)
            {
                if (!isStartPoint)
                {
                    openAudio.pitch = Random.Range(0.8f, 1.2f);
                    openAudio.volume = Random.Range(0.5f, 1f);
                    openAudio.Play();
                }

                // Set for start points too; an end point plays its open sound once each time the
                // open amount rises above 0.8.
                openAudioDoOnce = true;
            }
        }
        else //Reset for next time
        {
            openAudioDoOnce = false;

            if (theParticles.isPlaying)
            {
                theParticles.Stop();
            }
        }

        //Loop audio
        if (!isStartPoint)
        {
            if (openAmount > 0.05f)
            {
                loopAudio.volume = Mathf.Clamp01(openAmount * 2f);
                // Loop volume is full from half open, and pitch rises from 0.5 to 1.
                loopAudio.pitch = 0.5f + (openAmount * 0.5f);

                if (!loopAudioDoOnce)
                {
                    loopAudio.Play();
                    loopAudioDoOnce = true;
                }
            }
            else if (loopAudioDoOnce)
            {
                loopAudio.Stop();
                loopAudioDoOnce = false;
            }
        }

        //Other circles
        for (int i = 0; i < circles.Count; i++)
        {
            circles[i].SetPosition(circleDistOuter, angleOffset + -30f + (120f * i));
            circles[i].SetSize((0.35f + (Mathf.Sin(-2.8f + (Time.time * 1.8f)) * 0.15f * closeAmount)) * startTimerNormalizedInverted);

            //Set connecting line
            Vector3 lineTarget = circles[(int)Mathf.Repeat(i + 1, circles.Count)].transform.position;
            // Each line runs to the next circle, wrapping from the last to the first, so the three
            // lines form a triangle.
            circles[i].SetLine(lineTarget);
        }

        //Wobble
        if (!isStartPoint)
        {
            // End points drift by up to 0.3 units while closed and hold still when fully open.
            transform.localPosition = new Vector3(Mathf.Sin(Time.time * 1.66f) * 0.3f,
                                                  Mathf.Sin(0.66f + (Time.time * 0.88f)) * 0.3f, 0f) * closeAmount;
        }
    }
}
