/*
 * Easing helpers that move a float, vector, rotation or color part of the way from source toward
 * target on each call. Every method computes the fraction 1 - exp(-smoothing × step) and lerps or
 * slerps by it. The step is RootScript.timescale for the plain forms and Time.unscaledDeltaTime ×
 * 60 for the Unscaled forms. Damp returns the new value, DampAdd returns only the change to add to
 * source, and every method returns source when the result has a NaN component.
 */
using UnityEngine;

public static class Dampen
{
    /// <summary>
    /// With smoothing 0.3 and a step of 1 the fraction is 1 - e^-0.3 ≈ 0.26, so each call closes
    /// about 26% of the remaining gap; a larger smoothing or step gives a larger fraction, still
    /// below 1 for any positive product.
    /// </summary>
    public static float Damp(float target, float source, float smoothing)
    {
        float lerpTime = Mathf.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale));
        // A NaN result, for example from a NaN input, is replaced by the unchanged source.
        if (!float.IsNaN(lerpTime))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector2 Damp(Vector2 target, Vector2 source, float smoothing)
    {
        Vector2 lerpTime = Vector2.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale));
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector3 Damp(Vector3 target, Vector3 source, float smoothing)
    {
        Vector3 lerpTime = Vector3.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale));
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y) && !float.IsNaN(lerpTime.z))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    /// <summary>
    /// Slerp moves along the arc between the two rotations rather than blending their components.
    /// </summary>
    public static Quaternion Damp(Quaternion target, Quaternion source, float smoothing)
    {
        Quaternion lerpTime = Quaternion.Slerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale));
        if ((!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y) && !float.IsNaN(lerpTime.z)) && !float.IsNaN(lerpTime.w))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }

    public static Color Damp(Color target, Color source, float smoothing)
    {
        Color lerpTime = Color.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale));
        if ((!float.IsNaN(lerpTime.r) && !float.IsNaN(lerpTime.g) && !float.IsNaN(lerpTime.b)) && !float.IsNaN(lerpTime.a))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }

    /// <summary>
    /// Returns the step rather than the new value, for callers that add it to source themselves:
    /// source 0, target 10 and a fraction of 0.26 return 2.6.
    /// </summary>
    public static float DampAdd(float target, float source, float smoothing)
    {
        float lerpTime = Mathf.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale)) - source;
        if (!float.IsNaN(lerpTime))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector2 DampAdd(Vector2 target, Vector2 source, float smoothing)
    {
        Vector2 lerpTime = Vector2.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale)) - source;
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector3 DampAdd(Vector3 target, Vector3 source, float smoothing)
    {
        Vector3 lerpTime = Vector3.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale)) - source;
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y) && !float.IsNaN(lerpTime.z))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Color DampAdd(Color target, Color source, float smoothing)
    {
        Color lerpTime = Color.Lerp(source, target, 1f - Mathf.Exp(-smoothing * RootScript.timescale)) - source;
        if ((!float.IsNaN(lerpTime.r) && !float.IsNaN(lerpTime.g) && !float.IsNaN(lerpTime.b)) && !float.IsNaN(lerpTime.a))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }



    /// <summary>
    /// The step is unscaled frame time × 60, so at 60 fps it is 1 and at 30 fps it is 2. With
    /// smoothing 0.3, 1 - e^-0.6 ≈ 0.45 equals two 60 fps steps (1 - 0.74²), keeping the easing
    /// speed the same across frame rates and unaffected by Time.timeScale.
    /// </summary>
    public static float DampUnscaled(float target, float source, float smoothing)
    {
        float lerpTime = Mathf.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f)));
        if (!float.IsNaN(lerpTime))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector2 DampUnscaled(Vector2 target, Vector2 source, float smoothing)
    {
        Vector2 lerpTime = Vector2.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f)));
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector3 DampUnscaled(Vector3 target, Vector3 source, float smoothing)
    {
        Vector3 lerpTime = Vector3.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f)));
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y) && !float.IsNaN(lerpTime.z))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Quaternion DampUnscaled(Quaternion target, Quaternion source, float smoothing)
    {
        Quaternion lerpTime = Quaternion.Slerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f)));
        if ((!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y) && !float.IsNaN(lerpTime.z)) && !float.IsNaN(lerpTime.w))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }

    public static Color DampUnscaled(Color target, Color source, float smoothing)
    {
        Color lerpTime = Color.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f)));
        if ((!float.IsNaN(lerpTime.r) && !float.IsNaN(lerpTime.g) && !float.IsNaN(lerpTime.b)) && !float.IsNaN(lerpTime.a))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }

    /// <summary>
    /// Unscaled counterpart of DampAdd: returns only this frame's change toward target.
    /// </summary>
    public static float DampAddUnscaled(float target, float source, float smoothing)
    {
        float lerpTime = Mathf.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f))) - source;
        if (!float.IsNaN(lerpTime))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector2 DampAddUnscaled(Vector2 target, Vector2 source, float smoothing)
    {
        Vector2 lerpTime = Vector2.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f))) - source;
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Vector3 DampAddUnscaled(Vector3 target, Vector3 source, float smoothing)
    {
        Vector3 lerpTime = Vector3.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f))) - source;
        if (!float.IsNaN(lerpTime.x) && !float.IsNaN(lerpTime.y) && !float.IsNaN(lerpTime.z))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
    public static Color DampAddUnscaled(Color target, Color source, float smoothing)
    {

        Color lerpTime = Color.Lerp(source, target, 1f - Mathf.Exp(-smoothing * (Time.unscaledDeltaTime * 60f))) - source;
        if ((!float.IsNaN(lerpTime.r) && !float.IsNaN(lerpTime.g) && !float.IsNaN(lerpTime.b)) && !float.IsNaN(lerpTime.a))
        {
            return lerpTime;
        }
        else
        {
            return source;
        }
    }
}
