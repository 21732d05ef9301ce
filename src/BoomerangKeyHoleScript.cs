/*
 * Drives a lock that counts as unlocked only for frames in which something sets unlocked, since
 * LateUpdate clears the flag after every Update. While unlocked it keeps its audio looping,
 * activates its IO output each frame and animates the lock loop up and around; otherwise it stops
 * the audio and animates the loop back down. BoomerangScript reads the shared static list to find
 * locks to open.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoomerangKeyHoleScript : MonoBehaviour
{
    private IOScript io;
    internal bool unlocked;
    private Transform lockLoop;
    private Vector3 lockLookStartPos;
    private float unlockAnimTimer;

    /// <summary>
    /// Maintained by OnEnable and OnDisable, so it holds enabled keyholes only.
    /// </summary>
    public static List<BoomerangKeyHoleScript> allBoomerangKeyHoleScripts = new List<BoomerangKeyHoleScript>();
    private AudioSource engagedAudio;

    private void OnEnable()
    {
        allBoomerangKeyHoleScripts.Add(this);
    }

    private void OnDisable()
    {
        allBoomerangKeyHoleScripts.Remove(this);
    }

    private void Start()
    {
        lockLoop = transform.Find("LockLoop");
        lockLookStartPos = lockLoop.localPosition;
        io = GetComponent<IOScript>();
        engagedAudio = GetComponent<AudioSource>();
    }

    private void UpdateLockAnim()
    {
        // The loop rises 2 units as the timer goes 0 to 30, then turns to -180 degrees as it goes
        // from 20 to 60.
        lockLoop.localPosition = Vector3.Lerp(lockLookStartPos, lockLookStartPos + Vector3.up * 2f, Mathf.Clamp01(unlockAnimTimer / (60 / 2)));
        lockLoop.localRotation = Quaternion.Euler(0f, -180f * Mathf.Clamp01((-(60 / 3) + unlockAnimTimer) / (60 / 1.5f)), 0f);
    }

    private void Update()
    {
        if (unlocked)
        {
            if (!engagedAudio.isPlaying)
            {
                engagedAudio.pitch = Random.Range(0.95f, 1.05f);
                engagedAudio.Play();
            }

            io.ActivateOutput();
            if (unlockAnimTimer < 60f)
            {
                // Damping plus a fixed step of one timescale unit reaches 60 in finite time; the
                // closing branch mirrors this toward 0.
                unlockAnimTimer = Dampen.Damp(60f, unlockAnimTimer, 0.05f);
                unlockAnimTimer = Mathf.Min(unlockAnimTimer + RootScript.timescale, 60f);
                UpdateLockAnim();
            }
        }
        else
        {
            if (engagedAudio.isPlaying)
            {
                engagedAudio.Stop();
            }

            if (unlockAnimTimer > 0f)
            {
                unlockAnimTimer = Dampen.Damp(0f, unlockAnimTimer, 0.05f);
                unlockAnimTimer = Mathf.Max(unlockAnimTimer - RootScript.timescale, 0f);
                UpdateLockAnim();
            }
        }
    }

    private void LateUpdate()
    {
        // A holder must set unlocked again in each Update to keep the lock open.
        unlocked = false;
    }
}
