/*
 * Runs a floating weapon pickup that bobs near its start point and gives its weapon to the player,
 * who must come within 6 units and then press throw, have auto pickup on, or meet a pickup set to
 * force pickup. Start finds the child Particles and PickupIndicator objects, hides the pickup and
 * registers it with the checkpoint handler. OnDestroy removes that registration. Update has two
 * modes chosen by pickedUp. When idle, the pickup shows or hides itself, animates and checks the
 * player's distance. When picked up, it flies into the player's pistol and, with respawn on,
 * counts down to ResetPickup. A static highlight field, cleared in every LateUpdate, decides which
 * pickup in range reacts first each frame.
 */
using UnityEngine;

public class WeaponPickupScript : MonoBehaviour {
	ObjSettingsScript objSettings;
	IOScript ioScript;

	public PlayerScript.PrimaryWeapon weapon;
	public bool droppedByEnemy;
	/// <summary>
	/// Counts up by RootScript.timescale each frame; the limits in Update are written as multiples
	/// of 60.
	/// </summary>
	internal float droppedByEnemyTimer = 0f;
	SpriteRenderer theMeshRenderer;
	ParticleSystem particles;
	Vector3 startPos;
	bool pickedUp;

	float pickedUpTransition;
	Vector3 pickedUpPos;

	float randomTimeOffset;
	Vector3 startScale;

	/// <summary>
	/// True while the pickup is hidden, so showing and hiding run once per change instead of every
	/// frame.
	/// </summary>
	bool hideDoOnce;

	float resetTimer;
	bool respawn;

	public AudioClip pickupSound;

	bool forcePickup;

	Transform pickupIndicator;
	bool playerWithinDistanceDoOnce;

	/// <summary>
	/// Scale goes to zero so that Update's grow-in branch runs again on the next frame; hideDoOnce
	/// is left as it is.
	/// </summary>
	void ResetPickup() {
		this.theMeshRenderer.enabled = true;
		this.particles.Play();
		gameObject.transform.localScale = Vector3.zero;
		pickedUpTransition = 0f;
		pickedUp = false;
	}

	void TriggerPickup () {
		this.pickupIndicator.gameObject.SetActive(false);
		SFX.Play(pickupSound, gameObject.transform.position, 0.9f, 1.1f, 0.8f, 1f, false);
		// The fly-in in Update lerps from this position, and resetTimer starts the respawn
		// countdown at 240.
		pickedUpPos = gameObject.transform.position;
		pickedUpTransition = 0f;
		this.resetTimer = 240f;
		this.particles.Stop();
		this.pickedUp = true;
	}

	void CheckpointLoaded () {
		// Pickups dropped by enemies do not survive a checkpoint load; other pickups get visuals
		// that match their saved pickedUp state.
		if (droppedByEnemy) Destroy(gameObject);
		else {
			if (pickedUp) {
				this.particles.Stop();
				this.theMeshRenderer.enabled = false;
			} else {
				this.particles.Play();
				this.theMeshRenderer.enabled = true;
			}
		}
	}

	void OnDestroy () {
		// Removes this pickup from the handler's static lists and event, so a checkpoint load
		// never reaches a destroyed object.
		CheckpointHandlerScript.componentsToHandle.Remove(this);
		CheckpointHandlerScript.tranformsToHandle.Remove(gameObject.transform);
		CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
	}

	// Use this for initialization
	void Start () {
		theMeshRenderer = GetComponent<SpriteRenderer>();
		particles = transform.Find("Particles").GetComponent<ParticleSystem>();
		pickupIndicator = transform.Find("PickupIndicator");
		pickupIndicator.gameObject.SetActive(false);
		objSettings = GetComponent<ObjSettingsScript>();
		ioScript = GetComponent<IOScript>();
		startScale = gameObject.transform.localScale;
		// Bobbing and distance checks use this point, moved 0.2 along negative z.
		startPos = gameObject.transform.position + Vector3.back * 0.2f;
		// Gives each pickup its own phase, so several pickups do not bob in step.
		randomTimeOffset = Random.value * 100f;
		this.theMeshRenderer.enabled = false;
		particles.Stop();
		// Starts hidden with hideDoOnce set, so the first Update that decides to show the pickup
		// turns its visuals on once.
		hideDoOnce = true;
		// CheckpointHandler
		CheckpointHandlerScript.componentsToHandle.Add(this);
		CheckpointHandlerScript.tranformsToHandle.Add(gameObject.transform);
		CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
	}

