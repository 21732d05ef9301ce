/*
 * Keeps one music player alive across scene loads, starts a random track and offers calls to
 * change track, play fixed boss or story clips and set a target volume. Update detects when the
 * current clip has wrapped back past its midpoint and fades a newly started song up from silence.
 * NextSong advances only after a loop unless forced.
 */
using UnityEngine;

public class MusicHandlerScript : MonoBehaviour
{
    public static MusicHandlerScript instance;
    public AudioClip[] musicTracks;
    private int curTrack;

    public AudioClip bossMusic;
    public AudioClip storyMusic;

    private AudioSource theAudioSource;
    private bool playedHalfClip;
    public bool loopedAtleastOnce;
    private float targetVolume = 1f;
    private float newSongFadeUp;

    private void Awake()
    {
        // The first instance survives scene loads; any later copy destroys itself.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            theAudioSource = GetComponent<AudioSource>();
            curTrack = Random.Range(0, musicTracks.Length);
            theAudioSource.clip = musicTracks[curTrack];
            theAudioSource.Play();
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    private void Start()
    {

    }

    private void Update()
    {
        // A loop is counted when playback has passed the clip's midpoint and is later found before
        // it again.
        if (playedHalfClip)
        {
            if (theAudioSource.time < theAudioSource.clip.length / 2f)
            {
                loopedAtleastOnce = true;
            }
        }
        if (theAudioSource.time > theAudioSource.clip.length / 2f)
        {
            playedHalfClip = true;
        }

        if (newSongFadeUp < 1f)
        {
            // Rises by 0.005 per frame, scaled by RootScript.timescale, so at timescale 1 a new
            // song reaches full level after 200 frames.
            newSongFadeUp = Mathf.Clamp01(newSongFadeUp + 0.001f * 5f * RootScript.timescale);
        }
            theAudioSource.volume = Dampen.DampUnscaled(targetVolume * newSongFadeUp, theAudioSource.volume, 0.2f);
    }
    public void SetMusicTargetVolume(float tVol)
    {
        targetVolume = tVol;
    }
    public void NextSong(bool forceSkip)
    {
        if (forceSkip || loopedAtleastOnce)
        {
            // Wraps around to the first track; for example, with 4 tracks, 3 + 1 gives 0.
            curTrack = (int)Mathf.Repeat(curTrack + 1, musicTracks.Length);
            PlaySong(curTrack);
        }
    }
    public void PlaySong(int songNr)
    {
        // Asking for the clip that is already set does nothing, so it does not restart.
        if (theAudioSource.clip != musicTracks[songNr])
        {
            curTrack = songNr;
            theAudioSource.clip = musicTracks[curTrack];

            newSongFadeUp = 0f;
            theAudioSource.volume = 0f;

            theAudioSource.Play();
            playedHalfClip = loopedAtleastOnce = false;
        }
    }

    public void PlayMotorcycleSong()
    {
        theAudioSource.clip = bossMusic;
        theAudioSource.Play();
        // Both flags are set so that a following NextSong replaces this clip at once; curTrack is
        // untouched, so NextSong continues from the track played before.
        playedHalfClip = loopedAtleastOnce = true;
    }

    public void PlayStoryMusic()
    {
        theAudioSource.clip = storyMusic;
        theAudioSource.Play();
        playedHalfClip = loopedAtleastOnce = true;
    }
}
