/*
 * Animates a close-up character's face, head and talking sounds each frame, for either the
 * ordinary character or the satan one, chosen by isSatan. LateUpdate talks while SpeechScript has
 * speech time left or openings queued by OpenMouthNrOfTimes. Each time the mouth fully closes it
 * rolls a new syllable: mouth size and speed, mouth shapes, sometimes brows and head pose, and a
 * sound. When not talking, two idle timers retarget the pose now and then. All values are smoothed
 * toward their targets and written as blend shape weights and rotations; sadFace, set from
 * outside, overrides most of them. Start must have found the child objects before LateUpdate can
 * run.
 */
using UnityEngine;

public class CinematicCharacterScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake for the character without isSatan; satanInstance holds the other one, so the
    /// coordinator can reach both.
    /// </summary>
    public static CinematicCharacterScript instance;

    public static CinematicCharacterScript satanInstance;

    SkinnedMeshRenderer theSkinnedMeshRenderer;

    /// <summary>
    /// Target opening, about 0 to 1. While talking it drops by mouthMoveSpeed after the hold in
    /// mouthCloseTimer, and reaching 0 or less starts the next syllable.
    /// </summary>
    float mouthOpenAmount;
    float mouthMoveSpeed;
    float mouthOpenAmountSmoothed;
    /// <summary>
    /// Hold time before the mouth starts closing, in RootScript.unscaledTimescale units. It is
    /// rolled from -10 to 20, so a negative roll means no hold.
    /// </summary>
    float mouthCloseTimer;

    float mouthOShapeTarget;
    float mouthOShape;
    float mouthEShapeTarget;
    float mouthEShape;

    /// <summary>
    /// Attitude drives blend shape 1; the target fades down to 0 every frame unless it is set
    /// again.
    /// </summary>
    float mouthAttitudeTarget;
    float mouthAttitude;
    float mouthAttitudeBlendSpeed;

    /// <summary>
    /// Counts down in both modes; while talking, brows, mouth attitude and head pose are only
    /// retargeted once it is used up.
    /// </summary>
    float eyebrowTimer;
    float eyebrowBlendSpeed;
    float eyebrowLTarget;
    float eyebrowL;
    float eyebrowRTarget;
    float eyebrowR;

    /// <summary>
    /// Each line's starting world right axis is stored in Start and put back at the end of every
    /// LateUpdate, so the lines keep that direction however the body moves.
    /// </summary>
    Transform satanCarryLine1;
    Vector3 satanCarryLine1StartRight;
    Transform satanCarryLine2;
    Vector3 satanCarryLine2StartRight;

    Transform head;

    /// <summary>
    /// Euler offset multiplied onto the head bone's local rotation every LateUpdate;
    /// headRotExtraOffset adds per-syllable jitter or idle sway on top.
    /// </summary>
    Vector3 headRotOffset;
    Vector3 headRotExtraOffset;
    Vector3 headRotOffsetTarget;
    /// <summary>
    /// The character's rest pose, taken in Start; targetRot and the bobbing position are built
    /// around it.
    /// </summary>
    Vector3 startRot;
    Vector3 targetRot;
    Vector3 extraRot;
    Vector3 startPos;

    internal Animator theAnimator;

    /// <summary>
    /// The four vowel sources are only played for the satan character, each with a smoothed volume
    /// moving toward its own target.
    /// </summary>
    AudioSource audioO;
    float audioOVolume;
    float audioOVolumeTarget;
    AudioSource audioE;
    float audioEVolume;
    float audioEVolumeTarget;
    AudioSource audioA;
    float audioAVolume;
    float audioAVolumeTarget;
    AudioSource audioM;
    float audioMVolume;
    float audioMVolumeTarget;
    /// <summary>
    /// Plays one random clip from startSounds per syllable for the non-satan character.
    /// </summary>
    AudioSource audioStartSound;
    float audioStartSoundVolume;

    public AudioClip[] startSounds;

    /// <summary>
    /// Sampled at speech progress from 0 to 1 to raise pitch as the speech goes on.
    /// </summary>
    public AnimationCurve speechAudioCurve;

    /// <summary>
    /// Set true in LateUpdate whenever speech or queued openings exist; cleared only at a syllable
    /// boundary, so a started syllable always finishes.
    /// </summary>
    bool doTalk;

    /// <summary>
    /// Idle retarget timers; they only count down while not talking.
    /// </summary>
    float idleTimer1;
    float idleTimer2;

    int timesToOpenMouth;
    float timesToOpenMouthOpenAmount;
    float timesToOpenMouthSpeed;

    /// <summary>
    /// Adds to any openings already queued, and every queued opening uses the latest amount and
    /// speed. Zeroing the hold lets the current mouth start closing at once. Setting both idle
    /// timers to 180 delays idle retargeting, and the sad-face mouth tremble and sniffles, after
    /// the openings end.
    /// </summary>
    public void OpenMouthNrOfTimes(int nr, float openMouthAmount, float speed)
    {
        timesToOpenMouth += nr;
        mouthCloseTimer = 0;
        timesToOpenMouthOpenAmount = openMouthAmount;
        timesToOpenMouthSpeed = speed;

        idleTimer1 = idleTimer2 = 180;
    }

    /// <summary>
    /// A null audioO means Start has not run yet, and then none of the sources have been found.
    /// </summary>
    private void OnDisable()
    {
        if (audioO != null)
        {
            audioO.Stop();
            audioA.Stop();
            audioE.Stop();
            audioM.Stop();
            audioStartSound.Stop();
        }
    }

    /// <summary>
    /// Clears talking, expression and head targets. sadFace, sadFaceBlend, the sniffle timer, the
    /// rest pose and the smoothed audio volumes are kept. The idle timers end at 0, so the next
    /// idle frame retargets at once.
    /// </summary>
    public void ResetFace()
    {
        mouthOpenAmount = 0;
        mouthMoveSpeed = 0;
        mouthOpenAmountSmoothed = 0;
        mouthCloseTimer = 0;
        mouthOShapeTarget = 0;
        mouthOShape = 0;
        mouthEShapeTarget = 0;
        mouthEShape = 0;
        mouthAttitudeTarget = 0;
        mouthAttitude = 0;
        mouthAttitudeBlendSpeed = 0;
        eyebrowTimer = 0;
        eyebrowBlendSpeed = 0;
        eyebrowLTarget = 0;
        eyebrowL = 0;
        eyebrowRTarget = 0;
        eyebrowR = 0;
        headRotOffset = Vector3.zero;
        headRotExtraOffset = Vector3.zero;
        headRotOffsetTarget = Vector3.zero;
        targetRot = Vector3.zero;
        extraRot = Vector3.zero;
        doTalk = false;
        idleTimer1 = 0;
        idleTimer2 = 0;
        timesToOpenMouth = 0;
        timesToOpenMouthOpenAmount = 0;
        timesToOpenMouthSpeed = 0;
    }

    /// <summary>
    /// isSatan, set in the inspector, picks which static slot this object fills; a later object of
    /// the same kind replaces an earlier one.
    /// </summary>
    void Awake()
    {
        if (isSatan)
        {
            satanInstance = this;
        }
        else
        {
            instance = this;
        }

        theAnimator = GetComponent<Animator>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Finds parts by fixed paths: the Head mesh child, the Armature/Body/Head bone, and
        // Audio/O, E, A, M and Start under the parent. If any is missing, this throws.
        theSkinnedMeshRenderer = transform.Find("Head").GetComponent<SkinnedMeshRenderer>();

        head = transform.Find("Armature/Body/Head");

        // targetRot starts at rest so the first frames do not turn the body.
        startRot = targetRot = transform.localRotation.eulerAngles;
        startPos = transform.localPosition;

        audioO = transform.parent.Find("Audio/O").GetComponent<AudioSource>();
        audioE = transform.parent.Find("Audio/E").GetComponent<AudioSource>();
        audioA = transform.parent.Find("Audio/A").GetComponent<AudioSource>();
        audioM = transform.parent.Find("Audio/M").GetComponent<AudioSource>();
        audioStartSound = transform.parent.Find("Audio/Start").GetComponent<AudioSource>();

        if (isSatan)
        {
            satanCarryLine1 = transform.Find("Armature/Body/HighResSatan_Line_L");
            satanCarryLine2 = transform.Find("Armature/Body/HighResSatan_Line_R");

            satanCarryLine1StartRight = satanCarryLine1.right;
            satanCarryLine2StartRight = satanCarryLine2.right;
        }

        // Registers with the checkpoint handler.
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    /// <summary>
    /// Runs after Unity's animation update, so the head offset below is applied on top of this
    /// frame's animated pose.
    /// </summary>
    void LateUpdate()
    {
        if (SpeechScript.instance != null)
        {
            if (SpeechScript.instance.speechTimer > 0 || timesToOpenMouth > 0)
            {
                doTalk = true;
            }
        }

        if (doTalk)
        {
            //CheckSpeechTimer
            if (isSatan && SpeechScript.instance != null && SpeechScript.instance.speechTimer / SpeechScript.instance.initialSpeechTimer < 0.5f)
            {
                // Raised once the satan's speech timer is below half its starting value; nothing
                // here lowers it again.
                theAnimator.SetBool("FingerUp", true);
            }

            // The mouth holds while mouthCloseTimer is above 0, then closes by mouthMoveSpeed each
            // unit.
            if (mouthCloseTimer <= 0)
            {
                mouthOpenAmount -= mouthMoveSpeed * RootScript.unscaledTimescale;
            }
            else
            {
                mouthCloseTimer -= RootScript.unscaledTimescale;
            }

            // A syllable boundary: the mouth reached 0 or below.
            if (mouthOpenAmount <= 0) //Releaxed while talking
            {
                //Things to run when the mouth has closed all the way
                if (timesToOpenMouth > 0)
                {
                    timesToOpenMouth--;
                    // Queued opening: speed = 0.025 + 0.1 × speed, so speed 1 gives 0.125 per
                    // unit, and an amount of 0.5 closes in 4 units after its hold.
                    mouthOpenAmount = timesToOpenMouthOpenAmount;
                    mouthMoveSpeed = 0.025f + 0.1f * timesToOpenMouthSpeed;
                }
                else
                {
                    // A random syllable opens 0.3 to 1. At the slowest speed, 0.025, an opening of
                    // 1 takes 40 units to close.
                    mouthOpenAmount = Random.Range(0.3f, 1f);
                    mouthMoveSpeed = Random.Range(0.025f, 0.125f);
                }

                if (SpeechScript.instance != null)
                {
                    // The only place talking stops: no speech time left and no queued openings.
                    if (SpeechScript.instance.speechTimer <= 0 && timesToOpenMouth <= 0)
                    {
                        doTalk = false;
                    }
                }

                // Rolls from -10 to 20 hold; one third of the range gives no hold.
                mouthCloseTimer = Random.Range(-10f, 20f);
                // Range(-2, 1) clamps to 0 two thirds of the time. E then gets a random share of
                // what O leaves, and is 0 half the time.
                mouthOShapeTarget = Mathf.Clamp01(Random.Range(-2f, 1f));
                mouthEShapeTarget = Mathf.Clamp01((1 - mouthOShapeTarget) * Random.Range(-1f, 1f));

                //Talking sound

                if (doTalk && !CinematicCoordinatorScript.instance.deadAnim)
                {
                    // Talking sounds only play while talking continues and the coordinator is not
                    // in its death zoom.
                    if (isSatan)
                    {
                        // The satan keeps all four vowel loops running and only shifts which one
                        // is loud.
                        if (!audioO.isPlaying)
                        {
                            audioO.Play();
                        }
                        if (!audioA.isPlaying)
                        {
                            audioA.Play();
                        }
                        if (!audioE.isPlaying)
                        {
                            audioE.Play();
                        }
                        if (!audioM.isPlaying)
                        {
                            audioM.Play();
                        }

                        // Silences every target, then picks one of the four vowels with equal
                        // chance and gives it a target of 0.6 to 1.
                        audioOVolumeTarget = 0;
                        audioAVolumeTarget = 0;
                        audioEVolumeTarget = 0;
                        audioMVolumeTarget = 0;

                        float val = Random.value;

                        if (val <= 0.25f)
                        {
                            audioOVolumeTarget = Random.Range(0.6f, 1f);
                            audioO.volume = audioOVolumeTarget * 0.5f;
                        }
                        else if (val <= 0.5f)
                        {
                            audioAVolumeTarget = Random.Range(0.6f, 1f);
                            audioA.volume = audioAVolumeTarget * 0.5f;
                        }
                        else if (val <= 0.75f)
                        {
                            audioEVolumeTarget = Random.Range(0.6f, 1f);
                            audioE.volume = audioEVolumeTarget * 0.5f;
                        }
                        else
                        {
                            audioMVolumeTarget = Random.Range(0.6f, 1f);
                            audioM.volume = audioMVolumeTarget * 0.5f;
                        }
                    }
                    else
                    {
                        // The other character stops the vowel loops and restarts the start source
                        // with a random clip. startSounds must hold at least one clip, or the
                        // index throws.
                        if (audioO.isPlaying)
                        {
                            audioO.Stop();
                        }

                        if (audioA.isPlaying)
                        {
                            audioA.Stop();
                        }

                        if (audioE.isPlaying)
                        {
                            audioE.Stop();
                        }

                        if (audioM.isPlaying)
                        {
                            audioM.Stop();
                        }

                        audioStartSound.clip = startSounds[Random.Range(0, startSounds.Length)];
                        // Used later as a factor with mouthOpenAmountSmoothed, so this sound fades
                        // out as the mouth closes.
                        audioStartSoundVolume = Random.Range(0.7f, 1f);
                        audioStartSound.Play();
                    }
                }

                // Retargets brows, attitude and head, then waits 20 to 90 units before doing it
                // again.
                if (eyebrowTimer <= 0)
                {
                    // Both brows share a base, which is 0 for a fifth of the rolls, plus their own
                    // 0 to 0.1 lift, so they differ a little.
                    eyebrowLTarget = eyebrowRTarget = Mathf.Clamp01(Random.Range(-0.25f, 1f));
                    eyebrowRTarget += Random.Range(0f, 0.1f);
                    eyebrowLTarget += Random.Range(0f, 0.1f);

                    eyebrowBlendSpeed = Random.Range(0.005f, 0.35f);

                    eyebrowTimer = Random.Range(20f, 90f);
                    mouthAttitudeTarget = Mathf.Clamp01(Random.Range(-1f, 0.75f));
                    mouthAttitudeBlendSpeed = Random.Range(0.025f, 0.3f);

                    // The body turns within ±3° of rest; the head offset pitches -5° to 12° and
                    // turns up to ±10° on the other axes.
                    targetRot = startRot + new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 3f), Random.Range(-3f, 3f));
                    headRotOffsetTarget = new Vector3(Random.Range(-5f, 12f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
                }

                // Fresh small jitter for each syllable.
                headRotExtraOffset = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), Random.Range(-2f, 2f));
                extraRot = new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), Random.Range(-2f, 2f));

                // Small bumps to the current values, so each syllable moves the brows and mouth a
                // little.
                eyebrowR += Random.Range(0f, 0.025f);
                eyebrowL += Random.Range(0f, 0.025f);
                eyebrowRTarget = Mathf.Clamp01(eyebrowRTarget + Random.Range(-0.05f, 0.05f));
                eyebrowLTarget = Mathf.Clamp01(eyebrowLTarget + Random.Range(-0.05f, 0.05f));
                mouthAttitude += Random.Range(0f, 0.025f);
            }

            // While talking, the idle bob is pulled back toward the rest position.
            transform.localPosition = Dampen.DampUnscaled(startPos, transform.localPosition, 0.3f);
        }
        // Not an else: when talking stopped this frame, the idle code runs in the same frame.
        if (!doTalk)
        {
            // Closes at 0.01 per unit; vowel targets are silenced only once fully closed.
            if (mouthOpenAmount > 0)
            {
                mouthOpenAmount = Mathf.Clamp01(mouthOpenAmount - 0.01f * RootScript.unscaledTimescale);
            }
            else
            {
                audioOVolumeTarget = 0;
                audioAVolumeTarget = 0;
                audioEVolumeTarget = 0;
                audioMVolumeTarget = 0;
            }

            idleTimer1 -= RootScript.unscaledTimescale;
            idleTimer2 -= RootScript.unscaledTimescale;
            // Idle retarget: a body sway of at most ±0.25° per axis, a wider head turn, lower
            // brows, and mostly closed mouth shapes; the next retarget comes in 90 to 180 units.
            if (idleTimer1 <= 0)
            {
                targetRot = startRot + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 0.25f;
                headRotOffsetTarget = new Vector3(Random.Range(-4f, 8f), Random.Range(-13f, 13f), Random.Range(-5f, 5f));

                eyebrowLTarget = eyebrowRTarget = Mathf.Clamp01(Random.Range(-0.25f, 0.5f));
                eyebrowRTarget += Random.Range(0f, 0.1f);
                eyebrowLTarget += Random.Range(0f, 0.1f);

                eyebrowBlendSpeed = Random.Range(0.005f, 0.35f);

                //These values drastically change the smiles and shapes of the mouth

                mouthOShapeTarget = Mathf.Clamp01(Random.Range(-2f, 0.3f));
                mouthEShapeTarget = Mathf.Clamp01((1 - mouthOShapeTarget) * Random.Range(-1f, 0.3f));

                idleTimer1 = Random.Range(90f, 180f);
            }

            // Every 60 to 200 units, a new attitude and a small opening, which is nonzero only
            // about 23% of the time since only 0.3 of the 1.3 range is above 0.
            if (idleTimer2 <= 0)
            {
                mouthAttitudeTarget = Mathf.Clamp01(Random.Range(-1f, 0.75f));
                mouthAttitudeBlendSpeed = Random.Range(0.025f, 0.3f);

                mouthOpenAmount = Mathf.Clamp01( Random.Range(-1f, 0.3f));

                idleTimer2 = Random.Range(60f, 200f);
            }

            // A 0.005 vertical bob at 0.9 rad/s. Head and body sway at the same rate, with phase
            // shifts of -0.5 and -0.75.
            transform.localPosition = Dampen.DampUnscaled(startPos + Vector3.up * Mathf.Sin(Time.unscaledTime * 0.9f) * 0.005f, transform.localPosition, 0.2f);
            headRotExtraOffset = new Vector3(Mathf.Sin(-0.5f + Time.unscaledTime * 0.9f) * 2, 0, 0);
            extraRot = new Vector3(Mathf.Sin(-0.75f + Time.unscaledTime * 0.9f) * 2, 0, 0);
        }

        // Targets sink each frame by 0.0008 + speed × 0.0125 per unit. Speed 0.2 gives 0.0033, so
        // a target of 1 reaches 0 in about 300 units.
        eyebrowLTarget = Mathf.Clamp01(eyebrowLTarget - (0.0008f + eyebrowBlendSpeed * 0.0125f) * RootScript.unscaledTimescale);
        eyebrowRTarget = Mathf.Clamp01(eyebrowRTarget - (0.0008f + eyebrowBlendSpeed * 0.0125f) * RootScript.unscaledTimescale);
        mouthAttitudeTarget = Mathf.Clamp01(mouthAttitudeTarget - (0.0008f + mouthAttitudeBlendSpeed * 0.0125f) * RootScript.unscaledTimescale);

        if (eyebrowTimer > 0) eyebrowTimer -= RootScript.unscaledTimescale;

        // The sad face ramps in with damping plus a clamped 0.001 step per unit.
        if (sadFace)
        {
            if (sadFaceBlend < 1)
            {
                sadFaceBlend = Dampen.DampUnscaled(1, sadFaceBlend, 0.025f);
                sadFaceBlend = Mathf.Clamp01(sadFaceBlend + 0.001f * RootScript.unscaledTimescale);
            }

            // Forced to 0 every frame, overriding talk and idle choices until a sniffle sets it.
            mouthAttitudeTarget = 0;

            if (idleTimer1 <= 0)
            {
                // Only when idle has not been put off: the mouth trembles between -0.2 and 0.4.
                mouthOpenAmount = 0.1f + Mathf.Sin(Time.unscaledTime * 0.5f) * 0.3f;
            }
            // Random jitter added to the smoothed value before it is smoothed below.
            mouthOpenAmountSmoothed += Random.Range(0f, 0.03f);

            // Shrinks by 90% every frame, so the shape targets collapse toward 0 within a few
            // frames.
            mouthOShapeTarget *= 0.1f;
            mouthEShapeTarget *= 0.1f;
            // Rerolled every frame, so the brows flicker, the left one higher.
            eyebrowLTarget = Random.Range(0.3f, 0.4f);
            eyebrowRTarget = Random.Range(0f, 0.1f);

            // A fixed, downcast head pose.
            targetRot = startRot;
            headRotOffsetTarget = new Vector3(1.8f, 0, 7.3f);

            headRotExtraOffset *= 0.25f;
            extraRot *= 0.25f;

            // sniffleTimer starts at -999, below any threshold, so the first sad idle frame arms
            // it with 280 to 399 units. After it crosses 0, each frame shows a sniffle until the
            // timer falls below a threshold rolled from -30 to -10 each frame; then it is armed
            // again.
            if (idleTimer1 <= 0)
            {
                sniffleTimer -= RootScript.unscaledTimescale;
                if (sniffleTimer < 0)
                {
                    if (sniffleTimer < Random.Range(-30f, -10f))
                    {
                        // Integer arguments, so this is 280 to 399 in whole units.
                        sniffleTimer = Random.Range(280, 400);
                        mouthAttitudeBlendSpeed = 0.1f;
                    }
                    else
                    {
                        mouthAttitudeTarget = Random.Range(0.2f, 0.5f);
                        mouthAttitudeBlendSpeed = Random.Range(0.1f, 0.3f);

                        mouthOpenAmount = 0;

                        eyebrowLTarget = Random.Range(0f, 0.8f);
                        eyebrowRTarget = Random.Range(0f, 0.6f);
                    }
                }
            }
        }
        else if (sadFaceBlend > 0)
        {
            // Fades out with stronger damping than it fades in.
            sadFaceBlend = Dampen.DampUnscaled(0, sadFaceBlend, 0.1f);
            sadFaceBlend = Mathf.Clamp01(sadFaceBlend - 0.001f * RootScript.unscaledTimescale);
        }

        // Every face value is smoothed toward its target here; the brows use the speed from their
        // last retarget.
        mouthAttitude = Dampen.DampUnscaled(mouthAttitudeTarget, mouthAttitude, mouthAttitudeBlendSpeed);

        mouthOpenAmountSmoothed = Dampen.DampUnscaled(mouthOpenAmount, mouthOpenAmountSmoothed, 0.3f);

        mouthOShape = Dampen.DampUnscaled(mouthOShapeTarget, mouthOShape, 0.1f);
        mouthEShape = Dampen.DampUnscaled(mouthEShapeTarget, mouthEShape, 0.1f);

        eyebrowR = Dampen.DampUnscaled(eyebrowRTarget, eyebrowR, eyebrowBlendSpeed);
        eyebrowL = Dampen.DampUnscaled(eyebrowLTarget, eyebrowL, eyebrowBlendSpeed);

        /*
           [0] mouthOpen
           [1] mouthAttitude
           [2] mouthO
           [3] mouthE
           [4] eyebrowRaiseR
           [5] eyebrowRaiseL
           [6] angryL
           [7] angryR
        */

        theSkinnedMeshRenderer.SetBlendShapeWeight(0, mouthOpenAmountSmoothed * 100);
        // Values of about 0 to 1 become Unity's 0 to 100 blend shape weights.
        theSkinnedMeshRenderer.SetBlendShapeWeight(1, mouthAttitude * 100);
        theSkinnedMeshRenderer.SetBlendShapeWeight(2, mouthOShape * 100);
        theSkinnedMeshRenderer.SetBlendShapeWeight(3, mouthEShape * 100);
        theSkinnedMeshRenderer.SetBlendShapeWeight(4, eyebrowR * 100);
        theSkinnedMeshRenderer.SetBlendShapeWeight(5, eyebrowL * 100);
        // At rest, shape 6 swings 0 to 10 and shape 7 swings 0 to 5, out of phase; at full
        // sadFaceBlend they are 100 and 0.
        theSkinnedMeshRenderer.SetBlendShapeWeight(6, Mathf.Lerp((1 + Mathf.Sin(Time.unscaledTime)) / 2 * 10, 100, sadFaceBlend));
        theSkinnedMeshRenderer.SetBlendShapeWeight(7, Mathf.Lerp((1 + Mathf.Cos(Time.unscaledTime)) / 2 * 5, 0, sadFaceBlend));

        // Progress = 1 - timer/initial; a starting time of 0 is replaced by 0.01 so it never
        // divides by zero. For example, 3 left of 4 gives 0.25.
        float speechProgresstimeForAudioCurve = speechAudioCurve.Evaluate(1 - SpeechScript.instance.speechTimer / (SpeechScript.instance.initialSpeechTimer == 0 ? 0.01f : SpeechScript.instance.initialSpeechTimer));

        // With a curve value of 0.5 and smoothed opening 0.5, pitch = 0.8 + 0.2 + 0.1 = 1.1.
        audioStartSound.pitch = 0.8f + speechProgresstimeForAudioCurve * 0.4f + mouthOpenAmountSmoothed * 0.2f;
        audioStartSound.volume = audioStartSoundVolume * mouthOpenAmountSmoothed;

        if (isSatan)
        {
            audioOVolume = Dampen.DampUnscaled(audioOVolumeTarget, audioOVolume, 0.15f);
            audioAVolume = Dampen.DampUnscaled(audioAVolumeTarget, audioAVolume, 0.15f);
            audioEVolume = Dampen.DampUnscaled(audioEVolumeTarget, audioEVolume, 0.15f);
            audioMVolume = Dampen.DampUnscaled(audioMVolumeTarget, audioMVolume, 0.15f);

            // The pitch rises with speech progress, has a small 14 rad/s wobble and drops as the
            // mouth opens. The volume is 0 below an opening of about 0.028 and full from about
            // 0.58.
            float audioPitch = 1.5f + speechProgresstimeForAudioCurve * 0.6f - Mathf.Sin(Time.unscaledTime * 14) * 0.025f - mouthOpenAmountSmoothed * 0.3f;

            float audioVolume = Mathf.Clamp01(-0.05f + mouthOpenAmountSmoothed * 1.8f);

            audioO.volume = audioOVolume * audioVolume;
            audioO.pitch = audioPitch;
            audioA.volume = audioAVolume * audioVolume;
            audioA.pitch = audioPitch;
            audioE.volume = audioEVolume * audioVolume;
            audioE.pitch = audioPitch;
            audioM.volume = audioMVolume * audioVolume;
            audioM.pitch = audioPitch;
        }

        // The body moves toward targetRot plus a quarter of extraRot, more slowly under the sad
        // face.
        transform.localRotation = Dampen.DampUnscaled(Quaternion.Euler(targetRot + extraRot * 0.25f), transform.localRotation, sadFace ? 0.05f : 0.15f);

        headRotOffset = Dampen.DampUnscaled(headRotOffsetTarget + headRotExtraOffset, headRotOffset, sadFace ? 0.03f : 0.1f);
        
        // Multiplies onto the bone's current local rotation, so it is relative to the pose
        // animated before LateUpdate.
        head.localRotation *= Quaternion.Euler(headRotOffset);

        if (isSatan)
        {
            // Puts back the starting world directions stored in Start.
            satanCarryLine1.right = satanCarryLine1StartRight;
            satanCarryLine2.right = satanCarryLine2StartRight;
        }
    }

    /// <summary>
    /// Set and reset by the coordinator. sadFaceBlend, from 0 to 1, weights the angry blend shapes
    /// toward the sad pose.
    /// </summary>
    internal bool sadFace;
    internal float sadFaceBlend;
    float sniffleTimer = -999;

    /// <summary>
    /// Set in the inspector; picks the static slot, the satan-only parts and the vowel-loop audio.
    /// </summary>
    public bool isSatan;
}