	static WeaponPickupScript currentlyHighlightedWeaponPickup;
	void Update () {
		if (objSettings.optionsHaveBeenUpdated) {
			// Option values above 50 count as on, and they are read again only after the options
			// change.
			respawn = objSettings.GetOptionValue(1) > 50;
			forcePickup = objSettings.GetOptionValue(2) > 50;
		}

		if (!pickedUp) {			
			// Outside edit mode a pickup hides while the player already holds its weapon, unless
			// an enemy dropped it.
			bool shouldBeHidden = !LvlEditorScript.editMode && PlayerScript.instance.primaryWeapon == weapon && !droppedByEnemy;
			// A pickup that is still hidden stays hidden until its IO input becomes active. Once
			// it has been shown, hideDoOnce is false and this check no longer applies.
			if (!shouldBeHidden && hideDoOnce && !LvlEditorScript.editMode && !ioScript.IsInputActive()) shouldBeHidden = true;

			if (shouldBeHidden) {
				if (!hideDoOnce) {
					this.theMeshRenderer.enabled = false;
					particles.Stop();
					pickupIndicator.gameObject.SetActive(false);
					playerWithinDistanceDoOnce = false;
					hideDoOnce = true;
				}
			} else {
				if (hideDoOnce) {
					this.theMeshRenderer.enabled = true;
					particles.Play();
					hideDoOnce = false;
				}
				if (gameObject.transform.localScale.x < startScale.x) {
					float newScale = gameObject.transform.localScale.x + 0.05f * RootScript.timescale;
					// Whatever Dampen.Damp returns, Max keeps the result at or above startScale.x,
					// and all three axes get that x value.
					newScale = Mathf.Max(Dampen.Damp(1f, newScale, 0.2f), startScale.x);
					gameObject.transform.localScale = Vector3.one * newScale;
				}

				if (droppedByEnemy) {
					droppedByEnemyTimer += RootScript.timescale;
					// The rise factor Clamp01(-1 + t/240) is 0 up to t = 240 and reaches 1 at t =
					// 480. The pickup then climbs at up to 0.015 per timescale unit.
					startPos += Vector3.up * Mathf.Clamp01(-1f + droppedByEnemyTimer / (4f * 60f) ) * 0.015f * RootScript.timescale;
					if (droppedByEnemyTimer > 8f * 60f) {
						// After 480 the pickup blinks, visible for 6 of every 12 units. After 600
						// it is deactivated, not destroyed.
						this.theMeshRenderer.enabled = (Mathf.Repeat(droppedByEnemyTimer, 12f) <= 6f);
						if (droppedByEnemyTimer > 10f * 60f) {
							gameObject.SetActive(false);
						}
					}
				}

				// Bobs ±0.25 on x and y at two frequencies, using Time.time rather than
				// RootScript.timescale.
				gameObject.transform.position = this.startPos + new Vector3(
					Mathf.Sin(randomTimeOffset + Time.time * 1.5f) * 0.25f,
					Mathf.Cos(randomTimeOffset + Time.time * 2f) * 0.25f, 
					0f
				);
				gameObject.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(randomTimeOffset + 0.5f + Time.time * 1.5f) * 6f);
			
				// A pickup reacts only if force or auto pickup applies or if no other pickup has
				// claimed the highlight this frame. Distance is measured in 2D from startPos, not
				// from the bobbing position.
				if (!LvlEditorScript.editMode && (forcePickup || PlayerScript.accessibilityAutoPickup || WeaponPickupScript.currentlyHighlightedWeaponPickup == null) && Vector2.Distance(PlayerScript.instance.transform.position, startPos) < 6f) {
					if (!playerWithinDistanceDoOnce) {
						// The indicator is shown once on entering range, but never for forced
						// pickups or in trailer mode.
						if (!forcePickup && !RootScript.trailerMode) pickupIndicator.gameObject.SetActive(true);
						playerWithinDistanceDoOnce = true;
					}
					
					WeaponPickupScript.currentlyHighlightedWeaponPickup = this;
					if (forcePickup || PlayerScript.instance.throwButtonThisFrame || PlayerScript.accessibilityAutoPickup) {
						// The second argument is true for every weapon whose enum value is not 0.
						PlayerScript.instance.SetPrimaryWeapon(weapon, (int)weapon != 0);
						TriggerPickup();
					}
					// Set every frame the player is in range; this script never clears it.
					PlayerScript.instance.disablePickupAndThrow = true;

					// Placed 2.3 above the pickup and 0.5 toward negative z, with an identity
					// rotation so the pickup's tilt does not carry over.
					pickupIndicator.position = gameObject.transform.position + new Vector3(0, 2.3f, -0.5f);
					pickupIndicator.rotation = Quaternion.Euler(0, 0f, 0);
				} else {
					if (playerWithinDistanceDoOnce) {
						pickupIndicator.gameObject.SetActive(false);
						playerWithinDistanceDoOnce = false;
					}
				}
			}
		} else {
			if (pickedUpTransition < 1f) {
				// Progress grows by 0.1 × timescale, so the fly-in takes 10 frames at timescale 1.
				// Scale shrinks from twice startScale toward zero, and the spin speed grows with
				// progress.
				pickedUpTransition = Mathf.Clamp01(pickedUpTransition + 0.1f * RootScript.timescale);
				gameObject.transform.position = Vector3.Lerp(pickedUpPos, PlayerScript.instance.pistol.position, pickedUpTransition);
				gameObject.transform.localScale = Dampen.Damp(Vector3.Lerp(startScale * 2f, Vector3.zero, pickedUpTransition), gameObject.transform.localScale, 0.3f);
				gameObject.transform.rotation *= Quaternion.Euler(0, 0f, 30f * pickedUpTransition * RootScript.timescale);
				if (pickedUpTransition >= 1f) {
					this.theMeshRenderer.enabled = false;
				}
			}

			// The pickup respawns only while the player does not hold this weapon. It returns when
			// the 240 countdown runs out, or at once when an IO channel above 0 is active.
			if (respawn && PlayerScript.instance.primaryWeapon != weapon) {
				if (resetTimer > 0f) {
					resetTimer -= RootScript.timescale;
				}
				if (resetTimer <= 0 || (ioScript.inputChannel > 0 && ioScript.IsInputActive())) {
					ResetPickup();
				}
			}
		}
	}

	void LateUpdate () {
		// One shared static field, so whichever pickup's LateUpdate runs clears the highlight for
		// all pickups before the next frame.
		currentlyHighlightedWeaponPickup = null;
	}
}
