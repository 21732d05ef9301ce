/*
 * Each frame, hits the player with damage 1 while the player's position, in this object's local
 * space, lies strictly inside a box centred on boxOffset with half-extents boxScale.
 */
using UnityEngine;

public class FinalBossHurtPlayerZoneScript : MonoBehaviour
{
	//Settings
	public Vector3 boxScale = new Vector3(0.5f, 1, 0.5f);
	public Vector3 boxOffset = new Vector3(0, 0.5f, 0);

	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		Vector3 pos = transform.InverseTransformPoint(PlayerScript.instance.transform.position);
		if (pos.x < boxOffset.x + boxScale.x && pos.x > boxOffset.x - boxScale.x
			&& pos.y < boxOffset.y + boxScale.y && pos.y > boxOffset.y - boxScale.y
			&& pos.z < boxOffset.z + boxScale.z && pos.z > boxOffset.z - boxScale.z)
		{
			Vector3 dir = PlayerScript.instance.transform.position - transform.position;
			dir.z = 0;
			dir = dir.normalized;
			PlayerScript.instance.hitScript.DoHit(true, true, 1, dir, Vector3.up, transform.position);
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.matrix = transform.localToWorldMatrix;
		// DrawWireCube takes a full size, so boxScale is doubled to match the half-extents the hit
		// test uses.
		Gizmos.DrawWireCube (boxOffset, boxScale * 2);
		Gizmos.matrix = Matrix4x4.identity;
	}
}
