/*
 * Drives a jumping boss whose body moves by velocity and whose head, jiggle parts, eye and limbs
 * are animated from springs. Update runs a state machine over curMove (waiting, activation, idle,
 * hopping run, laser, missile volley) that sets bodySpeed, then integrates it, keeps the body
 * inside the boss area's floor and walls, and derives the secondary motion. LateUpdate applies
 * hits from the body's HitScript, starts the death sequence, poses legs and arms, and shows or
 * hides the laser from the flag Update sets. Start finds every child and pools four missiles; for
 * the final boss it also builds the area and deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class StompBossScript : MonoBehaviour
{
	public bool finalBoss;
	public GameObject homingMissileRef;
	/// <summary>
	/// Index of the next pooled missile to launch in the current volley; it is reset to zero when
	/// the volley move begins.
	/// </summary>
	int nrOfFiredMissiles;

	#region Transforms
	Transform body;
	Transform head;

	Transform legR;
	Transform legLowerR;
	Transform legL;
	Transform legLowerL;
	Transform footR;
	Transform footL;

	Transform armR;
	Transform armLowerR;
	Transform armL;
	Transform armLowerL;

	Transform bootyR;
	Transform bootyL;

	Transform nipples;
	Transform eye;
	GameObject laser;
	#endregion

	#region Quaternions
	Quaternion armRStartRot;
	Quaternion armLowerRStartRot;
	Quaternion armLStartRot;
	Quaternion armLowerLStartRot;
	#endregion

	#region Vector3s
	/// <summary>
	/// Head position relative to the body in the scene pose; the head rests at this offset and only
	/// headSpeed lifts it above.
	/// </summary>
	Vector3 headOffset;
	float headSpeed;

	Vector3 eyeStartPos;

	float bootyShake;

	/// <summary>
	/// Per-tick velocity added to the body in Update, scaled by RootScript.timescale; gravity takes
	/// 0.02 per tick from y while alive.
	/// </summary>
	Vector3 bodySpeed;
	bool onGround;
	bool isJumping;
	bool jumpReachedPeak;

	/// <summary>
	/// Spring point that chases body.position; its speed drives the jiggle offsets, squash scale
	/// and eye lag, and its height gap drives arm swing.
	/// </summary>
	Vector3 wobblePos;
	Vector3 wobbleSpeed;

	bool fireTheLaser;
	bool fireTheLaserDoOnce;

	float headOpenAmount;

	bool hasBeenActivated;
	#endregion

	IOScript io;
	BossAreaScript bossArea;
	HitScript hitScript;

	float health;
	float maxHealth = 180;
	List<HomingMissileScript> homingMissiles = new List<HomingMissileScript>();

	bool dead;
	float deadTimer;
	Vector3 deadPos;

	int curMove = -2; //-2=not activated, -1=activate, 0=idle, 1=run towards player, 2=focus laser, 3=spawn missiles
	/// <summary>
	/// Last attack move, used by idle to pick the next one; ChangeMove leaves it alone when leaving
	/// activation or idle.
	/// </summary>
	int prevMove;
	private int curMoveStage;
	bool changeMoveDoOnce;

	float timer;
	float timer2;

	/// <summary>
	/// Weapon drops left for the non-final boss, which drops one each time health falls below
	/// maxHealth/4 times this value.
	/// </summary>
	float weaponSpawnHealthRef = 3;

    /// <summary>
    /// Sets vertical speed outright and, when aimed, adds a hundredth of the x gap to the player,
    /// clamped to ±0.175: a player 30 units right gives 0.3, clamped to 0.175. Clearing
    /// havePlayedLandSound lets the next landing play its sound once.
    /// </summary>
    private void Jump(float jumpForce = 0.8f, bool jumpTowardsPlayer = true)
	{
		SFX.Play(jumpSound, transform.position, 0.7f, 1, 0.6f, 1);
        isJumping = true;

		jumpReachedPeak = false;
		havePlayedLandSound = false;
		if (jumpTowardsPlayer) bodySpeed.x += Mathf.Clamp((PlayerScript.instance.transform.position.x - body.position.x) * 0.01f, -0.175f, 0.175f);
		bodySpeed.y = jumpForce;
	}

	/// <summary>
	/// Resets stage, timers and the one-shot flag so the new move's setup block runs on its next
	/// tick; prevMove only changes when leaving a move above zero.
	/// </summary>
	private void ChangeMove(int moveNr)
	{
		if (curMove > 0) prevMove = curMove;
		curMove = moveNr;
		curMoveStage = 0;
		changeMoveDoOnce = false;

		timer = 0;
		timer2 = 0;
    }

	/// <summary>
	/// OnEnable runs before Start, so on the first enable body is looked up here and its position
	/// recorded; later enables move the body back there and reset health, motion, laser and move
	/// state.
	/// </summary>
	private void OnEnable()
	{
		if (finalBoss)
		{
			if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
			{
				if (startPos == Vector3.zero)
				{
					body = transform.Find("Body");
					startPos = body.position;
				}
				else
				{
					body.position = startPos;
				}

				health = maxHealth;

				ChangeMove(-2);

				// Recalls missiles still in flight from an earlier attempt.
				foreach (HomingMissileScript ow in homingMissiles)
                {
					ow.gameObject.SetActive(false);
				}

				headSpeed = 0;
				bootyShake = 0;

				bodySpeed = Vector3.zero;
				onGround = false;
				isJumping = false;
				jumpReachedPeak = false;

				wobblePos = body.position;
				wobbleSpeed = Vector3.zero;

				fireTheLaser = false;
				fireTheLaserDoOnce = false;

				headOpenAmount = 0;

				if (laser) laser.SetActive(false);
			}
		}
    }

	private void OnDisable()
	{
		if (finalBoss)
		{
			if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
			{
				foreach (HomingMissileScript ow in homingMissiles)
				{
					ow.gameObject.SetActive(false);
				}
			}
		}
	}

	void Start()
	{
		body = transform.Find("Body");
		head = transform.Find("HeadHolder");
		legR = body.Find("LegR");
		legLowerR = legR.Find("Lower");
		legL = body.Find("LegL");
		legLowerL = legL.Find("Lower");
		footR = legLowerR.Find("Foot");
		footL = legLowerL.Find("Foot");
		armR = body.Find("ArmR");
		armLowerR = armR.Find("Lower");
		armL = body.Find("ArmL");
		armLowerL = armL.Find("Lower");
		bootyR = body.Find("BootyR");
		bootyL = body.Find("BootyL");
		nipples = body.Find("Nipples");
		eye = head.Find("Head/Eye");
		laser = body.Find("LaserBeam").gameObject;

		deadAudioSource = GetComponent<AudioSource>();

		laser.SetActive(false);

		// Offsets and start rotations come from the scene pose, so later animation is applied
		// relative to it.
		headOffset = head.position - body.position;

		armRStartRot = armR.localRotation;
		armLowerRStartRot = armLowerR.localRotation;
		armLStartRot = armL.localRotation;
		armLowerLStartRot = armLowerL.localRotation;

		wobblePos = body.position;

		eyeStartPos = eye.localPosition;

        // Fixed pool of four missiles, parented to the level holder rather than the boss, reused
        // by every volley.
        for (int i = 0; i < 4; i++)
        {
			GameObject spawnedMissile = Instantiate(homingMissileRef, LvlBuilderScript.instance.lvlHolder.transform);
			spawnedMissile.SetActive(false);
			HomingMissileScript missile = spawnedMissile.GetComponent<HomingMissileScript>();
			homingMissiles.Add(missile);
		}

		io = GetComponent<IOScript>();
		bossArea = GetComponent<BossAreaScript>();
		hitScript = body.GetComponent<HitScript>();

		health = maxHealth;

		RootScript.nrOfEnemies ++;

		if (finalBoss)
		{
			// Area reaches 17 tiles to each side, from half a tile below the origin to 14 tiles
			// above it.
			float bossAreaWidth = 17 * LvlBuilderScript.tileSize;
			float bossAreaHeight = 14 * LvlBuilderScript.tileSize;
			float bossAreaVerticalOffset = 0.5f * LvlBuilderScript.tileSize;

			bossArea.areaBounds = new Bounds(transform.position, Vector3.zero);
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x - bossAreaWidth, transform.position.y - bossAreaVerticalOffset, 0));
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x + bossAreaWidth, transform.position.y + bossAreaHeight, 0));

			// Halves maxHealth too, so health bar ratios use the halved value; the object then
			// stays inactive until enabled.
			health = maxHealth /= 2;

			body.position = (Vector2)bossArea.areaBounds.center;

			gameObject.SetActive(false);
        }
    }

	void Update()
    {
		if (dead)
		{
			deadTimer += RootScript.timescale;
			// Shake amplitude ramps from zero to ±0.5 over 120 ticks, while volume rises from 0.6
			// to 1.0 and pitch from 0.4 to 1.7 by tick 160.
			body.position = deadPos + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f)) * Mathf.Clamp01((deadTimer / 120));

			deadAudioSource.volume = 0.6f + (deadTimer / 160) * 0.4f;
			deadAudioSource.pitch = 0.4f + (deadTimer / 160) * 1.3f;

			// The final boss ends on its first dead tick, the other boss after 160 ticks; either
			// way the IO output fires and the object is disabled.
			if (deadTimer > 160 || finalBoss)
            {
				io.ActivateOutput();

				EffectsScript.instance.Explosion(body.position, Vector3.up, false, 10);
				gameObject.SetActive(false);
				
			}
		}
		else
		{
			bodySpeed.y -= 0.02f * RootScript.timescale;

			if (curMove != -2) CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up, new Vector2(0.5f, 0.65f), 0);

			if (curMove == -2) //-2=not activated
			{
				// The final boss activates at once; the other boss waits for its IO input.
				if (io.IsInputActive() || finalBoss)
				{
					SFX.Play(startSound, body.position, 0.9f, 1.1f, 0.8f, 1);
					hasBeenActivated = true;
					ChangeMove(-1);
				}
			}
			else if (curMove == -1) //-1=activate
			{
				if (!changeMoveDoOnce) {

					BossHealthBarScript.instance.DoActivate(LocalizationManager.GetTranslation("gBoss2"), false);

					// Small jump straight up, not aimed at the player.
					Jump(0.6f, false);

					changeMoveDoOnce = true;
				}

				// Shakes the camera for the first 60 ticks, then goes idle after 120.
				timer += RootScript.timescale;
				if (timer > 120) ChangeMove(0);

				if (timer < 60) CameraScript.instance.Screenshake(0.4f);
			}
			else if (curMove == 0) //0=idle
			{
				if (!changeMoveDoOnce) {

					changeMoveDoOnce = true;
				}

				if (onGround) timer += RootScript.timescale;

				// After 20 ticks on the ground, run (1) leads to laser (2), laser to missiles (3),
				// and anything else, including the initial 0, to run, giving a 1-2-3 cycle.
				if (timer > 20)
				{
					if (prevMove == 2) ChangeMove(3);
					else if (prevMove == 1) ChangeMove(2);
					else ChangeMove(1);
				}
			}
			else if (curMove == 1) //1=run towards player
			{
				if (!changeMoveDoOnce)
				{
					changeMoveDoOnce = true;
				}

				// Hops toward the player every 30 ticks spent grounded; the move ends after 300
				// ticks in total.
				if (onGround)
				{
					timer2 += RootScript.timescale;
					if (timer2 > 30)
					{
						Jump();

						timer2 = 0;
					}
				}

				timer += RootScript.timescale;
				if (timer > 15 * 20)
				{
					ChangeMove(0);
				}
			}
			else if (curMove == 2) //2=focus laser
			{
				if (!changeMoveDoOnce)
				{
					Jump();
					curMoveStage = 1;

					SFX.Play(laserMoanSound, body.position, 0.8f, 1.1f, 0.7f, 1);

					changeMoveDoOnce = true;
				}
				
				// Rises from the opening jump until vertical speed is no longer positive, then
				// falls with damping until 4 below the area centre, where the laser starts.
				if (curMoveStage == 1) //rise
                {
					bootyShake = 1;
					if (bodySpeed.y <= 0)
					{
						curMoveStage = 2; //2=fall
                    }
				}
				else if (curMoveStage == 2) //fall
                {
					bodySpeed.y *= Mathf.Pow(0.9f, RootScript.timescale);
					bodySpeed.x *= Mathf.Pow(0.98f, RootScript.timescale);

					bootyShake = 1;
					if (body.position.y < bossArea.areaBounds.center.y - 4)
					{
						timer = 0;
						fireTheLaser = true;

						curMoveStage = 3; //3=fire laser
                    }
                }
                else if (curMoveStage == 3) //fire laser
                {
					// Springs toward 2 below the area centre with damping and vertical jitter;
					// after 60 ticks it also drifts toward the player at up to 0.1 per tick, and
					// at 360 ticks the laser stops.
					bodySpeed.y += Dampen.DampAdd(bossArea.areaBounds.center.y - 2f, body.position.y, 0.02f);
					bodySpeed.y *= Mathf.Pow(0.93f, RootScript.timescale);

					bodySpeed.y += Random.Range(-0.1f, 0.1f);

					bootyShake = 1;

					timer += RootScript.timescale;
					if (timer > 6 * 10)
                    {
						bodySpeed.x = Dampen.Damp(Mathf.Clamp((PlayerScript.instance.transform.position.x - body.position.x) *0.1f, -0.1f, 0.1f), bodySpeed.x, 0.05f);
                    }

					if (timer > 6 * 60)
					{
						fireTheLaser = false;

						ChangeMove(0);
					}
				}
			}
			else if (curMove == 3) //3=spawn missiles
			{
				if (!changeMoveDoOnce)
				{
					nrOfFiredMissiles = 0;

					changeMoveDoOnce = true;
				}
				
				if (curMoveStage == 0)
				{
					if (headOpenAmount < 1)
					{
						// The damp alone only approaches 1, so the added 0.01 per tick and the
						// clamp make headOpenAmount reach exactly 1 and advance the stage.
						headOpenAmount = Dampen.Damp(1, headOpenAmount, 0.2f);
						headOpenAmount = Mathf.Clamp01(headOpenAmount + 0.01f * RootScript.timescale);
					}
					else
					{
						curMoveStage = 1;
					}
				}
				else if (curMoveStage == 1)
				{
					timer += RootScript.timescale;
					if (nrOfFiredMissiles < homingMissiles.Count)
					{
						headOpenAmount = Dampen.Damp(1, headOpenAmount, 0.2f);

						// One missile every 30 ticks, starting 4 above the body with upward speed
						// 0.5–1; its x part is the player gap clamped to ±5 times a factor from
						// -0.04 to 0.12, so a gap of 10 gives -0.2 to 0.6. The recoil kicks the
						// wobble spring and head.
						if (timer > 6 * 5)
						{
							wobbleSpeed.y -= 0.7f;
							headOpenAmount += 0.1f;
							eye.localScale = new Vector3(0.5f, 0.5f, 1);

							homingMissiles[nrOfFiredMissiles].transform.position = body.position + Vector3.up * 4;
							homingMissiles[nrOfFiredMissiles].LaunchMissile(new Vector3(Mathf.Clamp(PlayerScript.instance.transform.position.x - body.position.x, -5f, 5f) * Random.Range(-0.04f, 0.12f), Random.Range(0.5f, 1f), 0));

							SFX.Play(missileCoughSound, body.position, 0.7f, 1.2f, 0.7f, 1);

							nrOfFiredMissiles++;
							timer = 0;
						}
					}
					else if (timer > 6 * 10)
					{
						if (headOpenAmount > 0)
						{
							headOpenAmount = Dampen.Damp(0, headOpenAmount, 0.2f);
							headOpenAmount = Mathf.Clamp01(headOpenAmount - 0.05f * RootScript.timescale);
						}
						else
						{
							// Ends true only when every pooled missile is inactive, so the move
							// waits until the whole volley is gone.
							bool stillFlying = true;
							foreach (HomingMissileScript ow in homingMissiles)
							{
								if (ow.gameObject.activeSelf)
								{
									stillFlying = false;

									break;
								}
							}

							if (stillFlying) ChangeMove(0);
						}
					}
				}
			}

			// Contact damage when the player is within 4 units of the body, checked every live
			// tick.
			if (Vector2.Distance(body.position, PlayerScript.instance.transform.position) < 4)
            {
				PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - body.position).normalized, Vector3.up, body.position);
			}
		}

		#region Move
		// Integration and the area limits run on every tick, dead or alive.
		body.position += bodySpeed * RootScript.timescale;
		if (isJumping)
		{
			if (bodySpeed.y < 0) jumpReachedPeak = true;
		}

		onGround = false;
		// Floor sits 3.25 above the area bottom. A landing faster than 0.1 downward bounces at a
		// fifth of its speed (-0.5 becomes 0.1 up) and shakes the camera; slower contact just
		// stops. Grounded horizontal speed halves per tick.
		if (body.position.y < bossArea.areaBounds.min.y + 3.25f)
        {
			body.position = new Vector3(body.position.x, bossArea.areaBounds.min.y + 3.25f, 0);
			if (bodySpeed.y < -0.1f)
            {
				if (!havePlayedLandSound)
				{
					SFX.Play(landSound, body.position, 2f, 2.4f, 0.7f, 1);

					havePlayedLandSound = true;
				}

				CameraScript.instance.Screenshake(0.5f);
				bodySpeed.y *= -0.2f;
				bootyShake = 1;
			}
			else bodySpeed.y = 0;
			

			bodySpeed.x *= Mathf.Pow(0.5f, RootScript.timescale);
			isJumping = false;

			onGround = true;
        }

		// Side walls sit 5 units inside the area; touching one reverses horizontal speed at a
		// fifth.
		if (body.position.x > bossArea.areaBounds.max.x - 5)
        {
			body.position = new Vector3(bossArea.areaBounds.max.x - 5f, body.position.y, body.position.z);
			bodySpeed.x *= -0.2f;
		}
		else if (body.position.x < bossArea.areaBounds.min.x + 5f)
        {
			body.position = new Vector3(bossArea.areaBounds.min.x + 5f, body.position.y, body.position.z);
			bodySpeed.x *= -0.2f;
        }

		// The head has its own gravity and is clamped back to its rest offset, bouncing on hard
		// falls; while the laser fires each touchdown throws it up by a random amount so it
		// rattles.
		headSpeed -= 0.0175f * RootScript.timescale;

		head.position = new Vector3(
			body.position.x + headOffset.x,
			head.position.y + headSpeed * RootScript.timescale,
			head.position.z + headOffset.z
		);
		if (head.position.y < body.position.y + headOffset.y)
        {
			head.position = new Vector3(body.position.x + headOffset.x, body.position.y + headOffset.y, head.position.z + headOffset.z);
			if (fireTheLaser)
            {
				headSpeed = Random.value * 0.08f;
            }
			else if (headSpeed < -0.1f) headSpeed *= -0.2f;
			else headSpeed = 0;
        }
		// Tilts -70 degrees when fully open, plus 5 degrees per unit the head is lifted above
		// rest.
		head.rotation = Quaternion.Euler(0, 0, headOpenAmount * -70 + ((body.position.y + headOffset.y) - head.position.y) * 5);

		// Damped spring: wobblePos accelerates toward the body and keeps 92% of its speed per
		// tick.
		wobbleSpeed += Dampen.DampAdd(body.position, wobblePos, 0.06f);
		wobbleSpeed *= Mathf.Pow(0.92f, RootScript.timescale);

		wobblePos += wobbleSpeed * RootScript.timescale;

		bootyShake = Mathf.Clamp01(bootyShake - 0.08f * RootScript.timescale);
		bootyR.localPosition = Vector3.ClampMagnitude(new Vector3(wobbleSpeed.x + wobbleSpeed.y * 0.4f, wobbleSpeed.y, wobbleSpeed.z), 0.1f)
			+ new Vector3(Random.Range(-0.14f, 0.14f), Random.Range(-0.1f, 0.1f), 0) * bootyShake * 1.5f;
		bootyL.localPosition = Vector3.ClampMagnitude(new Vector3(-wobbleSpeed.x - wobbleSpeed.y * 0.4f, wobbleSpeed.y, wobbleSpeed.z), 0.1f)
			+ new Vector3(Random.Range(-0.14f, 0.14f), Random.Range(-0.1f, 0.1f), 0) * bootyShake * 1.5f;

		nipples.localPosition = new Vector3(-wobbleSpeed.x * 0.5f, Mathf.Abs(wobbleSpeed.y) * 0.85f, -wobbleSpeed.z);

		// Squash and stretch: a wobble speed of 1 upward gives x scale 0.95 and y scale 1.07.
		body.localScale = new Vector3(1 - wobbleSpeed.y * 0.05f, 1 + wobbleSpeed.y * 0.07f, 1);

		// The eye shifts toward the player by at most 0.4 from rest and lags against the wobble.
		eye.localPosition = eyeStartPos + Vector3.ClampMagnitude(PlayerScript.instance.transform.position - head.position + eyeStartPos, 0.4f) + wobbleSpeed * -0.4f;
		#endregion
	}

	/// <summary>
	/// Runs after Update, so this frame's hits and the fireTheLaser flag set in Update are both
	/// seen on the same tick.
	/// </summary>
	void LateUpdate()
	{
		if (!dead)
		{
			if (hitScript.hit)
			{
				// Hits before activation do no damage but are still cleared below.
				if (curMove != -2)
				{
					health -= hitScript.hitStrength;
					BossHealthBarScript.instance.SetHealth(health / maxHealth);

					EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);

					// With maxHealth 180 the thresholds are 45 times weaponSpawnHealthRef, so
					// drops come below 135, 90 and 45; at zero the test can't pass. The final boss
					// drops a weapon only on the killing hit, at FinalBossScript's position.
					if ((finalBoss && health <= 0) || (!finalBoss && health > 0 && health < (maxHealth / 4) * weaponSpawnHealthRef))
					{
						PlayerScript.instance.SpawnRandomWeapon(finalBoss? FinalBossScript.instance.transform.position : (eye.position + Vector3.up * (finalBoss? 0 : 4))).droppedByEnemyTimer = -300;
						CameraScript.instance.Screenshake(0.8f);
						weaponSpawnHealthRef--;
					}

					SFX.Play(bulletImpactSound, body.position, 0.8f, 1.2f, 0.7f, 1);

					CameraScript.instance.Screenshake(0.05f);
					CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);
					if (health <= 0)
					{
						BossHealthBarScript.instance.activated = false;

						deadPos = body.position;

						laser.SetActive(false);

						EffectsScript.instance.Explosion(body.position, Vector3.up, false, 0);
						foreach (HomingMissileScript ow in homingMissiles)
						{
							if (ow.gameObject.activeSelf)
							{
								EffectsScript.instance.Explosion(ow.transform.position, Vector3.up, false, 0);
								ow.gameObject.SetActive(false);
							}
						}

						deadAudioSource.volume = 0;
						deadAudioSource.Play();
						// Death sound starts 30% into its clip at volume zero; Update then raises
						// volume and pitch.
						deadAudioSource.time = deadAudioSource.clip.length * 0.3f;

						RootScript.nrOfEnemiesKilled++;

						RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(16);
						if (RatingScreenScript.hurtNrOfTimes <= 0) RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);

						dead = true;
					}
				}

				// Cleared every frame the flag is set, whether or not damage applied.
				hitScript.hit = false;
			}

			if (fireTheLaser)
			{
				// fireTheLaserDoOnce mirrors whether the laser is shown, so showing it and its
				// start sound happen once per firing, and hiding it once after.
				if (!fireTheLaserDoOnce)
				{
					laser.SetActive(true);

					SFX.Play(laserStartSound, body.position, 1.5f, 1.7f, 0.7f, 0.9f);

					fireTheLaserDoOnce = true;
				}

				legR.rotation = Dampen.Damp(Quaternion.Euler(0, 0, 0), legR.rotation, 0.4f);
				legLowerR.rotation = Dampen.Damp(Quaternion.Euler(0, 0, Random.value * 10), legLowerR.rotation, 0.3f);
				footR.localRotation = Dampen.Damp(Quaternion.Euler(0, 0, 75 + Random.value * 5), footR.localRotation, 0.2f);
				legL.rotation = Dampen.Damp(Quaternion.Euler(0, 0, 0), legL.rotation, 0.4f);
				legLowerL.rotation = Dampen.Damp(Quaternion.Euler(0, 0, -Random.value * 10), legLowerL.rotation, 0.3f);
				footL.localRotation = Dampen.Damp(Quaternion.Euler(0, 0, 75 + Random.value * 5), footL.localRotation, 0.2f);

				wobbleSpeed += new Vector3(Random.Range(-0.05f, 0.05f), Random.Range(-0.05f, 0.05f), 0);

				eye.localScale = Dampen.Damp(new Vector3(0.5f, 0.5f, 1), eye.localScale, 0.3f);
			}
			else
			{
				if (fireTheLaserDoOnce)
				{
					laser.SetActive(false);
					fireTheLaserDoOnce = false;
				}

				// Legs bend with horizontal speed only while rising: x speed 0.1 at y speed 0.5
				// gives -7.5 degrees. They tuck to ±80 degrees until the jump peaks, then settle
				// faster.
				Quaternion legBend = Quaternion.Euler(0, 0, bodySpeed.x * -6 * 25 * Mathf.Clamp01(bodySpeed.y));
				legR.rotation = Dampen.Damp(Quaternion.Euler(0, 0, isJumping && !jumpReachedPeak ? -80 : 0) * legBend, legR.rotation, jumpReachedPeak ? 0.2f : 0.4f);
				legLowerR.rotation = Dampen.Damp(Quaternion.Euler(0, 0, -90) * legBend, legLowerR.rotation, 0.4f);
				footR.localRotation = Dampen.Damp(Quaternion.Euler(0, 0, isJumping && !jumpReachedPeak ? 15 : 90), footR.localRotation, jumpReachedPeak ? 0.1f : 0.2f);
				legL.rotation = Dampen.Damp(Quaternion.Euler(0, 0, isJumping && !jumpReachedPeak ? 80 : 0) * legBend, legL.rotation, jumpReachedPeak ? 0.2f : 0.4f);
				legLowerL.rotation = Dampen.Damp(Quaternion.Euler(0, 0, 90) * legBend, legLowerL.rotation, 0.4f);
                footL.localRotation = Dampen.Damp(Quaternion.Euler(0, 0, isJumping && !jumpReachedPeak ? 15 : 90), footL.localRotation, jumpReachedPeak ? 0.1f : 0.2f);

				eye.localScale = Dampen.Damp(Vector3.one, eye.localScale, 0.1f);
			}

			// Arms swing by the body's height above the wobble point, 30 degrees per unit for
			// upper arms and 10 for lower.
			float bodyy = body.position.y - wobblePos.y;
			armR.localRotation = armRStartRot * Quaternion.Euler(0, 0, bodyy * -30);
			armLowerR.localRotation = armLowerRStartRot * Quaternion.Euler(0, 0, bodyy * -10);
			armL.localRotation = armLStartRot * Quaternion.Euler(0, 0, bodyy * 30);
			armLowerL.localRotation = armLowerLStartRot * Quaternion.Euler(0, 0, bodyy * 10);
		}
    }



	#region Audio Stuff
	public AudioClip landSound;
	bool havePlayedLandSound;

	public AudioClip laserStartSound;

	public AudioClip startSound;

	public AudioClip[] jumpSound;

	public AudioClip laserMoanSound;
    public AudioClip missileCoughSound;

	AudioSource deadAudioSource;

	public AudioClip bulletImpactSound;
	#endregion

	Vector3 startPos;
}
