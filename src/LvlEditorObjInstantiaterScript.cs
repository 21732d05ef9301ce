using UnityEngine;

public class LvlEditorObjInstantiaterScript : MonoBehaviour
{
    public GameObject objToSpawn;
    GameObject spawnedObject;
    GameObject icon;
    ObjSettingsScript objSettings;

    bool enemyStandStill;

    void enterEditMode()
    {
        icon.SetActive(true);
        if(spawnedObject)
            Destroy(spawnedObject);
    }

    void enterPlayMode()
    {
        icon.SetActive(false);
        spawnedObject = Instantiate(objToSpawn, transform.position, Quaternion.Euler(0, 0, 0));
        // Parented to this object's parent so the spawned object is not hidden with the icon.
        spawnedObject.transform.parent = transform.parent;

        EnemyScript enemy = spawnedObject.GetComponent<EnemyScript>();

        if(enemy != null)
        {
            enemy.standStill = enemyStandStill;
        }
    }

    void Start()
    {
        icon = transform.Find("Icon").gameObject;
        objSettings = GetComponent<ObjSettingsScript>();

        // if this obj has options, keep track of them
        if (objSettings != null)
        {
            // Option 1 above 50 means the enemy stands still; exactly 50 does not.
            enemyStandStill = objSettings.GetOptionValue(1) > 50;
        }

        // Listeners are added here and removed in OnDestroy.
        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    void Update()
    {
        // if this enemys options have been updated, reflect that change in the scripts variables
        if (objSettings != null && objSettings.optionsHaveBeenUpdated)
        {
            // Keeps the stored flag current so the next play mode spawn gets the latest option
            // value.
            enemyStandStill = objSettings.GetOptionValue(1) > 50;
        }
    }
}
