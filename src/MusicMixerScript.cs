using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Generative music mixer: layers randomly chosen loops from activeLibrary on its own AudioSources,
/// all kept at the lead's playback time, and changes the mix at "change beats" that are a fraction
/// of the lead clip's length.
/// </summary>
public class MusicMixerScript : MonoBehaviour
{
	public static MusicMixerScript instance;

	bool highpassInProgress = false;

	float highpassStartHz;
	float highpassTargetHz;
	float highpassNormalizedStartOffset = 0;

	bool lowpassInProgress = false;

	float lowpassStartHz;
	float lowpassTargetHz;
	float lowpassNormalizedStartOffset = 0;


	public AudioMixerGroup musicMixerGroup; //the music AudioMixerGroup with the low-pass and high-pass effects, used as the output of every music audio source and to retrieve the AudioMixer
	AudioMixer audioMixer;
	public MusicMixerLibrary activeLibrary;

	List<AudioSource> allAudioSources = new List<AudioSource>();

	List<AudioSource> his; //the higher voices of this world
	List<AudioSource> samples; //the sounds of this world
	AudioSource lead; //the lead of this world
	AudioSource poly; //the polly pocket of this world

	AudioSource kick; //the kick of the world
	AudioSource kickTexture; //the kick of the world
	AudioSource kickRumble; //the kick of the world
	AudioSource kickAtmos; //the kick of the world
	AudioSource kickPerc; //the kick of the world

	AudioSource transition; //the transition riser of the world


	const int maxHiClips = 5;
	const int maxSampleClips = 5;

	public bool beginChangingSong;
	bool changeSongOnNextLoop;

	int nrOfHisUsed;
	int nrOfSamplesUsed;

	bool introDone;

	float changeSongTimeStamp;

	float prevPlayTime;

	float changeIntervalDivideValue = 2f;

	float timeUntilChange;

	bool varyOnNextChange;

	int changeCount; //counts the number of times a music swap/loop has played

	List<FadeAction> fadeActions = new List<FadeAction>();

	void Awake()
	{
		instance = this;
	}


	void DoHighpassFade(float normalizedStartOffset, float targetHz)
	{
		//start fading it in!
		audioMixer.GetFloat("Highpass", out highpassStartHz); //get the current Highpass value from the mixer
		highpassTargetHz = targetHz; //set the target value of the fade
		highpassNormalizedStartOffset = normalizedStartOffset; //set the time into the song that we want it to start fading
		highpassInProgress = true; //tell the script that we want to fade something that we would like to see faded
	}

	void ResetHighpass()
	{
		highpassInProgress = false; //disable highpass targeting
		// 10 Hz and the 22000 Hz lowpass value are the neutral settings the mixer treats as off.
		audioMixer.SetFloat("Highpass", 10f); //set the highpass value to a value that gets optimized out to be off in the audio mixer
	}

	void DoLowpassFade(float normalizedStartOffset, float targetHz)
	{
		//start fading it in!
		audioMixer.GetFloat("Lowpass", out lowpassStartHz); //get the current Lowpass value from the mixer
		lowpassTargetHz = targetHz; //set the target value of the fade
		lowpassNormalizedStartOffset = normalizedStartOffset; //set the time into the song that we want it to start fading
		lowpassInProgress = true; //tell the script that we want to fade something that we would like to see faded

	}

	void ResetLowpass()
	{
		lowpassInProgress = false; //disable lowpass targeting
		audioMixer.SetFloat("Lowpass", 22000f); //set the lowpass value to a value that gets optimized out to be off in the mixer
	}

	void ClearAudioSources()
	{
		AudioSource[] allSources = transform.GetComponents<AudioSource>();

		foreach(AudioSource source in allSources)
		{
			DestroyImmediate(source);
		}
	}

