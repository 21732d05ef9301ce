// Stand-in for Unity's ParticleSystem (with MainModule and MinMaxCurve), ParticleCollisionEvent and ParticlePhysicsExtensions:
// Play and Stop flip the playing state. Nothing is drawn, so particles are only kept where they matter: a system whose object
// has a script taking OnParticleCollision (its collision messages are on) emits particles with Unity's defaults (10 a second,
// 5 s of life, startSpeed along the shape cone's axis, the system's forward) that collide in 2D with every collider, bounce
// off it, and send OnParticleCollision to the scripts of both sides once a frame.
using System.Collections.Generic;
using System.Linq;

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
                if (!colliding.Contains(p) && p.SendsCollisionMessages) colliding.Add(p);
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem p in WithChildren()) p.playing = false;
        }

        /// <summary>Removes the particles alive.</summary>
        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem p in withChildren ? WithChildren() : new[] { this }) p.particles.Clear();
        }

        const float RateOverTime = 10f, StartLifetime = 5f;
        static readonly List<ParticleSystem> colliding = new List<ParticleSystem>();
        readonly List<(Vector3 position, Vector3 velocity, float age)> particles = new List<(Vector3, Vector3, float)>();
        internal readonly Dictionary<GameObject, List<ParticleCollisionEvent>> collisions = new Dictionary<GameObject, List<ParticleCollisionEvent>>();
        float toEmit;

        static ParticleSystem() => StandInPlayerLoop.OnReset += () => colliding.Clear();

        bool SendsCollisionMessages => gameObject.GetComponents<MonoBehaviour>().Any(m => Behaviour.FindMessage(m.GetType(), "OnParticleCollision", typeof(GameObject)) != null);

        /// <summary>Moves the particles of the systems that send collision messages by one frame of scaled time.</summary>
        internal static void SimulateAll(float dt)
        {
            colliding.RemoveAll(p => p.destroyed);
            foreach (ParticleSystem p in colliding.ToArray()) if (p.gameObject.activeInHierarchy) p.Simulate(dt);
        }

        void Simulate(float dt)
        {
            collisions.Clear();
            if (playing)
            {
                for (toEmit += RateOverTime * dt; toEmit >= 1; toEmit--) particles.Add((transform.position, transform.forward * startSpeed.constant, 0));
            }
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var (position, velocity, age) = particles[i];
                if ((age += dt) >= StartLifetime) { particles.RemoveAt(i); continue; }
                Vector3 next = position + velocity * dt;
                // A particle born inside a collider passes out of it.
                RaycastHit2D hit = Physics2D.LinecastAll(position, next).FirstOrDefault(h => h.distance > 0);
                if (hit)
                {
                    GameObject other = hit.collider.gameObject;
                    if (!collisions.TryGetValue(other, out List<ParticleCollisionEvent> events)) collisions[other] = events = new List<ParticleCollisionEvent>();
                    events.Add(new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal });
                    next = hit.point;
                    Vector2 bounced = Vector2.Reflect(velocity, hit.normal);
                    velocity = new Vector3(bounced.x, bounced.y, velocity.z);
                }
                particles[i] = (next, velocity, age);
            }
            foreach (GameObject other in collisions.Keys.ToArray())
            {
                foreach (MonoBehaviour m in gameObject.GetComponents<MonoBehaviour>()) m.Send("OnParticleCollision", other);
                if (!other.destroyed) foreach (MonoBehaviour m in other.GetComponents<MonoBehaviour>()) m.Send("OnParticleCollision", gameObject);
            }
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>The collisions of this frame's particles with go.</summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps.collisions.TryGetValue(go, out List<ParticleCollisionEvent> events)) collisionEvents.AddRange(events);
            return collisionEvents.Count;
        }
    }
}
