/*
 * Records hits on an object so other components can read them. DoHit checks consecutive-hit
 * blocking, the cooldown, allowHit or forceHit and the hit-type filters, then stores the hit data
 * and sets hit, either at once or after a delay. Update counts down the delay and the cooldown,
 * restores allowHit when a cooldown that disabled it ends, and advances framesSinceHit. On Start
 * the component registers itself with CheckpointHandlerScript. IsHitAllowedFromDirection and the
 * editor gizmo use ignoreHitFromDirection.
 */
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 0108

public class HitScript : MonoBehaviour
{
	public bool allowHit = true;
	public bool emitStandardEffectsOnHit = true;
	public float hitCoolDown = 5;
	public bool allowFriendlyHit = true;
	public bool allowUnfriendlyHit = true;
	public bool allowAnyTypeOfHit;
	public bool allowOnlyBulletHits;
	public bool allowOnlyExplosiveHits;
	public bool stopForcePenetrateBullets;
	public bool dontDetectConsecutiveHits;

	public Vector3 ignoreHitFromDirection;
	public bool registerHitFromOtherDirsButDontDestroyBullet;

	public bool disallowHitsWhileCoolingDown;

	bool orgAllowHitValue;

	public bool destroyRegularBulletOnHit = true;
	public bool destroyStrongBulletOnHit = true;

	public bool allowSecondaryBullets = true;

	[Header("!! Do not tweak below - For debugging only !!")]
	internal bool hit;
	internal float framesSinceHit = 0;
	internal float hitCoolDownTimer;
	internal Vector2 hitPos;
	internal Vector3 hitDirection;
	internal Vector3 hitNormal;
	internal float hitStrength;
	internal bool hitByExplosion;
	internal bool hitForceHit;
	internal BulletScript hitBullet;


	int hitCountCoolDown = 0;

	float hitDelay;
	bool hitAfterDelay;

	public PipeScript associatedPipeScript;


	void Start()
	{
		CheckpointHandlerScript.componentsToHandle.Add(this);
	}


	public void DoHit(bool hitUnfriendly, bool hitFriendly, float strength, Vector3 dir, Vector3 normal, Vector3 pos, bool isExplosion = false, bool forceHit = false, BulletScript bullet = null, float delay = 0)
    {
		if (!dontDetectConsecutiveHits || (dontDetectConsecutiveHits && hitCountCoolDown <= 0))
		{ 
			if (((allowHit)
				| forceHit) && hitCoolDownTimer <= 0)
			{
				// && binds tighter than ||, so allowAnyTypeOfHit alone skips the
				// friendly/unfriendly, bullet-only, explosion-only and secondary-bullet checks.
				if (allowAnyTypeOfHit || 
					((hitUnfriendly && allowUnfriendlyHit) || (hitFriendly && allowFriendlyHit))
					&& (!allowOnlyBulletHits || (allowOnlyBulletHits && bullet != null))
					&& (!allowOnlyExplosiveHits || (allowOnlyExplosiveHits && isExplosion))
					&& (bullet == null || allowSecondaryBullets || (!allowSecondaryBullets && !bullet.isSecondaryBullet)))
				{
					// A positive delay stores the data now, and Update sets hit once hitDelay
					// counts down to 0.
					if (delay > 0)
					{
						hitDelay = delay;
						hitAfterDelay = true;
					}
					else
					{
						hit = true;
					}

					framesSinceHit = 0;
					hitCoolDownTimer = hitCoolDown;
					hitStrength = strength;
					hitDirection = dir;
					hitNormal = normal;
					hitPos = pos;
					hitForceHit = forceHit;
					hitBullet = bullet;

					if (isExplosion)
					{
						hitByExplosion = true;
					}

					// The previous allowHit is saved and turned off; Update puts it back when the
					// cooldown runs out.
					if (disallowHitsWhileCoolingDown)
					{
						orgAllowHitValue = allowHit;
						allowHit = false;
					}
				}
			}
		}
		// Each call, accepted or not, restarts the 2-frame window, so calls on back-to-back frames
		// keep being ignored.
		if (dontDetectConsecutiveHits)
		{
			hitCountCoolDown = 2;
		}
	}

	bool coolDownDoOnce;

	void Update()
	{

		if (dontDetectConsecutiveHits && hitCountCoolDown > 0)
		{
			hitCountCoolDown--;
		}

		if (hitCoolDownTimer > 0)
		{
			// coolDownDoOnce marks a running cooldown, so the end-of-cooldown restore below runs
			// once.
			if (!coolDownDoOnce)
			{

				coolDownDoOnce = true;
			}
			hitCoolDownTimer -= RootScript.timescale;
		}
		else if (coolDownDoOnce)
		{
			if (disallowHitsWhileCoolingDown)
			{
				allowHit = orgAllowHitValue;
			}

			coolDownDoOnce = false;
		}

		if (hitAfterDelay)
		{
			if (hitDelay > 0)
			{
				hitDelay -= RootScript.timescale;
				if (hitDelay <= 0)
				{
					hit = true;
					hitAfterDelay = false;
				}
			}
		}

		if (!hit && !hitAfterDelay)
		{
			// hitByExplosion lasts only as long as hit stays set or a delayed hit is pending.
			hitByExplosion = false;
		}

		// Counts in timescale units, not real frames.
		framesSinceHit += RootScript.timescale;
	}
	public bool IsHitAllowedFromDirection(Vector3 hitDirection)
    {
		//If no ignore direction is set, every hit is allowed
		if (ignoreHitFromDirection == Vector3.zero)
        {
			return true;
		}
        else
        {
			// Allowed when hitDirection has a non-negative dot product with the ignore direction
			// in world space; e.g. with ignore (0,1,0) on an unrotated object, a downward hit
			// (0,-1,0) gives -1 and is refused.
			if (Vector3.Dot(hitDirection, transform.TransformDirection(ignoreHitFromDirection.normalized)) >= 0)
			{
				return true;
			}
			else
			{
				return false;
			}

		}
    }

	void OnDrawGizmosSelected()
	{
		if (ignoreHitFromDirection != Vector3.zero)
		{
			Gizmos.color = Color.green;
			// Draws the world-space ignore direction as a 4-unit green ray.
			Gizmos.DrawRay(transform.position, transform.TransformDirection(ignoreHitFromDirection.normalized) * 4);


		}

	}
}