	void SetUpAudioSources()
	{
		// Old sources are removed so repeated setup does not stack components.
		if(GetComponent<AudioSource>() != null) { ClearAudioSources(); } //remove the music audio sources if they exist
		
		// The mixer is taken from musicMixerGroup, which must be assigned.
		if(audioMixer == null) { audioMixer = musicMixerGroup.audioMixer; }			

		his = new List<AudioSource>();
		samples = new List<AudioSource>();

		for(int i=0; i<maxHiClips; i++)
		{
			his.Add(CreateAudioSource());
		}

		for(int i=0; i<maxSampleClips; i++)
		{
			samples.Add(CreateAudioSource());
		}
		

		lead = CreateAudioSource();

		poly = CreateAudioSource();
		kick = CreateAudioSource();
		kickTexture = CreateAudioSource();
		kickRumble = CreateAudioSource();
		kickAtmos = CreateAudioSource();
		kickPerc = CreateAudioSource();

		transition = CreateAudioSource();
	}

	AudioSource CreateAudioSource()
	{
		AudioSource newSource = gameObject.AddComponent<AudioSource>();
		newSource.outputAudioMixerGroup = musicMixerGroup;
		newSource.priority = 0;
		newSource.loop = true;
		newSource.playOnAwake = true;

		allAudioSources.Add(newSource);

		return newSource;
	}

	public void MakeNewSong()
	{
		changeSongTimeStamp = Time.time;

		List<AudioClip> chosenHis = new List<AudioClip>(activeLibrary.hi);
		List<AudioClip> chosenSamples = new List<AudioClip>(activeLibrary.sample);

		// Random.Range with ints excludes the upper bound, so this gives 2 to 5 clips. That fits
		// within maxHiClips and maxSampleClips.
		nrOfHisUsed = UnityEngine.Random.Range(2, 6);
		nrOfSamplesUsed = UnityEngine.Random.Range(2, 6);

		// Random clips are removed until the count is reached. If the library holds fewer clips,
		// all of them are used, and the used count can then exceed the real clip count.
		while(chosenHis.Count > nrOfHisUsed) { chosenHis.RemoveAt(UnityEngine.Random.Range(0, chosenHis.Count)); }
		while(chosenSamples.Count > nrOfSamplesUsed) { chosenSamples.RemoveAt(UnityEngine.Random.Range(0, chosenSamples.Count)); }

		// All slots are stopped and emptied first, so slots past the chosen count stay silent and
		// clipless.
		foreach(AudioSource source in his) 
		{
			source.Stop();
			source.clip = null;
		}
		
		foreach(AudioSource source in samples)
		{
			source.Stop();
			source.clip = null;
		}
		
		for(int i=0; i<chosenHis.Count; i++)
		{
			his[i].clip = chosenHis[i];
			his[i].Play();
		}

		for(int i=0; i<chosenSamples.Count; i++)
		{
			samples[i].clip = chosenSamples[i];
			samples[i].Play();
		}

		lead.Stop();
		poly.Stop();
		kick.Stop();
		kickTexture.Stop();
		kickRumble.Stop();
		kickAtmos.Stop();
		kickPerc.Stop();

		// Each of these library lists must contain at least one clip, or indexing throws.
		lead.clip = activeLibrary.lead[UnityEngine.Random.Range(0, activeLibrary.lead.Count)];
		poly.clip = activeLibrary.poly[UnityEngine.Random.Range(0, activeLibrary.poly.Count)];
		kick.clip = activeLibrary.kick[UnityEngine.Random.Range(0, activeLibrary.kick.Count)];
		kickTexture.clip = activeLibrary.kickTexture[UnityEngine.Random.Range(0, activeLibrary.kickTexture.Count)];
		kickRumble.clip = activeLibrary.kickRumble[UnityEngine.Random.Range(0, activeLibrary.kickRumble.Count)];
		kickAtmos.clip = activeLibrary.kickAtmos[UnityEngine.Random.Range(0, activeLibrary.kickAtmos.Count)];
		kickPerc.clip = activeLibrary.kickPerc[UnityEngine.Random.Range(0, activeLibrary.kickPerc.Count)];

		transition.clip = activeLibrary.transition[UnityEngine.Random.Range(0, activeLibrary.transition.Count)];

		// Both flags are cleared so a pending song change does not fire again right after the
		// swap.
		changeSongOnNextLoop = false;
		beginChangingSong = false;

		prevPlayTime = 0f;

		// Fades are cleared before SetInitialSongState queues new ones. Their start volumes are
		// read from the volumes set there, so the order matters.
		ClearFadesAndEffects();
		SetInitialSongState();
		SyncTracks();
	}

