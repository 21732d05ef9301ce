/*
 * A dropped weapon flies up with a random sideways push and spin, slows horizontally, falls under
 * gravity in scaled game time and is destroyed once it is 50 units below its start.
 */
using UnityEngine;

public class DroppedWeaponScript : MonoBehaviour {
	Vector3 startPos;
	Vector3 speed;
	float rotSpeed;

	void Start () {
		speed = new Vector3 (Random.Range(-0.2f, 0.2f), Random.Range(0.4f, 0.45f), 0);
		rotSpeed = Random.Range (15f, 25f);
		rotSpeed *= Random.value > 0.5f ? 1 : -1;
		startPos = transform.position;
	}

	void Update () {
		transform.position += speed * RootScript.timescale;
		transform.rotation *= Quaternion.Euler(new Vector3 (0f, 0f, rotSpeed * RootScript.timescale));
		speed.y -= 0.01f * RootScript.timescale;
		speed.x *= Mathf.Pow (0.99f, RootScript.timescale);
		if(transform.position.y < startPos.y - 50){
			Destroy (gameObject);
		}
	}
}
