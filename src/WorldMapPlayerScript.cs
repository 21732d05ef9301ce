/*
 * Moves the world map avatar to follow WorldMapScript's selection. Update compares the map's
 * active island and marker with its own copies. A change of island starts an arched hop, and a
 * change of marker starts a walk one neighbouring marker at a time. Both only write targetPos,
 * which the transform then follows by snapping or damping while RunSpeed is set. LateUpdate plays
 * a footstep when a foot crosses a forward threshold.
 */
using UnityEngine;

public class WorldMapPlayerScript : MonoBehaviour {

	public static WorldMapPlayerScript instance;
	WorldMapScript worldMap;

	Transform visuals;
	Animator theAnimator;
	
	int activeIslandNr;
	/// <summary>
	/// Direction is -1, 0 or 1; value is progress from 0 to 1 along the arch.
	/// </summary>
	int islandTransitionDirection;
	float islandTransitionValue;

	int activeMarkerNr;
	int markerTransitionDirection;
	float markerTransitionValue;

	internal Vector3 targetPos;

	float jumpTimer;

	public Transform footR;
	public Transform footL;
	bool footstepRDoOnce;
	bool footstepLDoOnce;

	public AudioSource islandHopSound;

	public void DoJump () {
		jumpTimer = 1f;
	}

	void FaceDir (bool faceRight) {
		// A negative x scale mirrors the visuals to face right.
		visuals.localScale = new Vector3(faceRight ? -0.5f : 0.5f, 0.5f, 0.5f);
	}

	void Awake () {
		instance = this;
		worldMap = transform.parent.GetComponent<WorldMapScript>();
	}

	public void TeleportToMarker (int islandNr, int markerNr) {
		// Sets position and targetPos together, so the avatar does not slide there, and cancels
		// both transitions.
		transform.position = targetPos = worldMap.islandInfos[islandNr].markers[markerNr].transform.position;
		activeMarkerNr = markerNr;
		activeIslandNr = islandNr;
		islandTransitionDirection = 0;
		markerTransitionDirection = 0;
	}
	
	void Start () {
		visuals = transform.Find("Visuals");
		islandHopSound = GetComponent<AudioSource>();
		theAnimator = visuals.GetComponent<Animator>();
	}
	
