/*
 * Runs a cannon that fires bursts of bullets on a repeating schedule kept in step with every other
 * cannon through one static clock. Each frame `Update` reads the object's options, advances the
 * shared clock once per frame, and wraps it into a cycle of `nrOfBullets` shots spaced
 * `fireFrequency` apart, followed by `pause`. A shot is fired only while `IOScript` reports active
 * input. `Fire` kicks the gun back, and `Update` slides it home again.
 */
using UnityEngine;

public class SlowBulletCannonScript : MonoBehaviour {
    /// <summary>
    /// Shared by all cannons. Whichever cannon updates first each frame advances it, so every
    /// cannon reads the same clock.
    /// </summary>
    static float refTimer;
    /// <summary>
    /// Marks that `refTimer` has already been advanced this frame. `LateUpdate` clears it so the
    /// next frame advances the clock exactly once.
    /// </summary>
    static bool refTimerSet;

    int nrOfBullets = 3;
    float fireFrequency = 20;
    float pause = 120;

    Transform gun;
    float prevTimer;
    float timer;
    int bulletsFired;
    float timeOffset;

    IOScript ioScript;
    ObjSettingsScript objSettings;
    public AudioClip[] fireSounds;

    void enterPlayMode() {
        refTimer = 0;
        bulletsFired = 0;
    }

    void Start() {

        gun = transform.Find("Gun");

        objSettings = GetComponent<ObjSettingsScript>();
        ioScript = GetComponent<IOScript>();
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void OnDestroy() {
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }


    void Update() {


        // Option values are divided by 10, so an option value of 20 gives a spacing of 2 time
        // units.
        if (objSettings.optionsHaveBeenUpdated) {
            nrOfBullets = (int)objSettings.GetOptionValue(1);
            fireFrequency = objSettings.GetOptionValue(2) / 10f;
            pause = objSettings.GetOptionValue(3) / 10f;
            timeOffset = objSettings.GetOptionValue(4) / 10f;
        }

        if (!LvlEditorScript.editMode) {

            if (!refTimerSet) {
                refTimer += RootScript.deltaTime;
                refTimerSet = true;
            }

            // Recoil return: the gun moves up 0.1 per timescale unit until it is clamped back at
            // 0.
            if (gun.localPosition.y < 0)
                gun.localPosition = new Vector3(0, Mathf.Clamp(gun.localPosition.y + 0.1f * RootScript.timescale, -0.5f, 0), 0);

            prevTimer = timer;
            timer = refTimer - timeOffset;

            // With 3 bullets, frequency 2 and pause 12, the cycle is 18. Shots go out once `timer`
            // passes 0, 2 and 4. While `timer` is still negative before the offset, nothing fires.
            if (timer > 0)
                timer = Mathf.Repeat(refTimer - timeOffset, fireFrequency * nrOfBullets + pause);

            // A drop in `timer` means the cycle wrapped, so the burst count restarts.
            if (prevTimer > timer)
                bulletsFired = 0;

            if (timer > fireFrequency * bulletsFired && bulletsFired < nrOfBullets) {
                if (ioScript.IsInputActive()) {
                    Fire();
                }
                // The shot is counted even when input is inactive, so the cadence stays aligned.
                bulletsFired++;
            }



        }
    }

    private void LateUpdate() {
        refTimerSet = false;
    }

    void Fire() {
        gun.localPosition = Vector3.up * -0.5f;

        BulletScript.FireBullet(transform.position + transform.up * 1.1f, transform.up, 0.2f, 1, 1, 40, 0, true, false, true);

        SFX.Play(fireSounds, transform.position, 0.8f, 1.2f, 0.3f, 0.5f, false, 128);
    }


}
