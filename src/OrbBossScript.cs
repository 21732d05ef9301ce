/*
 * Runs a boss built from a stretchable robed body and a separately simulated orb, as a move/stage
 * state machine advanced once per frame in Update. Start finds child transforms by name and
 * detaches the orb and laser holder to the boss's parent so they move on their own. Each frame
 * Update picks orbTargetPos, bodyHeightTarget and animation values for the current move, steers
 * the orb through FakePhysics, damps bodyHeight and calls ProcessVisuals to lay out the body
 * pieces. LateUpdate consumes hit flags left on the orb's and top's HitScript: orb hits reflect
 * bullets, and shell hits cost health and can start the death sequence. Moves change through
 * ChangeMove, which resets stage, timers and the once-per-move flag; stages change by direct
 * assignment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrbBossScript : MonoBehaviour {

	/// <summary>
	/// When set, Start halves maxHealth, builds the area bounds and deactivates the boss; OnEnable
	/// then restarts the fight, and death ends on its first frame instead of after 160.
	/// </summary>
	public bool finalBoss;

	Transform body;
	Transform bottom;
	Transform middle;
	Transform top;

	Transform eye;
	Transform sleeveR;
	/// <summary>
	/// Captured in Start; ProcessVisuals offsets from these every frame, so the bobbing never
	/// accumulates.
	/// </summary>
	Vector3 sleeveRStartPos;
	Transform handR;
	List<Transform> fingersR = new List<Transform>();
	List<Transform> fingerTipsR = new List<Transform>();

	Transform sleeveL;
	Vector3 sleeveLStartPos;
	Transform handL;
	List<Transform> fingersL = new List<Transform>();
	List<Transform> fingerTipsL = new List<Transform>();

	Transform orb;
	FakePhysics orbFakePhysics;
	Transform laserHolder;
	List<GameObject> lasers = new List<GameObject>();

	/// <summary>
	/// bodyHeight is damped toward bodyHeightTarget each frame; 4.5 is full height, and at 0 or
	/// below the top is deactivated.
	/// </summary>
	float bodyHeightTarget = 4.5f;
	float bodyHeight = 4.5f;

	/// <summary>
	/// 0 to 1; ProcessVisuals slerps every finger and tip toward a closed pose by this amount.
	/// </summary>
	float handClosedAmount;
	float fingersMoveTimer;
	float fingersMoveAmount = 1;
	float fingersMoveSpeed = 1;

	/// <summary>
	/// 0 to 1; lerps both sleeves toward spread positions and decays in Update.
	/// </summary>
	float armsOpenAmount;

	List<ParticleSystem> particleSystems = new List<ParticleSystem>();

	AudioSource visibleAudioSource;
	public AudioClip bulletBounceSound;
	public AudioClip orbThrowSound;
	public AudioClip laserFireSound;
	public AudioClip appearSound;
	public AudioClip[] bulletHitSounds;

	/// <summary>
	/// Bounciness 1 and zero air resistance keep the orb bouncing at the given speed; the steering
	/// block in Update is skipped while no move sets a target.
	/// </summary>
	void LaunchOrb(Vector2 dir, float speed) {
		SFX.Play(orbThrowSound, orb.position, 0.8f, 1.1f, 0.7f, 1f, false, 128);
		orbTargetPos = Vector2.zero;
		orbFakePhysics.bounciness = 1;
		orbFakePhysics.speed = dir.normalized * speed;
		orbFakePhysics.airResistanceValueInAir = Vector2.zero;
	}

	void EnableParticleSystems() {
		foreach (ParticleSystem ps in particleSystems) {
			ps.Play();
		}
	}
	void DisableParticleSystems() {
		foreach (ParticleSystem ps in particleSystems) {
			ps.Stop();
		}
	}

	/// <summary>
	/// Vector2.zero means no target, so a target exactly at the world origin is also ignored.
	/// </summary>
	Vector2 orbTargetPos;

	bool hasBeenActivated;

	/// <summary>
	/// prevMove records only moves above 0, so after 1 then 0 prevMove is still 1, and the end of
	/// move 0 picks move 2; this makes moves 1 and 2 alternate.
	/// </summary>
	void ChangeMove(int moveNr) {
		if (curMove > 0) {
			prevMove = curMove;
		}
		curMove = moveNr;

		curMoveStage = 0;
		changeMoveDoOnce = false;
		timer = 0;
		timer2 = 0;
	}

	void OnEnable() {
		if (finalBoss && !LvlEditorScript.editMode) {
			// Start and death deactivate the orb, so each enable outside edit mode shows it again.
			if (orb != null) {
				orb.gameObject.SetActive(true);
			}
		}
		if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game) {
			// Vector3.zero marks an unset start; later enables restore it because move 1 teleports
			// the boss.
			if (startPos == Vector3.zero) {
				startPos = transform.position;
			} else {
				transform.position = startPos;
			}


			health = maxHealth;

			bodyHeightTarget = bodyHeight = 0;
			fingersMoveAmount = 1;
			fingersMoveSpeed = 1;
			handClosedAmount = 0;
			fingersMoveTimer = 0;
			armsOpenAmount = 0;
			orbTargetPos = Vector2.zero;
			doLaserMove = false;

			weaponSpawnHealthRef = 3;

			ChangeMove(-2);

			// On the first activation OnEnable runs before Start, when the body transforms are
			// still unassigned.
			if (bottom != null) {
				ProcessVisuals();
			}
		}
	}
	void OnDisable() {
		if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game) {
			DisableParticleSystems();
			// The laser holder is no longer a child, so disabling the boss would not hide it.
			laserHolder.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Every named child must exist, as a null from Find makes the following lines throw.
	/// </summary>
	void Start() {
		body = transform.Find("Body");
		bottom = body.Find("Bottom");
		middle = body.Find("Middle");
		top = body.Find("Top");

		eye = top.Find("Eye");
		sleeveR = top.Find("SleeveR");
		sleeveRStartPos = sleeveR.localPosition;
		handR = sleeveR.Find("Hand");
		// Three fingers per hand, each with a "Tip" child; finger and tip lists stay
		// index-aligned.
		for (int i = 1; i <= 3; i++) {
			fingersR.Add(handR.Find("Finger" + i));
			fingerTipsR.Add(handR.Find("Finger" + i + "/Tip"));
		}
		sleeveL = top.Find("SleeveL");
		sleeveLStartPos = sleeveL.localPosition;
		handL = sleeveL.Find("Hand");
		for (int i = 1; i <= 3; i++) {
			fingersL.Add(handL.Find("Finger" + i));
			fingerTipsL.Add(handL.Find("Finger" + i + "/Tip"));
		}
		orb = transform.Find("Orb");
		// Reparenting lets the boss teleport or slide without dragging the orb.
		orb.parent = transform.parent;
		orbFakePhysics = orb.GetComponent<FakePhysics>();
		laserHolder = orb.Find("Lasers");
		lasers.Add(laserHolder.Find("LaserBeam1").gameObject);
		lasers.Add(laserHolder.Find("LaserBeam2").gameObject);
		lasers.Add(laserHolder.Find("LaserBeam3").gameObject);
		lasers.Add(laserHolder.Find("LaserBeam4").gameObject);
		laserHolder.gameObject.SetActive(false);
		// Detached as well; Update copies the orb's position onto it each frame.
		laserHolder.transform.parent = transform.parent;

		bodyHeightTarget = bodyHeight = 0;

		RootScript.nrOfEnemies += 1;

		// Index 1 is the back robe system, whose isPlaying raises the audio volume in
		// ProcessVisuals.
		particleSystems.Add(top.Find("TopParticles").GetComponent<ParticleSystem>());
		particleSystems.Add(transform.Find("RobeParticlesBack").GetComponent<ParticleSystem>());
		particleSystems.Add(transform.Find("RobeParticlesFront").GetComponent<ParticleSystem>());

		io = GetComponent<IOScript>();
		bossArea = GetComponent<BossAreaScript>();
		hitScript = top.GetComponent<HitScript>();
		orbHitScript = orb.GetComponent<HitScript>();
		visibleAudioSource = GetComponent<AudioSource>();

		health = maxHealth;

		if (finalBoss) {
			// Bounds span 23 tiles left and right of the spawn point, half a tile below it and 12
			// tiles above.
			float w = 23 * LvlBuilderScript.tileSize;
			float w2 = 23 * LvlBuilderScript.tileSize;
			float h = 12 * LvlBuilderScript.tileSize;
			float feetH = 0.5f * LvlBuilderScript.tileSize;
			bossArea.areaBounds = new Bounds(transform.position, Vector3.zero);
			bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x - w, transform.position.y - feetH, 0));
			bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x + w2, transform.position.y + h, 0));

			// 160 becomes 80, and health matches it.
			health = maxHealth /= 2f;

			gameObject.SetActive(false);

			orb.gameObject.SetActive(false);
		}
	}

	IOScript io;
	BossAreaScript bossArea;
	HitScript hitScript;
	HitScript orbHitScript;
	float health;
	float maxHealth = 160f;
	bool dead;
	float deadTimer;
	Vector3 deadPos;
	bool doLaserMove;
	int curMove = -2;
	void Update() {
		// Shake amplitude grows to ±0.5 over 120 frames and pitch climbs from 0.4 to 2.0 at
		// deadTimer 160; a non-final boss then fires its output and explodes.
		if (dead) {
			deadTimer += RootScript.timescale;
			transform.position = deadPos + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) * Mathf.Clamp01(deadTimer / 120f);

			visibleAudioSource.volume = Dampen.Damp(1, visibleAudioSource.volume, 0.3f);
			visibleAudioSource.pitch = 0.4f + ((deadTimer / 160f) * 1.6f);

			if (deadTimer > 160f || finalBoss) {
				io.ActivateOutput();
				EffectsScript.instance.Explosion(top.position, Vector3.up, false, 10);
				gameObject.SetActive(false);
			}
		} else {
			// Default target follows the orb's height plus 1 with a ±0.8 bob; moves below may
			// override it. Resetting orbTargetPos here means only moves that set it steer the orb.
			bodyHeightTarget = (orb.position.y - transform.position.y + 1) + (Mathf.Sin(Time.time * 1.3f) * 0.8f);
			orbTargetPos = Vector2.zero;
			// Cosine clamped at 0, so fingers freeze for half of each cycle and reach speed 2 at
			// its peak.
			fingersMoveSpeed = Mathf.Clamp01(Mathf.Cos(Time.time)) * 2f;
			Vector3 floatVec = new Vector3(Mathf.Sin(Time.time * 0.6f) * 0.3f, Mathf.Cos(0.5f + Time.time * 0.7f) * 0.25f, 0);

			if (armsOpenAmount > 0) {
				// Decays both geometrically and linearly: from 1 at timescale 1 it becomes 0.99 -
				// 0.01 = 0.98.
				armsOpenAmount *= Mathf.Pow((1 - 0.01f), RootScript.timescale);
				armsOpenAmount = Mathf.Clamp01(armsOpenAmount - (0.01f * RootScript.timescale));
			}

			// For example 40 of 80 health gives 0.5, which enables the laser variant of move 1
			// once below it.
			float curHealth01 = Mathf.Clamp01(health / maxHealth);
			float curHealth01Inv = 1 - curHealth01;

			if (curMove != -2) {
				CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up * 1f, new Vector2(0.5f, 0.65f), 0);
			}

			// Dormant: body hidden, orb hovering 4.5 above the base until input arrives; the final
			// boss starts at once.
			if (curMove == -2) {
				bodyHeightTarget = 0;
				orbTargetPos = transform.position + Vector3.up * 4.5f + floatVec;

				if (io.IsInputActive() || finalBoss) {
					hasBeenActivated = true;
					ChangeMove(-1);
				}
			} else if (curMove == -1) {
				if (!changeMoveDoOnce) {
					BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss6"), false);
					changeMoveDoOnce = true;
				}

				orbTargetPos = transform.position + Vector3.up * 4.5f + floatVec;

				// The timer is read before incrementing, so the body grows from 0 at the intro's
				// start to its default height at 180.
				bodyHeightTarget *= Mathf.Clamp01(timer / 180);

				timer += RootScript.timescale;
				if (timer > 180) {
					ChangeMove(0);
				}

				if (timer < 60) {
					CameraScript.instance.Screenshake(0.4f);
				}
			} else if (curMove == 0) {
				if (!changeMoveDoOnce) {
					// Resets the radius that the laser throw multiplies by 1.5; the radius also
					// sets the orb's contact range with the player.
					orbFakePhysics.sizeRadius = 1.8f;
					changeMoveDoOnce = true;
				}

				handClosedAmount = Dampen.Damp(0, handClosedAmount, 0.1f);

				// sin(-π/2 + t/60) starts at -1, so the offset 3.5·(1 + sin/2) rises from 1.75 to
				// 5.25 and back, about a 377-frame cycle.
				orbTargetPos = transform.position + Vector3.up * 4.5f + Vector3.up * (1 + (Mathf.Sin((-Mathf.PI / 2f) + (timer / 60f)) / 2)) * 3.5f + floatVec;

				timer += RootScript.timescale;
				if (timer > 240) {
					// Move 2 uses the same orb path, so the timer is carried over to avoid a jump
					// in the orb's target.
					if (prevMove == 1) {
						float w8 = timer;
						ChangeMove(2);
						timer = w8;
					} else {
						ChangeMove(1);
					}
				}
			} else if (curMove == 1) {
				if (!changeMoveDoOnce) {
					// Laser variant only below half health; the third beam joins below 30%.
					doLaserMove = curHealth01 < 0.5f;

					if (doLaserMove) {
						SFX.Play(laserFireSound, orb.position, 1.5f, 1.7f, 0.7f, 0.9f, false, 128);
						laserHolder.rotation = Quaternion.Euler(0, 0, 0);
						laserHolder.gameObject.SetActive(true);
						lasers[0].SetActive(true);
						lasers[1].SetActive(false);
						lasers[2].SetActive(curHealth01 < 0.3f);
						lasers[3].SetActive(false);
					}


					changeMoveDoOnce = true;
				}

				if (curMoveStage == 0) { //Throw orb at player

					timer += RootScript.timescale;

					fingersMoveSpeed = (Mathf.Clamp01(timer / 120f) * 6f);

					// Windup scale drifts toward 1.5 for the laser orb and 0.5 otherwise, with
					// ±0.05 jitter; at timer 75 the laser orb is about 1.25.
					float s2 = 1 + ((UnityEngine.Random.Range(-0.05f, 0.05f) + (doLaserMove ? 0.5f : -0.5f)) * Mathf.Clamp01(timer / 150f));
					orb.localScale = new Vector3(s2, s2, 1);

					armsOpenAmount = Mathf.Clamp01(timer / 60f);

					if (timer > 150f) {
						if (doLaserMove) {
							orbFakePhysics.sizeRadius *= 1.5f;
						}

						// Thrown at the player's position at speed 0.4 after 150 frames of windup.
						LaunchOrb(PlayerScript.instance.transform.position - orb.position, 0.4f);

						curMoveStage = 1;
						timer = 0;
					}

				} else if (curMoveStage > 0 && curMoveStage < 3) {

					if (doLaserMove) {
						orb.localScale = Dampen.Damp(Vector3.one * 1.5f, orb.localScale, 0.2f);
					} else {
						orb.localScale = Dampen.Damp(Vector3.one, orb.localScale, 0.2f);
					}

					if (doLaserMove) {
						// Spins the beams 1 degree per timescale unit; the plain orb instead homes
						// on the player.
						laserHolder.rotation *= Quaternion.Euler(0, 0, -1 * RootScript.timescale);
					} else {
						orbFakePhysics.speed += Dampen.DampAdd(PlayerScript.instance.transform.position, orb.position, 0.0005f);
					}
					// Renormalizing keeps speed constant, so the homing pull only turns the
					// direction.
					orbFakePhysics.speed = orbFakePhysics.speed.normalized * (doLaserMove ? 0.3f : 0.4f);

					if (curMoveStage == 1) {
						handClosedAmount = Dampen.Damp(1, handClosedAmount, 0.1f);

						// Lerping with timer/120 raises the body to full height by the end of the
						// stage.
						bodyHeightTarget = Mathf.Lerp(bodyHeightTarget, 4.5f, timer / 120f);

						timer += RootScript.timescale;
						if (timer > 120) {
							DisableParticleSystems();
							timer = 0;
							curMoveStage = 2;
							SFX.Play(appearSound, transform.position, 0.5f, 0.5f, 0.8f, 1, false, 128);
						}
					} else if (curMoveStage == 2) {
						// Sinks bodyHeight directly as well as zeroing the target, so the body
						// vanishes faster than damping alone.
						bodyHeight -= 0.05f * RootScript.timescale;
						bodyHeightTarget = 0;
						timer += RootScript.timescale;
						if (timer > 240) {
							// New x lies at least 6 units inside each side of the area, one unit
							// above its floor.
							transform.position = new Vector3(bossArea.areaBounds.min.x + UnityEngine.Random.Range(6, bossArea.areaBounds.size.x - 6), bossArea.areaBounds.min.y + 1, 0);
							EnableParticleSystems();
							laserHolder.gameObject.SetActive(false);
							curMoveStage = 3;
							timer = 0;
						}
					}
				} else if (curMoveStage == 3) {
					timer += RootScript.timescale;

					// Pulls the orb back to 4.5 above the new body position, damped by 0.99 per
					// frame and capped at 0.4.
					orbFakePhysics.speed += Dampen.DampAdd(transform.position + Vector3.up * 4.5f, orb.position, 0.00075f);
					orbFakePhysics.speed *= Mathf.Pow(0.99f, RootScript.timescale);
					orbFakePhysics.speed = Vector3.ClampMagnitude(orbFakePhysics.speed, 0.4f);

					if (doLaserMove) {
						// Laser orb shrinks from 1.5 back to 1 over 120 frames.
						float s = 1.5f - (Mathf.Clamp01(timer / 120f) * 0.5f);
						orb.localScale = new Vector3(s, s, 1);
					}

					if (timer > 120f) {
						// After 120 frames the move ends only once the orb is within 4 units
						// horizontally of the body.
						if (Mathf.Abs(orb.position.x - transform.position.x) < 4) {
							SFX.Play(appearSound, transform.position, 0.9f, 1, 0.8f, 1, false, 128);
							ChangeMove(0);
						}
					} else {					
						bodyHeightTarget = 0;
					}
				}
			} else if (curMove == 2) {
				if (!changeMoveDoOnce) {
					changeMoveDoOnce = true;
				}

				if (curMoveStage == 0) {
					// Slides the body toward the area's center x, at most 0.1 per timescale unit.
					transform.position += Vector3.ClampMagnitude(Dampen.DampAdd(new Vector3(bossArea.areaBounds.center.x, transform.position.y, 0), transform.position, 0.1f), 0.1f * RootScript.timescale);

					orbTargetPos = transform.position + Vector3.up * 4.5f + Vector3.up * (1 + (Mathf.Sin((-Mathf.PI / 2f) + (timer / 60f)) / 2)) * 3.5f + floatVec;

					// timer2 counts only while within 0.5 of center; 90 such frames start the
					// sinking stage.
					if (Mathf.Abs(transform.position.x - bossArea.areaBounds.center.x) < 0.5f) {
						timer2 += RootScript.timescale;
						if (timer2 > 90f) {
							timer2 = 0;
							timer = 0;
							curMoveStage = 1;

							SFX.Play(orbThrowSound, orb.position, 0.8f, 1.1f, 0.7f, 1f, false, 128);
							SFX.Play(appearSound, transform.position, 0.5f, 0.5f, 0.8f, 1f, false, 128);
						}
					}

				} else if (curMoveStage == 1) {
					orbTargetPos = bossArea.areaBounds.center;

					bodyHeight -= 0.05f * RootScript.timescale;
					bodyHeightTarget = 0;
					// The orb parks at the area center while the body sinks to zero.
					if (bodyHeight <= 0) {
						timer = 0;
						DisableParticleSystems();
						curMoveStage = 2;
					}
				} else if (curMoveStage == 2) {
					bodyHeightTarget = 0;
					orbTargetPos = bossArea.areaBounds.center;

					timer += RootScript.timescale;
					// After 90 frames beams 0 and 2 fire regardless of health.
					if (timer > 90) {
						SFX.Play(laserFireSound, orb.position, 1.5f, 1.7f, 0.7f, 0.9f, false, 128);
						laserHolder.rotation = Quaternion.Euler(0, 0, 0);
						laserHolder.gameObject.SetActive(true);
						lasers[0].SetActive(true);
						lasers[1].SetActive(false);
						lasers[2].SetActive(true);
						lasers[3].SetActive(false);


						timer = 0;
						curMoveStage = 3;
					}
				} else if (curMoveStage == 3) {
					bodyHeightTarget = 0;
					orbTargetPos = bossArea.areaBounds.center;

					timer += RootScript.timescale;
					if (timer > 90) {
						// Spin rate ramps from 0 after frame 90: 0.6 over 35 frames plus 0.75 over
						// 180, reaching 1.35 degrees per timescale unit from frame 270.
						laserHolder.rotation *= Quaternion.Euler(0, 0, ((Mathf.Clamp01((-90f + timer)/ 35f ) * 0.6f + (Mathf.Clamp01((-90f + timer)/ 180f ) * 0.75f)) ) * RootScript.timescale);	
					}
					// Duration grows as health drops: full health lasts 540, at 25% health 675.
					if (timer > 540f + curHealth01Inv * 180f) {				
						EnableParticleSystems();
						laserHolder.gameObject.SetActive(false);
						timer = 0;
						curMoveStage = 4;
					}
				} else if (curMoveStage == 4) {
					timer += RootScript.timescale;
					bodyHeightTarget = 0;
					orbTargetPos = bossArea.areaBounds.center;

					// A 90-frame pause with particles back on before returning to the hover move.
					if (timer > 90) {
						SFX.Play(appearSound, transform.position, 0.9f, 1, 0.8f, 1, false, 128);
						ChangeMove(0);
					}
				}
			}

			//Orb movement
			if (orbTargetPos != Vector2.zero) {
				// Steering disables bounce and gravity, adds a pull of gain 0.005, damps by 0.94
				// per frame and caps speed at 0.3.
				orbFakePhysics.bounciness = 0;
				orbFakePhysics.gravity = 0;
				orbFakePhysics.speed += Dampen.DampAdd((Vector3)orbTargetPos, orb.position, 0.005f);
				orbFakePhysics.speed *= Mathf.Pow(0.94f, RootScript.timescale);
				orbFakePhysics.speed = Vector3.ClampMagnitude(orbFakePhysics.speed, 0.3f);
			}

			laserHolder.position = orb.position;


			//Visuals of the body
			bodyHeight = Dampen.Damp(bodyHeightTarget, bodyHeight, 0.1f);

			ProcessVisuals();



			//Hurt player on body
			if (bodyHeight > 0.1f) {
				// Player position in the top's local space; contact counts within 4 horizontally
				// and below 2.
				Vector3 top = this.top.InverseTransformPoint(PlayerScript.instance.transform.position);
				if (Mathf.Abs(top.x) < 4 && top.y < 2) {
					PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
				}
			}


			//Hurt player on orb
			if (Vector2.Distance(orb.position, PlayerScript.instance.transform.position) < orbFakePhysics.sizeRadius) {
				PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - orb.position).normalized, Vector3.up, orb.transform.position);
			}

			// The top is hidden whenever the body has no height.
			if (bodyHeight <= 0) {
				if (this.top.gameObject.activeSelf) {
					this.top.gameObject.SetActive(false);
				}
			} else {
				if (!this.top.gameObject.activeSelf) {
					this.top.gameObject.SetActive(true);
				}
			}
		}
	}

	void ProcessVisuals() {
		// Target height 4.5 gives volume 1.0 and 0 gives 0; 0.2 more is added while the back robe
		// particles play.
		float gainInCloseness = Mathf.Clamp01(-0.1f + bodyHeightTarget / (4.5f) * 1.1f);
		gainInCloseness += (particleSystems[1].isPlaying ? 0.2f : 0);
		visibleAudioSource.volume = Dampen.Damp(gainInCloseness, visibleAudioSource.volume, 0.1f);

		// Finger speed 6 raises pitch from 0.8 to 1.3.
		visibleAudioSource.pitch = Mathf.Clamp(0.8f + fingersMoveSpeed / 6f * 0.5f, 0, 2);

		// Pieces stack: bottom grows to 3 units, middle sits on it and stretches by bodyHeight -
		// 1, top sits on middle. At 4.5 the top sits at 6.5 unsquashed; at 0.3 it sits at 0.3,
		// squashed to 0.45 high and 1.825 wide.
		bottom.localScale = new Vector3(1, Mathf.Clamp01(bodyHeight / 3f), 1);
		middle.localPosition = new Vector3(0, bottom.localScale.y * 3, 0);
		middle.localScale = new Vector3(1, Mathf.Max(0, bodyHeight - 1), 1);
		top.localPosition = new Vector3(0, middle.localPosition.y + middle.localScale.y, 0);
		top.localScale = new Vector3(1 + ((1 - Mathf.Clamp01(bodyHeight * 1.5f))) * 1.5f, Mathf.Clamp01(bodyHeight * 1.5f), 1);


		sleeveR.localPosition = sleeveRStartPos + new Vector3(Mathf.Cos(Time.time * 1.3f) * 0.3f, Mathf.Sin(Time.time * 0.7f) * 0.4f, 0);
		handR.localPosition = new Vector3(Mathf.Cos(0.5f + Time.time * 1.3f) * 0.1f, Mathf.Sin(0.7f + Time.time * 0.7f) * 0.15f, 0);
		handR.localRotation = Quaternion.Euler(0, 0, 75 + Mathf.Sin(Time.time * -2.5f) * 15);

		sleeveL.localPosition = sleeveLStartPos + new Vector3(Mathf.Cos(0.5f + Time.time * 1.3f) * -0.3f, Mathf.Sin(0.4f + Time.time * 0.7f) * 0.4f, 0);
		handL.localPosition = new Vector3(Mathf.Cos(0.7f + Time.time * 1.3f) * 0.1f, Mathf.Sin(1 + Time.time * 0.7f) * 0.15f, 0);
		handL.localRotation = Quaternion.Euler(0, 0, 75 + Mathf.Sin(Time.time * -2.5f) * 15);



		// Applied after the bob, so at armsOpenAmount 1 the sleeves sit fully at ±3.5 regardless
		// of the bob.
		sleeveR.localPosition = Vector3.Lerp(sleeveR.localPosition, new Vector3(3.5f, 0.1f, 0), armsOpenAmount);
		sleeveL.localPosition = Vector3.Lerp(sleeveL.localPosition, new Vector3(-3.5f, 0.1f, 0), armsOpenAmount);


		// Real deltaTime scaled by speed; speed 0 freezes the wave while Time.time-based bobbing
		// continues.
		fingersMoveTimer += Time.deltaTime * fingersMoveSpeed;

		// fingersL is indexed with fingersR.Count, relying on both hands having three fingers.
		for (int i = 0; i < fingersR.Count; i++) {
			fingersR[i].localRotation = Quaternion.Euler(0, 0, 8 + Mathf.Sin(i + fingersMoveTimer * -2.5f) * 20 * fingersMoveAmount);
			fingerTipsR[i].localRotation = Quaternion.Euler(0, 0, 15 + Mathf.Sin(i + 0.8f + fingersMoveTimer * -2.5f) * 35 * fingersMoveAmount);

			fingersL[i].localRotation = Quaternion.Euler(0, 0, 8 + Mathf.Sin(i + fingersMoveTimer * -2.5f) * 20 * fingersMoveAmount);
			fingerTipsL[i].localRotation = Quaternion.Euler(0, 0, 15 + Mathf.Sin(i + 0.8f + fingersMoveTimer * -2.5f) * 35 * fingersMoveAmount);


			if (handClosedAmount > 0) {
				fingersR[i].localRotation = Quaternion.Slerp(fingersR[i].localRotation, Quaternion.Euler(0, 0, 60), handClosedAmount);
				fingerTipsR[i].localRotation = Quaternion.Slerp(fingerTipsR[i].localRotation, Quaternion.Euler(0, 0, 100), handClosedAmount);

				fingersL[i].localRotation = Quaternion.Slerp(fingersL[i].localRotation, Quaternion.Euler(0, 0, 60), handClosedAmount);
				fingerTipsL[i].localRotation = Quaternion.Slerp(fingerTipsL[i].localRotation, Quaternion.Euler(0, 0, 100), handClosedAmount);
			}
		}

		// Subtracting 90 turns the eye's local up axis, rather than its right axis, toward the
		// orb.
		eye.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(orb.position.y - eye.position.y, orb.position.x - eye.position.x) * Mathf.Rad2Deg - 90);
	}


	void LateUpdate() {
		if (!dead) {
			//Bullet hit on orb
			if (orbHitScript.hit) {
				// Non-explosion bullets are re-fired from 0.05 off the surface along the normal,
				// mirrored about it.
				if (!orbHitScript.hitByExplosion && orbHitScript.hitBullet != null) {
					SFX.Play(bulletBounceSound, orb.position, 0.7f, 1.1f, 0.5f, 0.7f, false, 128);
					orbHitScript.hitBullet.FireNewBulletWithPreviousProperties((Vector3)(orbHitScript.hitPos + (Vector2)orbHitScript.hitNormal * 0.05f), Vector2.Reflect(orbHitScript.hitDirection, orbHitScript.hitNormal));
				}

				orbHitScript.hit = false;
			}

			//Bullets hit on shell
			if (hitScript.hit) {
				// Damage counts only after activation and while the body is visible; the flag is
				// cleared either way.
				if (curMove != -2 && bodyHeight > 0.1f) {
					health -= hitScript.hitStrength;

					BossHealthBarScript.instance.SetHealth(health / maxHealth);
					EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);

					// Non-final boss: the threshold starts at 3/4 of maxHealth and falls a quarter
					// per drop, so 160 health drops weapons below 120, 80 and 40, and no more once
					// the count hits 0. Final boss drops only on death.
					if ((finalBoss && health <= 0) || (!finalBoss && health > 0 && health < (maxHealth / 4f) * weaponSpawnHealthRef)) {
						PlayerScript.instance.SpawnRandomWeapon((finalBoss ? FinalBossScript.instance.transform.position : eye.position + Vector3.up * (finalBoss ? 0 : 4))).droppedByEnemyTimer = -300;
						CameraScript.instance.Screenshake(0.8f);
						weaponSpawnHealthRef--;
					}

					CameraScript.instance.Screenshake(0.05f);
					CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);

					SFX.Play(bulletHitSounds, hitScript.hitPos, 0.8f, 1.2f, 0.7f, 1f, false, 128);

					if (health <= 0) {
						BossHealthBarScript.instance.activated = false;

						EffectsScript.instance.Explosion(orb.position, Vector3.up, false, 0.5f);

						orb.gameObject.SetActive(false);
						laserHolder.gameObject.SetActive(false);

						// Fixes the point the death shake in Update jitters around.
						deadPos = transform.position;
						RootScript.nrOfEnemiesKilled += 1;

						RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(14);
						if (RatingScreenScript.hurtNrOfTimes <= 0) {
							RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);
						}

						// From the next frame Update runs only the death sequence.
						dead = true;
					}
				}

				hitScript.hit = false;
			}
		}
	}


	int prevMove;
	/// <summary>
	/// Sub-step within the current move; ChangeMove resets it to 0.
	/// </summary>
	int curMoveStage = 0;
	/// <summary>
	/// Lets each move run its entry code once; cleared by ChangeMove.
	/// </summary>
	bool changeMoveDoOnce = false;

	/// <summary>
	/// Counts timescale units, not seconds; move 0 passes its value on to move 2.
	/// </summary>
	float timer = 0;
	float timer2 = 0;

	Vector3 startPos;
	/// <summary>
	/// Number of health-threshold weapon drops left; reset to 3 only in the final boss's OnEnable.
	/// </summary>
	float weaponSpawnHealthRef = 3;
}