	void Update () {
		// check island transition
		if (worldMap.activeIslandNr != activeIslandNr && worldMap.activeMarker.levelUnlocked) {
			islandHopSound.pitch = Random.Range(0.8f, 1.3f);
			islandHopSound.volume = Random.Range(0.7f, 1f);
			islandHopSound.Play();

			// The arch always runs from the lower-numbered island to the higher one, so moving
			// backward plays it from 1 down to 0.
			if (worldMap.activeIslandNr < activeIslandNr) {
				islandTransitionValue = 1f;
				islandTransitionDirection = -1;
				FaceDir(false);
			} else {
				islandTransitionValue = 0f;
				islandTransitionDirection = 1;
				FaceDir(true);
			}

			theAnimator.SetBool("OnGround", false);
			theAnimator.CrossFadeInFixedTime("Jump", 0.1f, -1);

			markerTransitionDirection = 0;

			activeIslandNr = worldMap.activeIslandNr;
		}

		if (islandTransitionDirection < 0) {

			// Takes 50 steps at unscaled timescale 1.
			islandTransitionValue = Mathf.Clamp01(islandTransitionValue - 0.02f * RootScript.unscaledTimescale);
			this.targetPos = this.worldMap.GetIslandTransitionArchPos(
				this.worldMap.islandInfos[activeIslandNr],  
				this.worldMap.islandInfos[activeIslandNr+1],  
				islandTransitionValue);

			if (islandTransitionValue <= 0f) {
				SFX.Play(SFX.instance.footstepSounds, footL.position, 1f, 1f, 1f, 1f, false);
				SFX.Play(SFX.instance.footstepSounds, footR.position, 1f, 1f, 1f, 1f, false);
				// Landing from a backward hop puts the avatar on the island's last marker; a
				// forward hop lands on marker 0.
				activeMarkerNr = worldMap.activeIsland.markers.Count-1;
				theAnimator.SetBool("OnGround", true);
				islandTransitionDirection = 0;
			}

		} else if (islandTransitionDirection > 0) {

			islandTransitionValue = Mathf.Clamp01(islandTransitionValue + 0.02f * RootScript.unscaledTimescale);
			this.targetPos = this.worldMap.GetIslandTransitionArchPos(
				this.worldMap.islandInfos[activeIslandNr-1],  
				this.worldMap.islandInfos[activeIslandNr],  
				islandTransitionValue);

			if (islandTransitionValue >= 1f) {
				SFX.Play(SFX.instance.footstepSounds, footL.position, 1f, 1f, 1f, 1f, false);
				SFX.Play(SFX.instance.footstepSounds, footR.position, 1f, 1f, 1f, 1f, false);
				activeMarkerNr = 0;
				theAnimator.SetBool("OnGround", true);
				islandTransitionDirection = 0;
			}
		} else {
			if (worldMap.activeIslandNr == activeIslandNr) {
	
				if (worldMap.activeMarkerNr != activeMarkerNr && markerTransitionDirection == 0) { // new marker found
					// Walks one neighbouring marker at a time. If that neighbour is locked, the
					// walk is cancelled and tried again next frame, because the markers still
					// differ.
					markerTransitionDirection = worldMap.activeMarkerNr < activeMarkerNr ? -1 : 1;

					if (!worldMap.activeIsland.markers[activeMarkerNr+markerTransitionDirection].levelUnlocked) {
						markerTransitionDirection = 0;
					} else {
						this.FaceDir(markerTransitionDirection == 1);
						markerTransitionValue = 0f;
						theAnimator.SetBool("OnGround", true);
					}
					
				}
				if (markerTransitionDirection != 0 && markerTransitionValue < 1f) { // marker transition
					// Takes 20 steps at unscaled timescale 1.
					markerTransitionValue = Mathf.Clamp01(markerTransitionValue + 0.05f * RootScript.unscaledTimescale);
					this.targetPos = Vector3.Lerp(
						this.worldMap.activeIsland.markers[activeMarkerNr].transform.position, 
						this.worldMap.activeIsland.markers[activeMarkerNr+markerTransitionDirection].transform.position, 
						markerTransitionValue
					);
					if (markerTransitionValue >= 1f) {
						// If the selection lies further along, the next step starts on the next
						// frame.
						activeMarkerNr += markerTransitionDirection;
						markerTransitionDirection = 0;
					}
				}
			}
		}
			
			
		float distToTargetPos = Vector3.Distance(targetPos, transform.position);
		// During a hop the avatar snaps onto the arch; otherwise it damps toward the target.
		// RunSpeed is min(dist/2.5, 1) × 1.5, so a distance of 1 gives 0.6.
		if (distToTargetPos > 0.05f) {
			if (islandTransitionDirection != 0) transform.position = targetPos;
			else transform.position = Dampen.DampUnscaled(targetPos, transform.position, 0.15f);
			theAnimator.SetFloat("RunSpeed", Mathf.Clamp01(distToTargetPos/2.5f) * 1.5f);
		} else {
			theAnimator.SetFloat("RunSpeed", 0f);
		}

		if (CameraScript.worldMapCamera != null) {
			// Points the visuals' forward axis away from the camera.
			visuals.forward = -(CameraScript.worldMapCamera.transform.position - transform.position);
		}
				
			
		if (jumpTimer > 0f) {
			// Takes 40 steps. The height follows sin(t·π)·7, peaking at 7 when t = 0.5 and back at
			// 0 when t reaches 0.
			jumpTimer = Mathf.Clamp01(jumpTimer - 0.025f * RootScript.unscaledTimescale);
			visuals.localPosition = Vector3.up * Mathf.Sin(jumpTimer * Mathf.PI) * 7f;
		}
	}

	void LateUpdate () {
		// Each foot sounds once per crossing of its own threshold, 1.85 for the right foot and 1.7
		// for the left, and can sound again after moving back below it.
		if (this.footR.localPosition.z > 1.85f) {
			if (!footstepRDoOnce) {
				SFX.Play(SFX.instance.footstepSounds, footR.position, 0.8f, 1.2f, 0.7f, 1f, false);
				footstepRDoOnce = true;
			}
		} else {
			footstepRDoOnce = false;
		}
		if (this.footL.localPosition.z > 1.7f) {
			if (!footstepLDoOnce) {
				SFX.Play(SFX.instance.footstepSounds, footL.position, 0.8f, 1.2f, 0.7f, 1f, false);
				footstepLDoOnce = true;
			}
		} else {
			footstepLDoOnce = false;
		}
	}
}
