using UnityEngine;
using System.Collections.Generic;
public class SlideBlockScript : MonoBehaviour
{
	private bool expandedHorizontal;

	private bool expandedVertical;

	public bool isAlt;

	public BoxCollider2D boxColliderHorizontal;

	public BoxCollider2D boxColliderVertical;

	private void Start()
	{
		Object.Destroy(boxColliderHorizontal);
		Object.Destroy(boxColliderVertical);
		// Only a block still parented directly to the level holder founds a new group, so one
		// block per group takes this branch; blocks the flood fill has already moved into a group
		// go to the else branch and lose their AudioSource.
		if (base.transform.parent == LvlBuilderScript.instance.lvlHolder.transform)
		{
			Transform transform = new GameObject("SlideBlockGroup").transform;
			transform.parent = LvlBuilderScript.instance.lvlHolder.transform;
			transform.position = base.transform.position;
			transform.gameObject.AddComponent<SlideBlockControllerScript>();
			// Starts a depth-first flood fill that moves every connected matching block under this
			// new group object.
			AddToGroupAndCheckForMoreBlocks(transform);
		}
		else
		{
			Object.Destroy(GetComponent<AudioSource>());
		}
	}

	/// <summary>
	/// Neighbours are probed right, left, up, then down, and empty probes are skipped, so the list
	/// holds zero to four blocks.
	/// </summary>
	private List<SlideBlockScript> GetSurroundingBlocks()
	{
		List<SlideBlockScript> blocks = new List<SlideBlockScript>();
		SlideBlockScript blockInDir = GetBlockInDir(Vector3.right);
		if (blockInDir)
		{
			blocks.Add(blockInDir);
		}
		blockInDir = GetBlockInDir(-Vector3.right);
		if (blockInDir)
		{
			blocks.Add(blockInDir);
		}
		blockInDir = GetBlockInDir(Vector3.up);
		if (blockInDir)
		{
			blocks.Add(blockInDir);
		}
		blockInDir = GetBlockInDir(-Vector3.up);
		if (blockInDir)
		{
			blocks.Add(blockInDir);
		}
		if (expandedHorizontal)
		{
			boxColliderHorizontal.enabled = true;
		}
		else if (expandedVertical)
		{
			boxColliderHorizontal.enabled = false;
		}
		if (expandedVertical)
		{
			boxColliderVertical.enabled = true;
		}
		return blocks;
	}

	private SlideBlockScript GetBlockInDir(Vector3 dir)
	{
		// Probes the centre of the tile one tileSize away in the given direction, on the solid
		// layer.
		Collider2D collider2D = Physics2D.OverlapPoint(base.transform.position + dir * LvlBuilderScript.tileSize, (int)LayerMasks.solid);
		if (collider2D != null)
		{
			SlideBlockScript block = collider2D.GetComponent<SlideBlockScript>();
			// Neighbours must share isAlt, so touching blocks of the two kinds end up in separate
			// groups.
			if (block != null && block.isAlt == isAlt)
			{
				return block;
			}
		}
		return null;
	}

	private void ExpandColliderInDirection(Vector2 dir)
	{
		if (dir == Vector2.right || dir == -Vector2.right)
		{
			expandedHorizontal = true;
			// For dir (-1, 0) the size grows by (0.025, 0) and the offset moves by (-0.0125, 0),
			// so the box extends 0.025 on the left side only.
			boxColliderHorizontal.size += new Vector2(Mathf.Abs(dir.x), Mathf.Abs(dir.y)) * 0.025f;
			boxColliderHorizontal.offset += dir * 0.0125f;
		}
		else
		{
			expandedVertical = true;
			boxColliderVertical.size += new Vector2(Mathf.Abs(dir.x), Mathf.Abs(dir.y)) * 0.025f;
			boxColliderVertical.offset += dir * 0.0125f;
		}
	}

	private void AddToGroupAndCheckForMoreBlocks(Transform groupParent)
	{
		base.transform.parent = groupParent;
		foreach (SlideBlockScript surroundingBlock in GetSurroundingBlocks())
		{
			// The parent check stops the recursion from revisiting blocks already in this group
			// and from taking blocks out of another group.
			if (surroundingBlock.transform.parent == LvlBuilderScript.instance.lvlHolder.transform)
			{
				surroundingBlock.AddToGroupAndCheckForMoreBlocks(groupParent);
			}
		}
	}
}