	/// <summary>
	/// Every source is silenced first. Then the kick layers get volumes with optional fades, and at
	/// most one hi, one sample and one filter sweep are added. The first beat uses a divide value
	/// of 4, a quarter of the lead clip.
	/// </summary>
	void SetInitialSongState()
	{
		//reset stuff
		foreach(AudioSource source in allAudioSources)
		{
			source.volume = 0f;
			source.panStereo = 0f;
		}

		introDone = false;

		changeIntervalDivideValue = 4f;

		//start with the kick
		if(UnityEngine.Random.value > 0.6f)
		{
			kick.volume = UnityEngine.Random.Range(0.5f, 0.7f);
			DoFade(kick, UnityEngine.Random.Range(0.8f, 1f), 0f);
		}
		else
		{
			kick.volume = UnityEngine.Random.Range(0.8f, 1f);
		}

		if(UnityEngine.Random.value > 0.7f)
		{
			kickRumble.volume = UnityEngine.Random.Range(0.4f, 0.6f);
			DoFade(kickRumble, UnityEngine.Random.Range(0.3f, 0.7f), 0f);
		}
		else
		{
			kickRumble.volume = UnityEngine.Random.Range(0.4f, 0.7f);
		}

		if(UnityEngine.Random.value > 0.4f)
		{
			kickTexture.volume = UnityEngine.Random.Range(0f, 0.1f);
			DoFade(kickTexture, UnityEngine.Random.Range(0.2f, 0.5f), 0f);
		}
		else
		{
			kickTexture.volume = UnityEngine.Random.Range(0.2f, 0.5f);
		}

		if(UnityEngine.Random.value > 0.5f)
		{
			kickAtmos.volume = UnityEngine.Random.Range(0f, 0.1f);
			DoFade(kickAtmos, UnityEngine.Random.Range(0.3f, 0.7f), 0f);
		}
		else
		{
			kickAtmos.volume = UnityEngine.Random.Range(0.2f, 0.5f);
		}

		if(UnityEngine.Random.value > 0.3f)
		{
			kickPerc.volume = UnityEngine.Random.Range(0f, 0.1f);
			DoFade(kickPerc, UnityEngine.Random.Range(0.4f, 0.9f), 0f);
		}
		else
		{
			kickPerc.volume = UnityEngine.Random.Range(0.3f, 0.9f);
		}

		//then some higher stuff
		if(UnityEngine.Random.value > 0.5f)
		{
			
			// Only slots below nrOfHisUsed have clips, so the index is limited to them.
			int chosenHi = UnityEngine.Random.Range(0, nrOfHisUsed);
			if(UnityEngine.Random.value > 0.3f)
			{
				his[chosenHi].volume = UnityEngine.Random.Range(0f, 0.3f);
				DoFade(his[chosenHi], UnityEngine.Random.Range(0.5f, 1f), 0f);
			}
			else
			{
				his[chosenHi].volume = UnityEngine.Random.Range(0.3f, 0.9f);
			}

		}

		//then some samples
		if(UnityEngine.Random.value > 0.5f)
		{
			
			int chosenSample = UnityEngine.Random.Range(0, nrOfSamplesUsed);
			if(UnityEngine.Random.value > 0.5f)
			{
				samples[chosenSample].volume = UnityEngine.Random.Range(0f, 0.1f);
				DoFade(samples[chosenSample], UnityEngine.Random.Range(0.3f, 1f), 0f);
			}
			else
			{
				samples[chosenSample].volume = UnityEngine.Random.Range(0.1f, 0.5f);
			}

		}

		//then use some filtering
		if(UnityEngine.Random.value > 0.5f)
		{
			if(UnityEngine.Random.value > 0.5f)
			{
				// The cutoff starts low and opens up during the beat.
				audioMixer.SetFloat("Lowpass", UnityEngine.Random.Range(200f, 300f));
				DoLowpassFade(UnityEngine.Random.Range(0, 0.5f), UnityEngine.Random.Range(3000f, 5000f));
			}
		}
		else if(UnityEngine.Random.value > 0.5f)
		{
			if(UnityEngine.Random.value > 0.5f)
			{
				audioMixer.SetFloat("Highpass", UnityEngine.Random.Range(1000f, 3000));
				DoHighpassFade(UnityEngine.Random.Range(0, 0.5f), UnityEngine.Random.Range(100f, 500));
			}
			else
			{
				// The sweep goes from the current mixer value and only starts late in the beat.
				DoHighpassFade(UnityEngine.Random.Range(0.6f, 0.8f), UnityEngine.Random.Range(1000f, 3000f));
			}
		}
	}

