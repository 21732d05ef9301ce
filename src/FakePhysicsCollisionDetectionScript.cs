using UnityEngine;

//This file has scripts that FakePhysics may or may not use to detect collisions and such
public class FakePhysicsCollisionDetectionScript : MonoBehaviour
{
	internal bool collided;
	internal FakePhysics collidedFakePhysics;
	internal RaycastHit2D collidedRayHit;

	/// <summary>
	/// Only the latest collision is kept; the flag stays set until some other code clears it.
	/// </summary>
	public void RegisterCollision(FakePhysics fp, RaycastHit2D rHit)
	{
		collidedRayHit = rHit;
		collidedFakePhysics = fp;
		collided = true;
	}
}
