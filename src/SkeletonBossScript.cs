/*
 * Runs a boss fight as a per-frame state machine keyed on curMove: waiting (-2), opening taunt
 * (-1), idle (0), jump (1), sword throw (2) and head detach (3). ChangeMove is the only way
 * between states, and it resets the shared stage, once-flag and timer that each state uses. Update
 * advances the current move and deals contact damage. LateUpdate runs afterwards. It poses the
 * thrown swords from swordThrowAmount and checks them against the player, then applies damage
 * taken through bossHead.hitScript. On death, Update waits for the head object to go inactive,
 * then fires the IO output and disables the boss.
 */
using System;
using I2.Loc;
using UnityEngine;

public class SkeletonBossScript : MonoBehaviour
{
	public bool finalBoss;

	public Transform swordR;

	public Transform swordL;

	private ObjSettingsScript objSettings;

	private IOScript io;

	/// <summary>
	/// -2 means the fight has not started; -1 to 3 are the moves listed in Update.
	/// </summary>
	private int curMove = -2;

	private Animator theAnimator;

	private SpriteRenderer areaMarker;

	private float areaStart;

	private float areaWidth;

	private float areaEnd;

	private float areaTop;

	private float areaHeight;

	/// <summary>
	/// Holds the last positive move, because ChangeMove skips 0 and -1 here, so idle and the taunt
	/// never overwrite it.
	/// </summary>
	private int prevMove;

	private int curMoveStage;

	private bool changeMoveDoOnce;

	/// <summary>
	/// Idle counts timescale units in it; jump and throw use it as progress from 0 to 1.
	/// </summary>
	private float timer;

	private Vector2 startPos;

	private Vector2 jumpTargetPos;

	private Vector2 jumpFromPos;

	/// <summary>
	/// Set from 0 to 1 by the throw move and read in LateUpdate to place the swords.
	/// </summary>
	private float swordThrowAmount;

	private float health;

	private float maxHealth = 160f;

	/// <summary>
	/// A non-final boss drops a weapon when health falls below maxHealth / 4 * this value, which is
	/// then lowered by one. With 160 health the drops happen below 120, 80 and 40.
	/// </summary>
	private float weaponSpawnHealthRef = 3f;

	private bool dead;

	public SwarmScript bossHead;

	public AudioClip startSound;

	public AudioClip jumpSound;

	public AudioClip landSound;

	public AudioClip throwSound;

	public AudioClip throwReturnSound;

	public AudioClip throwChargeSound;

	public AudioClip hurtPlayerSound;

	public AudioClip necktwistSound;

	public AudioClip bulletHitSound;

	private bool playedNecktwistSound;

	/// <summary>
	/// On the first enable startPos is still zero, so it is only recorded. On later enables the
	/// final boss is reset to its start position, full health and the waiting move.
	/// </summary>
	private void OnEnable()
	{
		if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
		{
			if (startPos == Vector2.zero)
			{
				startPos = base.transform.position;
				return;
			}
			base.transform.position = startPos;
			health = maxHealth;
			ChangeMove(-2);
			swordThrowAmount = 0f;
			bossHead.ResetForFinalBoss();
		}
	}

	private void OnDisable()
	{
		if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
		{
			bossHead.ResetForFinalBoss();
		}
	}

	/// <summary>
	/// Example: jump (1) to idle stores prevMove = 1, and idle to throw leaves it at 1 because idle
	/// is 0.
	/// </summary>
	private void ChangeMove(int moveNr)
	{
		if (curMove > 0)
		{
			prevMove = curMove;
		}
		curMove = moveNr;
		curMoveStage = 0;
		changeMoveDoOnce = false;
		timer = 0f;
	}

	private void enterEditMode()
	{
		areaMarker.gameObject.SetActive(true);
	}

	private void enterPlayMode()
	{
		areaMarker.gameObject.SetActive(false);
	}

