/*
 * Moves a 2D object by hand instead of through Unity's physics engine. Update adds gravity and
 * drag to speed, moves the transform, pushes nearby bodies and spins the object. LateUpdate then
 * sweeps a circle from last pass's position to the new one and pushes the object back out of what
 * it hit. All enabled instances sit in the static allFakePhysics list, which the push loop and
 * fans read. Every rate is scaled by RootScript.timescale, and per-frame factors are raised to
 * that power.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
 
/// <summary>
/// Order 1 makes this script's Update and LateUpdate run after those of scripts at the default
/// order 0.
/// </summary>
[DefaultExecutionOrder(1)]
public class FakePhysics : MonoBehaviour
{
	/// <summary>
	/// Counts down in timescaled frames while the object is nearly still on static ground or no
	/// ground; reaching 0 sets hasSettled.
	/// </summary>
	float settleTimer = 20;
	/// <summary>
	/// When set, gravity, drag, moving and the collision pass are skipped, but pushing, rotation
	/// and settling still run.
	/// </summary>
	public bool handleLogicExternally;

	public bool allowOptimizationMode;
	/// <summary>
	/// While true, Update and LateUpdate do nothing, and other bodies skip this one when pushing.
	/// </summary>
	internal bool enableOptimizationMode;
	public bool settleWhenStill;
	/// <summary>
	/// Stops all updating like optimization mode; in this class only a push from another body
	/// clears it.
	/// </summary>
	internal bool hasSettled;
	public bool doRaycastTerrainChecks;
	/// <summary>
	/// Recomputed only while doRaycastTerrainChecks is on.
	/// </summary>
	internal bool isSquished;

	//------Platform Settings------\\
	//Used to make sure the fake physics object stays connected to a platform it might be located on
	public bool followPlatforms;
	/// <summary>
	/// Helper object created on first need and parented to the ground, so a moving platform carries
	/// it along.
	/// </summary>
	Transform followTransform;
	/// <summary>
	/// Helper position at the end of the last pass; the helper's offset from it is the platform's
	/// movement.
	/// </summary>
	Vector3 prevFollowTransformPos;

	//------Movement Settings------\\
	public float sizeRadius = 1;
	/// <summary>
	/// Subtracted once per timescaled frame, so speed is measured in units per frame, not per
	/// second.
	/// </summary>
	public float gravity = 0.02f;
	public bool enableAirResistance;
	/// <summary>
	/// Per-axis speed factors applied each frame. A component of exactly 1 is skipped; 0.99 at
	/// timescale 2 becomes 0.99^2 = 0.9801.
	/// </summary>
	public Vector2 airResistanceValueInAir = new Vector2(0.99f, 1);
	public Vector2 airResistanceValueOnGround = new Vector2(0.95f, 1);
	/// <summary>
	/// Multiplied per axis with the pusher's deliverPushMultiplier; a push is only tried when both
	/// have an axis above 0.
	/// </summary>
	public Vector2 recievePushMultiplier = new Vector2(0.5f, 0.25f);
	public Vector2 deliverPushMultiplier = new Vector2(0.5f, 0.25f);
	/// <summary>
	/// Damage sent to a pushed body's HitScript on every frame the two overlap.
	/// </summary>
	public float deliverDamage;
	public HitScript associatedHitScript;
	public static List<FakePhysics> allFakePhysics = new List<FakePhysics>();
	internal Vector3 speed;
	internal Vector3 prevSpeedThatWasntZero;
	internal RaycastHit2D[] cCast;
	/// <summary>
	/// The collision sweep starts here, so anything that moves the object directly must also set
	/// this, or the sweep spans the whole jump.
	/// </summary>
	Vector2 prevPos;
	public LayerMask layerMask;

	internal bool onGround;
	Transform groundTransform;
	/// <summary>
	/// Timescaled frames since the last hit whose normal y was above 0.5.
	/// </summary>
	internal float timeSinceOnGround;
	internal Vector2 groundNormal;
	internal bool isTouchingAnything;

	public float bounciness;
	public bool handleRotation;
	/// <summary>
	/// Weights on speed.x and speed.y added to rotationSpeed; (-2, 0) at speed.x 0.1 adds -0.2
	/// degrees per frame.
	/// </summary>
	public Vector2 movementSpeedInfluencesRotation;
	internal float rotationSpeed;
	public float rotationResistanceValueOnGround = 0.5f;
	public float rotationResistanceValueInAir = 0.95f;
	public bool ignoreFans;

	public bool invokeEventOnCollision;
	/// <summary>
	/// Created only when invokeEventOnCollision is set in Awake, and null otherwise.
	/// </summary>
	internal FakeCollisionEvent OnFakeCollision;
	public bool enableFakeCollisionDetection;

	//------Audio Settings------\\
	public AudioClip[] impactSound;
	/// <summary>
	/// Timescaled frames until an impact can set loudness again; set to 20 after each sound.
	/// </summary>
	float impactSoundCooldown;

	//------Resetting Settings------\\
	public bool allowRecieveDamage = true;
	/// <summary>
	/// Captured in Start; as a Vector2 it drops z on reset.
	/// </summary>
	Vector2 startPos;
	Quaternion startRot;



	void Awake()
	{
		if (invokeEventOnCollision)
		{
			OnFakeCollision = new FakeCollisionEvent();
		}
	}

	void OnEnable()
	{
		// Without this, the first sweep after re-enabling would start at a stale position.
		prevPos = this.transform.position;
		allFakePhysics.Add(this);
	}
	void OnDisable()
	{
		allFakePhysics.Remove(this);
	}

	/// <summary>
	/// Subscribed in Start; restores the start pose and clears all motion.
	/// </summary>
	void onEnterEditMode()
	{
		this.transform.position = prevPos = startPos;
		this.transform.rotation = startRot;
		speed = Vector3.zero;
		rotationSpeed = 0;
	}
	/// <summary>
	/// Sets prevPos along with the position, so the next sweep starts at the target. Rotation
	/// always resets to the start rotation, but speed only does when resetSpeed is set.
	/// </summary>
	public void TeleportToPos(Vector3 pos, bool resetSpeed = true)
	{
		this.transform.position = prevPos = new Vector2(pos.x, pos.y);
		this.transform.rotation = startRot;
		if (resetSpeed)
		{
			speed = Vector3.zero;
			rotationSpeed = 0;
		}
	}

	// Start is called before the first frame update
	void Start()
	{
		startPos = prevPos = this.transform.position;
		startRot = this.transform.rotation;
		if (allowRecieveDamage && associatedHitScript == null)
		{
			associatedHitScript = GetComponent<HitScript>();
		}
		LvlBuilderScript.enterEditMode.AddListener(onEnterEditMode);

		CheckpointHandlerScript.componentsToHandle.Add(this);
		CheckpointHandlerScript.tranformsToHandle.Add(this.transform);
	}

	void OnDestroy()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(onEnterEditMode);
	}

	/// <summary>
	/// Turns optimization mode off once any non-static collider on layerMask lies within twice
	/// sizeRadius.
	/// </summary>
	void DisableOptimizationCheck()
	{
		foreach (Collider2D c in Physics2D.OverlapCircleAll(transform.position, sizeRadius * 2, layerMask))
		{
			if (!c.gameObject.isStatic)
			{
				print(c.gameObject.name);
				enableOptimizationMode = false;
				return;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!LvlEditorScript.editMode)
		{
			if (!enableOptimizationMode && !hasSettled)
			{
				if (!handleLogicExternally)
				{
					//Gravity
					speed.y -= gravity * RootScript.timescale;
					//air-resistance
					if (!enableAirResistance)
					{ }
					else if (onGround)
					{
						// Pow keeps drag consistent across timescales: two frames at 1 equal one
						// frame at 2.
						if (airResistanceValueOnGround.x != 1)
						{
							speed.x *= Mathf.Pow(airResistanceValueOnGround.x, RootScript.timescale);
						}
						if (airResistanceValueOnGround.y != 1)
						{
							speed.y *= Mathf.Pow(airResistanceValueOnGround.y, RootScript.timescale);
						}
					}
					else
					{
						if (airResistanceValueInAir.x != 1)
						{
							speed.x *= Mathf.Pow(airResistanceValueInAir.x, RootScript.timescale);
						}
						if (airResistanceValueInAir.y != 1)
						{
							speed.y *= Mathf.Pow(airResistanceValueInAir.y, RootScript.timescale);
						}
					}

					//Apply speed
					this.transform.position += speed * RootScript.timescale;
				}


				//Object to object pushing
				if (deliverPushMultiplier.x > 0 || deliverPushMultiplier.y > 0)
				{
					// Every body pushes the others in its own Update, so a pair pushes each other
					// twice per frame.
					foreach (FakePhysics f in allFakePhysics)
					{
						if (f && f != this && !f.enableOptimizationMode && f.enabled && f.gameObject.activeSelf)
						{
							if (f.recievePushMultiplier.x > 0 || f.recievePushMultiplier.y > 0)
							{
								Vector2 dif = this.transform.position - f.transform.position;
								// Distance as a fraction of the summed radii, clamped to 0..1.
								// Radii 1 and 1 at 1.5 apart give 0.75, so the strength factor (1
								// - dist) is 0.25.
								float dist = Mathf.Clamp01(dif.magnitude / (sizeRadius + f.sizeRadius));

								if (dist < 1)
								{
									f.hasSettled = false;

									Vector2 dirNorm = dif.normalized;

									// dif points from f toward this, so subtracting it pushes f
									// away. With both x multipliers at 0.5, dirNorm.x 1 and dist
									// 0.75, f.speed.x drops by 0.25 * 0.5 * 0.5 = 0.0625.
									f.speed.x -= dirNorm.x * (1 - dist) * f.recievePushMultiplier.x * deliverPushMultiplier.x * RootScript.timescale;
									f.speed.y -= dirNorm.y * (1 - dist) * f.recievePushMultiplier.y * deliverPushMultiplier.y * RootScript.timescale;

									if (deliverDamage > 0 && f.allowRecieveDamage)
									{
										if (f.associatedHitScript)
										{
											f.associatedHitScript.DoHit(true, true, deliverDamage, dirNorm, -dirNorm, this.transform.position + (Vector3)dif, false);
										}
									}
								}
							}
						}
					}
				}

				//Rotation
				if (handleRotation)
				{
					// Damping is applied before adding the speed influence, so the new spin is not
					// damped until the next frame.
					rotationSpeed *= Mathf.Pow(onGround ? rotationResistanceValueOnGround : rotationResistanceValueInAir, RootScript.timescale);

					if (movementSpeedInfluencesRotation.x != 0 || movementSpeedInfluencesRotation.y != 0)
					{
						rotationSpeed += (movementSpeedInfluencesRotation.x * speed.x + movementSpeedInfluencesRotation.y * speed.y) * RootScript.timescale;
					}

					this.transform.rotation *= Quaternion.Euler(0, 0, rotationSpeed * RootScript.timescale);
				}
			}
		}
	}


	private void LateUpdate()
	{
		if (!LvlEditorScript.editMode && !enableOptimizationMode && !hasSettled)
		{
			if (!handleLogicExternally)
			{
				// Contact state is rebuilt from scratch on each pass.
				onGround = false;
				groundTransform = null;
				isTouchingAnything = false;

				timeSinceOnGround += RootScript.timescale;

				float loudness = 0;
				if (impactSoundCooldown > 0f)
				{
					impactSoundCooldown -= RootScript.timescale;
				}

				bool bounceCaught = false;
				Vector2 dif = (Vector2)transform.position - prevPos;

				// The sweep covers the whole path since the last pass, so a fast object still
				// meets walls it moved through.
				cCast = Physics2D.CircleCastAll(prevPos, sizeRadius, dif, dif.magnitude, layerMask);

				foreach (RaycastHit2D rHit in cCast)
				{
					if (rHit.transform != this.transform)
					{
						Vector2 DirToCollision = rHit.centroid - (Vector2)this.transform.position;
						Vector3 collDownwardsSpeed = Vector3.Project(DirToCollision, rHit.normal);

						// Projects the vector to the contact onto the normal; a positive dot means
						// the object has moved past the contact point into the surface.
						if (Vector3.Dot(rHit.normal, collDownwardsSpeed) > 0)
						{
							// Objects on layer 10 only count when the contact lies on the side
							// their right vector points to.
							if (rHit.transform.gameObject.layer != 10 || Vector2.Dot(DirToCollision, rHit.transform.right) > 0)
							{
								isTouchingAnything = true;

								Vector3 collDiff = rHit.normal * collDownwardsSpeed.magnitude;
								// On floor-like normals the sideways part of the correction is
								// moved into y, so the object is not nudged along gentle slopes.
								if (rHit.normal.y > 0.85f)
								{
									collDiff.y += Mathf.Abs(collDiff.x);
									collDiff.x = 0;
								}
								this.transform.position += collDiff;

								// Loudness comes from the first qualifying hit only.
								if (loudness == 0 && impactSoundCooldown <= 0f)
								{
									loudness = speed.magnitude / 1.2f;
								}

								//Bounce
								if (bounciness > 0)
								{
									if (!bounceCaught)
									{
										// Only one reflection per frame, so touching two surfaces
										// does not reflect the speed twice.
										speed = Vector2.Reflect(speed, rHit.normal) * bounciness;
										bounceCaught = true;
									}
								}
								else
								{
									// Without bounce, a flat floor (0,1) keeps x speed and zeroes
									// y; a wall (1,0) does the reverse.
									speed.x *= Mathf.Pow(Mathf.Abs(rHit.normal.y), RootScript.timescale);
									speed.y *= Mathf.Pow(Mathf.Abs(rHit.normal.x), RootScript.timescale);
								}

								//Check if on ground
								if (rHit.normal.y > 0.5f)
								{
									onGround = true;
									groundNormal = rHit.normal;
									timeSinceOnGround = 0;
									groundTransform = rHit.transform;
									if (bounciness <= 0)
									{
										speed.y = 0;
									}
								}

								//FakePhysicsCollisionDetection
								if (enableFakeCollisionDetection)
								{
									FakePhysicsCollisionDetectionScript fpCollDetection = rHit.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
									if (fpCollDetection)
									{
										fpCollDetection.RegisterCollision(this, rHit);
									}
								}

								if (invokeEventOnCollision)
								{
									OnFakeCollision.Invoke(rHit);
								}
							}
						}
					}
				}

				//Play impact sound
				if (loudness > 0.3f)
				{
					if (impactSound != null)
					{
						if (impactSound.Length > 0)
						{
							impactSoundCooldown = 20f;
							SFX.Play(impactSound, this.transform.position, loudness - 0.1f, loudness + 0.1f, loudness - 0.05f, loudness, false, 128);
						}
					}
				}


				//Check if a platform's moved and updated the player's position accordingly
				if (followPlatforms)
				{
					if (followTransform == null)
					{
						followTransform = new GameObject(this.transform.name + "FollowTransform").transform;
						followTransform.position = prevFollowTransformPos;
						CheckpointHandlerScript.tranformsToHandle.Add(followTransform);
					}
					if (onGround)
					{
						if (groundTransform != null)
						{
							// Once parented, platform motion moves the helper, and its offset is
							// added to this object below.
							followTransform.parent = groundTransform;
						}

						Vector3 followTransformDif = new Vector3(followTransform.position.x - prevFollowTransformPos.x, followTransform.position.y - prevFollowTransformPos.y, 0);
						this.transform.position += followTransformDif;
					}
					else
					{
						// In the air the helper is parented to the level holder, so platforms stop
						// carrying it.
						followTransform.parent = LvlBuilderScript.instance.lvlHolder.transform;
					}
				}



				if (doRaycastTerrainChecks)
				{
					float rayLength = sizeRadius * 0.99f;

					// Each ray starts from the position the previous ray corrected, so the order
					// right, left, up, down matters. A hit snaps the centre to 0.99 * sizeRadius
					// from the hit point.
					RaycastHit2D hitCRight = Physics2D.Raycast(transform.position, Vector2.right, rayLength, layerMask);
					if (hitCRight && hitCRight.transform != this.transform)
					{
						transform.position = hitCRight.point + Vector2.left * rayLength;
					}
					RaycastHit2D hitCLeft = Physics2D.Raycast(transform.position, Vector2.left, rayLength, layerMask);
					if (hitCLeft && hitCLeft.transform != this.transform)
					{
						transform.position = hitCLeft.point + Vector2.right * rayLength;
					}
					RaycastHit2D hitCUp = Physics2D.Raycast(transform.position, Vector2.up, rayLength, layerMask);
					if (hitCUp && hitCUp.transform != this.transform)
					{
						transform.position = hitCUp.point + Vector2.down * rayLength;
					}
					RaycastHit2D hitCDown = Physics2D.Raycast(transform.position, Vector2.down, rayLength, layerMask);
					if (hitCDown && hitCDown.transform != this.transform)
					{
						transform.position = hitCDown.point + Vector2.up * rayLength;
					}

					

					if (enableFakeCollisionDetection)
					{
						if (hitCLeft.transform != null)
						{
							FakePhysicsCollisionDetectionScript fpCollDetection = hitCLeft.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
							if (fpCollDetection)
							{
								fpCollDetection.RegisterCollision(this, hitCLeft);
							}
						}
						if (hitCRight.transform != null)
						{
							FakePhysicsCollisionDetectionScript fpCollDetection = hitCRight.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
							if (fpCollDetection)
							{
								fpCollDetection.RegisterCollision(this, hitCRight);
							}
						}
						if (hitCUp.transform != null)
						{
							FakePhysicsCollisionDetectionScript fpCollDetection = hitCUp.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
							if (fpCollDetection)
							{
								fpCollDetection.RegisterCollision(this, hitCUp);
							}
						}
						if (hitCDown.transform != null)
						{
							FakePhysicsCollisionDetectionScript fpCollDetection = hitCDown.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
							if (fpCollDetection)
							{
								fpCollDetection.RegisterCollision(this, hitCDown);
							}
						}
					}


					isSquished = false;
					
					// Hits on opposite sides within sizeRadius count as squished only if at least
					// one of the two is not static.
					if (hitCLeft && hitCLeft.transform != transform && hitCRight && hitCRight.transform != transform)
					{
						if (hitCLeft.distance < sizeRadius && hitCRight.distance < sizeRadius)
						{
							if (!hitCLeft.transform.gameObject.isStatic || !hitCRight.transform.gameObject.isStatic)
							{
								isSquished = true;
							}
						}
					}
					if (hitCUp && hitCUp.transform != transform && hitCDown && hitCDown.transform != transform)
					{
						if (hitCUp.distance < sizeRadius && hitCDown.distance < sizeRadius)
						{
							if (!hitCUp.transform.gameObject.isStatic || !hitCDown.transform.gameObject.isStatic)
							{
								isSquished = true;
							}
						}
					}
				}

				//Remember where the follow transform is for the next platform check
				if (followPlatforms)
				{
					// Resetting the helper to the object's position means next frame's offset
					// holds only platform movement.
					followTransform.position = this.transform.position;
					prevFollowTransformPos = followTransform.position;
				}

				prevPos = this.transform.position;
			}


			if (speed != Vector3.zero)
			{
				prevSpeedThatWasntZero = speed;
			}

			//Settling
			if (settleWhenStill)
			{
				if (groundTransform == null || groundTransform.gameObject.isStatic)
				{
					// Below 0.002 squared, which is about 0.045 units per frame.
					if (speed.sqrMagnitude < 0.002f)
					{
						settleTimer -= RootScript.timescale;
						if (settleTimer <= 0)
						{
							hasSettled = true;
							return;
						}
					}
					else
					{
						settleTimer = 20;
					}
				}
				else
				{
					settleTimer = 20;
				}
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, sizeRadius);
	}
}
