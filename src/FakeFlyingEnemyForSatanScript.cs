/*
 * Moves and animates a flying figure under a SatanScript parent. Update picks a target: startPos
 * while satanScript.doAppear is set, and otherwise a point 20 past the right screen edge. It adds
 * a slow wiggle, clamps the step to moveSpeed and damps it into FakePhysics.speed. LateUpdate then
 * poses the rig from that speed: the wings flap, the legs tilt, a line stretches toward lineTarget
 * with both arms aimed at it, and the buzzing sound follows the speed.
 */
using UnityEngine;

public class FakeFlyingEnemyForSatanScript : MonoBehaviour
{
    private SatanScript satanScript;

	private FakePhysics fakePhysics;
	private Transform enemyVisuals;
	private Transform center, armUpperL, armLowerL, armUpperR, armLowerR, legUpperL, legLowerL, legUpperR, legLowerR, wingL, wingR;

	private float timeOffset; 
	private Vector2 targetMovePos;
	internal Vector2 startPos;
	private Vector2 moveDir;

	private Transform line;
	private Vector3 lineStartPos;
	public Transform lineTarget;

	private float moveSpeed;

	public AudioSource buzzingSoundSource;

	void Start()
	{
		satanScript = transform.parent.GetComponent<SatanScript>();

		enemyVisuals = transform;
		fakePhysics = GetComponent<FakePhysics>();

		line = enemyVisuals.Find("Line");
		lineStartPos = line.localPosition;
		
		//body
		center = enemyVisuals.Find("Armature/Center");
		armUpperL = enemyVisuals.Find("Armature/Center/ArmUpper.L");
		armLowerL = armUpperL.Find("ArmLower.L");
		armUpperR = enemyVisuals.Find("Armature/Center/ArmUpper.R");
		armLowerR = armUpperR.Find("ArmLower.R");
		legUpperL = center.Find("LegUpper.L");
		legLowerL = legUpperL.Find("LegLower.L");
		legUpperR = center.Find("LegUpper.R");
		legLowerR = legUpperR.Find("LegLower.R");
		wingL = center.Find("Wing_L");
		wingR = center.Find("Wing_R");

		startPos = transform.position;
		targetMovePos = transform.position;

		timeOffset = Random.value*100;

		// This gives a top step length between 0.23 and 0.25.
		moveSpeed = 0.14f + Random.Range(0.09f, 0.11f);


	}

	void Update()
	{
		if(satanScript.doAppear){
			targetMovePos = startPos;
		}
		else{
			// The vertical jitter is rolled again every frame.
			targetMovePos = (startPos + Vector2.right*(satanScript.edgeOfScreenPosRight + 20) + Vector2.up*Random.Range(-0.5f, 0.5f));
		}

		timeOffset += RootScript.timescale/60f;
		Vector2 wiggliness = new Vector2(Mathf.Sin(timeOffset*2)*1f, Mathf.Cos(timeOffset*1.3f)*1f);

		Vector2 movePos = targetMovePos + wiggliness;
		// The small upward bias is added before clamping, so a target 5 away is still cut down to
		// moveSpeed.
		moveDir = Vector2.ClampMagnitude(movePos - (Vector2)transform.position + Vector2.up*0.1f, moveSpeed);

		fakePhysics.speed += Dampen.DampAdd((Vector3)moveDir, fakePhysics.speed, 0.05f);
	}

	void LateUpdate()
	{
		//wings
		float rotWings = Mathf.Sin(timeOffset*11*6)*30f;
		wingL.localRotation = Quaternion.Euler(30f + rotWings, 90, 90);
		wingR.localRotation = Quaternion.Euler(-30f - rotWings, 90, 90);

		//legs
		Transform legUpper = legUpperL;
		Transform legLower = legLowerL;
		// All four leg bones share one world rotation; at speed.x 0.05 the tilt clamps to 30,
		// giving 150 degrees.
		legUpperR.rotation = legLowerR.rotation = legLower.rotation = legUpper.rotation = Quaternion.Euler(0, 0, 180f - Mathf.Clamp(fakePhysics.speed.x*(600), -30, 30));

		line.localPosition = lineStartPos - (Vector3)(fakePhysics.speed*6);
		Vector2 lineDir = (Vector2)(lineTarget.position - line.position).normalized;
		// Subtracting 90 turns the bone's local up axis, rather than its right axis, toward the
		// direction.
		Quaternion lineRot = Quaternion.Euler(0, 0, Mathf.Atan2(lineDir.y, lineDir.x) * Mathf.Rad2Deg - 90);
		line.rotation = lineRot;
		// Stretching along y by the distance makes the line's length follow lineTarget.
		line.localScale = new Vector3(1, Vector2.Distance(lineTarget.position, line.position), 1);

		Vector2 dirToLine = (Vector2)(line.position - armUpperR.position).normalized;
		Quaternion upperArmRotation = Quaternion.Euler(0, 0, Mathf.Atan2(dirToLine.y, dirToLine.x) * Mathf.Rad2Deg - 90);
		armUpperR.rotation = upperArmRotation;
		armLowerR.rotation = upperArmRotation;

		Vector2 dirToLine2 = (Vector2)(line.position - armUpperL.position).normalized;
		Quaternion upperArmRotation2 = Quaternion.Euler(0, 0, Mathf.Atan2(dirToLine2.y, dirToLine2.x) * Mathf.Rad2Deg - 90);
		armUpperL.rotation = upperArmRotation2;
		armLowerL.rotation = upperArmRotation2;

		// Depth is forced to -0.06 each frame, whatever the physics did.
		transform.position = new Vector3(transform.position.x, transform.position.y, -0.06f);

		if(buzzingSoundSource != null){
			// The effect saturates at a speed magnitude of 0.2: at 0.1 the pitch is 0.95 and the
			// volume 0.4, and at 0.2 or more they are 1.2 and 0.6.
			buzzingSoundSource.pitch = 0.7f + Mathf.Clamp01(fakePhysics.speed.magnitude/0.2f)*0.5f;
			buzzingSoundSource.volume = 0.2f + Mathf.Clamp01(fakePhysics.speed.magnitude/0.2f)*0.4f;
		}
	}
}
