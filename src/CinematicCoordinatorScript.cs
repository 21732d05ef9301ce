/*
 * Moves between the gameplay camera and a cinematic close-up while a character speaks or the
 * player dies. Trigger, TriggerDeadZoomIn and SaySomethingCool set the focus point, the camera
 * target and zoomIn. LateUpdate then moves zoomTransition between 0 and 1 and drags both cameras
 * along. Above 0.5 it shows the close-up once and pauses the game every frame. Falling back to 0.5
 * or below hides the close-up and closes the speech. Mode changes and checkpoint loads hide the
 * cinematic.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CinematicCoordinatorScript : MonoBehaviour
{
    public static CinematicCoordinatorScript instance;

    public bool zoomIn;

    public string[] coolSayings;
    /// <summary>
    /// -1 means no saying was picked yet. The first call starts at a random index and then steps
    /// forward, so the sayings cycle in order. With 3 sayings and a roll of 2, index 0 is said
    /// first.
    /// </summary>
    int coolSayingNr = -1;

    GameObject cinematicPlayer;
    Camera cinematicCam;
    internal float zoomTransition;
    bool zoomTransitionDoOnce;

    internal bool deadAnim;

    UniversalAdditionalCameraData cinematicCamAdittionalData;

    Vector3 cinematicCamStartPos;
    Vector3 cinematicCamTargetPos;
    bool showSatan;
    

    Vector3 worldPosZoomInPos;

    public void SaySomethingCool()
    {
        if (coolSayingNr == -1)
        {
            coolSayingNr = Random.Range(0, coolSayings.Length);
        }

        coolSayingNr = (int)Mathf.Repeat(coolSayingNr + 1, coolSayings.Length);
        Trigger(coolSayings[coolSayingNr], null, PlayerScript.instance.transform.position);
    }

    /// <summary>
    /// Death zoom: no speech, a fixed camera spot and no sad face. deadAnim makes the character
    /// script skip its talking sounds.
    /// </summary>
    public void TriggerDeadZoomIn()
    {
        CinematicCharacterScript.instance.ResetFace();
        showSatan = false;
        deadAnim = true;
        cinematicCamTargetPos = new Vector3(0.27f, 0.8f, -0.99f);
        worldPosZoomInPos = PlayerScript.instance.transform.position;

        CinematicCharacterScript.instance.sadFace = false;

        zoomIn = true;
    }

    /// <summary>
    /// Aiming at the satan moves the camera target 10 units right and the focus 10 units left. If
    /// the zoom is already past half, the view is switched here, since LateUpdate only switches
    /// when crossing.
    /// </summary>
    public void Trigger(string txtToSpeak, SpeechTriggerScript speechTrigger, Vector3 focusPos, bool focusOnSatan = false)
    {
        deadAnim = false;

        showSatan = focusOnSatan;

        worldPosZoomInPos = focusPos;

        if (showSatan == true)
        {
            cinematicCamTargetPos = cinematicCamStartPos + Vector3.right * 10;

            worldPosZoomInPos -= Vector3.right * 10;

            CinematicCharacterScript.satanInstance.sadFace = false;
            CinematicCharacterScript.satanInstance.sadFaceBlend = 0;
        }
        else
        {
            cinematicCamTargetPos = cinematicCamStartPos;
            CinematicCharacterScript.instance.sadFace = false;
            CinematicCharacterScript.instance.sadFaceBlend = 0;

            CinematicCharacterScript.instance.theAnimator.SetBool("ReadyGuns", true);
        }

        if (zoomTransition >= 0.5f)
        {
            ShowCinematic(true);
        }

        SpeechScript.instance.Speak(txtToSpeak, speechTrigger);

        zoomIn = true;
    }

    /// <summary>
    /// In satan mode the gameplay player stays visible and the high-res player is hidden. Otherwise
    /// the high-res player replaces the gameplay one. Post-processing is turned on for only one of
    /// the two cameras.
    /// </summary>
    void ShowCinematic(bool doShow)
    {
        if (showSatan == true)
        {
            PlayerScript.instance.SetVisibility(true);
            CinematicCharacterScript.satanInstance.gameObject.SetActive(doShow);
            cinematicPlayer.SetActive(false);
        }
        else
        {
            PlayerScript.instance.SetVisibility(!doShow);
            cinematicPlayer.SetActive(doShow);
            CinematicCharacterScript.satanInstance.gameObject.SetActive(false);
        }

        cinematicCam.gameObject.SetActive(doShow);
        
        cinematicCamAdittionalData.renderPostProcessing = doShow;
        CameraScript.additionalCameraData.renderPostProcessing = !doShow;
    }

    void enterEditMode()
    {
        ShowCinematic(false);

        ResetValues();
    }

    void enterPlayMode()
    {
        ShowCinematic(false);
        ResetValues();
    }

    /// <summary>
    /// Only clears the zoom state; callers hide the cinematic first.
    /// </summary>
    void ResetValues()
    {
        zoomIn = false;

        zoomTransition = 0;

        zoomTransitionDoOnce = false;
    }

    void Awake()
    {
        instance = this;
    }

    void CheckpointLoad()
    {
        ShowCinematic(false);
    }

    /// <summary>
    /// Finds the children, stores the camera's resting spot, hides everything and registers for
    /// level builder and checkpoint events.
    /// </summary>
    void Start()
    {
        cinematicPlayer = transform.Find("HighResPlayer").gameObject;
        cinematicCam = transform.Find("CinematicPlayerCamera").GetComponent<Camera>();
        cinematicCamStartPos = cinematicCamTargetPos = cinematicCam.transform.localPosition;
       

        cinematicCamAdittionalData = cinematicCam.GetComponent<UniversalAdditionalCameraData>();

        ShowCinematic(false);

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);

        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoad);
    }

    void LateUpdate()
    {
        // Without a zoom, the cinematic camera copies the main camera's offset from the focus
        // point.
        Vector3 posOffset = CameraScript.mainCamera.transform.position - worldPosZoomInPos;
        cinematicCam.transform.localPosition = new Vector3(posOffset.x, posOffset.y, posOffset.z);

        if (zoomIn || zoomTransition > 0)
        {
            // It changes by 0.1 per unit, so a full zoom takes 10 units. The main camera is set
            // back to the focus point plus the lerped offset, so both cameras stay matched.
            zoomTransition = Mathf.Clamp01(zoomTransition + (zoomIn ? 0.1f : -0.1f) * RootScript.unscaledTimescale);

            cinematicCam.transform.localPosition = Vector3.Lerp(cinematicCam.transform.localPosition, cinematicCamTargetPos, zoomTransition);

            CameraScript.mainCamera.transform.position = worldPosZoomInPos + new Vector3(cinematicCam.transform.localPosition.x, cinematicCam.transform.localPosition.y, cinematicCam.transform.localPosition.z);
        }

        // The do-once flag makes the switch happen a single time per crossing; Pause is called on
        // every frame above the midpoint.
        if (zoomTransition > 0.5f)
        {
            if (!zoomTransitionDoOnce)
            {
                ShowCinematic(true);

                zoomTransitionDoOnce = true;
            }

            RootScript.rootInstance.Pause();
        }
        else
        {
            // Undoes the switch only if it happened, and closes the speech.
            if (zoomTransitionDoOnce)
            {
                ShowCinematic(false);
                SpeechScript.instance.CloseSpeech();
                zoomTransitionDoOnce = false;
            }
        }
    }
}