	/// <summary>
	/// Changes only sources that are already audible, and adds at most one or two new his and
	/// samples per call. Lead and poly can be toggled only when the summed volume of all sources is
	/// over 7.5 or 4.
	/// </summary>
	void IncreaseIntensity()
	{
		// Int Range excludes its upper bound, so this is 1 or 2.
		int amountOfPotentialHisThatAreEnabled = UnityEngine.Random.Range(1, 3); //limit the number of new his to be played... so they don't constantly get added at the same rate
		foreach(AudioSource currentHi in his)
		{
			// Silent slots may have no clip. Turning them up still counts toward the limit, even
			// though nothing may be heard.
			if(currentHi.volume > 0)
			{
				if(UnityEngine.Random.value > 0.3f) //randomly decide if we're going to change anything or keep it as it was
				{
					if(UnityEngine.Random.value > 0.5f)
					{
						//randomize it without fade a little! (still makes a lot of sense for building intensity anyway I think)
						currentHi.volume = Mathf.Clamp01(currentHi.volume + (UnityEngine.Random.Range(-0.2f, 0.2f)));
					}
					else
					{
						//randomize it with fade but keep it audible enough for the fade to be hearable
						DoFade(currentHi, Mathf.Clamp01(currentHi.volume + (UnityEngine.Random.Range(-0.3f, 0.3f))), UnityEngine.Random.Range(-0.2f, 0.2f));
					}
				}
			}
			else
			{

				if(amountOfPotentialHisThatAreEnabled > 0)
				{
					amountOfPotentialHisThatAreEnabled--; //prevent more his from being introduced...

					if(UnityEngine.Random.value > 0.5f)
					{
						//randomize it without fade a little! (still makes a lot of sense for building intensity anyway I think)
						currentHi.volume = UnityEngine.Random.Range(0.6f, 0.9f);
					}
					else
					{
						//randomize it with fade but keep it audible enough for the fade to be hearable
						currentHi.volume = UnityEngine.Random.Range(0f, 0.2f);
						DoFade(currentHi, UnityEngine.Random.Range(0.6f, 0.9f), UnityEngine.Random.Range(-0.2f, 0.2f));
					}
				}

			}
		}
		
		int amountOfPotentialSamplesThatAreEnabled = UnityEngine.Random.Range(1, 3);
		foreach(AudioSource currentSample in samples)
		{
			if(currentSample.volume > 0)
			{
				if(UnityEngine.Random.value > 0.3f) //randomly decide if we're going to change anything or keep it as it was
				{
					if(UnityEngine.Random.value > 0.5f)
					{
						//randomize it without fade a little! (still makes a lot of sense for building intensity anyway I think)
						currentSample.volume = Mathf.Clamp01(currentSample.volume + (UnityEngine.Random.Range(-0.4f, 0.4f)));
						currentSample.panStereo = UnityEngine.Random.Range(-0.4f, 0.4f);
					}
					else
					{
						//randomize it with fade but keep it audible enough for the fade to be hearable
						DoFade(currentSample, Mathf.Clamp01(currentSample.volume + (UnityEngine.Random.Range(-0.5f, 0.5f))), UnityEngine.Random.Range(-0.4f, 0.4f));
					}
				}
			}
			else
			{

				if(amountOfPotentialSamplesThatAreEnabled > 0)
				{
					amountOfPotentialSamplesThatAreEnabled--; //prevent more samples from being introduced...

					if(UnityEngine.Random.value > 0.5f)
					{
						//randomize it without fade a little! (still makes a lot of sense for building intensity anyway I think)
						currentSample.volume = UnityEngine.Random.Range(0.4f, 0.7f);
						currentSample.panStereo = UnityEngine.Random.Range(-0.4f, 0.4f);
					}
					else
					{
						//randomize it with fade but keep it audible enough for the fade to be hearable
						currentSample.volume = UnityEngine.Random.Range(0f, 0.2f);
						DoFade(currentSample, UnityEngine.Random.Range(0.4f, 0.7f), UnityEngine.Random.Range(-0.4f, 0.4f));
					}
				}

			}
		}

		if(kick.volume < 1f)
		{
			if(UnityEngine.Random.value < 0.5f)
			{
				DoFade(kick, Mathf.Clamp(kick.volume + (UnityEngine.Random.value * 0.2f), 0.5f, 1f), 0f);
			}
			else
			{
				kick.volume = Mathf.Clamp(kick.volume + (UnityEngine.Random.value * 0.2f), 0.5f, 1f);
			}
		}

		//do kickRumble/Atmos/Perc/Texture stuff every change
		//you could put them in the logic with the "needs to be enabled" above, but it showed itself that this song feels like there's
		//potential for much more going on when the kick extra's are also slightly changing...
		if(UnityEngine.Random.value > 0.5f)
		{
			DoFade(kickRumble, Mathf.Clamp01(kickRumble.volume + (UnityEngine.Random.Range(-0.1f, 0.2f))), 0f);
		}

		if(UnityEngine.Random.value > 0.5f)
		{
			DoFade(kickTexture, Mathf.Clamp01(kickTexture.volume + (UnityEngine.Random.Range(-0.1f, 0.2f))), 0f);
		}

		if(UnityEngine.Random.value > 0.5f)
		{
			DoFade(kickPerc, Mathf.Clamp01(kickPerc.volume + (UnityEngine.Random.Range(-0.1f, 0.2f))), 0f);
		}

		if(UnityEngine.Random.value > 0.5f)
		{
			DoFade(kickAtmos, Mathf.Clamp01(kickAtmos.volume + (UnityEngine.Random.Range(-0.1f, 0.2f))), 0f);
		}

		float currentVolume = 0f;
		foreach(AudioSource source in allAudioSources)
		{
			currentVolume += source.volume;
		}

		if(currentVolume > 7.5f && UnityEngine.Random.value > 0.4f)
		{
			if(lead.volume <= 0)
			{
				if(UnityEngine.Random.value > 0.5f)
				{
					lead.volume = UnityEngine.Random.Range(0.2f, 0.5f);
					lead.panStereo = UnityEngine.Random.Range(-0.4f, 0.4f);
				}
				else
				{
					lead.volume = UnityEngine.Random.Range(0f, 0.1f);
					DoFade(lead, UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(-0.4f, 0.4f));
				}
			}
			else
			{
				if(UnityEngine.Random.value > 0.3f)
				{
					DoFade(lead, 0f, UnityEngine.Random.Range(-0.5f, 0.5f));
				}
				else
				{
					lead.volume = 0f;
				}
			}
		}

		if(currentVolume > 4f && UnityEngine.Random.value > 0.4f)
		{
			if(poly.volume <= 0)
			{
				if(UnityEngine.Random.value > 0.5f)
				{
					poly.volume = UnityEngine.Random.Range(0.2f, 0.5f);
					poly.panStereo = UnityEngine.Random.Range(-0.4f, 0.4f);
				}
				else
				{
					poly.volume = UnityEngine.Random.Range(0f, 0.1f);
					DoFade(poly, UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(-0.4f, 0.4f));
				}
			}
			else
			{
				if(UnityEngine.Random.value > 0.5f)
				{
					if(UnityEngine.Random.value > 0.3f)
					{
						DoFade(poly, 0f, UnityEngine.Random.Range(-0.5f, 0.5f));
					}
					else
					{
						poly.volume = 0f;
					}
				}
				else
				{
					DoFade(poly, Mathf.Clamp(poly.volume + UnityEngine.Random.Range(0.1f, 0.5f), 0f, 1f), UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.value * 0.75f);
				}
			}
		}

		//randomly bring in hp filtering over the course of the song
		if(!highpassInProgress)
		{
			if(UnityEngine.Random.value > 0.2f)
			{
				float currentHighpass = 0f;
				audioMixer.GetFloat("Highpass", out currentHighpass);
				// The sweep only moves downward, to between 20 Hz and half the current cutoff, and
				// only while the cutoff is above 20 Hz.
				if(currentHighpass > 20f)
				{
					DoHighpassFade(0f, UnityEngine.Random.Range(20f, currentHighpass*0.5f));
				}
			}
		}
	}

