/*
 * A spawn point that enemy handlers choose from by spawnGroup; it adds itself to a shared static
 * list in Awake and removes itself in OnDestroy. SpawnEnemy instantiates the enemy at its position
 * under its parent, marks it for removal on checkpoint load and starts a cooldown. Update counts
 * that cooldown down in play mode only while no living enemy from this point remains, and
 * IsAllowedToSpawn needs both conditions.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawnPointScript : MonoBehaviour
{
    public static List<EnemySpawnPointScript> allEnemySpawnPoints = new List<EnemySpawnPointScript>();


	//self
	public int spawnGroup;

	private ObjSettingsScript objSettings;
	private EnemyScript spawnedEnemy;
	private float spawnCooldown;
	private MeshRenderer theMeshRenderer;

	private ParticleSystem spawnParticles;
	public AudioClip[] spawnSounds;

	public bool IsAllowedToSpawn()
	{
		bool isAllowedToSpawn = spawnCooldown <= 0 && (spawnedEnemy == null || spawnedEnemy.considerDead);

		return isAllowedToSpawn;
	}

	public EnemyScript SpawnEnemy(GameObject enemyObj)
	{
		// An enemy entry that carries a LvlEditorObjInstantiaterScript is replaced by the object
		// it names; otherwise the entry itself is instantiated.
		LvlEditorObjInstantiaterScript objInstantiaterScript = enemyObj.GetComponent<LvlEditorObjInstantiaterScript>();
		if(objInstantiaterScript != null){
			spawnedEnemy = Instantiate(objInstantiaterScript.objToSpawn, transform.position, Quaternion.Euler(0, 0, 0), transform.parent).GetComponent<EnemyScript>();
		}
		else{
			spawnedEnemy = Instantiate(enemyObj, transform.position, Quaternion.Euler(0, 0, 0), transform.parent).GetComponent<EnemyScript>();
		}
		spawnedEnemy.spawnedFromEnemySpawnPoint = true;

		CheckpointHandlerScript.destroyOnCheckpointLoad.Add(spawnedEnemy.gameObject);

		// This is counted down by the timescale each frame in Update, but only after this enemy is
		// gone or considered dead.
		spawnCooldown = 60f;

		spawnParticles.Play();
		SFX.Play(spawnSounds, transform.position, 0.9f, 1.10f, 0.8f, 1, false, 128);

		return spawnedEnemy;
	}

	void Awake()
	{
		// The point is added in Awake, ahead of Start, so it is already listed when handlers
		// filter their points in LateUpdate.
		allEnemySpawnPoints.Add(this);
	}

	void OnDestroy()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
		allEnemySpawnPoints.Remove(this);
	}

	void enterEditMode()
	{
		theMeshRenderer.enabled = true;

	}
	void enterPlayMode()
	{
		theMeshRenderer.enabled = false;
	}

	// Use this for initialization
	void Start ()
	{
		objSettings = GetComponent<ObjSettingsScript>();
		theMeshRenderer = GetComponent<MeshRenderer>();
		spawnParticles = transform.Find("SpawnParticles").GetComponent<ParticleSystem>();

		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

		CheckpointHandlerScript.componentsToHandle.Add(this);

	}
	
	// Update is called once per frame
	void Update ()
	{
		if(objSettings.optionsHaveBeenUpdated){
			spawnGroup = objSettings.GetOptionValue(1);
		}


		if(!LvlEditorScript.editMode){
			if(spawnedEnemy == null || (spawnedEnemy != null && spawnedEnemy.considerDead)){
				if(spawnCooldown > 0){
					spawnCooldown -= 1*RootScript.timescale;
				}
			}
		}
	}
}
