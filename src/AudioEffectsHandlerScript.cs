using UnityEngine;
using UnityEngine.Audio;

public class AudioEffectsHandlerScript : MonoBehaviour
{
    public static AudioEffectsHandlerScript instance;
    public AudioMixer audioMixer;

    public float reverbSize = 0;
    float prevReverbSize = 0;

    private void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Each frame, estimates how open the space around the player is and maps that 0 to 1 value
    /// onto reverb and echo parameters of the audio mixer.
    /// </summary>
    void Update()
    {
        float maxCheckDist = 40;
        float totalDist = 0;
        float totalChecks = 0;

        // Eight rays at 45-degree steps; a ray that hits nothing within 40 units counts as 40.
        for (float a = 0; a < 360; a += 45)
        {
            totalChecks++;

            RaycastHit2D rHit = Physics2D.Raycast(PlayerScript.instance.transform.position, new Vector2(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad)), maxCheckDist, (int)LayerMasks.solid);
            if (rHit) totalDist += rHit.distance;
            else totalDist += maxCheckDist;
        }

        totalDist /= totalChecks;

        // The average distance over 40 gives a value from 0 to 1. For example, four hits at 10 and
        // four misses give (40 + 160) / 8 = 25, so 0.625.
        reverbSize = totalDist / maxCheckDist;
        // Mixer values are pushed only when the ratio changes. The string names must match
        // parameters exposed on the mixer asset.
        if (reverbSize != prevReverbSize)
        {
            audioMixer.SetFloat("ReverbRoom", Mathf.Lerp(0, -648, reverbSize));
            audioMixer.SetFloat("ReverbRoomHF", Mathf.Lerp(-36, 828, reverbSize));
            audioMixer.SetFloat("ReverbDecayTime", Mathf.Lerp(1.47f, 4.33f, reverbSize));
            audioMixer.SetFloat("ReverbReflectDelay", Mathf.Lerp(0.01f, 0.07f, reverbSize));
            audioMixer.SetFloat("ReverbDelay", Mathf.Lerp(0.01f, 0.01f, reverbSize));
            audioMixer.SetFloat("ReverbDensity", Mathf.Lerp(73f, 93.5f, reverbSize));
            audioMixer.SetFloat("ReverbHFReference", Mathf.Lerp(5560f, 9014f, reverbSize));

            audioMixer.SetFloat("EchoDelay", Mathf.Lerp(40 * 6, 500, reverbSize));
            audioMixer.SetFloat("EchoWetmix", Mathf.Lerp(.005f, .216f, reverbSize));
        }
        prevReverbSize = reverbSize;
    }
}