	/// <summary>
	/// Volumes and pans are set without fades, and SyncTracks then realigns every source to the
	/// lead.
	/// </summary>
	void VarySong()
	{
		foreach(AudioSource source in samples)
		{
			source.volume = (UnityEngine.Random.value > 0.5f) ? 0 : UnityEngine.Random.Range(0.5f, 1f);
			source.panStereo = UnityEngine.Random.Range(-0.3f, 0.3f);
		}

		foreach(AudioSource source in his)
		{
			source.volume = (UnityEngine.Random.value > 0.5f) ? 0 : UnityEngine.Random.Range(0.5f, 1f);
			source.panStereo = UnityEngine.Random.Range(-0.4f, 0.4f);
		}

		lead.volume = (UnityEngine.Random.value > 0.5f) ? 0 : UnityEngine.Random.Range(0.1f, 0.45f);
		lead.panStereo = UnityEngine.Random.Range(-0.1f, 0.1f);

		poly.volume = (UnityEngine.Random.value > 0.5f) ? 0 : UnityEngine.Random.Range(0.4f, 0.6f);
		poly.panStereo = UnityEngine.Random.Range(-0.2f, 0.2f);

		kick.volume = (UnityEngine.Random.value > 0.8f) ? 0 : UnityEngine.Random.Range(0.9f, 1f);
		kickTexture.volume = (UnityEngine.Random.value > 0.8f) ? 0 : UnityEngine.Random.Range(0.7f, 1f);
		kickRumble.volume = (UnityEngine.Random.value > 0.8f) ? 0 : UnityEngine.Random.Range(0.8f, 1f);
		kickAtmos.volume = (UnityEngine.Random.value > 0.8f) ? 0 : UnityEngine.Random.Range(0.6f, 1f);
		kickPerc.volume = (UnityEngine.Random.value > 0.7f) ? 0 : UnityEngine.Random.Range(0.6f, 1f);

		if(!highpassInProgress)
		{
			if(UnityEngine.Random.value > 0.5f)
			{
				audioMixer.SetFloat("Highpass", UnityEngine.Random.Range(350, 450f));
			}
		}

		//sync
		SyncTracks();
	}

