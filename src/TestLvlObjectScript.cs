/*
 * On each frame ObjSettingsScript reports updated options, scales the "Cube" child uniformly to
 * the value of option 1.
 */
using UnityEngine;

public class TestLvlObjectScript : MonoBehaviour
{
    Transform cube;
    ObjSettingsScript objSettings;

    void Start()
    {
        cube = transform.Find("Cube");
        objSettings = GetComponent<ObjSettingsScript>();
    }

    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            cube.localScale = Vector3.one * objSettings.GetOptionValue(1);
        }
    }
}
