using UnityEngine;

/// <summary>
/// Door that opens once its IO input is active, and pushes the player back while the opening
/// animation plays. When the animation finishes, it enables the EndPointScript on the same object.
/// </summary>
public class EndOfChapterDoorScript : MonoBehaviour
{
    //A reference to the end point script.
    EndPointScript endPointScript;
    //The i/o script attached to this script.
    IOScript io;
    //The animator that runs on this object.
    Animator theAnimator;
    //This is used to make sure the way the end of chapter door is activated will only trigger once.
    bool activeDoOnce = false;

    //The audio clip for when the door gets opened.
    public AudioClip openAudio;

    //Has been activated, to be restored postcheckpoint load
    bool beenActivated;

    //Anim play pos for postcheckpoint load
    float animPlayPosForCheckpoint;

    /// <summary>
    /// Restores the animator to the saved state and the normalized time captured in Update.
    /// beenActivated is expected to be restored by the checkpoint handler, because this component
    /// is registered with it.
    /// </summary>
    void OnCheckpointLoad()
    {
        // Restores the saved opening progress, because without this the Open animation would
        // restart and the push radius would jump back to 0.
        theAnimator.Play(beenActivated ? "Open" : "Static", 0, animPlayPosForCheckpoint);
    }

    //Called on the first frame after this instance has been created. (Similar to Awake)
    void Start()
    {
        //Gets the i/o script.
        io = GetComponent<IOScript>();
        //Gets the animator.
        theAnimator = GetComponent<Animator>();
        //Gets the end point script.
        endPointScript = GetComponent<EndPointScript>();
        //Makes sure the end point script is not activated.
        endPointScript.activated = false;
        //adds this to the checkpoint handler script
        CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);
        // Both components are registered so their fields, including activated and beenActivated,
        // roll back with a checkpoint load.
        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.componentsToHandle.Add(endPointScript);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(OnCheckpointLoad);
    }

    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(OnCheckpointLoad);
    }

    //Called every frame.
    void Update()
    {
        // Once set, this stays true even if the input later goes inactive.
        if (!beenActivated)
        {
            beenActivated = io.IsInputActive();
        }

        //If the i/o script is activated.
        if (beenActivated)
        {
            //If the active do once has not been used.
            if (!activeDoOnce)
            {
                //Forces the animation state play to on.
                theAnimator.Play("Open");
                //Short cut for the door opening physical sound effect.
                SFX.Play(openAudio, transform.position, 1f, 1f, 1f, 1f);
                //Sets activeDoOnce to true to make sure this doesn't trigger again.
                activeDoOnce = true;
            }

            //Gets the current animator state information.
            var currentState = theAnimator.GetCurrentAnimatorStateInfo(0);
            //Waits until the animator has actually switched to the open state.
            if (!currentState.IsName("Open")) return;

            // Saved every frame while opening so OnCheckpointLoad can resume the animation at the
            // same point.
            animPlayPosForCheckpoint = currentState.normalizedTime;

            //If the normalised time of the current state of the animator is equal or above 1.
            if (currentState.normalizedTime >= 1)
            {
                //Activates the endpoint script.
                endPointScript.activated = true;
                //Disables this script component.
                enabled = false;
            }
            else //when the door isn't fulling opening
            {
                // A constant light shake always plays while opening. A stronger shake, up to 0.5,
                // is added on top when the player is within 12 units.
                CameraScript.instance.Screenshake(0.1f);

                Vector3 doorPos = transform.position;
                // The vector points from the player to the door. It is converted to Vector2, so z
                // is dropped.
                Vector2 playerToDoorDirection = doorPos - PlayerScript.instance.transform.position;

                float distanceFromDoor = playerToDoorDirection.magnitude;
                //smoaths shakes when close to door
                float normalised01DistShakeSquare = Mathf.Clamp01(distanceFromDoor / 12f);

                //if the player is too close to the door
                if (normalised01DistShakeSquare < 1)
                {
                    // The shake strength falls off linearly with distance. At 3 units from the
                    // door it is 0.5 * (1 - 0.25) = 0.375.
                    CameraScript.instance.Screenshake(0.5f * (1f - normalised01DistShakeSquare));

                    //gets the normalised direction from the player to the door
                    Vector2 normalisedPToDDirection = playerToDoorDirection.normalized;
                   
                    //pushes the player away from the door
                    PlayerScript.instance.fakePhysics.speed.x -= normalisedPToDDirection.x * 0.01f * RootScript.timescale;
                    // The push is subtracted, so it moves the player away from the door, scaled by
                    // timescale.
                    PlayerScript.instance.fakePhysics.speed.y -= normalisedPToDDirection.y * 0.01f * RootScript.timescale;

                    // The push radius grows with the animation, from 0 up to 7 units as the door
                    // fully opens.
                    float pushRadius = currentState.normalizedTime * 7f;

                    if (distanceFromDoor < pushRadius)
                    {
                        // Inside the push radius, the player is placed on the radius edge along
                        // the same line. For example, at 60% open the player is kept 4.2 units
                        // away.
                        PlayerScript.instance.transform.position = doorPos - ((Vector3)normalisedPToDDirection * pushRadius);
                    }
                }
            }
        }
    }
}