	/// <summary>
	/// The lead's time is the reference. Sources that were stopped are restarted before their time
	/// is set, so they play in step.
	/// </summary>
	public void SyncTracks()
	{
		//grab the time of the lead
		float time = lead.time;
		
		//set all the other tracks to the same time

		//check if they're playing -- restart if needed, then sync them to the track that was going as long as the other ones were being synced to the lead
		foreach(AudioSource source in his)
		{
			if(!source.isPlaying) { source.Play(); }
			source.time = time;
		}

		foreach(AudioSource source in samples)
		{
			if(!source.isPlaying) { source.Play(); }
			source.time = time;
		}

		if(!lead.isPlaying) { lead.Play(); }
		if(!poly.isPlaying) { poly.Play(); }
		if(!kick.isPlaying) { kick.Play(); }
		if(!kickTexture.isPlaying) { kickTexture.Play(); }
		if(!kickRumble.isPlaying) { kickRumble.Play(); }
		if(!kickAtmos.isPlaying) { kickAtmos.Play(); }
		if(!kickPerc.isPlaying) { kickPerc.Play(); }

		if(!transition.isPlaying) { transition.Play(); }

		lead.time = time;
		poly.time = time;
		kick.time = time;
		kickTexture.time = time;
		kickRumble.time = time;
		kickAtmos.time = time;
		kickPerc.time = time;

		transition.time = time;
	}

	void DoFade(AudioSource audioSource, float targetVolume, float targetPan)
	{
		DoFade(audioSource, targetVolume, targetPan, 0f);
	}

	void DoFade(AudioSource audioSource, float targetVolume, float targetPan, float normalizedStartOffset)
	{
		fadeActions.Add(new FadeAction(audioSource, targetVolume, targetPan, normalizedStartOffset));
	}

