/*
 * Drops a spinning boulder, hits the player while it is within 3 units, then shatters it into its
 * child pieces below floorYPos before deactivating and resetting it for reuse. Start caches the
 * children and their start positions before the first reset, and floorYPos is set from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoulderScript : MonoBehaviour
{
	internal void ResetBoulder()
	{
		this.ySpeed = -0.4f;
		this.rotSpeed = UnityEngine.Random.Range(-3f, 3f);
		for (int i = 0; i < this.pieces.Count; i++)
		{
			this.pieces[i].localScale = Vector3.one;
			this.pieces[i].localPosition = this.pStartPos[i];
			this.pieces[i].rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f);
			this.pVel[i] = new Vector3(UnityEngine.Random.Range(-0.55f, 0.55f), UnityEngine.Random.Range(0.4f, 1f), 0f);
		}
	}

	private void Start()
	{
		foreach (object obj in base.transform)
		{
			Transform item = (Transform)obj;
			this.pieces.Add(item);
		}
		// Sized once from the children found here.
		this.pVel = new Vector3[this.pieces.Count];
		this.pStartPos = new Vector3[this.pieces.Count];
		for (int i = 0; i < this.pieces.Count; i++)
		{
			this.pStartPos[i] = this.pieces[i].localPosition;
		}
		this.ResetBoulder();
	}

	private void Update()
	{
		if (base.transform.position.y > this.floorYPos)
		{
			if (Vector2.Distance(PlayerScript.instance.transform.position, base.transform.position) < 3f)
			{
				HitScript hitScript = PlayerScript.instance.hitScript;
				bool stunHit = true;
				bool directHit = true;
				float damage = 1f;
				Vector3 normalized = (PlayerScript.instance.transform.position - base.transform.position).normalized;
				Vector3 hitNormal = Vector3.up;
				Vector3 hitPoint = base.transform.position;
				hitScript.DoHit(stunHit, directHit, damage, normalized, hitNormal, hitPoint, false, false, null, 0f);
			}
			base.transform.position += Vector3.up * this.ySpeed * RootScript.timescale;
			base.transform.rotation *= Quaternion.Euler(0f, 0f, this.rotSpeed * RootScript.timescale);
			// Falling speed grows from -0.4 by 0.005 per step and is clamped at -1.5, which takes
			// 220 steps at timescale 1.
			this.ySpeed = Mathf.Clamp(this.ySpeed - 0.005f * RootScript.timescale, -1.5f, 0f);
			return;
		}
		bool allPiecesFallen = true;
		for (int i = 0; i < this.pieces.Count; i++)
		{
			this.pieces[i].position += this.pVel[i] * RootScript.timescale;
			// Later pieces fall faster: piece 0 gains 0.03 per step and piece 5 gains 0.04.
			this.pVel[i].y -= (0.03f + (float)i * 0.002f) * RootScript.timescale;
			// Pow scales the drag by timescale, so a timescale of 2 gives 0.9604.
			this.pVel[i].x *= Mathf.Pow(0.98f, RootScript.timescale);
			this.pieces[i].rotation *= Quaternion.Euler(0f, 0f, this.pVel[i].x * 10f);
			this.pieces[i].localScale = Dampen.Damp(new Vector3(0.25f, 0.25f, 1f), this.pieces[i].localScale, 0.05f);
			// A piece counts as fallen only once it is 5 units below the floor.
			if (this.pieces[i].position.y > this.floorYPos - 5f)
			{
				allPiecesFallen = false;
			}
		}
		if (allPiecesFallen)
		{
			base.gameObject.SetActive(false);
			// Resetting restores the pieces so the boulder is ready if it is reactivated.
			this.ResetBoulder();
		}
	}

	private List<Transform> pieces = new List<Transform>();

	internal float floorYPos;

	private Vector3[] pVel;

	private Vector3[] pStartPos;

	private float ySpeed;

	private float rotSpeed;
}
