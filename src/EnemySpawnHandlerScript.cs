/*
 * Spawns a configured enemy type from the spawn points of its group once its IO input turns active
 * in play mode. It fires its IO output after every enemy has spawned and died. Update reads the
 * options, waits for the input, counts down the initial delay and then the cooldown, and picks a
 * spawn point. DoSpawnProcedure spawns through that point and sets the next cooldown. LateUpdate
 * builds the group's point list whenever hasFiltedSpawnPoints is false, and enterPlayMode clears
 * that flag.
 */
using System.Collections.Generic;
using UnityEngine;

[DefaultExecutionOrder(-1)]
public class EnemySpawnHandlerScript : MonoBehaviour
{
	private ObjSettingsScript objSettings;
	private IOScript io;
	private GameObject enemyToSpawn;
	private int spawnGroup;

	private int amountToSpawn;
	private float initialDelay;

	private List<EnemySpawnPointScript> spawnPointsFiltered;
	private List<EnemyScript> actualSpawnedEnemies;
	private int maxSpawnsAtOnce;
	private MeshRenderer theMeshRenderer;

	private bool activated;
	private float spawnCooldown;
	private bool activateIoOutput;

	private bool hasFiltedSpawnPoints;
	private bool haveAddedNrOfEnemiesToGlobalCounter;

	void enterEditMode()
	{
		theMeshRenderer.enabled = true;

	}
	void enterPlayMode()
	{
		hasFiltedSpawnPoints = false;
		actualSpawnedEnemies = new List<EnemyScript>();
		activated = false;
		activateIoOutput = false;

		theMeshRenderer.enabled = false;
	}

	void LateUpdate()
	{
		if(!hasFiltedSpawnPoints){
			spawnPointsFiltered = new List<EnemySpawnPointScript>();
			foreach(EnemySpawnPointScript spawnPoint in EnemySpawnPointScript.allEnemySpawnPoints){
				if(spawnPoint.spawnGroup == spawnGroup){
					spawnPointsFiltered.Add(spawnPoint);
				}
			}

			hasFiltedSpawnPoints = true;
		}
	}

	void DoSpawnProcedure(EnemySpawnPointScript spawnPointToUse, int nrOfSpawnedAliveEnemies)
	{
		actualSpawnedEnemies.Add(spawnPointToUse.SpawnEnemy(enemyToSpawn));

		amountToSpawn -= 1;
		// The count was taken before this spawn, so reaching maxSpawnsAtOnce-1 means this enemy
		// fills the cap; with a cap of 3 and 2 alive, the next wait is 30 to 90 instead of 5 to
		// 15.
		if(nrOfSpawnedAliveEnemies >= maxSpawnsAtOnce-1){
			spawnCooldown = Random.Range(30f, 90f);
		}
		else{
			spawnCooldown = Random.Range(5f, 15f);
		}
	}

	// Use this for initialization
	void Start ()
	{
		objSettings = GetComponent<ObjSettingsScript>();
		io = GetComponent<IOScript>();
		theMeshRenderer = GetComponent<MeshRenderer>();

		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

		CheckpointHandlerScript.componentsToHandle.Add(this);

	}

	void OnDestroy ()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
		LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(objSettings.optionsHaveBeenUpdated){
			enemyToSpawn = LvlBuilderScript.instance.GetEnemyPieceInfo(objSettings.GetOptionValue(1)).refObj;
			spawnGroup = objSettings.GetOptionValue(2);

			amountToSpawn = objSettings.GetOptionValue(4);
			// Option 5 is stored in tenths, so a value of 25 gives a delay of 2.5.
			initialDelay = objSettings.GetOptionValue(5)/10f;
			maxSpawnsAtOnce = objSettings.GetOptionValue(6);

			// The total is added to the global counter only the first time options arrive, so
			// later option changes are not counted again.
			if(!haveAddedNrOfEnemiesToGlobalCounter){
				RootScript.nrOfSpawnedEnemies += amountToSpawn;
				haveAddedNrOfEnemiesToGlobalCounter = true;
			}
		}


		if(!LvlEditorScript.editMode){
			if(!activated){
				activated = io.IsInputActive();
			}
			else{

				if(initialDelay > 0){
					initialDelay -= RootScript.deltaTime;
					return;
				}
				
				if(amountToSpawn > 0){

					if(spawnCooldown > 0){
						// The cooldown shrinks by the timescale each frame, while the initial
						// delay above shrinks by deltaTime.
						spawnCooldown -= RootScript.timescale;
					}
					else{

						int nrOfSpawnedAliveEnemies = 0;
						foreach(EnemyScript spawnedEnemy in actualSpawnedEnemies){
							if(!spawnedEnemy.considerDead){
								nrOfSpawnedAliveEnemies += 1;
							}
						}

						if(nrOfSpawnedAliveEnemies < maxSpawnsAtOnce){

							EnemySpawnPointScript spawnPointToUse = null;

							// Scans every point once from a random start, wrapping around; with 3
							// points and randStart 2 the order is 2, 0, 1. With no points the loop
							// does not run and nothing spawns.
							int randStart = Random.Range(0, spawnPointsFiltered.Count);
							for(int i=0; i<spawnPointsFiltered.Count; i+=1){
								int actualIndex = (int)Mathf.Repeat(randStart + i, (float)spawnPointsFiltered.Count);
								if(spawnPointsFiltered[actualIndex].IsAllowedToSpawn()){
									// A free point 20 or more from the player is used at once; a
									// closer one is only remembered as a fallback, and the last
									// one seen wins.
									if(Vector2.Distance(spawnPointsFiltered[actualIndex].transform.position, PlayerScript.instance.transform.position) < 20){
										spawnPointToUse = spawnPointsFiltered[actualIndex];
									}
									else{
										// Clearing the fallback stops the check after the loop
										// from spawning a second enemy in the same frame.
										spawnPointToUse = null;
										DoSpawnProcedure(spawnPointsFiltered[actualIndex], nrOfSpawnedAliveEnemies);
										break;
									}
								}
							}

							if(spawnPointToUse != null){
								// The fallback is still refused when it is within 8 of the player.
								if(Vector2.Distance(spawnPointToUse.transform.position, PlayerScript.instance.transform.position) >= 8){
									DoSpawnProcedure(spawnPointToUse, nrOfSpawnedAliveEnemies);
								}
							}
						}
					}
				}
				else{
					// When the input and output channels are equal, no output is sent.
					if(io.inputChannel != io.outputChannel){
						if(!activateIoOutput){
							bool allEnemiesAreDead = true;
							foreach(EnemyScript spawnedEnemy in actualSpawnedEnemies){
								if(!spawnedEnemy.considerDead){
									allEnemiesAreDead = false;
								}
							}

							if(allEnemiesAreDead){
								// Once set, this stays true, so the output is activated every
								// frame until enterPlayMode resets it.
								activateIoOutput = true;
							}
						}

						if(activateIoOutput){
							io.ActivateOutput();
						}
					}
				}
			}
		}
	}

}