	void TriggerTransitionRiser()
	{
		// At the first beat size, the riser fades over the whole beat; otherwise over the second
		// half.
		DoFade(transition, 1f, 0f, (changeIntervalDivideValue == 4) ? 0f : 0.5f);
	}

	/// <summary>
	/// Filters go back to their neutral values and the riser is silenced, so no sweep carries over
	/// between beats.
	/// </summary>
	void ClearFadesAndEffects()
	{
		fadeActions.Clear();
		ResetHighpass();
		ResetLowpass();
		transition.volume = 0f;
	}

	private void Start()
	{
		if(activeLibrary != null) 
		{ 
			SetUpAudioSources(); 
			MakeNewSong(); 
		}
	}


	public void ChangeSong(bool forceChange) //triggers a song swap at a predetermined interval, or immediately when forced to
	{
		if(activeLibrary != null)
		{
			// Without force, a change only happens after 105 s of the current song.
			if(forceChange || Time.time - changeSongTimeStamp > 105f)
			{
				// A divide value of 4 gives the shorter first beat size, so the ending lines up
				// like a song start.
				changeIntervalDivideValue = 4f; //make sure we use the same change interval divide as we would when starting a new song so we don't cut off audio at an odd time

				prevPlayTime = 0f; //make sure we're not using prevPlayTime from the previous song

				beginChangingSong = true; //begin changing the song progressively, it checks every update (which is why this is a boolean)
			}
		}
	}

