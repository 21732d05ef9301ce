/*
 * A spinning saw that, on each collision from FakePhysicsCollisionDetectionScript, hits objects
 * carrying HitScript and bounces them off, or hurts the player and knocks them away. A static
 * cooldown shared by all saws limits the hit sound to one per 20 ticks, and only the first saw to
 * claim the static slot counts it down.
 */
using UnityEngine;

public class SawBladeScript : MonoBehaviour
{
	Transform blade;

	Vector2 touchDir;

	FakePhysicsCollisionDetectionScript colDetection;

	public AudioClip sawHitSound;

	static SawBladeScript staticControlInstance;

	static float hurtSoundPlaybackCooldown;

    void Start()
	{
		blade = transform.Find("Blade");

		colDetection = GetComponent<FakePhysicsCollisionDetectionScript>();

		// Each saw gets a random pitch so several saws don't sound identical.
		GetComponent<AudioSource>().pitch = Random.Range(.8f, 1.2f);
	}

	void Update()
	{
		// If the controlling saw is destroyed, Unity's null comparison lets the next saw to update
		// take over.
		if (staticControlInstance == null)
		{
			staticControlInstance = this;
		}

		if (staticControlInstance == this && hurtSoundPlaybackCooldown > 0)
		{
			hurtSoundPlaybackCooldown -= RootScript.timescale;
		}

		blade.localRotation *= Quaternion.Euler(0f, 0f, 5f * RootScript.timescale);

		if (!LvlEditorScript.editMode)
		{
			if (colDetection.collided)
			{
				if (colDetection.collidedFakePhysics.transform != PlayerScript.instance.transform)
				{
					HitScript hit = colDetection.collidedFakePhysics.GetComponent<HitScript>();
					if (hit)
					{
						hit.DoHit(true, true, 3f, colDetection.collidedFakePhysics.speed.normalized, Vector3.up, colDetection.collidedFakePhysics.transform.position);

						// The speed is pushed half a unit into the surface, then reflected about
						// the normal and clamped to 0.3, plus up to 0.15 more for top hits (normal
						// straight up gives 0.45). A small upward kick follows.
						colDetection.collidedFakePhysics.speed = Vector2.ClampMagnitude(Vector2.Reflect(colDetection.collidedFakePhysics.speed + -(Vector3)colDetection.collidedRayHit.normal * .5f, -colDetection.collidedRayHit.normal), .3f + Mathf.Clamp01(Vector2.Dot(colDetection.collidedRayHit.normal, Vector2.up)) * .15f);
						colDetection.collidedFakePhysics.speed.y += .1f;
						if (hurtSoundPlaybackCooldown <= 0)
						{
							SFX.Play(sawHitSound, colDetection.collidedFakePhysics.transform.position, .9f, 1.1f, .8f);
							hurtSoundPlaybackCooldown = 20f;
						}
					}
				}
				else
				{
					PlayerScript.instance.isShootJumping = false;
					// The player is sent away from the saw's centre with extra lift when above it.
					// Normalizing and then clamping to 0.5 always yields exactly 0.5 magnitude.
					PlayerScript.instance.fakePhysics.speed = (PlayerScript.instance.transform.position - transform.position).normalized * .4f;
					if (PlayerScript.instance.transform.position.y > transform.position.y)
					{
						PlayerScript.instance.fakePhysics.speed.y += .15f;
					}
					PlayerScript.instance.fakePhysics.speed = Vector2.ClampMagnitude(PlayerScript.instance.fakePhysics.speed.normalized, .5f);
					PlayerScript.instance.HurtPlayer(1f, 2f);
					if (hurtSoundPlaybackCooldown <= 0)
					{
						SFX.Play(sawHitSound, PlayerScript.instance.transform.position, .9f, 1.1f, .8f);
						hurtSoundPlaybackCooldown = 20f;
					}
				}

				// Clearing the flag consumes the collision so it is handled once.
				colDetection.collided = false;
			}
		}
	}
}
