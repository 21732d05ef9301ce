/*
 * Plays one-shot sounds through two fixed pools of reusable AudioSources, one for positioned 3D
 * sound and one for 2D, and switches the audio mixer between gameplay snapshots. Awake fills each
 * pool by cloning a template source placed in the scene, so Play must not run before that Awake
 * has set the static lists. Each Play call takes the next source in its pool in round-robin order,
 * places it, randomises pitch and volume within the given ranges and starts it. The indices wrap,
 * so the oldest source is reused even if it is still playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SFX : MonoBehaviour
{
    public static SFX instance;

    #region Variables
    //audio
    static int curAudioSource = 0;
    static List<AudioSource> audioSources;
    static int curAudioSource2D = 0;
    static List<AudioSource> audioSources2D;
    public AudioSource orgAudioSource;
    public AudioSource orgAudioSource2D;
    public AudioMixer theAudioMixer;
    public AudioClip[] impactSounds;
    public AudioClip[] footstepSounds;
    public AudioClip[] breakBlockSounds;
    
    public AudioClip clickExecuteAudio;
    public AudioClip clickSimpleAudio;
    public AudioClip selectSimpleAudio;
    #endregion Variables

    #region Methods
    public static void Play(AudioClip[] clips, Vector3 pos, float minPitch = 0.9f, float maxPitch = 1.1f, float minVolume = 0.8f, float maxVolume = 1f, bool is2D = false, int priority = 128)
    {
        // Integer Random.Range excludes its upper bound, so any index from 0 to Length−1 can be
        // drawn; an empty array has no valid index.
        Play(clips[Random.Range(0, clips.Length)], pos, minPitch, maxPitch, minVolume, maxVolume, is2D, priority);
    }
    public static void Play(AudioClip clip, Vector3 pos, float minPitch = 0.9f, float maxPitch = 1.1f, float minVolume = 0.8f, float maxVolume = 1f, bool is2D = false, int priority = 128)
    {
        AudioSource a = is2D ? audioSources2D[curAudioSource2D] : audioSources[curAudioSource];
        a.transform.position = pos;
        a.clip = clip;
        a.pitch = Random.Range(minPitch, maxPitch);
        a.volume = Random.Range(minVolume, maxVolume);
        a.priority = priority;
        a.Play();
        if (is2D)
        {
            curAudioSource2D++;
            if (curAudioSource2D >= audioSources2D.Count)
            {
                curAudioSource2D = 0;
            }
        }
        else
        {
            curAudioSource++;
            if (curAudioSource >= audioSources.Count)
            {
                curAudioSource = 0;
            }
        }
    }


    public void ReturnToCorrectGameplaySnapshot()
    {
        // Hurt is chosen only when the HeartScript object is active and the level was built more
        // than five frames ago; every other case falls back to Default, and both switch instantly.
        if (HeartScript.instance.gameObject.activeSelf && LvlBuilderScript.instance.framesSinceLvlBuilt > 5)
        {
            theAudioMixer.FindSnapshot("Hurt").TransitionTo(0);
        }
        else
        {
            theAudioMixer.FindSnapshot("Default").TransitionTo(0);
        }
    }
    #endregion Methods
    #region Mono
    private void Awake()
    {
        instance = this;
        audioSources = new List<AudioSource>();
        audioSources.Add(orgAudioSource);
        // The template plus 30 clones gives 31 3D sources; the 2D pool below gets 21.
        for (int i = 0; i < 30; i++)
        {
            audioSources.Add(Instantiate(orgAudioSource.gameObject, orgAudioSource.transform.parent, false).GetComponent<AudioSource>());
        }
        audioSources2D = new List<AudioSource>();
        audioSources2D.Add(orgAudioSource2D);
        for (int i = 0; i < 20; i++)
        {
            audioSources2D.Add(Instantiate(orgAudioSource2D.gameObject, orgAudioSource2D.transform.parent, false).GetComponent<AudioSource>());
        }
    }
    #endregion Mono
}
