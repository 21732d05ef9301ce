/*
 * Turns this object into a bounce pad. Each frame it reads collision flags from
 * FakePhysicsCollisionDetectionScript and hit flags from HitScript on the same object, then clears
 * both flags. Contacts on the top face launch objects or the player along the pad's up direction,
 * and bullets that strike the top are reflected. Bounce strength comes from option 1 of
 * ObjSettingsScript, and the Top child springs up after each bounce. DefaultExecutionOrder(-1)
 * runs this Update before scripts at the default order.
 */
using UnityEngine;

[DefaultExecutionOrder(-1)]
public class BouncePadScript : MonoBehaviour {

	ObjSettingsScript objSettings;
	HitScript hitScript;
	FakePhysicsCollisionDetectionScript colDetection;
	Transform top;
	float animValue = 0f;

	float strength;

	public AudioClip[] bounceSounds;

	void Start () {
		top=transform.Find("Top");
		objSettings=GetComponent<ObjSettingsScript>();
		hitScript=GetComponent<HitScript>();
		colDetection=GetComponent<FakePhysicsCollisionDetectionScript>();
	}	

	void Update () {

		if(objSettings.optionsHaveBeenUpdated){
			// Strength is recomputed only when the options flag is set, so it keeps its last value
			// (0 before the first update); option 0 gives 0.2 and option 99 gives 1.2.
			strength=0.2f+(objSettings.GetOptionValue(1)/99f)*1;
		}
		if(colDetection.collided){
			// Only contacts whose normal is nearly parallel to the pad's up (dot above 0.9)
			// bounce; side contacts are skipped, but the flag is still cleared below.
			if(Vector2.Dot(colDetection.collidedRayHit.normal,transform.up)>0.9f){
				if(colDetection.collidedFakePhysics.transform!=PlayerScript.instance.transform){
					// Adding up*strength and then clamping caps the result at strength, so
					// incoming speed can't stack. For example, strength 0.7 and speed (0,-0.5)
					// give (0,0.2).
					colDetection.collidedFakePhysics.speed=Vector2.ClampMagnitude(colDetection.collidedFakePhysics.speed+transform.up*strength,strength);
					animValue=1;
					SFX.Play(bounceSounds, transform.position, strength, strength+0.1f, 0.8f, 1f, false, 128);
				}else{
					PlayerScript.instance.fakePhysics.speed=Vector2.ClampMagnitude(PlayerScript.instance.fakePhysics.speed+transform.up*strength,strength);
					animValue=1;
					SFX.Play(bounceSounds, transform.position, strength, strength+0.1f, 0.8f, 1f, false, 128);
				}
			}
			// Clearing here makes each contact apply once.
			colDetection.collided=false;
		}

		if(hitScript.hit){
			if(Vector2.Dot(transform.up,hitScript.hitNormal)>0.9f){
				// The bullet is re-fired 0.05 off the surface along up, with its direction
				// mirrored about the pad's up.
				hitScript.hitBullet.FireNewBulletWithPreviousProperties(hitScript.hitPos+(Vector2) transform.up*0.05f,Vector2.Reflect(hitScript.hitDirection, transform.up));
				animValue=Random.Range(0.2f, 0.6f);
				SFX.Play(bounceSounds, transform.position, strength+0.3f, strength+0.4f, 0.25f, 0.35f, false, 128);
			}else{
				EffectsScript.instance.Sparks(hitScript.hitPos,-hitScript.hitDirection);
				EffectsScript.instance.Smoke(hitScript.hitPos,hitScript.hitNormal);
			}
			hitScript.hit=false;
		}

		if(animValue>0){
			// animValue falls by 0.1 per timescale unit, so a full bounce settles in 10 frames at
			// timescale 1; the lift of Top also scales with strength.
			animValue=Mathf.Clamp01(animValue-0.1f*RootScript.timescale);
			top.localPosition=Vector3.up*animValue*1*strength;
		}

	}

}
