/*
 * Plays a scripted intro sequence. In play mode it pins the main camera to the animated "FakeCam"
 * child and keeps the player locked each frame: no input, no death, facing one way, ammo HUD and
 * laser sight hidden. It also watches two public flags. When triggerZoomIn is set, it starts a
 * cinematic speech; once the speech and zoom have ended, it advances the level playlist and loads
 * the next level. When finishTutorialIntro is set, it restores the default audio mix, fades in and
 * deactivates its own object. The level builder's edit and play events restart "Intro_Sequence"
 * from frame 0, paused in edit mode and running in play mode.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;



public class IntroScript : MonoBehaviour
{
    public bool hideLevelOnWorldMap = true;

    /// <summary>
    /// Set by the most recently awoken intro. IntroTextTyperScript plays typingSound through this
    /// reference.
    /// </summary>
    public static IntroScript instance;

    public bool triggerZoomIn;
    /// <summary>
    /// Makes the speech trigger fire once. enterEditMode clears it together with triggerZoomIn, so
    /// the next play session can trigger it again.
    /// </summary>
    bool triggerZoomInDoOnce;

    public bool finishTutorialIntro;
    bool finishTutorialIntroDoOnce;

    Transform fakeCam;

    Animator theAnimator;

    /// <summary>
    /// Set once the level transition has been requested, so it is never issued twice. Nothing here
    /// resets it.
    /// </summary>
    bool beenTriggered;

    internal AudioSource typingSound;

    void enterEditMode()
    {
        theAnimator.Play("Intro_Sequence", 0, 0.0f);
        theAnimator.speed = 0;
        triggerZoomIn = triggerZoomInDoOnce = false;
    }

    void enterPlayMode()
    {
        theAnimator.Play("Intro_Sequence", 0, 0.0f);
        theAnimator.speed = 1;
    }

    void Awake()
    {
        instance = this;
        // Fetched in Awake rather than Start, so it is already set when IntroTextTyperScript's
        // Update first reaches it through instance.
        typingSound = GetComponent<AudioSource>();
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    void Start()
    {
        fakeCam = transform.Find("FakeCam");

        theAnimator = GetComponent<Animator>();
        // The sequence starts frozen. Only enterPlayMode sets the speed back to 1.
        theAnimator.speed = 0;

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

        PlayerScript.instance.hideAmmoHud = true;
        PlayerScript.instance.hideLaserSight = true;

        LvlBuilderScript.instance.visualStyle = 0;
        LvlBuilderScript.instance.hideOnMap = hideLevelOnWorldMap;
    }

    bool haveTriggeredAudioMixSnapshot;
    void LateUpdate()
    {
        if (!LvlEditorScript.editMode)
        {
            // The cinematic audio snapshot is entered once, on the first play-mode LateUpdate,
            // over 0.5 seconds.
            if (!haveTriggeredAudioMixSnapshot)
            {
                SFX.instance.theAudioMixer.FindSnapshot("CinematicCloseUp").TransitionTo(0.5f);
                haveTriggeredAudioMixSnapshot = true;
            }
            // Copied in LateUpdate, after the Animator has moved FakeCam this frame, so the camera
            // does not lag a frame behind the animation.
            CameraScript.instance.transform.position = fakeCam.transform.position;
            // Cleared when this frame hands control elsewhere (level transition or tutorial
            // finish), so the player lock below is skipped on that frame.
            bool cont = true;

            if (triggerZoomIn)
            {
                if (!triggerZoomInDoOnce)
                {
                    CinematicCoordinatorScript.instance.Trigger(LocalizationManager.GetTranslation("pSpeech0"), null, PlayerScript.instance.transform.position, false);
                    triggerZoomInDoOnce = true;
                }

                // The transition waits until the speech has closed and the cinematic zoom has
                // ended. beenTriggered limits it to one request.
                if (!SpeechScript.instance.activated && !CinematicCoordinatorScript.instance.zoomIn && !beenTriggered)
                {
                    cont = false;
                    RootScript.disableChallenges = true;
                    // The playlist index is advanced before the name is read, so the name that
                    // gets loaded is the next level's.
                    LvlBuilderScript.IncrementLevelInPlaylist();
                    RootScript.rootInstance.TransitionToLevel(LvlBuilderScript.GetLevelNameFromPlaylist(), true);
                    CameraScript.zoomOutAtStart = true;
                    beenTriggered = true;
                }
            }

            if (finishTutorialIntro && !finishTutorialIntroDoOnce)
            {
                cont = false;
                CameraScript.zoomOutAtStart = true;
                CameraScript.instance.CenterOnPlayer();
                RootScript.rootInstance.FadeInFromBlack(0.3f, 1);
                SFX.instance.theAudioMixer.FindSnapshot("Default").TransitionTo(2);
                // Deactivating the object stops further LateUpdate calls, so the player lock is
                // not applied again after this.
                gameObject.SetActive(false);

                finishTutorialIntroDoOnce = true;
            }

            // Reapplied every frame, so any change to these player flags made elsewhere is
            // overridden while the intro runs.
            if (cont)
            {
                PlayerScript.instance.hideAmmoHud = true;
                PlayerScript.instance.hideLaserSight = true;
                PlayerScript.instance.disableAllInput = true;
                PlayerScript.instance.FaceDir(true);

                PlayerScript.instance.dontAllowDeath = true;
            }
        }
    }
}
