// Stand-in for Unity's AudioClip and AudioSource: nothing is heard; a source plays its clip in unscaled time (times the pitch) until Stop or the clip's end.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip() { }

        /// <summary>The clips are missing art: 1 s unless a stand-in sets it.</summary>
        public float length { get; internal set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        AudioClip sourceClip;
        bool playing;
        float startOffset, startedAt, rate = 1, stoppedTime;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float volume { get; set; } = 1;

        /// <summary>Changing the clip stops the source, as in Unity.</summary>
        public AudioClip clip
        {
            get { return sourceClip; }
            set
            {
                if (ReferenceEquals(value, sourceClip)) return;
                sourceClip = value;
                playing = false;
                stoppedTime = 0;
            }
        }

        /// <summary>Changing the pitch keeps the position played so far.</summary>
        public float pitch
        {
            get { return rate; }
            set
            {
                Settle();
                if (playing) Restart(Elapsed);
                rate = value;
            }
        }

        float Elapsed => startOffset + (Time.unscaledTime - startedAt) * Math.Abs(rate);

        float Length => sourceClip == null ? 0 : sourceClip.length;

        /// <summary>A source whose clip ran out without looping has stopped, back at 0.</summary>
        void Settle()
        {
            if (playing && !loop && Elapsed >= Length) Stop();
        }

        void Restart(float offset)
        {
            startOffset = offset;
            startedAt = Time.unscaledTime;
        }

        public bool isPlaying
        {
            get
            {
                Settle();
                return playing && isActiveAndEnabled;
            }
        }

        /// <summary>The position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                Settle();
                if (!playing) return stoppedTime;
                return Length > 0 ? Elapsed % Length : 0;
            }
            set
            {
                Settle();
                if (playing) Restart(value);
                else stoppedTime = value;
            }
        }

        /// <summary>Starts the clip (from the start if it was playing); a disabled source or one without a clip does not play.</summary>
        public void Play()
        {
            if (sourceClip == null || !isActiveAndEnabled) return;
            Settle();
            Restart(playing ? 0 : stoppedTime);
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            stoppedTime = 0;
        }
    }
}
