/*
 * Adds spring-like secondary motion. A lagging point p chases relativeTo's position with velocity
 * pSpeed. The lag, measured in relativeTo's local space, becomes a clamped tilt and offset of this
 * transform. Start picks relativeTo, falling back to the parent and then to self, and records the
 * start pose. LateUpdate integrates the spring, limits p's distance, and applies the result either
 * on top of the current pose or relative to the start pose.
 */
using UnityEngine;

public class WobbleScript : MonoBehaviour {

	public Transform relativeTo;
	public bool additiveAnim;
	public bool useUnscaledTimescale;

	[Header("Wobble")]
	public float wobblerMaxDist = 0.8f;
	public float wobbleSpeed = 0.065f;
	public float wobbleDampen = 0.943f;

	[Header("Rotation")]
	public Vector3 rotationAmount = new Vector3(20f, 0f, -25f);
	public Vector3 rotationMaxClamp = new Vector3(10f, 0f, 15f);
	public Vector3 rotationMinClamp = new Vector3(-7f, 0f, -15f);

	[Header("Movement")]
	public Vector3 moveAmount = new Vector3(0.2f, 0.1f, 0.2f);
	public Vector3 moveMaxClamp = new Vector3(0.2f, 0.2f, 0.2f);
	public Vector3 moveMinClamp = new Vector3(-0.2f, -0.05f, -0.2f);
	Vector3 p;
	internal Vector3 pSpeed;
	Vector3 startPos;
	Quaternion startRot;

	// Use this for initialization
	void Start () {
		// With neither a parent nor an assigned target, the lag is measured against this same
		// moving transform.
		if (relativeTo == null) {
			if (transform.parent != null) { relativeTo = transform.parent; }
			else relativeTo = this.transform;
		}
		p = this.transform.position;
		startPos = this.transform.localPosition;
		startRot = this.transform.localRotation;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		float ts = RootScript.timescale;
		if (useUnscaledTimescale) {
			ts = RootScript.unscaledTimescale;
			pSpeed += Dampen.DampAddUnscaled(relativeTo.position, p, wobbleSpeed);
		} else {
			pSpeed += Dampen.DampAdd(relativeTo.position, p, wobbleSpeed);
		}
		// Raising the damping to the power ts keeps decay consistent across timescales. For
		// example, ts = 2 gives 0.943² ≈ 0.889, the same as two steps at ts = 1.
		pSpeed *= Mathf.Pow(wobbleDampen, ts);
		p += pSpeed * ts;
		
		if (Vector3.Distance(relativeTo.position, p) > wobblerMaxDist) {
			// Pulls p back onto a sphere of radius wobblerMaxDist around the target and damps
			// velocity further by 0.9^ts.
			p = relativeTo.position + (p - relativeTo.position).normalized * wobblerMaxDist;
			pSpeed *= Mathf.Pow(0.9f, ts);
		}
		
		// Local lag, so it follows relativeTo's rotation and scale.
		Vector3 relP = relativeTo.InverseTransformPoint(p);
		

		// Axes cross over: x rotation comes from z lag and z rotation comes from x lag. In
		// additive mode, increments build up from frame to frame unless something such as an
		// animator resets the pose.
		if (additiveAnim) {

			this.transform.localRotation *= Quaternion.Euler(
				Mathf.Clamp(relP.z * rotationAmount.x, rotationMinClamp.x, rotationMaxClamp.x),
				Mathf.Clamp(relP.y * rotationAmount.y, rotationMinClamp.y, rotationMaxClamp.y),
				Mathf.Clamp(relP.x * rotationAmount.z, rotationMinClamp.z, rotationMaxClamp.z)
			);
			this.transform.localPosition += new Vector3(
				Mathf.Clamp(relP.x * moveAmount.x, moveMinClamp.x, moveMaxClamp.x),
				Mathf.Clamp(relP.y * moveAmount.y, moveMinClamp.y, moveMaxClamp.y),
				Mathf.Clamp(relP.z * moveAmount.z, moveMinClamp.z, moveMaxClamp.z)
			);

		} else {

			// For example, relP.x = 0.5 gives a z rotation of 0.5 × -25 = -12.5, inside ±15, and
			// an x offset of 0.1, inside ±0.2.
			this.transform.localRotation = startRot * Quaternion.Euler(
				Mathf.Clamp(relP.z * rotationAmount.x, rotationMinClamp.x, rotationMaxClamp.x),
				Mathf.Clamp(relP.y * rotationAmount.y, rotationMinClamp.y, rotationMaxClamp.y),
				Mathf.Clamp(relP.x * rotationAmount.z, rotationMinClamp.z, rotationMaxClamp.z)
			);
			this.transform.localPosition = startPos + new Vector3(
				Mathf.Clamp(relP.x * moveAmount.x, moveMinClamp.x, moveMaxClamp.x),
				Mathf.Clamp(relP.y * moveAmount.y, moveMinClamp.y, moveMaxClamp.y),
				Mathf.Clamp(relP.z * moveAmount.z, moveMinClamp.z, moveMaxClamp.z)
			);
		}
	}
}
