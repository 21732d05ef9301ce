/*
 * Turns a group of adjacent level tiles into one sliding door driven by an IOScript input. The
 * tile placed directly under the level holder becomes the controller: it reparents its neighbour
 * tiles under itself, switches off their IOScripts and collects each tile's collider and mesh
 * filter. Each frame the controller compares the input with ioDoOnce to run the open or close
 * actions once per change, then damps its position between the start point and two units along
 * forward. A loaded checkpoint resets colliders and meshes from the current input.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorScript : MonoBehaviour {
	public Mesh openMesh;
	Mesh closedMesh;
	IOScript io;
	bool ioDoOnce;
	ObjSettingsScript objSettings;
	Vector3 startPos;
	bool panCamera;
	bool isController;
	public AudioClip doorOpenSound;
	public AudioClip doorCloseSound;
	List<BoxCollider2D> colliders = new List<BoxCollider2D>();
	List<MeshFilter> meshFilters = new List<MeshFilter>();

	void ChangeColliderState(bool isActive){
		foreach (BoxCollider2D col in colliders) {
			col.enabled = isActive;
		}
	}

	/// <summary>
	/// True means closed: every tile gets the mesh captured from the controller in Start, and false
	/// gives openMesh.
	/// </summary>
	void ChangeMesh(bool isActive){
		foreach (MeshFilter mf in meshFilters) {
			mf.sharedMesh = isActive ? closedMesh : openMesh;
		}
	}

	void CheckpointLoaded(){
		ChangeColliderState (!io.IsInputActive ());
		ChangeMesh (!io.IsInputActive ());
	}

	void Start(){
		// Tiles whose parent is not the level holder skip setup and leave isController false, so
		// Update does nothing for them.
		if (transform.parent == LvlBuilderScript.instance.lvlHolder.transform) {
			io = GetComponent<IOScript> ();
			objSettings = GetComponent<ObjSettingsScript> ();
			meshFilters.Add (GetComponent<MeshFilter> ());
			closedMesh = meshFilters [0].sharedMesh;
			startPos = transform.position;
			isController = true;
			colliders.Add (GetComponent<BoxCollider2D> ());
			List<Vector2> neighbours = ObjSettingsScript.GetNeighbours (objSettings.tileType, objSettings.pos);
			neighbours.Add (objSettings.pos);
			foreach (Vector2 v in neighbours) {
				LvlBuilderScript.instance.lvlGameObjectRef[(int)v.x, (int)v.y].transform.parent = transform;
				colliders.Add (LvlBuilderScript.instance.lvlGameObjectRef [(int)v.x, (int)v.y].GetComponent<BoxCollider2D> ());
				meshFilters.Add (LvlBuilderScript.instance.lvlGameObjectRef [(int)v.x, (int)v.y].GetComponent<MeshFilter> ());
				// The controller keeps its own IOScript, so its input alone drives the whole door.
				if (LvlBuilderScript.instance.lvlGameObjectRef [(int)v.x, (int)v.y] != gameObject) {
					LvlBuilderScript.instance.lvlGameObjectRef [(int)v.x, (int)v.y].GetComponent<IOScript> ().enabled = false;
				}
			}
			CheckpointHandlerScript.componentsToHandle.Add (this);
			CheckpointHandlerScript.AddTransformAndChildrenToHandleList (transform);
			CheckpointHandlerScript.CheckpointLoaded.AddListener (CheckpointLoaded);
		}
	}

	void OnDestroy() {
		CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
	}

	void Update () {
		if (isController) {
			if (objSettings.optionsHaveBeenUpdated) {
				// Option 3 above 50 turns the camera pan on, so 51 pans and 50 does not; the value
				// is only read again when the settings report an update.
				panCamera = (objSettings.GetOptionValue (3) > 50);
			}
			if(io.IsInputActive()){
				if(!ioDoOnce){
					ChangeColliderState(false);
					// When panning outside edit mode, the mesh swap waits below until the pan has
					// reached the door.
					if(LvlEditorScript.editMode || !panCamera){
						ChangeMesh(false);
					}
					if(!io.invertInput && panCamera && LvlBuilderScript.instance.framesSinceLvlBuilt > 5){
						CameraScript.instance.FreezeGameplayAndPan(transform.position, 15, 25, 30, 25);
					}
					// The frame check keeps the state applied just after a level build from
					// panning or playing a sound.
					if(LvlBuilderScript.instance.framesSinceLvlBuilt > 5){
						SFX.Play(doorOpenSound, transform.position, 0.9f, 1.1f, 0.8f);
					}
					ioDoOnce = true;
				}
				if(!panCamera){
					transform.position = Dampen.Damp(startPos + Vector3.forward * 2, transform.position, 0.5f);
				}else if(CameraScript.instance.freezePanReachedTarget || !CameraScript.instance.freezePanning){
					transform.position = Dampen.DampUnscaled(startPos + Vector3.forward * 2, transform.position, 0.5f);
					if(meshFilters[0].sharedMesh == closedMesh){
						ChangeMesh(false);
					}
				}
			}else{
				if(ioDoOnce){
					ChangeColliderState(true);
					if(LvlEditorScript.editMode || !panCamera){
						ChangeMesh(true);
					}
					if(io.invertInput && panCamera && LvlBuilderScript.instance.framesSinceLvlBuilt > 5){
						CameraScript.instance.FreezeGameplayAndPan(transform.position, 15, 25, 30, 25);
					}
					if(LvlBuilderScript.instance.framesSinceLvlBuilt > 5){
						SFX.Play(doorCloseSound, transform.position, 0.9f, 1.1f, 0.8f);
					}
					ioDoOnce = false;
				}
				if(!panCamera){
					transform.position = Dampen.Damp(startPos, transform.position, 0.5f);
				}else if(CameraScript.instance.freezePanReachedTarget || !CameraScript.instance.freezePanning){
					transform.position = Dampen.DampUnscaled(startPos, transform.position, 0.5f);
					if(meshFilters[0].sharedMesh == openMesh){
						ChangeMesh(true);
					}
				}
			}
		}
	}
}
