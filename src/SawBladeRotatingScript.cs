/*
 * Spins the SawHolder child at an option-set speed and starting angle, holding still while the IO
 * input is inactive. The angle comes from the global clock minus the accumulated paused time, and
 * that paused time is saved and restored with checkpoints so the blade angle matches the
 * checkpoint.
 */
using UnityEngine;

public class SawBladeRotatingScript : MonoBehaviour
{
	ObjSettingsScript objSettings;
	IOScript ioScript;

	Transform sawHolder;
	float rotationSpeed;
	float rotationOffset;

	float pausedCounterTimer, pausedCounterTimerSavedState;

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
		ioScript = GetComponent<IOScript>();
		sawHolder = transform.Find("SawHolder");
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
			// Option 2 at 50 gives no rotation and each step away adds 10 degrees per time unit,
			// so 60 gives 100 and 40 reverses; option 3 maps 0..100 to -180..180 degrees.
			rotationSpeed = (objSettings.GetOptionValue(2) - 50f) * 10f;
			rotationOffset = (objSettings.GetOptionValue(3) - 50f) / 50f * 180f;
		}

		if (!ioScript.IsInputActive())
		{
			pausedCounterTimer += RootScript.deltaTime;
		}

        // Example: at time 5 with 1 paused, speed 100 and offset 0, the angle is -400 degrees.
        sawHolder.localRotation = Quaternion.Euler(0f, 0f, (RootScript.rootInstance.time - pausedCounterTimer) * -rotationSpeed - rotationOffset);
	}
}
