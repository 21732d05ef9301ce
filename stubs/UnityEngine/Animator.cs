// Stand-in for Unity's Animator and AnimatorStateInfo: the current state, a normalizedTime that runs with scaled time over a 1 s clip (the clips are missing art), and stored parameters.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        string m_Name;
        float m_NormalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            m_Name = name;
            m_NormalizedTime = normalizedTime;
        }

        /// <summary>Whether the state is called name, or "Base Layer.name".</summary>
        public bool IsName(string name) => m_Name != null && (name == m_Name || name == "Base Layer." + m_Name);

        public float length => Animator.ClipLength;

        /// <summary>Whole part: the loops played; fractional part: the progress in the current loop.</summary>
        public float normalizedTime => m_NormalizedTime;
    }

    public class Animator : Behaviour
    {
        internal const float ClipLength = 1f;

        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        string state;
        float anchorNormalized, anchorTime = Time.time, playSpeed = 1;

        /// <summary>Changing the speed keeps the time played so far.</summary>
        public float speed
        {
            get { return playSpeed; }
            set
            {
                Rebase(NormalizedTime);
                playSpeed = value;
            }
        }

        float NormalizedTime => anchorNormalized + (Time.time - anchorTime) * playSpeed / ClipLength;

        void Rebase(float normalizedTime)
        {
            anchorNormalized = normalizedTime;
            anchorTime = Time.time;
        }

        /// <summary>Without a normalizedTime the state keeps playing if it is the current one, else starts from 0.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == state) return;
                normalizedTime = 0;
            }
            state = stateName;
            Rebase(normalizedTime);
        }

        /// <summary>The state becomes current at once, fixedTimeOffset seconds in.</summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            state = stateName;
            Rebase(fixedTimeOffset / ClipLength);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, NormalizedTime);

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;

        public void SetFloat(string name, float value) => floats[name] = value;
    }
}
