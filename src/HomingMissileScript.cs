/*
 * Drives a two-phase missile that first drifts and spins after launch, then turns to chase the
 * player and explodes. Movement goes through a FakePhysics component, whose collision event and
 * whose speed and gravity fields this script changes between the phases. Damage to others and aim
 * assist stay off until homing begins. Explode resets these and deactivates the object, so it can
 * be launched again.
 */
using UnityEngine;
using UnityEngine.Events;

public class HomingMissileScript : MonoBehaviour
{
	/// <summary>
	/// Resets the missile to its launch phase. Gravity and air resistance (0.99 on x, 1 on y) are
	/// set for the arc, and both homing flags are cleared. Boss missiles leave hit and aim assist
	/// as they are.
	/// </summary>
	public void LaunchMissile(Vector3 launchVelocity)
	{
		if (this.fakePhysics == null)
		{
			this.fakePhysics = base.GetComponent<FakePhysics>();
		}
		this.fakePhysics.speed = launchVelocity;
		this.homingModeFullyActivated = false;
		this.homingMode = false;
		this.fakePhysics.airResistanceValueInAir = (this.fakePhysics.airResistanceValueOnGround = new Vector2(0.99f, 1f));
		this.fakePhysics.gravity = 0.02f;
		if (!this.isBossMissile)
		{
			this.hitScript.allowHit = true;
			this.aimAssist.enabled = true;
		}
		base.gameObject.SetActive(true);
		if (!this.drivingAudio)
		{
			this.drivingAudio = base.GetComponent<AudioSource>();
		}
		this.drivingAudio.Play();
	}

	private void FakeCollided(RaycastHit2D rHit)
	{
		// Collisions are ignored until the missile is falling and homing, so it can leave its
		// launcher without exploding.
		if (this.homingMode)
		{
			this.Explode();
		}
	}

	private void Explode()
	{
		EffectsScript.instance.Explosion(base.transform.position, base.transform.up, true, 3.5f);
		this.theParticles.Stop();
		this.drivingAudio.Stop();
		this.aimAssist.enabled = false;
		this.hitScript.allowHit = false;
		base.gameObject.SetActive(false);
	}

	private void Start()
	{
		this.fakePhysics = base.GetComponent<FakePhysics>();
		this.fakePhysics.OnFakeCollision.AddListener(new UnityAction<RaycastHit2D>(this.FakeCollided));
		this.hitScript = base.GetComponent<HitScript>();
		this.aimAssist = base.GetComponent<AimAssistScript>();
		if (!this.drivingAudio)
		{
			this.drivingAudio = base.GetComponent<AudioSource>();
		}
		this.hitScript.allowHit = false;
		this.aimAssist.enabled = false;
		this.theParticles = base.transform.Find("Particle System").GetComponent<ParticleSystem>();
		this.theParticles.Stop();
		// Non-boss missiles hide themselves at start and wait for LaunchMissile. Boss missiles
		// stay active.
		if (!this.isBossMissile)
		{
			base.gameObject.SetActive(false);
		}
		CheckpointHandlerScript.componentsToHandle.Add(this);
	}

	private void Update()
	{
		if (!this.homingMode)
		{
			base.transform.rotation *= Quaternion.Euler(0f, 0f, 9f * RootScript.timescale);
			// Once the missile falls faster than 0.1 per frame, it drops gravity, gets stronger
			// damping (0.95 on both axes), becomes hittable and starts homing.
			if (this.fakePhysics.speed.y < -0.1f)
			{
				this.fakePhysics.gravity = 0f;
				this.fakePhysics.airResistanceValueInAir = (this.fakePhysics.airResistanceValueOnGround = new Vector2(0.95f, 0.95f));
				this.aimAssist.enabled = true;
				this.hitScript.allowHit = true;
				this.homingMode = true;
				return;
			}
		}
		else
		{
			// Angle to the player in degrees, minus 90 so that the transform's up axis, which is
			// the thrust direction, points at the player.
			float targetAngle = Mathf.Atan2(PlayerScript.instance.transform.position.y - base.transform.position.y, PlayerScript.instance.transform.position.x - base.transform.position.x) * 57.29578f - 90f;
			if (!this.homingModeFullyActivated)
			{
				base.transform.rotation *= Quaternion.Euler(0f, 0f, 9f * RootScript.timescale);
				// Keeps spinning at 9 degrees per frame until it faces within 20 degrees (scaled
				// by timescale) of the target. Steering starts only after that.
				this.homingModeFullyActivated = (Quaternion.Angle(base.transform.rotation, Quaternion.Euler(0f, 0f, targetAngle)) < 20f * RootScript.timescale);
			}
			else
			{
				if (!this.theParticles.isPlaying)
				{
					this.theParticles.Play();
				}
				Transform transform = base.transform;
				// Turns by 20% of the remaining angle, clamped to 3 degrees per frame. For
				// example, 40 degrees off gives 8, clamped to 3. The sign turns clockwise when the
				// player is on the missile's right side.
				transform.rotation *= Quaternion.Euler(0f, 0f, Mathf.Clamp(Quaternion.Angle(base.transform.rotation, Quaternion.Euler(0f, 0f, targetAngle)) * 0.2f * ((Vector3.Dot(base.transform.right, (PlayerScript.instance.transform.position - base.transform.position).normalized) > 0f) ? (-1f) : 1f), -3f, 3f) * RootScript.timescale);
				// Thrusts 0.075 per frame along the facing direction, with total speed capped at
				// 0.4.
				this.fakePhysics.speed = Vector3.ClampMagnitude(this.fakePhysics.speed + base.transform.up * 0.075f * RootScript.timescale, 0.4f);
				if (Vector2.Distance(PlayerScript.instance.transform.position, base.transform.position) < 3f)
				{
					this.Explode();
				}
			}
			// Being hit by anything other than an explosion detonates the missile. The hit flag is
			// cleared every frame so one hit is handled only once.
			if (this.hitScript.hit)
			{
				if (this.homingMode && !this.hitScript.hitByExplosion)
				{
					this.Explode();
				}
				this.hitScript.hit = false;
			}
		}
	}

	internal FakePhysics fakePhysics;

	private HitScript hitScript;

	private bool homingMode;

	private bool homingModeFullyActivated;

	private AimAssistScript aimAssist;

	private ParticleSystem theParticles;

	internal AudioSource drivingAudio;

	public bool isBossMissile = true;
}
