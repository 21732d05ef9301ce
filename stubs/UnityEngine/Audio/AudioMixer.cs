// Stand-in for UnityEngine.Audio (AudioMixer, AudioMixerGroup, AudioMixerSnapshot): exposed parameters and the active snapshot are stored, nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        /// <summary>The snapshot last transitioned to (stand-in state, for tests).</summary>
        internal AudioMixerSnapshot currentSnapshot;

        /// <summary>The first mixer made since the last reset: the mixer of a group that was given none.</summary>
        internal static AudioMixer first;

        static AudioMixer() => StandInPlayerLoop.OnReset += () => first = null;

        internal AudioMixer()
        {
            if (first == null) first = this;
        }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        /// <summary>The snapshot of that name; every name has one in the stand-in.</summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!snapshots.TryGetValue(name, out AudioMixerSnapshot s))
            {
                s = new AudioMixerSnapshot { name = name, mixer = this };
                snapshots[name] = s;
            }
            return s;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer mixer;

        internal AudioMixerGroup() { }

        /// <summary>The group's mixer; a group made without one (a placeholder) belongs to the first mixer made.</summary>
        public AudioMixer audioMixer => mixer ?? (mixer = AudioMixer.first ?? new AudioMixer { name = "AudioMixer" });
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer mixer;

        internal AudioMixerSnapshot() { }

        /// <summary>Makes this the mixer's current snapshot at once; the fade time is not simulated.</summary>
        public void TransitionTo(float timeToReach)
        {
            if (mixer != null) mixer.currentSnapshot = this;
        }
    }
}
