/*
 * Animates a heart that bursts out of the player on a hit and has to be brought back.
 * TriggerHitAnim places it at the player, launches it with FakePhysics and scatters its nine
 * parts: a square, two balls, and two outline layers of each. As assembleTransition falls from 1
 * to 0, Update eases the parts back into a heart shape. Once assembled, the heart beats, draws
 * beam sprites between player body parts and heart parts, drifts and steers away from nearby
 * colliders. Within 4 units its parts are drawn into the player, and below 1 unit CollectHeart
 * restores the player and hides the heart; a loaded checkpoint also collects it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 0108

public class HeartScript : MonoBehaviour
{
	/// <summary>
	/// Slot 0 is the child found in Start; the other 19 are copies made from it.
	/// </summary>
	Transform[] beam = new Transform[20];
	/// <summary>
	/// Beams start at a random entry of either beamBaseList (player body transforms) or
	/// beamBaseList2 (heart parts).
	/// </summary>
	List<Transform> beamBaseList = new List<Transform>();
	List<Transform> beamBaseList2 = new List<Transform>();


	public static HeartScript instance;

	Transform square;
	Transform ballL;
	Transform ballR;

	Transform squareOL;
	Transform ballLOL;
	Transform ballROL;

	Transform squareOL2;
	Transform ballLOL2;
	Transform ballROL2;

	float size = 1;

	public AnimationCurve scaleCurve;

	/// <summary>
	/// 1 right after a hit, falling by 0.01 per time unit to 0 (about 100 units); it weighs the
	/// scattered fakePos state against the assembled layout.
	/// </summary>
	float assembleTransition = 1;
	/// <summary>
	/// One entry per heart part, in the order square, ballL, ballR, first outline set, second
	/// outline set.
	/// </summary>
	Vector3[] fakePos = new Vector3[9];
	Vector3[] fakeSpeed = new Vector3[9];
	float[] fakeRot = new float[9];

	Transform infoText;

	/// <summary>
	/// Moves one scattered part by its speed, damps the speed by 0.96 per time unit, adds random
	/// jitter of up to 0.3 per axis, and spins the part in proportion to its x speed.
	/// </summary>
	void calcFake(int nr)
	{
		fakePos[nr] += fakeSpeed[nr] * RootScript.timescale;
		fakeSpeed[nr] *= Mathf.Pow(0.96f, RootScript.timescale);
		fakePos[nr] += new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-0.3f, 0.3f), 0);
		fakeRot[nr] += fakeSpeed[nr].x * 40 * RootScript.timescale;
	}

	/// <summary>
	/// Launches the heart along dir at 0.4 plus 0.6 upward. Each part starts 0.3 in front of the
	/// player with a random angle and a random direction at speed 0.5 to 1.3. The force-collect
	/// state and the original collision mask are restored.
	/// </summary>
	public void TriggerHitAnim(Vector2 dir)
	{
		transform.position = PlayerScript.instance.transform.position;
		fakePhysics.speed = dir * 0.4f + Vector2.up * 0.6f;
		assembleTransition = 1;
		for (int n = 0; n < fakePos.Length; n++)
		{
			fakePos[n] = PlayerScript.instance.transform.position - Vector3.forward * 0.3f;
			fakeRot[n] = Random.Range(-180f, 180f);
			fakeSpeed[n] = new Vector2(Random.Range(-0.3f, 0.3f), Random.Range(-0.3f, 0.3f));
			fakeSpeed[n] = fakeSpeed[n].normalized * Random.Range(0.5f, 1.3f);
		}
		timeSinceHit = 0;
		forceCollect = false;
		forceCollectMaxDist = 999;
        fakePhysics.layerMask = fakePhysicsStartLayerMask;

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Restores the player's audio snapshot and inner mesh, plays the heartbeat clip through SFX,
	/// and hides the info text and the heart.
	/// </summary>
	public void CollectHeart()
	{
		PlayerScript.instance.ActivateDefaultAudioSnapshop();
		PlayerScript.instance.insideSkinnedMeshRenderer.enabled = true;
		SFX.Play(heartbeatSound.clip, transform.position, 2, 2.2f, 0.7f,0.8f);
		infoText.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}


	void OnDisable()
	{
		if (infoText != null)
		{
			infoText.gameObject.SetActive(false);
		}
	}

	void Awake()
	{
		// Set in Awake, which runs before any Start, so instance is ready early.
		instance = this;
	}



	AudioSource heartbeatSound;
	internal FakePhysics fakePhysics;
	LayerMask fakePhysicsStartLayerMask;

	void Start()
	{
		heartbeatSound = GetComponent<AudioSource>();
		square = transform.Find("Square");
		ballL = transform.Find("BallL");
		ballR = transform.Find("BallR");

		squareOL = transform.Find("SquareOL");
		ballLOL = transform.Find("BallLOL");
		ballROL = transform.Find("BallROL");

		squareOL2 = transform.Find("SquareOL2");
		ballLOL2 = transform.Find("BallLOL2");
		ballROL2 = transform.Find("BallROL2");

		beam[0] = transform.Find("Beam");

        for (int i = 1; i < beam.Length; i++)
        {
            // Copies are parented to this transform, so they move and tilt with the heart.
            beam[i] = Instantiate(beam[0].gameObject, transform).transform;
        }

        beamBaseList2.Add(square);
		beamBaseList2.Add(ballL);
		beamBaseList2.Add(ballR);
		beamBaseList2.Add(squareOL2);
		beamBaseList2.Add(ballLOL2);
		beamBaseList2.Add(ballROL2);

		beamBaseList.Add(PlayerScript.instance.transform);
		beamBaseList.Add(PlayerScript.instance.center);
		beamBaseList.Add(PlayerScript.instance.head);

		beamBaseList.Add(PlayerScript.instance.armUpperL);
		beamBaseList.Add(PlayerScript.instance.armLowerL);
		beamBaseList.Add(PlayerScript.instance.armUpperR);
		beamBaseList.Add(PlayerScript.instance.armLowerR);

		beamBaseList.Add(PlayerScript.instance.legUpperL);
		beamBaseList.Add(PlayerScript.instance.legLowerL);
		beamBaseList.Add(PlayerScript.instance.legUpperR);
		beamBaseList.Add(PlayerScript.instance.legLowerR);

		beamBaseList.Add(PlayerScript.instance.footL);
		beamBaseList.Add(PlayerScript.instance.footR);

		fakePhysics = GetComponent<FakePhysics>();
        // Saved so TriggerHitAnim can bring back collisions after force-collect clears the mask.
        fakePhysicsStartLayerMask = fakePhysics.layerMask;
		infoText = GameObject.Find("GameAssets/Canvas/HeartInfo").transform;
		infoText.gameObject.SetActive(false);

		CheckpointHandlerScript.CheckpointLoaded.AddListener(CollectHeart);

		// The heart stays hidden until TriggerHitAnim activates it.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Phase of Time.time within a 1-second cycle from the previous frame; when the phase drops, a
	/// new beat has started.
	/// </summary>
	float beatTrackerValue;

	void Update ()
	{
		// Clears the tilt before the parts are laid out, so their offsets come from an untilted
		// heart; the speed-based tilt is set again further down.
		transform.rotation = Quaternion.Euler(0, 0, 0);

		// Pulsing base size, e.g. with the curve at 0 and the sine at its peak: (0.2 + 0.5) * 0.3
		// = 0.21.
		size = (0.2f + scaleCurve.Evaluate(Time.time) + Mathf.Abs(Mathf.Sin(Time.time * 1.3f)) * 0.5f) * 0.3f;

		infoText.localScale = new Vector3(0.9f + size * 0.1f, Dampen.Damp(0.95f + size * 0.2f, infoText.localScale.y, 0.1f), 1);

		square.localPosition = new Vector3(0, -size * 0.125f, 0);
		square.localScale = new Vector3(size, size, 1);

		// Each ball sits one size along the square's local right or up axis; with the square at 45
		// degrees these form the two lobes.
		ballR.position = square.position + square.right * size;
		ballR.localScale = new Vector3(size, size, 1);

		ballL.position = square.position + square.up * size;
		ballL.localScale = new Vector3(size, size, 1);

		float outlineAdd = 0.1f;
		ballROL.localPosition = ballR.localPosition + Vector3.forward * 0.02f;
		ballROL.localScale = ballR.localScale + new Vector3(outlineAdd, outlineAdd, 0);

		ballLOL.localPosition = ballL.localPosition + Vector3.forward * 0.02f;
		ballLOL.localScale = ballL.localScale + new Vector3(outlineAdd, outlineAdd, 0);

		// Drops the outline square below the ball outline by half its diagonal (scale * 0.5 * √2);
		// the outlines sit 0.02 behind the fill in z.
		squareOL.localPosition = new Vector3(0, ballROL.localPosition.y - ballROL.localScale.y * 0.5f * 1.41421356f, 0.02f);
		squareOL.localScale = square.localScale + new Vector3(outlineAdd / 2, outlineAdd / 2, 0);


		// The second outline layer pulses between 0.05 and 0.25 larger and sits 0.03 back.
		outlineAdd = 0.05f + Mathf.Abs(Mathf.Sin(Time.time * 10)) * 0.2f;

		ballROL2.localPosition = ballR.localPosition + Vector3.forward * 0.03f;
		ballROL2.localScale = ballR.localScale + new Vector3(outlineAdd, outlineAdd, 0);

		ballLOL2.localPosition = ballL.localPosition + Vector3.forward * 0.03f;
		ballLOL2.localScale = ballL.localScale + new Vector3(outlineAdd, outlineAdd, 0);

		squareOL2.localPosition = new Vector3(0, ballROL2.localPosition.y - ballROL2.localScale.y * 0.5f * 1.41421356f, 0.03f);
		squareOL2.localScale = square.localScale + new Vector3(outlineAdd / 2, outlineAdd / 2, 0);

		if (assembleTransition > 0)
		{ 
			assembleTransition = Mathf.Max(assembleTransition - 0.01f * RootScript.timescale, 0);

			// Outside trailer mode, the info text flickers at random during the last 30 percent of
			// the transition and stays on once the transition ends.
			if (!RootScript.trailerMode)
			{
				if (assembleTransition <= 0)
				{
					infoText.gameObject.SetActive(true);
				}
				else
				{
					if (assembleTransition < 0.3f && Random.value > 0.75f)
					{
						infoText.gameObject.SetActive(!infoText.gameObject.activeSelf);
					}
				}
			}


			for (int n = 0; n < fakePos.Length; n++)
			{
				calcFake(n);
			}

			// At transition 1 each part sits at its scattered fakePos; at 0 the layout computed
			// above stands.
			square.position = Vector3.Lerp(square.position, fakePos[0], assembleTransition);
			ballL.position = Vector3.Lerp(ballL.position, fakePos[1], assembleTransition);
			ballR.position = Vector3.Lerp(ballR.position, fakePos[2], assembleTransition);

			squareOL.position = Vector3.Lerp(squareOL.position, fakePos[3] + Vector3.forward * 0.02f, assembleTransition);
			ballLOL.position = Vector3.Lerp(ballLOL.position, fakePos[4] + Vector3.forward * 0.02f, assembleTransition);
			ballROL.position = Vector3.Lerp(ballROL.position, fakePos[5] + Vector3.forward * 0.02f, assembleTransition);

			squareOL2.position = Vector3.Lerp(squareOL2.position, fakePos[6] + Vector3.forward * 0.03f, assembleTransition);
			ballLOL2.position = Vector3.Lerp(ballLOL2.position, fakePos[7] + Vector3.forward * 0.03f, assembleTransition);
			ballROL2.position = Vector3.Lerp(ballROL2.position, fakePos[8] + Vector3.forward * 0.03f, assembleTransition);

			Quaternion rot = Quaternion.Euler(0, 0, 45);
			// All nine parts use fakeRot[0] and settle at 45 degrees as the transition ends.
			square.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);
			ballL.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);
			ballR.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);

			squareOL.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);
			ballLOL.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);
			ballROL.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);

			squareOL2.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);
			ballLOL2.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);
			ballROL2.rotation = Quaternion.Slerp(rot, Quaternion.Euler(0, 0, fakeRot[0]), assembleTransition);

			// sca grows from 0 to its cap of 0.85 at transition 0.915; e.g. at 0.95, sca is 0.5
			// and gets 95 percent weight.
			Vector3 sca = Vector3.one * Mathf.Min((1 - assembleTransition) * 10, 0.85f);
			square.localScale = Vector3.Lerp(square.localScale, sca, assembleTransition);
			ballL.localScale = Vector3.Lerp(ballL.localScale, sca, assembleTransition);
			ballR.localScale = Vector3.Lerp(ballR.localScale, sca, assembleTransition);

			squareOL.localScale = Vector3.Lerp(squareOL.localScale, sca, assembleTransition);
			ballLOL.localScale = Vector3.Lerp(ballLOL.localScale, sca, assembleTransition);
			ballROL.localScale = Vector3.Lerp(ballROL.localScale, sca, assembleTransition);

			squareOL2.localScale = Vector3.Lerp(squareOL2.localScale, sca, assembleTransition);
			ballLOL2.localScale = Vector3.Lerp(ballLOL2.localScale, sca, assembleTransition);
			ballROL2.localScale = Vector3.Lerp(ballROL2.localScale, sca, assembleTransition);
		}

		fakePhysics.speed += new Vector3(Mathf.Sin(Time.time * 2) * 0.005f, Mathf.Cos(Time.time * 3) * 0.005f) * RootScript.timescale;

		// Tilts up to 10 degrees, reached at an x speed of 0.05.
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Clamp(fakePhysics.speed.x * 200, -10, 10));


		// Heart position in the player's local space; its magnitude is the distance to the player.
		Vector2 localVec = PlayerScript.instance.transform.InverseTransformPoint(transform.position);
		float maxLength = 16;
		float magnitude = localVec.magnitude;

		float clampMagnitude = Mathf.Clamp(magnitude, 0.1f, maxLength);
		float beamVisualizeAngle = Mathf.Atan2(localVec.y, localVec.x) * Mathf.Rad2Deg;


		// 1 anywhere within 16 units, then falls to 0 at 32; e.g. at 24 units it is 0.5.
		float dist = Mathf.Clamp01(1 - ((magnitude - maxLength) / maxLength));

		float beatHz = 1;
		float beatT = Mathf.Repeat(Time.time, beatHz);
		// The beat only plays once assembled; its pitch runs from 0.7 when far to 1.2 when within
		// 16 units.
		if (beatT < beatTrackerValue && assembleTransition <= 0)
		{
			heartbeatSound.pitch = 0.7f + dist * 0.5f;
			heartbeatSound.Play();
		}

		beatTrackerValue = beatT;


		float maxDistToTriggerHit = 4f;
		float beamScaleY = clampMagnitude;

		if (magnitude <= maxDistToTriggerHit)
		{
            // Hit when player gets close
			float minMagnitude = 1f;
			// E.g. at 2 units distFact is 0.5: the square moves 80 percent of the way to the
			// player, ballL 65 percent and ballR 50 percent, while the outlines barely move.
			float distFact = Mathf.Clamp01(1 - magnitude / maxDistToTriggerHit);

            square.position = Vector3.Lerp(square.position, PlayerScript.instance.transform.position, Mathf.Clamp01(distFact * 1.6f));
            ballL.position = Vector3.Lerp(ballL.position, PlayerScript.instance.transform.position, Mathf.Clamp01(distFact * 1.3f));
            ballR.position = Vector3.Lerp(ballR.position, PlayerScript.instance.transform.position, Mathf.Clamp01(distFact * 1f));

            squareOL.position = Vector3.Lerp(squareOL.position, PlayerScript.instance.transform.position + Vector3.forward * 0.02f, Mathf.Clamp01(distFact * 0.15f));
            ballLOL.position = Vector3.Lerp(ballLOL.position, PlayerScript.instance.transform.position + Vector3.forward * 0.02f, Mathf.Clamp01(distFact * 0.1f));
            ballROL.position = Vector3.Lerp(ballROL.position, PlayerScript.instance.transform.position + Vector3.forward * 0.02f, Mathf.Clamp01(distFact * 0.05f));

            // Shrinks from 1 at 4 units to 0 at 1 unit (2.5 units gives 0.5); while still
            // assembling it is blended back toward 1.
            float newSize = Mathf.Lerp(Mathf.Clamp01((magnitude - minMagnitude) / (maxDistToTriggerHit - minMagnitude)), 1, assembleTransition);
			square.localScale *= newSize;
			ballL.localScale *= newSize;
			ballR.localScale *= newSize;

			squareOL.localScale *= newSize;
			ballLOL.localScale *= newSize;
			ballROL.localScale *= newSize;

			squareOL2.localScale *= newSize;
			ballLOL2.localScale *= newSize;
			ballROL2.localScale *= newSize;

			if (assembleTransition <= 0)
			{
				// On the first assembled frame in range, clearing the mask lets the heart pass
				// through colliders, and the current distance becomes a shrinking leash.
				if (!forceCollect)
				{
					fakePhysics.layerMask = 0;
					forceCollect = true;
					forceCollectMaxDist = magnitude;
				}

				if (magnitude < 3) {
					// Pulls the heart toward the player while within 3 units.
					fakePhysics.speed -= (Vector3)localVec * (1-(magnitude / maxLength)) * 0.015f * RootScript.timescale;
				}

				if (magnitude < minMagnitude)
				{
					CollectHeart();
				}
			}
		}

		if (forceCollect)
		{
			// Snaps the heart back onto the leash circle; the leash shrinks by 0.1 per time unit
			// down to 0, which brings the heart under 1 unit and collects it.
			if (magnitude > forceCollectMaxDist)
			{
				transform.position = (Vector2)PlayerScript.instance.transform.position + localVec.normalized * (forceCollectMaxDist);
			}

			forceCollectMaxDist = Mathf.Max(forceCollectMaxDist - 0.1f * RootScript.timescale, 0);
		}

		if (!PlayerScript.instance.dead)
		{
            for (int i = 0; i < beam.Length; i++)
            {
                beam[i].localScale = new Vector3(
                   Random.Range(0.3f, 1f) * Mathf.Clamp(1 - clampMagnitude / maxLength, 0.1f, 1f) * 2,
                   Random.Range(0.1f, clampMagnitude),
                   1
                   ) * (1 - assembleTransition) * Mathf.Clamp(dist, 0.4f, 1f);

                // Chance of anchoring at the player: 50 percent at dist 1, rising to 90 percent at
                // dist 0; other beams start at a heart part.
                if (Random.value > 0.5f - (1 - dist) * 0.4f)
                {
                    beam[i].position = beamBaseList[Random.Range(0, beamBaseList.Count)].position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0.02f);
                    beam[i].rotation = Quaternion.Euler(0, 0, beamVisualizeAngle - 90);
                }
                else
                {

                    if (magnitude >= maxLength)
                    {
                        beam[i].position = beamBaseList2[Random.Range(0, beamBaseList2.Count)].position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0.03f);
                        // Beyond 16 units, heart-side beams blend from a random angle toward the
                        // player-heart angle as dist rises.
                        beam[i].rotation = Quaternion.Euler(0, 0, Mathf.Lerp(Random.value * 360, beamVisualizeAngle + 90, dist));
                    }
                    else
                    {
                        beam[i].position = beamBaseList2[Random.Range(0, beamBaseList2.Count)].position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0.03f);
                        beam[i].rotation = Quaternion.Euler(0, 0, beamVisualizeAngle + 90);
                    }
                }
            }
		}

		if (timeSinceHit < 300)
		{
			// Capped at 300 time units.
			timeSinceHit = Mathf.Min(timeSinceHit + RootScript.timescale, 300);
		}

		// Pull toward the player is 0 until timeSinceHit passes 200; after that Clamp01 reaches 1,
		// giving 1/100 * 0.8 = 0.008 per time unit.
		fakePhysics.speed += (PlayerScript.instance.transform.position - transform.position).normalized * (Mathf.Clamp01(timeSinceHit - 200) / 100) * 0.8f * RootScript.timescale;

		List<Vector2> positions = new List<Vector2>();

		float avoidWallRadius = 8;
		// Closest points of colliders within 8 units on the current mask; none are found once
		// force-collect has cleared the mask.
		foreach(Collider2D col in Physics2D.OverlapCircleAll(transform.position, avoidWallRadius, fakePhysics.layerMask))
		{
			Vector2 pos = col.ClosestPoint(transform.position);

			Debug.DrawLine(transform.position, pos, Color.blue);
			positions.Add(pos);
		}

		foreach (Vector2 pos in positions)
		{
			Vector2 wallAvoidLocalV2 = pos - (Vector2)transform.position;
			float wallDistFact = Mathf.Clamp01(wallAvoidLocalV2.magnitude / avoidWallRadius);
			if (wallDistFact < 1)
			{
				Vector2 wallAvoidV2 = wallAvoidLocalV2.normalized;

				// Push away from walls within the radius
				fakePhysics.speed.x -= wallAvoidV2.x * (1-wallDistFact) * (1f / positions.Count) * 0.025f * RootScript.timescale;
				// The push grows as a wall gets closer and is divided by the number of points, so
				// many colliders do not add up; y is pushed twice as hard as x.
				fakePhysics.speed.y -= wallAvoidV2.y * (1 - wallDistFact) * (1f / positions.Count) * 0.050f * RootScript.timescale;
			}
		}
	}

	/// <summary>
	/// Starts at the cap; TriggerHitAnim resets it to 0, so the pull toward the player stays off
	/// for 200 time units after a hit.
	/// </summary>
	float timeSinceHit = 300;

	bool forceCollect;
	/// <summary>
	/// Leash radius for force-collect; TriggerHitAnim sets it to 999.
	/// </summary>
	float forceCollectMaxDist;
}