	void Update()
	{
		if(activeLibrary != null)
		{
			//DEBUG ----
			if(RootScript.rootInstance.debugMode)
			{
				if(Input.GetKeyDown(KeyCode.F3))
				{
					MakeNewSong();
				}
				if(Input.GetKeyDown(KeyCode.F4))
				{
					VarySong();
				}
				if(Input.GetKeyDown(KeyCode.F2)) //trigger song change
				{
					ChangeSong(true);
				}
			}
			//------
			
			float beatDuration = lead.clip.length / changeIntervalDivideValue; //change once every two beats/loops... so we have time to change the next time
			float currentBeatTime = Mathf.Repeat(lead.time, beatDuration); //what time is it, currently?

			timeUntilChange = beatDuration - currentBeatTime;

			// Progress through the current change beat from 0 to 1. With an 8 s beat and 2 s left:
			// 1 - 2/8 = 0.75. Fades and filter sweeps are driven by this value.
			float beginChangingSongOffset = 1 - (timeUntilChange / beatDuration); //0-1 value, referring to the percentage of (in)completeness of the current song till a new one begins

			//when we want to change the song progressively, this will basically do so based on the beatDuration (which it's timed to, by using
			//the fake beatDuration end time to sync itself with the audiosource song's loop time... I know it's confusing)
			if(beginChangingSong)
			{
				//if stuff starts happening, we want to cancel existing fadeActions (so it knows not to add to the volume when it's killing the volume(s)) and
				//prevent applying filters until we're done changing the song

				ClearFadesAndEffects();

				beginChangingSong = false;
				changeSongOnNextLoop = true;

				//trigger kind of like a filtered intro to the next part of the song
				if(UnityEngine.Random.value > 0.5f)
				{
					DoHighpassFade(beginChangingSongOffset, UnityEngine.Random.Range(800f, 1000f));
				}

				DoFade(transition, 1f, 0f, beginChangingSongOffset);
				DoFade(kickAtmos, 1f, 0f, beginChangingSongOffset);
				DoFade(kickTexture, 1f, 0f, beginChangingSongOffset);
				DoFade(kickRumble, 1f, 0f, beginChangingSongOffset);
				DoFade(kick, 0.1f, 0f, beginChangingSongOffset);
			}

			//the script will do stuff every "change beat" (as in, one beat made up of two loops/one and a half loops) that it plays so it can do something when
			//the audio source loop time resets (as the player time, beatDuration, still resets at its actual beat time, which is later)
			if(currentBeatTime < prevPlayTime)
			{
				// Every fade spans one change beat, so pending fades are dropped here. Otherwise
				// an old fade would keep writing volumes over the new state.
				ClearFadesAndEffects(); //clear fades to make sure no overlap can occur

				// The song is only swapped at a beat boundary, so the new clips start together
				// with the loop.
				if(changeSongOnNextLoop)
				{
					//change the song!
					MakeNewSong();
				}
				else
				{
					if(!introDone) //do the intro here
					{
						introDone = true;
						//start to change the pace of the music for intensity, yeah?
						changeIntervalDivideValue = 2;
					}
					else if(varyOnNextChange) //do the transition here
					{
						VarySong();
						varyOnNextChange = false;
					}
					else //do the rest of the song stuff here
					{
						changeCount++; //increase the counter for the number of times this track has changed at certain intervals

						IncreaseIntensity(); //always increase the intensity, just do it more variedly if we've reached a higher changeCount

						// At most three plain intensity steps happen in a row. Then changeCount
						// goes back to 0 and the next beat calls VarySong.
						if((UnityEngine.Random.value > 0.8f && changeCount >= 1) || changeCount >= 3) //set a timer for increase intensity so it builds up too often for too long
						{
							

							changeCount = 0;

							if(UnityEngine.Random.value > 0.5f)
							{
								if(UnityEngine.Random.value > 0.5f)
								{
									DoHighpassFade(UnityEngine.Random.Range(0f, 0.75f), UnityEngine.Random.Range(500f, 900f));
								}
								else
								{
									DoLowpassFade(UnityEngine.Random.Range(0f, 0.75f), UnityEngine.Random.Range(200f, 300f));
								}

								if(UnityEngine.Random.value > 0.5f)
								{
									TriggerTransitionRiser();
								}
							}
							else
							{
								TriggerTransitionRiser();
							}

							varyOnNextChange = true;

						}

					}
				}
			}
			
			//stuff with fades!
			foreach(FadeAction action in fadeActions)
			{
				action.CalculateFade(beginChangingSongOffset);
			}

			if(highpassInProgress)
			{
				// Clamp01 runs before the division, so the result stays 0 until the offset is
				// reached and then rises to 1 at the end of the beat. With start offset 0.5 and
				// progress 0.75: 0.25 / 0.5 = 0.5. A start offset of 1 would divide by zero.
				float highpassFadeNormalized = Mathf.Clamp01(beginChangingSongOffset - highpassNormalizedStartOffset) / (1 - highpassNormalizedStartOffset);
				if(highpassFadeNormalized > 0)
				{
					audioMixer.SetFloat("Highpass", Mathf.Lerp(highpassStartHz, highpassTargetHz, highpassFadeNormalized));
				}
			}

			if(lowpassInProgress)
			{
				float lowpassFadeNormalized = Mathf.Clamp01(beginChangingSongOffset - lowpassNormalizedStartOffset) / (1 - lowpassNormalizedStartOffset);
				if(lowpassFadeNormalized > 0)
				{
					audioMixer.SetFloat("Lowpass", Mathf.Lerp(lowpassStartHz, lowpassTargetHz, lowpassFadeNormalized));
				}
			}
			
			prevPlayTime = currentBeatTime;
		}
	}

	/// <summary>
	/// A volume and pan fade whose start values are captured when the fade is created, and which is
	/// driven by the beat progress value.
	/// </summary>
	public class FadeAction
	{
		AudioSource targetAudioSource;
		float startVolume;
		float startPan;

		float targetVolume;
		float targetPan;

		float startOffset;

		public FadeAction(AudioSource audioSource, float volume, float pan, float normalizedStartOffset)
		{
			targetAudioSource = audioSource;
			startVolume = targetAudioSource.volume;
			startPan = targetAudioSource.panStereo;

			startOffset = normalizedStartOffset;
			targetVolume = volume;
			targetPan = pan;
		}

		public void CalculateFade(float normalizedTime)
		{
			// Same shape as the filter fades: with startOffset 0.5, nothing changes until the beat
			// is half over, then the fade runs over the second half. An offset of 1 would divide
			// by zero.
			float normalizedFadeTime = Mathf.Clamp01(normalizedTime - startOffset) / (1 - startOffset);

			targetAudioSource.volume = Mathf.Lerp(startVolume, targetVolume, normalizedFadeTime);
			targetAudioSource.panStereo = Mathf.Lerp(startPan, targetPan, normalizedFadeTime);
		}
	}

}
