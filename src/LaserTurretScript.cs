/*
 * Runs a turret whose aim angle comes from an option value and whose beam child follows IOScript
 * input. The base mesh swaps between on and off, and only when the input state changes.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



public class LaserTurretScript : MonoBehaviour
{
    public IOScript ioScript;

    ObjSettingsScript objSettings;

    Transform turret;
    Transform beam;

    public int angleOptionId = 1;
    bool isActive;

    MeshFilter theMeshFilter;
    public Mesh offMesh;
    Mesh onMesh;

    void Start()
    {
        if (ioScript == null)
        {
            ioScript = GetComponent<IOScript>();
        }

        objSettings = GetComponent<ObjSettingsScript>();

        turret = transform.Find("Turret");
        beam = turret.Find("Beam");

        theMeshFilter = GetComponent<MeshFilter>();

        // The mesh present at start is kept as the "on" mesh. offMesh comes from the inspector.
        onMesh = theMeshFilter.sharedMesh;
    }

    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            float opt = objSettings.GetOptionValue(angleOptionId);
            if(opt == 0.99f)
            {
                opt = 1;
            }
            // Maps the option value to an angle: 0 gives 90 degrees, 50 gives 0 and 100 gives -90.
            turret.localRotation = Quaternion.Euler(0, 0, 90 - opt / 100.0f * 180);
        }

        isActive = ioScript.IsInputActive();

        if (isActive)
        {
            if (!beam.gameObject.activeSelf)
            {
                theMeshFilter.sharedMesh = onMesh;
                beam.gameObject.SetActive(true);
            }
        }
        else
        {
            if (beam.gameObject.activeSelf)
            {
                theMeshFilter.sharedMesh = offMesh;
                beam.gameObject.SetActive(false);
            }
        }
    }
}
