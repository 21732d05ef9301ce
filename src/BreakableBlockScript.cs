/*
 * Makes a block that HitScript hits wear down from health 1, rattling its child pieces. At zero or
 * below the collider turns off, and each child flies off with a random velocity, spinning and
 * shrinking away. Listeners for edit mode and checkpoint loading restore the block on entering the
 * editor and set the collider to match the broken state. OnDestroy removes both listeners.
 */
using UnityEngine;

public class BreakableBlockScript : MonoBehaviour {
	
	/// <summary>
	/// Shared by all blocks: at most two break sounds play within 0.05 seconds of the last one
	/// played, and the counter resets after that gap.
	/// </summary>
	static float sfxTimeStamp;
	static int simultaniusSfx; //don´t want to much going on at the same time

	HitScript hitScript;
	Transform[] pieces;
	Vector3[] pSpeed;
	Vector3[] startPos;
	BoxCollider2D theCollider;
	bool broken;

	/// <summary>
	/// Starting at 1, any hit of strength 1 or more breaks the block in one go.
	/// </summary>
	float health=1;
	float rattleTimer=0;

	public void BreakBlock(){

		for(int i=0;i<pSpeed.Length;i++){
			// Each piece gets a random sideways push of ±0.5, an upward push of 0.1–0.6 and a
			// negative z push.
			pSpeed[i]=new Vector3(Random.Range(-0.5f,0.5f),Random.Range(0.1f,0.6f),Random.Range(-0.5f,-0.1f));
		}

		theCollider.enabled=false;

		if(Time.time>sfxTimeStamp+0.05f){
			simultaniusSfx=0;
		}
		if(simultaniusSfx<2){
			sfxTimeStamp=Time.time;
			simultaniusSfx++;
			// Blocks that accept only explosive hits break with a lower, quieter sound.
			if(hitScript.allowOnlyExplosiveHits){
				SFX.Play(SFX.instance.breakBlockSounds, transform.position, 0.6f, 0.8f, 0.7f, 0.9f, false, 128);
			}else{
				SFX.Play(SFX.instance.breakBlockSounds, transform.position, 0.9f, 1.1f, 0.8f, 1f, false, 128);
			}
		}
		broken=true;

	}

	public void ResetBlock(){
		broken=false;
		theCollider.enabled=true;
		health=1;
		rattleTimer=0;
		for(int i=0;i<pSpeed.Length;i++){
			pSpeed[i]=Vector3.zero;
			pieces[i].localScale=Vector3.one;
			pieces[i].localPosition=startPos[i];
			// Pieces return to their start positions at full scale, with a fresh random tilt of up
			// to 15 degrees.
			pieces[i].rotation=Quaternion.Euler(0,0,Random.Range(-15f,15f));
		}	
	}

	void enterEditMode(){
		if(broken){
			ResetBlock();
		}
	}

	void CheckpointLoaded(){
		// After a checkpoint load, the collider is set to match whether the block is broken.
		theCollider.enabled=!broken;
	}

	void Start () {
		hitScript=GetComponent<HitScript>();
		pieces=new Transform[transform.childCount];
		for(int i=0;i<transform.childCount;i++){
			pieces[i]=transform.GetChild(i);
			pieces[i].localRotation=Quaternion.Euler(0,0,Random.Range(-15f,15f));
		}
		pSpeed=new Vector3[pieces.Length];
		startPos=new Vector3[pieces.Length];
		for(int i=0;i<pSpeed.Length;i++){
			// Start positions are captured after the random tilt, which does not change
			// localPosition.
			startPos[i]=pieces[i].localPosition;
		}
		theCollider=GetComponent<BoxCollider2D>();
		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
		CheckpointHandlerScript.componentsToHandle.Add(this);
		CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);
		CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
	}

	void OnDestroy () {
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
		CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
	}

	void Update () {
		if (!LvlEditorScript.editMode) {
			if (!broken) {
				if (hitScript.hit) {
					// The rattle time uses health before this hit; a full-health block rattles for
					// 10+(2/3)*10 ≈ 16.7 units.
					rattleTimer = 10f + (1f - health / 3f) * 10f;
					health -= hitScript.hitStrength;
					if (health <= 0f) {
						BreakBlock ();
					}
					hitScript.hit = false;
				}
				if (rattleTimer > 0f) {
					for (int i = 0; i < pSpeed.Length; i++) {
						pieces [i].localPosition = startPos [i] + new Vector3 (Random.Range (-0.1f, 0.1f), Random.Range (-0.1f, 0.1f), Random.Range (-0.1f, 0.1f));
					}
					rattleTimer -= RootScript.timescale;
				}
			} else {
				for (int i = 0; i < pSpeed.Length; i++) {
					// Pieces at zero scale stop updating. x speed decays 5% and z speed 10% per
					// unit, gravity pulls 0.02 per unit, and scale drops 0.01 per unit, so each
					// piece vanishes after 100 units.
					if (pieces [i].localScale.x > 0) {
						pieces [i].position = pieces [i].position + pSpeed [i] * RootScript.timescale;
						pSpeed [i].x *= Mathf.Pow (0.95f, RootScript.timescale);
						pSpeed [i].z *= Mathf.Pow (0.9f, RootScript.timescale);
						pSpeed [i].y -= 0.02f * RootScript.timescale;
						pieces [i].rotation = pieces [i].rotation * Quaternion.Euler (pSpeed [i] * 30 * RootScript.timescale);
						pieces [i].localScale = Vector3.one * Mathf.Clamp01 (pieces [i].localScale.x - 0.01f * RootScript.timescale);
					}
				}
			}
		}
	}

}