	/// <summary>
	/// The listeners added here are removed in OnDestroy. A final boss gets a fixed arena of 15
	/// tiles on each side and 8 tiles high, and a third of the health. It then disables itself
	/// until something enables it.
	/// </summary>
	private void Start()
	{
		objSettings = GetComponent<ObjSettingsScript>();
		theAnimator = base.transform.Find("SkullBoss").GetComponent<Animator>();
		io = GetComponent<IOScript>();
		areaMarker = base.transform.Find("AreaMarker").GetComponent<SpriteRenderer>();
		startPos = base.transform.position;
		health = maxHealth;
		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
		RootScript.nrOfEnemies++;
		if (finalBoss)
		{
			float leftExtent = 15f * LvlBuilderScript.tileSize;
			float rightExtent = 15f * LvlBuilderScript.tileSize;
			areaHeight = 8f * LvlBuilderScript.tileSize;
			areaStart = base.transform.position.x - leftExtent;
			areaEnd = base.transform.position.x + rightExtent;
			areaTop = base.transform.position.y + areaHeight;
			areaWidth = leftExtent + rightExtent;
			health = (maxHealth /= 3f);
			base.gameObject.SetActive(value: false);
		}
		else
		{
			MusicMixerScript.instance.ChangeSong(forceChange: true);
		}
	}

