/*
 * Pushes FakePhysics bodies along the fan's up axis while its IOScript input is active, and spins
 * the Fan child and plays particles to match. The push zone is a strip 1 local unit to each side
 * of the axis and range units long; range comes from option 1 of ObjSettingsScript and also sets
 * the particle start speed. Static fields let the first fan that updates outside edit mode own one
 * looping AudioSource. Any active fan on screen sets fanOnScreen, and the main fan moves the
 * volume toward 1 or 0, then clears the flag.
 */
using UnityEngine;

public class FanScript : MonoBehaviour
{
	float range = 10;
	/// <summary>
	/// Static, so every fan shares one owner of the sound.
	/// </summary>
	static FanScript mainFan;
	static bool fanOnScreen;
	static AudioSource fanSound;
	//Objects
	IOScript ioScript;
	ObjSettingsScript objSettings;
	Transform fan;
	ParticleSystem particles;
	ParticleSystem.MainModule particleMainSettings;
	public AudioClip fanAudioClip;
	/// <summary>
	/// Makes particles start and stop once per change of input state instead of every frame.
	/// </summary>
	bool activatedDoOnce;


	// Start is called before the first frame update
	void Start()
	{
		ioScript = GetComponent<IOScript>();
		fan = transform.Find("Fan");
		particles = transform.Find("Particles").GetComponent<ParticleSystem>();
		particleMainSettings = particles.main;
		objSettings = GetComponent<ObjSettingsScript>();
		particles.Stop();
	}

	// Update is called once per frame
	void Update()
	{
		if (objSettings.optionsHaveBeenUpdated)
		{
			range = objSettings.GetOptionValue(1);
			particleMainSettings.startSpeed = range;
		}

		if (!LvlEditorScript.editMode)
		{
			if (mainFan == null)
			{
				mainFan = this;
			}
			if (mainFan == this)
			{
				if (!fanSound)
				{
					fanSound = new GameObject("FanSoundHolder") { transform = { parent = transform.parent } }.AddComponent<AudioSource>();
					fanSound.outputAudioMixerGroup = SFX.instance.orgAudioSource.outputAudioMixerGroup;
					fanSound.clip = fanAudioClip;
					fanSound.loop = true;
					fanSound.playOnAwake = false;
					fanSound.spatialBlend = 0;
					fanSound.volume = 0;
					fanSound.Play();
				}
				if (fanOnScreen)
				{
					fanSound.volume = Dampen.Damp(1, fanSound.volume, 0.1f);
				}
				else
				{
					fanSound.volume = Dampen.Damp(0, fanSound.volume, 0.05f);
				}
				// Cleared after being read; active fans set it again when seen on screen.
				fanOnScreen = false;
			}


			if (ioScript.IsInputActive())
			{
				if (!activatedDoOnce)
				{
					particles.Play();
					activatedDoOnce = true;
				}

				// Checks the fan's base and the middle of its range.
				if (CameraScript.IsPointOnScreen(transform.position) || CameraScript.IsPointOnScreen(transform.position + transform.up * range / 2))
				{
					fanOnScreen = true;
				}

				fan.localRotation *= Quaternion.Euler(0, 6 * RootScript.timescale, 0);
				foreach (FakePhysics f in FakePhysics.allFakePhysics)
				{
					if (f != null)
						if (!f.ignoreFans)
						{
							// Local space, so rotating or scaling the fan turns or resizes the
							// strip.
							Vector2 posForceTriggerSpace = transform.InverseTransformPoint(f.transform.position);

							if (Mathf.Abs(posForceTriggerSpace.x) <= 1)
							{
								if (posForceTriggerSpace.y > 0)
								{
									if (posForceTriggerSpace.y < range)
									{
										if (f.transform == PlayerScript.instance.transform)
										{
											PlayerScript.instance.isBeingBlownOnByFan = true;
										}
										// Strength falls linearly with distance: range 10 at local
										// y 2.5 gives 0.75.
										float power = 1 - (posForceTriggerSpace.y / range);
										if (transform.up == Vector3.up)
										{
											// Upward fans clamp the lift; at power 0.75 the sum is
											// about 0.105, so it is capped at 0.05.
											f.speed.y += Mathf.Clamp(0.010f * Mathf.Sin(Time.time * 3) + (power * 0.14f), -0.05f, 0.05f) * RootScript.timescale;
											f.speed.y *= Mathf.Pow(0.95f, RootScript.timescale);
										}
										else
										{
											if (Mathf.Abs(f.speed.x) < 0.8f)
											{
												// Other directions push along up only while
												// |speed.x| is under 0.8, and more weakly on the
												// ground.
												f.speed += transform.up * power * (f.onGround ? 0.015f : 0.05f) * RootScript.timescale;
											}
											if (transform.up != Vector3.down)
											{
												// Damps vertical speed for all but downward fans:
												// 0.99 while rising, 0.96 while falling.
												f.speed.y *= Mathf.Pow(f.speed.y > 0 ? 0.99f : 0.96f, RootScript.timescale);
											}
										}
									}
								}
							}
						}
				}
			}
			else if (activatedDoOnce)
			{
				particles.Stop();
				activatedDoOnce = false;
			}
		}
	}

}
