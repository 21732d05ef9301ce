/*
 * Rotates a laser base by an angle built from RootScript time minus accumulated paused time,
 * multiplied by a speed from option 2 and shifted by an offset from option 3. While the rotation
 * input is inactive, paused time grows at the same rate as time, which freezes the angle. A second
 * IOScript switches the beam object and the base mesh on and off. Saving a checkpoint stores the
 * paused timer, and loading one restores it, so the angle stays consistent after a reload.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



public class LaserRotatingScript : MonoBehaviour
{
    ObjSettingsScript objSettings;

    public IOScript ioScriptRotation;
    public IOScript ioScriptLaser;

    Transform laserBase;
    GameObject laserBeam;

    float rotationSpeed;
    float rotationOffset;

    MeshFilter theMeshFilter;
    public Mesh offMesh;
    Mesh onMesh;

    float pausedCounterTimer;
    float pausedCounterTimerSavedState;

    void CheckpointSaved()
    {
        pausedCounterTimerSavedState = pausedCounterTimer;
    }

    void CheckpointLoaded()
    {
        pausedCounterTimer = pausedCounterTimerSavedState;
    }

    void Start()
    {
        objSettings = GetComponent<ObjSettingsScript>();

        // Only the rotation input falls back to a component on this object. ioScriptLaser has no
        // fallback and has to be set in the inspector.
        if (ioScriptRotation == null)
        {
            ioScriptRotation = GetComponent<IOScript>();
        }
        laserBase = transform.Find("LaserBase");
        laserBeam = laserBase.Find("LaserBeam").gameObject;

        theMeshFilter = laserBase.GetComponent<MeshFilter>();
        // The mesh present at start is treated as the "on" mesh. offMesh comes from the inspector.
        onMesh = theMeshFilter.sharedMesh;

        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
        CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSaved);
    }

    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
        CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSaved);
    }

    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            // An option value of 50 means no rotation or offset. For example, option 2 at 60 gives
            // speed 100, turning -100 degrees per time unit. Option 3 at 75 gives an offset of 90
            // degrees, and the range runs from -180 at 0 to 180 at 100.
            rotationSpeed = (objSettings.GetOptionValue(2) - 50.0f) * 10;
            rotationOffset = (objSettings.GetOptionValue(3) - 50.0f) / 50.0f * 180.0f;
        }

        if (!ioScriptRotation.IsInputActive())
        {
            pausedCounterTimer += RootScript.deltaTime;
        }

        if (ioScriptLaser.IsInputActive())
        {
            // The activeSelf checks ensure the mesh swap and SetActive happen only when the state
            // changes.
            if (!laserBeam.activeSelf)
            {
                theMeshFilter.sharedMesh = onMesh;
                laserBeam.SetActive(true);
            }
        }
        else
        {
            if (laserBeam.activeSelf)
            {
                theMeshFilter.sharedMesh = offMesh;
                laserBeam.SetActive(false);
            }
        }


        laserBase.localRotation = Quaternion.Euler(0, 0, (RootScript.rootInstance.time - pausedCounterTimer) * -rotationSpeed - rotationOffset);
    }
}
