/*
 * Moves one swarm member around its SwarmScript controller on a randomized, wiggling orbit,
 * hurting the player on contact while the controller reports the player in range. A hit knocks it
 * away to tumble and fall until disabled, and its dead flag is saved and restored with
 * checkpoints.
 */
using UnityEngine;

public class SwarmerScript : MonoBehaviour
{
	Vector2 targetPos;
	float angleOffset;
	float speed;
	float dist;
	float wiggleDist;
	float wiggleSpeed;
	float wiggleOffset;

	float particleEmitTimer;
	float particleEmitTimerRandomTriggerValue;

	SwarmScript swarmController;

	internal HitScript hitScript;
	internal Collider2D theCollider;

	internal bool dead;
	Vector3 deadSpeed;
	float deadRotSpeed;

	void CheckpointSaved()
    {
		deadSaveState = dead;
    }
	void CheckpointLoaded()
    {
		dead = deadSaveState;
    }

	private void Start()
	{
		swarmController = transform.parent.GetComponent<SwarmScript>();

		hitScript = GetComponent<HitScript>();
		theCollider = GetComponent<Collider2D>();

		angleOffset = Random.Range(0, 360f);
		// Random direction and rate of orbit in degrees per second, since GetTargetPos multiplies
		// it by Time.time.
		speed = Random.Range(10, 20f) * (Random.value > 0.5f? 1 : -1);
		wiggleDist = Random.Range(0.1f, 0.3f);
		wiggleSpeed = Random.Range(2, 4f) * (Random.value > 0.5f? 1 : -1);
		wiggleOffset = Random.Range(0, 100f);
		// Keeps dist plus or minus wiggleDist between 0.25 and 1: with wiggleDist 0.2, dist lies
		// in 0.45–0.8 and the distance in 0.25–1.
		dist = Random.Range(0.25f + wiggleDist, 1 - wiggleDist);
		particleEmitTimer = Random.Range(0, 40f);
		particleEmitTimerRandomTriggerValue = Random.Range(10, 60f);

		targetPos = GetTargetPos();
		if (swarmController.isBoss) transform.position = swarmController.transform.position;
        else transform.position = targetPos;
		transform.up = -(swarmController.transform.position - transform.position);
		#region Checkpoints Integration
		// Leaves the controller for its parent, then registers collider state and transform with
		// the checkpoint handler.
		transform.parent = transform.parent.parent;
		CheckpointHandlerScript.componentsEnableStateOnlyToHandle.Add(theCollider);
		CheckpointHandlerScript.tranformsToHandle.Add(transform);
		CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSaved);
		CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
		#endregion
	}

	private void OnDestroy()
	{
		CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSaved);
		CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
	}

    private Vector2 GetTargetPos()
	{
		// Angle is wrapped into 0–360 and swings by up to 120 times wiggleDist degrees; the
		// controller turns angle and distance into a position.
		float angle = Mathf.Repeat(angleOffset + Time.time * speed + Mathf.Cos(wiggleOffset + Time.time * wiggleSpeed) * 120 * wiggleDist, 360);
		float distance = dist + Mathf.Sin(wiggleOffset + Time.time * wiggleSpeed) * wiggleDist;

		return swarmController.GetSwarmPos(angle, distance);
	}

    private void Update()
	{
		if (dead)
		{
			transform.position += deadSpeed * RootScript.timescale;

			deadSpeed.x *= Mathf.Pow(0.95f, RootScript.timescale);
			deadSpeed.y -= 0.02f * RootScript.timescale;

			transform.rotation *= Quaternion.Euler(0, 0, deadRotSpeed * RootScript.timescale);

			// Falls under gravity with horizontal drag, spinning, until 30 units below the camera,
			// then deactivates.
			if (transform.position.y < CameraScript.mainCamera.transform.position.y - 30) gameObject.SetActive(false);
		}
		else
		{
			if (!swarmController.hasBeenActivated) return; //inactive

			targetPos = GetTargetPos();
			// Eases toward the moving target and points its up axis away from the controller
			// centre, adding a roll of 20 degrees per unit of horizontal lag.
			transform.position = Dampen.Damp((Vector3)targetPos, transform.position, 0.1f);
			transform.up = -(swarmController.transform.position - transform.position);

			transform.rotation *= Quaternion.Euler(0, 0, (targetPos.x - transform.position.x) * 20);

			if (particleEmitTimer < particleEmitTimerRandomTriggerValue) particleEmitTimer += RootScript.timescale;
			else
			{
				particleEmitTimerRandomTriggerValue = Random.Range(10, 60f);
				particleEmitTimer = 0;
			}

			if (hitScript.hit)
			{
				dead = true;
				// Knocked along the hit direction with a small upward kick; the collider is
				// disabled so it can't be hit again.
				deadSpeed = hitScript.hitDirection.normalized * Random.Range(0.3f, 0.6f) + Vector3.up * Random.Range(0.04f, 0.09f);
				deadRotSpeed = Random.Range(9, 30f) * (Random.value > 0.5f? -1 : 1);

				theCollider.enabled = false;

				EffectsScript.instance.WhiteFlash(transform.position, Vector3.up);

                // The timestamp is static, so all swarmers share one 0.1 second limit on the hit
                // sound.
                if (Time.time > knifeHitSoundTimestamp + 0.1f)
				{
					SFX.Play(knifeHitSound, transform.position, 0.6f, 1.5f, 0.5f);
					knifeHitSoundTimestamp = Time.time;
				}

				hitScript.hit = false;
			}

			if (swarmController.playerInRange && !swarmController.dead)
			{
				if (Vector2.Distance(PlayerScript.instance.transform.position, transform.position) < 1)
				{
					PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
				}
			}
		}
	}

	#region Audio Stuff
	public AudioClip knifeHitSound;
	static float knifeHitSoundTimestamp;
	#endregion



	bool deadSaveState;
}
