// Stand-in for Unity's animation curve types (AnimationCurve, Keyframe, WrapMode).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public struct Keyframe
    {
        float m_Time;
        float m_Value;
        float m_InTangent;
        float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            // Kept in time order; keys with the same time keep their given order.
            m_Keys = keys == null ? new Keyframe[0] : keys.OrderBy(k => k.time).ToArray();
            preWrapMode = WrapMode.ClampForever;
            postWrapMode = WrapMode.ClampForever;
        }

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        // A copy, as in Unity: changing it does not change the curve.
        public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } }

        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        // Cubic Hermite between keys from the outTangent of the left key and the inTangent of the
        // right key (straight lines when the tangents are the slopes); an infinite tangent holds the
        // left key's value. Outside the keys: Loop repeats, PingPong goes back and forth, the other
        // modes hold the end key's value.
        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1)
            {
                return m_Keys[0].value;
            }
            float start = m_Keys[0].time, end = m_Keys[n - 1].time, length = end - start;
            if (time < start || time > end)
            {
                WrapMode mode = time < start ? preWrapMode : postWrapMode;
                if (length <= 0f)
                {
                    return time < start ? m_Keys[0].value : m_Keys[n - 1].value;
                }
                if (mode == WrapMode.Loop)
                {
                    time = start + Mathf.Repeat(time - start, length);
                }
                else if (mode == WrapMode.PingPong)
                {
                    time = start + length - Math.Abs(Mathf.Repeat(time - start, length * 2f) - length);
                }
                else
                {
                    time = Mathf.Clamp(time, start, end);
                }
            }
            if (time >= end)
            {
                return m_Keys[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && m_Keys[i + 1].time <= time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }
    }
}
