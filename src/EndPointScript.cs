using System;
using UnityEngine;
/// <summary>
/// Level exit. Once activated, and when the player comes within detectionRadius of the offset
/// point, it pulls, spins and shrinks the player and then starts the level transition.
/// </summary>
public class EndPointScript : MonoBehaviour
{
    //If the end point has been activated.
    public bool activated = true;
    //The end point detection radius.
    public float detectionRadius = 2;
    //Offsets the detection posintion from the transform position.
    public Vector2 detectPosOffset;
    //If this is an end point for a level which will transition to the next island, and show the world map.
    public bool triggerWorldMapAndTransitionToNextIsland;
    //If the end point has alreay been triggered.
    bool beenTriggered = false;
    //How long this logic has been running since trigger.
    float triggeredTimer;
    //If it triggered the level transition yet.
    bool triggedLevelTransition;
    //Holds the triggered audio source, to play it when triggered.
    AudioSource triggeredAudio;
    //Rotation direction when triggered.
    float triggeredRotationDir = 1;

    //Called on the first frame after this instance has been created. (Similar to Awake)
    void Start()
    {
        //Only for end points that don't transition to the next island.
        if (!triggerWorldMapAndTransitionToNextIsland)
        {
            //Sets the end point visuals to false or true depending on whether lvl edit mode.
            if (LvlEditorScript.editMode)
            {
                // In edit mode, the play visuals are hidden. In play mode, the editor icon is
                // hidden instead. Island exits keep both.
                transform.Find("StartEndPointVisuals").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("Icon").gameObject.SetActive(false);
            }
        }
        //Gets the triggered audio component.
        triggeredAudio = GetComponent<AudioSource>();
    }

    //Called every frame.
    void Update()
    {

        //Only in play.
        if (!LvlEditorScript.editMode && activated)
        {
            // Distance is measured from the offset detection point, and the gizmo draws the same
            // point.
            var distToPlayer = Vector2.Distance(PlayerScript.instance.transform.position, transform.position + (Vector3)detectPosOffset);

            //If the player has not yet been triggered, and the distance to the player is less than the detection range.
            if (!beenTriggered && distToPlayer < detectionRadius)
            {
                //Decides the spin direction of the player based off its speed in x.
                triggeredRotationDir = (PlayerScript.instance.fakePhysics.speed.x > 0) ? -1 : 1;
                //Bumps the player up in speed in y a little bit.
                PlayerScript.instance.fakePhysics.speed += Vector3.up * UnityEngine.Random.Range(0.1f, 0.4f);
                //Resets the triggered timer.
                triggeredTimer = 0;
                //Randomises the pitch and volume of the triggered audio source.
                triggeredAudio.pitch = UnityEngine.Random.Range(0.8f, 1.1f);
                triggeredAudio.volume = UnityEngine.Random.Range(0.8f, 1f);
                //Plays the triggered audio.
                triggeredAudio.Play();
                //Sets the beentriggered flag to true.
                beenTriggered = true;
            }

            //If the player has triggred the end point.
            if (beenTriggered)
            {
                //Uses the triggered timer to track how long the end of the level has been running.
                triggeredTimer += RootScript.timescale;

                //After 30 frames, and the triggered level transistion has not yet triggered.
                if (!triggedLevelTransition && triggeredTimer > 30)
                {
                    // When the playlist can no longer advance, this branch loads the playlist's
                    // current level with both flags true.
                    if (!LvlBuilderScript.IncrementLevelInPlaylist())
                    {
                        RootScript.rootInstance.TransitionToLevel(LvlBuilderScript.GetLevelNameFromPlaylist(), true, true);
                    }
                    else
                    {
                        //We're still in the middle of a playlist, so we go to the next level in the playlist.

                        RootScript.rootInstance.TransitionToLevel(LvlBuilderScript.GetLevelNameFromPlaylist(), triggerWorldMapAndTransitionToNextIsland, false);
                    }

                    //Sets the triggered level transistion flag to true.
                    triggedLevelTransition = true;
                }

                //Does a bunch of stuffs to the player to display physics.
                PlayerScript.instance.disableGravityTimer = 2;
                // These player flags are set again every frame until the scene changes, so nothing
                // else can undo them while the exit plays.
                PlayerScript.instance.disableCollision = true;
                PlayerScript.instance.dontAllowDeath = true;
                PlayerScript.instance.disableAllInput = true;
                PlayerScript.instance.hideAmmoHud = true;
                // Pulls the player toward the detection point, while the decay below keeps the
                // motion from overshooting for long.
                PlayerScript.instance.fakePhysics.speed += Dampen.DampAdd((transform.position + (Vector3)detectPosOffset) - PlayerScript.instance.transform.position, PlayerScript.instance.fakePhysics.speed, 0.05f);
                //Player speed decay.
                PlayerScript.instance.fakePhysics.speed *= Mathf.Pow(0.92f, RootScript.timescale);
                // The spin speed ramps from 0 to 10 degrees per unit of timescale over the first
                // 30 units of the timer.
                PlayerScript.instance.transform.rotation *= Quaternion.Euler(0, 0, Mathf.Clamp01(triggeredTimer / 30f) * 10 * triggeredRotationDir * RootScript.timescale);
                // The scale goes from 1.05 down to 0.05 over 60 units of the timer, and then stays
                // there.
                PlayerScript.instance.transform.localScale = Vector3.one * (1.05f - Mathf.Clamp01(triggeredTimer / 60f));
            }
        }
    }

    /// <summary>
    /// Only drawn when selected in the editor, and shows the detection circle at the offset point.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position + (Vector3)detectPosOffset, detectionRadius);
    }
}
