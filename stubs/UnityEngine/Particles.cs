// Stand-in for Unity's ParticleSystem (with MainModule and MinMaxCurve), ParticleCollisionEvent and ParticlePhysicsExtensions: no particles; Play and Stop flip the playing state.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        const float Duration = 5f;
        bool playing;
        float startedAt;
        MinMaxCurve startSpeed = 5f;

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>Writes through to its system, even from a copy, as in Unity.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve startSpeed
            {
                get { return system.startSpeed; }
                set { system.startSpeed = value; }
            }
        }

        public MainModule main => new MainModule(this);

        /// <summary>A looping system (Unity's default, 5 s) plays from Play until Stop.</summary>
        public bool isPlaying => playing;

        public bool isEmitting => playing;

        /// <summary>Seconds into the current loop, in scaled time.</summary>
        public float time => playing ? (Time.time - startedAt) % Duration : 0;

        IEnumerable<ParticleSystem> WithChildren() => GetComponentsInChildren<ParticleSystem>(true);

        /// <summary>Starts this system and its children; one already playing goes on.</summary>
        public void Play()
        {
            foreach (ParticleSystem p in WithChildren())
            {
                if (p.playing) continue;
                p.playing = true;
                p.startedAt = Time.time;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem p in WithChildren()) p.playing = false;
        }

        /// <summary>Removes the particles alive; there are none here.</summary>
        public void Clear(bool withChildren = true) { }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>No particles collide here: the list is emptied and 0 returned.</summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }
}
