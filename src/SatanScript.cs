/*
 * Plays a scripted scene when this object's IO input turns active outside edit mode: a figure and
 * two flyers appear past the right screen edge, the player is frozen, and after a countdown
 * localized lines are triggered. Option 2 above 50 gives a final-boss variant without flyers that,
 * once the cinematic zoom ends, casts blood magic, fires the IO output and disables itself. Option
 * 4 above 50 gives a defeated-pose variant that ends by loading the next playlist level. Progress
 * is held in once-flags plus the coordinator's zoomTransition, and enterPlayMode relies on Start
 * having cached the child transforms.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.Events;

public class SatanScript : MonoBehaviour
{
	IOScript ioScript;

	bool triggerDoOnce;
	bool speakDoOnce;

	Transform satan;

	Animator theAnimator;

	bool zoomInDoOnce;

	Transform flyer1;
	FakeFlyingEnemyForSatanScript flyer1Script;
	Transform flyer2;
	FakeFlyingEnemyForSatanScript flyer2Script;

	ObjSettingsScript objSettings;

	Vector3 speed;

	Transform legUpperL, legLowerL, legUpperR, legLowerR, finger;

	internal bool doAppear;
	float waitBeforeSpeakTimer;
	bool freezePlayer;

	internal float edgeOfScreenPosRight;

	bool finalBoss;
	bool finalCutscene;
	int bloodMagicMode;
	float bloodMagicDelayTimer;

	bool finalDefeatSceneDone;

	/// <summary>
	/// Subscribed to LvlBuilderScript.enterPlayMode in Start. It hides the figure and flyers until
	/// triggered, or destroys the flyers in final-boss mode. In final-cutscene mode it presets the
	/// Defeated pose with the finger shown while the figure is still hidden.
	/// </summary>
	void enterPlayMode()
	{
		// An option value above 50 counts as enabled; exactly 50 is off.
		finalBoss = objSettings.GetOptionValue(2) > 50 ? true : false;
		finalCutscene = objSettings.GetOptionValue(4) > 50 ? true : false;

		if (!finalBoss)
		{
			satan.gameObject.SetActive(false);
			flyer1.gameObject.SetActive(false);
			flyer2.gameObject.SetActive(false);
		}
		else
		{
			Destroy(flyer1.gameObject);
			Destroy(flyer2.gameObject);
		}

		if (finalCutscene)
		{
			satan.gameObject.SetActive(false);
			theAnimator.Play("Defeated");
			finger.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Children are found by name path, so renaming a bone or child in the rig makes Find return
	/// null and later accesses throw.
	/// </summary>
	void Start()
	{
		ioScript = GetComponent<IOScript>();
		satan = transform.Find("Satan");
		theAnimator = satan.GetComponent<Animator>();
		objSettings = GetComponent<ObjSettingsScript>();
		flyer1 = transform.Find("SatanFlyer1");
		flyer1Script = flyer1.GetComponent<FakeFlyingEnemyForSatanScript>();
		flyer2 = transform.Find("SatanFlyer2");
		flyer2Script = flyer2.GetComponent<FakeFlyingEnemyForSatanScript>();

		legUpperL = satan.Find("Armature/Center/LegUpper.L");
		legLowerL = legUpperL.Find("LegLower.L");
		legUpperR = satan.Find("Armature/Center/LegUpper.R");
		legLowerR = legUpperR.Find("LegLower.R");
		finger = satan.Find("Armature/Center/ArmUpper.L/ArmLower.L/SatanFinger");

		// The listener is removed in OnDestroy so the static event keeps no reference to a
		// destroyed object.
		LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

	void OnDestroy()
	{
		LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
	}

	void Update()
	{
		// Re-reads the options so changes made in the editor apply; in final-boss mode the flyers
		// are hidden at once.
		if (objSettings.optionsHaveBeenUpdated)
		{
			finalBoss = objSettings.GetOptionValue(2) > 50 ? true : false;
			finalCutscene = objSettings.GetOptionValue(4) > 50 ? true : false;
            if (finalBoss)
            {
                flyer1.gameObject.SetActive(false);
                flyer2.gameObject.SetActive(false);
            }
        }

		if (!LvlEditorScript.editMode)
		{
			if (ioScript.IsInputActive())
			{
				// World x of the right viewport edge on the z = 0 plane (the camera distance is
				// minus its z), plus 2 units of margin, so spawned objects start just out of view.
				edgeOfScreenPosRight = CameraScript.mainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, -CameraScript.mainCamera.transform.position.z)).x + 2f;

				// First active frame: flyer1, the figure and flyer2 are staggered 1, 4 and 7 units
				// past that edge, and the player freezes for 60 ticks before any speech (120 in
				// the defeated variant).
				if (!triggerDoOnce)
				{
					satan.gameObject.SetActive(true);
					if (!finalBoss)
					{
						flyer1.gameObject.SetActive(true);
						flyer2.gameObject.SetActive(true);
						flyer1.position = new Vector3(edgeOfScreenPosRight + 1f, transform.position.y + 6f, 0f);
						satan.position = new Vector3(edgeOfScreenPosRight + 4f, transform.position.y - 1f, 0f);
						flyer2.position = new Vector3(edgeOfScreenPosRight + 7f, transform.position.y + 6.5f, 0f);
					}
					doAppear = true;
					freezePlayer = true;
					waitBeforeSpeakTimer = 60f;

					if (finalCutscene)
					{
						EffectsScript.instance.WhiteFlashBig(transform.position, Vector3.up);
						theAnimator.Play("Defeated");
                        finger.gameObject.SetActive(true);
                        waitBeforeSpeakTimer = 120f;
                    }

                    triggerDoOnce = true;
				}

				// While appearing, Interact or Throw skips the wait and snaps the flyers to their
				// startPos with the figure at their midpoint 6 units below, the same target the
				// follow spring uses, so nothing springs in afterwards. After the appearance, the
				// press ends the scene once the zoom is fully back.
				if (PlayerScript.instance.playerInput.actions["Interact"].WasPressedThisFrame() || PlayerScript.instance.playerInput.actions["Throw"].WasPressedThisFrame())
				{
					if (doAppear)
					{
						if (!speakDoOnce)
						{
							waitBeforeSpeakTimer = 0f;
							if (!finalBoss)
							{
								flyer1.position = flyer1Script.startPos;
								flyer2.position = flyer2Script.startPos;
								satan.position = flyer1.position + (flyer2.position - flyer1.position) / 2f + Vector3.down * 6f;
							}
						}
					}
					else if (CinematicCoordinatorScript.instance.zoomTransition <= 0f)
					{
						if (!finalBoss)
						{
							freezePlayer = false;
							gameObject.SetActive(false);
						}
					}
				}

				// The figure is a child, so this waits until it has settled within 1 unit
				// horizontally of this object; the final boss skips that check.
				if (Mathf.Abs(satan.localPosition.x) < 1f || finalBoss)
				{
					if (waitBeforeSpeakTimer <= 0f)
					{
						// The first line is said once: the player's line, chosen by variant and by
						// visual style. Styles 0 and 1 share pSpeech1, and styles above 9 get no
						// line.
						if (!speakDoOnce)
						{
							if (finalCutscene)
							{
								SpeechScript.instance.Speak(LocalizationManager.GetTranslation("satanSpeech2"));
							}
							else if (finalBoss)
							{
								CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech10"), null, PlayerScript.instance.transform.position);
							}
							else
							{
								if (LvlBuilderScript.instance.visualStyle <= 1)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech1"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 2)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech2"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 3)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech3"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 4)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech4"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 5)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech5"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 6)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech6"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 7)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech7"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 8)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech8"), null, PlayerScript.instance.transform.position);
								}
								else if (LvlBuilderScript.instance.visualStyle == 9)
								{
									CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech9"), null, PlayerScript.instance.transform.position);
								}
							}

							speakDoOnce = true;
						}

						// Once the speech bubble has closed, the figure's reply (or the player's
						// closing line in the defeated variant) fires once. Clearing doAppear
						// moves the scene to its exit phase.
						if (!SpeechScript.instance.activated && doAppear)
						{
							if (!finalCutscene)
							{
								CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("satanSpeech1"), null, satan.position + Vector3.up * 1.3f + Vector3.left * 0.3f, true);
							}
							else
							{
								CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech11"), null, PlayerScript.instance.transform.position);
								finalDefeatSceneDone = true;
							}
							doAppear = false;
						}
					}
					else
					{
						// Ticks are scaled by the game timescale, so slow motion lengthens the
						// wait.
						waitBeforeSpeakTimer -= RootScript.timescale;
					}
				}
				else if (!doAppear && !finalBoss && flyer1.position.x > edgeOfScreenPosRight)
				{
					freezePlayer = false;
					gameObject.SetActive(false);
				}
			}
			else
			{
				// When the input drops, the trigger and speech flags reset so the next activation
				// replays the scene.
				if (triggerDoOnce)
				{
					speakDoOnce = false;
					triggerDoOnce = false;
				}
			}

			// Past half zoom the actors are hidden once. When the zoom falls back, they are
			// restored once in the FingerUp pose, or the blood magic sequence is armed for the
			// final boss. The defeated variant instead shows the last frame of Defeated
			// (normalized time 1) and transitions level, but only after its closing line has run.
			if (CinematicCoordinatorScript.instance.zoomTransition > .5f)
			{
				if (!zoomInDoOnce)
				{
					satan.gameObject.SetActive(false);
					if (!finalBoss)
					{
						flyer1.gameObject.SetActive(false);
						flyer2.gameObject.SetActive(false);
					}
					zoomInDoOnce = true;
				}
			}
			else
			{
				if (zoomInDoOnce)
				{
					if (!finalCutscene)
					{
						if (!finalBoss)
						{
							flyer1.gameObject.SetActive(true);
							flyer2.gameObject.SetActive(true);
						}
						else
						{
							bloodMagicDelayTimer = 0f;
							bloodMagicMode = 1;
						}
						satan.gameObject.SetActive(true);
						theAnimator.Play("FingerUp");
						finger.gameObject.SetActive(true);
					}
					else
					{
						if (finalDefeatSceneDone)
						{
							satan.gameObject.SetActive(true);
							theAnimator.Play("Defeated", 0, 1f);
							RootScript.rootInstance.TransitionToLevel(LvlBuilderScript.GetLevelNameFromPlaylist(), true, true);
                        }
                    }
					zoomInDoOnce = false;
				}

				if (finalBoss)
				{
					if (bloodMagicMode > 0)
					{
						// The unscaled timescale keeps these delays running even when game time is
						// slowed.
						bloodMagicDelayTimer += RootScript.unscaledTimescale;

						if (bloodMagicMode == 1)
						{
							// Stage 1 waits over 40 ticks, casts from 1 unit above toward 4.5 up
							// and 6 left, hides the figure and frees the player; stage 2 waits
							// over 120 more ticks before firing the output.
							if (bloodMagicDelayTimer > 40f)
							{
								BloodMagicScript.instance.TriggerBloodMagic(transform.position + Vector3.up, transform.position + Vector3.up * 4.5f + Vector3.left * 6f);
								satan.gameObject.SetActive(false);
								freezePlayer = false;
								bloodMagicDelayTimer = 0f;
								bloodMagicMode = 2;
							}
						}
						else if (bloodMagicMode == 2)
						{
							if (bloodMagicDelayTimer > 120f)
							{
								ioScript.ActivateOutput();
								gameObject.SetActive(false);
							}
						}
					}
				}
			}

			if (freezePlayer)
			{
				// The skip prompt shows only while no speech bubble is open.
				RootScript.rootInstance.showSkipPrompt = SpeechScript.instance.activated ? false : true;
				PlayerScript.instance.FaceDir(true);
				PlayerScript.instance.disableAllInput = true;
				PlayerScript.instance.hideAmmoHud = true;
				CameraScript.instance.FocusOnPos(transform.position, Vector2.one * .5f, 0f);
			}

			if (!finalBoss)
			{
				// Spring follow toward the point 6 below the flyers' midpoint: DampAdd adds
				// acceleration, and speed decays by 0.8 per timescale unit (0.8^ts) so damping
				// stays the same across frame rates. z is pinned to -0.08.
				Vector3 targetPos = flyer1.position + (flyer2.position - flyer1.position) / 2 + Vector3.down * 6;
				speed += Dampen.DampAdd(targetPos, satan.position, 0.05f);
				speed *= Mathf.Pow(0.8f, RootScript.timescale);
				satan.position += speed * RootScript.timescale;
				satan.position = new Vector3(satan.position.x, satan.position.y, -0.08f);
			}
		}
	}

	/// <summary>
	/// Runs after the Animator has posed the rig, so these rotations override it for the frame.
	/// </summary>
	void LateUpdate()
	{
		if (!LvlEditorScript.editMode)
		{
			if (!finalBoss)
			{
				// Legs trail the horizontal speed: speed.x 0.02 tilts the left leg 9° off 180
				// (clamped to ±18°) and the right leg 8° (±20°); the right lower leg gets 5° more
				// bend.
				legUpperL.rotation = legLowerL.rotation = Quaternion.Euler(0f, 0f, 180f - Mathf.Clamp(speed.x * 450f, -18f, 18f));
				legUpperR.rotation = legLowerR.rotation = Quaternion.Euler(0f, 0f, 180f - Mathf.Clamp(speed.x * 400f, -20f, 20f));
				legLowerR.rotation *= Quaternion.Euler(0f, 0f, 5f);
			}

			if (freezePlayer)
			{
				PlayerScript.instance.FaceDir(true);
			}
		}
	}
}
