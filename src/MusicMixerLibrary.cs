/*
 * ScriptableObject asset, creatable from the Create menu under ScriptableObjects, that only stores
 * ten lists of AudioClips and holds no logic of its own.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "MusicMixerLibrary", menuName = "ScriptableObjects/MusicMixerLibrary")]
public class MusicMixerLibrary : ScriptableObject
{
    public List<AudioClip> hi;
    public List<AudioClip> lead;
    public List<AudioClip> poly;
    public List<AudioClip> sample;

    public List<AudioClip> kick;
    public List<AudioClip> kickTexture;
    public List<AudioClip> kickRumble;
    public List<AudioClip> kickAtmos;
    public List<AudioClip> kickPerc;

    public List<AudioClip> transition;
}
