/*
 * Draws a ring from 32 stretched segment transforms cloned from the "Line" child. The ring either
 * grows or shrinks in Update, or gets its size from SetCircleSize. TriggerCircle starts a new
 * animated ring. The segments are built in Start, which must run before any ring can be drawn.
 */
using UnityEngine;

public class ConsistentLineCircleScript : MonoBehaviour
{
    public AnimationCurve sizeCurve;
    public bool expand;
    public float initialSize;

    Transform[] line;
    /// <summary>
    /// 32 segments of 11.25° each make up 360°.
    /// </summary>
    const int segments = 32;

    public float targetSize = 30;
    public float speed = 1;

    float circleSize = 10;
    float circleThickness = 1;
    float thicknessMultiplier = 1;

    public bool controlExternally;

    /// <summary>
    /// Sets size and thickness directly, with Perlin wiggle along the ring; used when
    /// controlExternally stops Update from changing them.
    /// </summary>
    public void SetCircleSize(float size, float thickness, float wiggle, float wiggleSpeed)
    {
        circleThickness = thickness;
        circleSize = size;

        SetCircle(wiggle, wiggleSpeed);

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Starts at zero thickness; thickness then follows sizeCurve scaled by this multiplier.
    /// </summary>
    public void TriggerCircle(float startSize, float endSize, float moveSpeed = 1.3f, float thickness = 0.4f)
    {
        circleThickness = 0;
        circleSize = initialSize = startSize;
        targetSize = endSize;
        speed = moveSpeed;

        thicknessMultiplier = thickness;

        SetCircle(0, 2.0f);

        gameObject.SetActive(true);
    }
    void Start()
    {
        line = new Transform[segments];
        line[0] = transform.Find("Line");
        for (int i = 1; i < segments; i++)
        {
            line[i] = Instantiate(line[0], transform);
        }

        // Hidden after cloning until a call turns it on.
        gameObject.SetActive(false);
    }

    void SetCircle(float wiggle = 0, float wiggleSpeed = 2)
    {
        float theta = 11.25f;
        for (int i = 0; i < segments; i++)
        {
            // n2 uses the next index, wrapped so segment 31 ends with the same noise that segment
            // 0 starts with: Repeat(32, 32) is 0.
            float n1 = circleSize + Mathf.PerlinNoise(Time.time * wiggleSpeed + i * 0.2f, 9) * wiggle;
            float n2 = circleSize + Mathf.PerlinNoise(Time.time * wiggleSpeed + Mathf.Repeat(i + 1, segments) * 0.2f, 9) * wiggle;

            float ang = (i * theta) * Mathf.Deg2Rad;
            line[i].localPosition = new Vector2(Mathf.Cos(ang) * n1, Mathf.Sin(ang) * n1);
            ang = ((i + 1) * theta) * Mathf.Deg2Rad;

            // Each segment points along its chord and is stretched in y to the chord's length; its
            // x scale is the thickness.
            Vector3 diff = new Vector2(Mathf.Cos(ang) * n2, Mathf.Sin(ang) * n2) - (Vector2)line[i].localPosition;
            line[i].up = diff.normalized;
            line[i].localScale = new Vector3(circleThickness, diff.magnitude, 1);
        }
    }

    void Update()
    {
        if (!controlExternally)
        {
            if (expand)
            {
                circleSize += speed * RootScript.timescale;

                // sizeCurve is sampled at progress (size - initial) / (target - initial). Equal
                // start and end sizes would divide by zero.
                circleThickness = sizeCurve.Evaluate((circleSize - initialSize) / (targetSize - initialSize)) * thicknessMultiplier;

                // A growing ring hides once past targetSize; a shrinking one hides at 0 whatever
                // its target.
                if (circleSize > targetSize)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                circleSize -= speed * RootScript.timescale;
                circleThickness = sizeCurve.Evaluate((circleSize - initialSize) / (targetSize - initialSize)) * thicknessMultiplier;

                if (circleSize <= 0)
                {
                    gameObject.SetActive(false);
                }
            }
            SetCircle(0, 2.0f);
        }
    }
}
