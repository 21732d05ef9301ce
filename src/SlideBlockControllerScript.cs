/*
 * Moves a block made of child tiles one grid tile away from a main bullet that hits it, or eight
 * tiles for bullets marked hardPushSlideBlocks. Start merges the child tiles into as few box
 * colliders as it can and registers the block for checkpoint and edit-mode resets. Each LateUpdate
 * turns a hit into a grid-snapped targetPos, then eases toward it at a capped speed. While nearly
 * stopped, it backs out of terrain it overlaps. While moving, it casts ahead to stop at obstacles
 * and to carry the player.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlideBlockControllerScript : MonoBehaviour
{
	private Rigidbody2D rBody;

	private HitScript hitScript;

	private ContactFilter2D contactFilter;

	private ContactFilter2D terrainContactFilter;

	private Vector2 speed;

	private bool intersecting;

	private bool intersectingDoOnce;

	private RaycastHit2D[] rHits = new RaycastHit2D[16];

	private Vector2 targetPos;

	private Vector3 startPos;

	private AudioSource movementAudio;

	/// <summary>
	/// The hit normal reduced to its dominant axis. The block moves the opposite way and backs out
	/// along it when overlapping terrain.
	/// </summary>
	private Vector2 moveInDirWhenShot;

	private void enterEditMode()
	{
		speed = Vector2.zero;
		base.transform.position = (targetPos = startPos);
	}

	private void Start()
	{
		base.gameObject.layer = 6;
		// The kinematic body lets Cast and OverlapCollider query the block's colliders while its
		// position is set directly.
		rBody = base.gameObject.AddComponent<Rigidbody2D>();
		rBody.isKinematic = true;
		hitScript = base.gameObject.AddComponent<HitScript>();
		hitScript.allowOnlyBulletHits = true;
		hitScript.allowSecondaryBullets = false;
		movementAudio = GetComponentInChildren<AudioSource>();
		movementAudio.volume = 0f;
		if (!LvlEditorScript.editMode)
		{
			movementAudio.Play();
		}
		// contactFilter is the terrain mask plus layer 3 (3912 − 3904 = 8 = 1 << 3), the layer the
		// movement cast checks for the player.
		contactFilter.layerMask = 3912;
		contactFilter.useLayerMask = true;
		terrainContactFilter.layerMask = 3904;
		terrainContactFilter.useLayerMask = true;
		targetPos = base.transform.position;
		startPos = base.transform.position;
		List<Vector2> tilePositions = new List<Vector2>();
		for (int i = 0; i < base.transform.childCount; i++)
		{
			// Halving the child positions turns tiles 2 world units apart into neighbouring grid
			// cells.
			tilePositions.Add(base.transform.GetChild(i).position / 2f);
		}
		Bounds bounds = new Bounds(tilePositions[0], Vector3.zero);
		foreach (Vector2 tilePos in tilePositions)
		{
			bounds.Encapsulate(tilePos);
		}
		// The grid is one cell larger than the bounds on each axis. Tiles spanning x from 3 to 5
		// have size 2 and need 3 columns.
		bool[,] occupied = new bool[(int)bounds.size.x + 1, (int)bounds.size.y + 1];
		foreach (Vector2 tilePos in tilePositions)
		{
			occupied[(int)(tilePos.x - bounds.min.x), (int)(tilePos.y - bounds.min.y)] = true;
		}
		// Greedy merge: from each occupied cell, a rectangle grows right along row k. Each new
		// column can only lower the top to its first gap, and the covered cells are cleared so
		// every tile lands in exactly one rectangle. Example: the L-shape (0,0), (0,1), (1,0)
		// yields (0,0)–(1,0), then (0,1)–(0,1).
		List<Vector4> rects = new List<Vector4>();
		for (int j = 0; j < occupied.GetLength(0); j++)
		{
			for (int k = 0; k < occupied.GetLength(1); k++)
			{
				if (!occupied[j, k])
				{
					continue;
				}
				int rectMinX = j;
				int rectMinY = k;
				int rectMaxX = j;
				int rectMaxY = occupied.GetLength(1) - 1;
				for (int l = j; l < occupied.GetLength(0) && occupied[l, k]; l++)
				{
					rectMaxX = l;
					for (int m = k; m <= rectMaxY; m++)
					{
						if (!occupied[l, m])
						{
							rectMaxY = m - 1;
							break;
						}
					}
				}
				for (int x = rectMinX; x <= rectMaxX; x++)
				{
					for (int y = rectMinY; y <= rectMaxY; y++)
					{
						occupied[x, y] = false;
					}
				}
				rects.Add(new Vector4(rectMinX, rectMinY, rectMaxX, rectMaxY));
			}
		}
		Object.Destroy(GetComponent<Collider2D>());
		float boundsBottomOffset = bounds.min.y * 2f - base.transform.position.y;
		foreach (Vector4 rect in rects)
		{
			BoxCollider2D boxCollider2D = base.gameObject.AddComponent<BoxCollider2D>();
			// Each rectangle spans 2 units per cell minus 0.05. A single tile is 1.95 wide and two
			// tiles are 3.95.
			boxCollider2D.size = new Vector2((rect.z - rect.x) * 2f + 1.95f, (rect.w - rect.y) * 2f + 1.95f);
			// Converts grid cells back to local space. It subtracts 1 because tile positions are
			// centres and adds 0.025 to centre the 0.05 shrink.
			boxCollider2D.offset = new Vector2(bounds.min.x * 2f - base.transform.position.x + rect.x * 2f + boxCollider2D.size.x / 2f - 1f + 0.025f, boundsBottomOffset + rect.y * 2f + boxCollider2D.size.y / 2f - 1f + 0.025f);
			Debug.DrawLine(base.transform.position + new Vector3(rect.x * 2f, rect.y * 2f), base.transform.position + new Vector3(rect.z * 2f, rect.w * 2f), Color.magenta, 4f);
		}
		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
		CheckpointHandlerScript.componentsToHandle.Add(this);
		CheckpointHandlerScript.AddTransformAndChildrenToHandleList(base.transform);
	}

	private void OnDestroy()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
	}

	/// <summary>
	/// Speed is a quarter of the remaining distance, capped at 0.5. From 2 units away it is 0.5,
	/// and from 1 unit away it is 0.25, easing out near the target.
	/// </summary>
	private void CalculateSpeed()
	{
		speed = Vector2.ClampMagnitude((targetPos - (Vector2)base.transform.position) * 0.25f, 0.5f);
	}

	private void LateUpdate()
	{
		if (LvlEditorScript.editMode)
		{
			return;
		}
		if (hitScript.hit)
		{
			// Non-main bullets, and friendly ones while the block already moves faster than 0.4,
			// zero hitCoolDownTimer and set no move.
			if (!hitScript.hitBullet.isMainBullet || (hitScript.hitBullet.hitFriendly && speed.magnitude > 0.4f))
			{
				hitScript.hitCoolDownTimer = 0f;
			}
			else
			{
				moveInDirWhenShot = hitScript.hitNormal;
				// Example: a normal of (0.6, -0.8) becomes (0, -1), so the block moves up.
				if (Mathf.Abs(moveInDirWhenShot.x) > Mathf.Abs(moveInDirWhenShot.y))
				{
					moveInDirWhenShot.y = 0f;
				}
				else
				{
					moveInDirWhenShot.x = 0f;
				}
				moveInDirWhenShot = moveInDirWhenShot.normalized;
				List<RaycastHit2D> terrainHits = new List<RaycastHit2D>();
				// If terrain lies within one tile in the move direction, the push is refused.
				rBody.Cast(-moveInDirWhenShot, terrainContactFilter, terrainHits, LvlBuilderScript.tileSize);
				if (terrainHits.Count > 0)
				{
					hitScript.hitCoolDownTimer = 0f;
				}
				else if (hitScript.hitBullet == null || !hitScript.hitBullet.hardPushSlideBlocks)
				{
					targetPos = LvlBuilderScript.GetGridSnappedPosition((Vector2)base.transform.position - moveInDirWhenShot * LvlBuilderScript.tileSize);
				}
				else
				{
					targetPos = LvlBuilderScript.GetGridSnappedPosition((Vector2)base.transform.position - moveInDirWhenShot * LvlBuilderScript.tileSize * 8f);
				}
			}
			hitScript.hit = false;
		}
		intersecting = false;
		CalculateSpeed();
		float magnitude = speed.magnitude;
		// Only a nearly stopped block checks for overlap. Its own tiles, the player, unparented
		// colliders and non-static moving blocks and doors are ignored. The block is flagged
		// static while resting.
		if (magnitude <= 0.1f)
		{
			Collider2D[] results = new Collider2D[16];
			if (rBody.OverlapCollider(terrainContactFilter, results) > 0)
			{
				foreach (Collider2D collider2D in results)
				{
					if (collider2D && collider2D.transform.parent && collider2D.transform.parent != base.transform && collider2D.transform != PlayerScript.instance.transform && (collider2D.gameObject.isStatic || (!collider2D.gameObject.GetComponent<MovingBlockScript>() && !collider2D.gameObject.GetComponent<DoorScript>())))
					{
						intersecting = true;
						break;
					}
				}
			}
			if (!base.gameObject.isStatic)
			{
				base.gameObject.isStatic = true;
			}
		}
		else if (base.gameObject.isStatic)
		{
			base.gameObject.isStatic = false;
		}
		if (intersecting)
		{
			if (!intersectingDoOnce)
			{
				// Once per overlap, the target steps one tile back along the hit normal and the
				// block jumps halfway there at once.
				targetPos = LvlBuilderScript.GetGridSnappedPosition(base.transform.position + (Vector3)moveInDirWhenShot * LvlBuilderScript.tileSize);
				base.transform.position = Vector3.Lerp(base.transform.position, targetPos, 0.5f);
				intersectingDoOnce = true;
			}
		}
		else
		{
			intersectingDoOnce = false;
		}
		if (!intersecting && magnitude > 0f)
		{
			bool snappedToHit = false;
			bool hitPlayer = false;
			rHits = new RaycastHit2D[16];
			// Casts the full step ahead. Player hits are only noted. The first other hit snaps
			// both position and target to the grid at the hit centroid and recomputes speed.
			if (rBody.Cast(speed, contactFilter, rHits, magnitude) > 0)
			{
				foreach (RaycastHit2D raycastHit2D in rHits)
				{
					if (raycastHit2D)
					{
						if (raycastHit2D.transform.gameObject.layer == 3 && raycastHit2D.transform == PlayerScript.instance.transform)
						{
							if (!hitPlayer)
							{
								hitPlayer = true;
							}
						}
						else if (!snappedToHit && raycastHit2D.transform.parent != base.transform)
						{
							base.transform.position = (targetPos = LvlBuilderScript.GetGridSnappedPosition(raycastHit2D.centroid));
							CalculateSpeed();
							snappedToHit = true;
						}
					}
				}
			}
			base.transform.position += (Vector3)speed * RootScript.timescale;
			// Pushes the player by the same step unless the player stands on this block.
			if (hitPlayer && (!PlayerScript.instance.onGround || PlayerScript.instance.groundTransform != base.transform))
			{
				PlayerScript.instance.transform.position += (Vector3)speed * RootScript.timescale;
			}
		}
		// Volume reaches full at the 0.5 speed cap. Pitch goes from 0.5 at rest to 1.3 at full
		// speed.
		movementAudio.volume = Mathf.Clamp01(magnitude / 0.5f);
		movementAudio.pitch = Mathf.Clamp(0.5f + magnitude / 0.5f * 0.8f, 0f, 2f);
	}
}