	private void OnDestroy()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
	}

	private void Update()
	{
		// A non-final boss rebuilds its arena from options 3, 4 and 5. Each side gets an extra
		// half tile and the height one extra tile, so option 3 set to 10 gives 10.5 tiles to the
		// left.
		if (objSettings.optionsHaveBeenUpdated && !finalBoss)
		{
			float leftExtent = (objSettings.GetOptionValue(3) + 0.5f) * LvlBuilderScript.tileSize;
			float rightExtent = (objSettings.GetOptionValue(4) + 0.5f) * LvlBuilderScript.tileSize;
			areaHeight = (objSettings.GetOptionValue(5) + 1f) * LvlBuilderScript.tileSize;
			areaStart = base.transform.position.x - leftExtent;
			areaEnd = base.transform.position.x + rightExtent;
			areaTop = base.transform.position.y + areaHeight;
			areaWidth = leftExtent + rightExtent;
			// The marker is centred on the arena and rises from half a tile below the pivot, which
			// is the floor of the boss tile.
			areaMarker.transform.position = new Vector3(areaStart + areaWidth / 2f, base.transform.position.y - LvlBuilderScript.tileSize / 2f + areaHeight / 2f, 0f);
			areaMarker.size = new Vector2(leftExtent + rightExtent, areaHeight);
		}
		if (dead && !bossHead.gameObject.activeSelf)
		{
			io.ActivateOutput();
			base.gameObject.SetActive(value: false);
		}
		if (!dead && !LvlEditorScript.editMode)
		{
			// Animation speeds up as health falls: 1.0 at full health, 1.4 at half and 1.8 at
			// zero.
			theAnimator.speed = 1f + (1f - health / maxHealth) * 0.8f;
			if (curMove != -2)
			{
				CameraScript.instance.FocusOnPos(new Vector3(areaStart + areaWidth / 2f, startPos.y - LvlBuilderScript.tileSize / 2f + areaHeight / 2f - 1f), new Vector2(0.5f, 0.55f), 0f);
			}
			if (curMove == -2)
			{
				// A final boss skips the wait for IO input.
				if (io.IsInputActive() || finalBoss)
				{
					ChangeMove(-1);
				}
			}
			else if (curMove == -1)
			{
				if (!changeMoveDoOnce)
				{
					theAnimator.CrossFadeInFixedTime("StartTaunt", 0.2f);
					BossHealthBarScript.instance.DoActivate(LocalizationManager.GetTranslation("gBoss4"));
					SFX.Play(startSound, base.transform.position);
					changeMoveDoOnce = true;
				}
				AnimatorStateInfo stateInfo = theAnimator.GetCurrentAnimatorStateInfo(0);
				if (stateInfo.normalizedTime >= 1f && stateInfo.IsName("StartTaunt"))
				{
					ChangeMove(0);
				}
				// Shakes the camera only between 15% and 50% of the taunt.
				if (stateInfo.normalizedTime >= 0.15f && stateInfo.normalizedTime < 0.5f && stateInfo.IsName("StartTaunt"))
				{
					CameraScript.instance.Screenshake(0.4f);
				}
			}
			else if (curMove == 0)
			{
				if (!changeMoveDoOnce)
				{
					theAnimator.CrossFadeInFixedTime("Idle", 0.2f);
					changeMoveDoOnce = true;
				}
				timer += RootScript.timescale;
				// The idle wait is 90 units at full health, 55 at half and approaches 20 near
				// death.
				if (timer > 20f + 70f * (health / maxHealth))
				{
					// After a throw, the head detach is chosen below 65% health. After a jump, a
					// throw is chosen only if the boss stands in the middle half of the arena.
					// Every other case jumps.
					if (prevMove == 2 && health < maxHealth * 0.65f)
					{
						ChangeMove(3);
					}
					else if (prevMove == 1 && base.transform.position.x > areaStart + areaWidth / 4f && base.transform.position.x < areaEnd - areaWidth / 4f)
					{
						ChangeMove(2);
					}
					else
					{
						ChangeMove(1);
					}
				}
			}
			else if (curMove == 1)
			{
				if (!changeMoveDoOnce)
				{
					theAnimator.CrossFadeInFixedTime("Jump", 0.2f);
					SFX.Play(jumpSound, base.transform.position, 0.9f, 1.1f, 0.8f);
					changeMoveDoOnce = true;
				}
				if (curMoveStage == 0)
				{
					AnimatorStateInfo stateInfo = theAnimator.GetCurrentAnimatorStateInfo(0);
					if (stateInfo.normalizedTime >= 0.8f && stateInfo.IsName("Jump"))
					{
						jumpFromPos = base.transform.position;
						// The landing point takes the player's x clamped to the arena and the
						// starting floor height.
						jumpTargetPos = new Vector2(Mathf.Clamp(PlayerScript.instance.transform.position.x, areaStart, areaEnd), startPos.y);
						curMoveStage = 1;
						theAnimator.Play("Jump_InAir");
					}
				}
				else if (curMoveStage == 1)
				{
					// The flight lasts 90 timescale units at full health and 60 at zero. Clamping
					// makes the last step land exactly on 1.
					timer = Mathf.Clamp01(timer + 1f / (60f + 30f * (health / maxHealth)) * RootScript.timescale);
					// A straight lerp plus a sine hump gives the arc. It peaks at 0.8 × areaHeight
					// at t = 0.5 and is zero at both ends.
					base.transform.position = Vector3.Lerp(jumpFromPos, jumpTargetPos, timer) + Vector3.up * Mathf.Sin((float)Math.PI * timer) * areaHeight * 0.8f;
					theAnimator.Play("Jump_InAir", 0, timer);
					if (timer >= 1f)
					{
						CameraScript.instance.Screenshake(0.7f);
						theAnimator.Play("Jump_Land");
						SFX.Play(landSound, base.transform.position, 0.9f, 1.1f, 0.8f);
						curMoveStage = 2;
					}
				}
				else if (curMoveStage == 2 && theAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
				{
					ChangeMove(0);
				}
			}
			else if (curMove == 2)
			{
				if (!changeMoveDoOnce)
				{
					theAnimator.CrossFadeInFixedTime("Throw_Charge", 0.2f);
					SFX.Play(throwChargeSound, base.transform.position);
					changeMoveDoOnce = true;
				}
				if (curMoveStage == 0)
				{
					AnimatorStateInfo stateInfo = theAnimator.GetCurrentAnimatorStateInfo(0);
					if (stateInfo.normalizedTime >= 0.95f && stateInfo.IsName("Throw_Charge"))
					{
						curMoveStage = 1;
						theAnimator.Play("Throw_Throwing");
						SFX.Play(throwSound, base.transform.position);
					}
				}
				if (curMoveStage == 1)
				{
					// The throw takes 80 timescale units (1 / 0.0125). The sine puts the swords at
					// the walls halfway through and brings them back by the end.
					timer = Mathf.Clamp01(timer + 0.0125f * RootScript.timescale);
					theAnimator.Play("Throw_Throwing", 0, timer);
					swordThrowAmount = Mathf.Sin((float)Math.PI * timer);
					if (timer >= 1f)
					{
						curMoveStage = 2;
						theAnimator.Play("Throw_Catching");
						SFX.Play(throwReturnSound, base.transform.position);
					}
				}
				else if (curMoveStage == 2)
				{
					AnimatorStateInfo stateInfo = theAnimator.GetCurrentAnimatorStateInfo(0);
					if (stateInfo.normalizedTime >= 1f && stateInfo.IsName("Throw_Catching"))
					{
						// Puts the swords back in the hands before idle so no thrown pose is left
						// over.
						swordR.localPosition = Vector3.zero;
						swordR.localRotation = Quaternion.Euler(0f, 0f, 0f);
						swordL.localPosition = Vector3.zero;
						swordL.localRotation = Quaternion.Euler(0f, 0f, 0f);
						ChangeMove(0);
					}
				}
			}
			else if (curMove == 3)
			{
				if (!changeMoveDoOnce)
				{
					theAnimator.CrossFadeInFixedTime("HeadDetach_Start", 0.2f);
					playedNecktwistSound = false;
					changeMoveDoOnce = true;
				}
				if (curMoveStage == 0)
				{
					AnimatorStateInfo stateInfo = theAnimator.GetCurrentAnimatorStateInfo(0);
					if (stateInfo.IsName("HeadDetach_Start"))
					{
						if (!playedNecktwistSound && stateInfo.normalizedTime >= 0.5f)
						{
							SFX.Play(necktwistSound, base.transform.position, 0.9f, 1.1f, 0.8f);
							playedNecktwistSound = true;
						}
						if (stateInfo.normalizedTime >= 1f)
						{
							curMoveStage = 1;
							bossHead.DetachHead();
						}
					}
				}
				else if (curMoveStage == 1)
				{
					// Waits until the head is parented back under bossHead.startParent before
					// ending the move.
					if (bossHead.transform.parent == bossHead.startParent)
					{
						curMoveStage = 2;
						theAnimator.Play("HeadDetach_End");
						SFX.Play(necktwistSound, base.transform.position, 1.5f, 1.5f, 0.9f, 0.9f);
					}
				}
				else if (curMoveStage == 2)
				{
					AnimatorStateInfo stateInfo = theAnimator.GetCurrentAnimatorStateInfo(0);
					if (stateInfo.normalizedTime >= 1f && stateInfo.IsName("HeadDetach_End"))
					{
						ChangeMove(0);
					}
				}
			}
			// Contact within 3 units hits the player, except during the head detach. The sound
			// plays only when the player is not invincible, but DoHit is called either way.
			if (curMove != 3 && Vector2.Distance(base.transform.position, PlayerScript.instance.transform.position) < 3f)
			{
				if (PlayerScript.instance.invincibilityTimer <= 0f)
				{
					SFX.Play(hurtPlayerSound, PlayerScript.instance.transform.position, 0.9f, 1.1f, 0.8f);
				}
				PlayerScript.instance.hitScript.DoHit(hitUnfriendly: true, hitFriendly: true, 1f, (PlayerScript.instance.transform.position - base.transform.position).normalized, Vector3.up, base.transform.position);
			}
		}
		PlayerScript.instance.dontSaveCheckpoint = true;
	}

	private void LateUpdate()
	{
		if (!dead && !LvlEditorScript.editMode)
		{
			// This runs in LateUpdate, after the animator has posed the swords. Each sword is
			// reset, turned outward and lerped toward its arena wall. At swordThrowAmount 1 the
			// right sword reaches areaEnd and the left sword reaches areaStart, keeping their
			// height.
			if (swordThrowAmount > 0f)
			{
				swordR.localPosition = Vector3.zero;
				swordR.up = Vector3.right;
				swordR.position = Vector3.Lerp(swordR.position, new Vector3(areaEnd, swordR.position.y), swordThrowAmount);
				swordL.localPosition = Vector3.zero;
				swordL.up = Vector3.left;
				swordL.position = Vector3.Lerp(swordL.position, new Vector3(areaStart, swordL.position.y), swordThrowAmount);
				// The hit box is 4.5 by 4 units, shifted 1 down and 1.75 outward from the sword.
				Bounds theBounds = new Bounds(swordR.position + Vector3.down * 1f + Vector3.right * 1.75f, new Vector3(4.5f, 4f, 3f));
				DebugScript.DrawWireCube(theBounds.center, theBounds.size / 2f, Color.red);
				if (theBounds.Contains(PlayerScript.instance.transform.position))
				{
					if (PlayerScript.instance.invincibilityTimer <= 0f)
					{
						SFX.Play(hurtPlayerSound, PlayerScript.instance.transform.position, 0.9f, 1.1f, 0.8f);
					}
					PlayerScript.instance.hitScript.DoHit(hitUnfriendly: true, hitFriendly: true, 1f, (PlayerScript.instance.transform.position - swordR.position).normalized, Vector3.up, base.transform.position);
				}
				Bounds theBounds2 = new Bounds(swordL.position + Vector3.down * 1f + Vector3.left * 1.75f, new Vector3(4.5f, 4f, 3f));
				DebugScript.DrawWireCube(theBounds2.center, theBounds2.size / 2f, Color.red);
				if (theBounds2.Contains(PlayerScript.instance.transform.position))
				{
					if (PlayerScript.instance.invincibilityTimer <= 0f)
					{
						SFX.Play(hurtPlayerSound, PlayerScript.instance.transform.position, 0.9f, 1.1f, 0.8f);
					}
					PlayerScript.instance.hitScript.DoHit(hitUnfriendly: true, hitFriendly: true, 1f, (PlayerScript.instance.transform.position - swordL.position).normalized, Vector3.up, base.transform.position);
				}
			}
			else
			{
				swordR.localPosition = Vector3.zero;
				swordR.localRotation = Quaternion.Euler(0f, 0f, 0f);
				swordL.localPosition = Vector3.zero;
				swordL.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
			// The hit flag is always cleared here. Damage is applied only once the fight has left
			// the waiting move.
			if (bossHead.hitScript != null && bossHead.hitScript.hit)
			{
				if (curMove != -2)
				{
					health -= bossHead.hitScript.hitStrength;
					BossHealthBarScript.instance.SetHealth(health / maxHealth);
					EffectsScript.instance.WhiteFlash((Vector3)bossHead.hitScript.hitPos - Vector3.forward * 0.2f, bossHead.hitScript.hitDirection);
					// A final boss drops a weapon only at death, at the FinalBossScript position.
					// A non-final boss drops one at each threshold while alive.
					if ((finalBoss && health <= 0f) || (!finalBoss && health > 0f && health < maxHealth / 4f * weaponSpawnHealthRef))
					{
						PlayerScript.instance.SpawnRandomWeapon(finalBoss ? FinalBossScript.instance.transform.position : (bossHead.transform.position + Vector3.up * (finalBoss ? 0f : 4f))).droppedByEnemyTimer = -300f;
						CameraScript.instance.Screenshake(0.8f);
						weaponSpawnHealthRef -= 1f;
					}
					SFX.Play(bulletHitSound, base.transform.position, 0.7f, 1.4f, 0.7f);
					CameraScript.instance.Screenshake(0.05f);
					CameraScript.instance.ScreenshakePushback(bossHead.hitScript.hitDirection * -0.35f);
					// Death records the kill and hides the health bar. It queues achievement 12,
					// and also achievement 10 when the player was never hurt. It freezes the
					// animation, and any swords still thrown are replaced with smoke.
					if (health <= 0f)
					{
						RootScript.nrOfEnemiesKilled++;
						BossHealthBarScript.instance.activated = false;
						RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(12);
						if (RatingScreenScript.hurtNrOfTimes <= 0)
						{
							RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);
						}
						dead = true;
						bossHead.Kill();
						theAnimator.speed = 0f;
						if (swordThrowAmount > 0f)
						{
							EffectsScript.instance.Smoke(swordR.position, Vector3.up);
							swordR.gameObject.SetActive(value: false);
							EffectsScript.instance.Smoke(swordL.position, Vector3.up);
							swordL.gameObject.SetActive(value: false);
						}
					}
				}
				bossHead.hitScript.hit = false;
			}
		}
	}
}
