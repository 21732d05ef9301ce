/*
 * Runs a talking character driven by key and gamepad presses. A script read from speech.txt is
 * revealed one word at a time, and every LateUpdate the face blend shapes, body and head rotation,
 * voice audio and stick-driven arms are eased toward targets. Two instances share the static text
 * state: a regular one and one with isSatan set, stored in instance and satanInstance during
 * Awake. F5 and F6 switch which of the two is active. Each word advance picks new random mouth,
 * eyebrow and head targets, and idle timers pick gentler ones. Timers and per-frame rates count in
 * 60 fps frames of unscaled time.
 */
using System;
using System.IO;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
public class CinematicCharacterForSocialMediaScript : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by both characters and toggled by the gamepad Start button. While
	/// false, the sticks keep their last read values and the right shoulder no longer advances
	/// words.
	/// </summary>
	public static bool controlArms = true;
	/// <summary>
	/// Both this and satanInstance are dereferenced on F5/F6, so a scene needs one of each.
	/// </summary>
	public static CinematicCharacterForSocialMediaScript instance;
	public static CinematicCharacterForSocialMediaScript satanInstance;

	SkinnedMeshRenderer theSkinnedMeshRenderer;
	float mouthOpenAmount = 0f;
	float mouthMoveSpeed = 0f;
	float mouthOpenAmountSmoothed = 0f;
	float mouthCloseTimer = 0f;

	float mouthOShapeTarget = 0f;
	float mouthOShape = 0f;
	float mouthEShapeTarget = 0f;
	float mouthEShape = 0f;
	float mouthAttitudeTarget = 0f;
	float mouthAttitude = 0f;
	float mouthAttitudeBlendSpeed = 0f;

	float eyebrowTimer = 0f;
	float eyebrowBlendSpeed = 0f;
	float eyebrowLTarget = 0f;
	float eyebrowL = 0f;
	float eyebrowRTarget = 0f;
	float eyebrowR = 0f;
	Transform satanCarryLine1;
	Vector3 satanCarryLine1StartRight;
	Transform satanCarryLine2;
	Vector3 satanCarryLine2StartRight;

	Transform head;
	Vector3 headRotOffset;
	Vector3 headRotExtraOffset;
	Vector3 headRotOffsetTarget;
	Vector3 startRot;
	Vector3 targetRot;
	Vector3 extraRot;
	Vector3 startPos;

	internal Animator theAnimator;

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
	AudioSource audioStartSound;
	float audioStartSoundVolume;
	/// <summary>
	/// One clip is picked per word for the non-isSatan character. Random.Range(0, Length) indexes
	/// it, so the array must not be empty.
	/// </summary>
	public AudioClip[] startSounds;

	/// <summary>
	/// Sampled over a repeating two-second cycle to sway voice pitch.
	/// </summary>
	public AnimationCurve speechAudioCurve;

	bool doTalk;

	float idleTimer1;
	float idleTimer2;

	static TextMeshProUGUI text;
	static TextMeshProUGUI cheatText;

	/// <summary>
	/// audioO is still null if Start has not run yet. That is the case when Awake deactivates the
	/// isSatan object, so the null check keeps that early OnDisable from touching unassigned
	/// sources.
	/// </summary>
	void OnDisable()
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
	/// Script state shared by both instances. allStrings holds the sentences and curSentence is the
	/// next one to load. curStringWords holds the current sentence's §-separated pieces and curWord
	/// is the next piece to reveal.
	/// </summary>
	static string[] curStringWords;
	static int curWord;
	static string[] allStrings;
	static int curSentence;
	void Awake()
	{
		if (isSatan)
		{
			satanInstance = this;
			gameObject.SetActive(false);
		}
		else
		{
			instance = this;
		}
		// Only the first instance to run Awake loads the file. The other finds text already set
		// and reuses the shared static state.
		if (text == null)
		{
			text = GameObject.Find("Canvas/Text").GetComponent<TextMeshProUGUI>();
			// In speech.txt, '|' separates sentences that are shown one at a time, and '§' marks
			// where each reveal step ends.
			text.text = File.ReadAllText(Application.dataPath + "/speech.txt");
			cheatText = GameObject.Find("Canvas/CheatText").GetComponent<TextMeshProUGUI>();
			// The cheat text shows the whole script with every sentence on its own line.
			cheatText.text = text.text.Replace("§", "").Replace("|", "\n");
			allStrings = text.text.Split('|');
			GetNextSentence();
		}
		theAnimator = GetComponent<Animator>();
	}

	/// <summary>
	/// Shows the next sentence with its § markers removed and hides all of its characters. Past the
	/// last sentence it does nothing, so the last sentence stays in place. Example: "Hello §there"
	/// displays "Hello there" and stores pieces "Hello " and "there".
	/// </summary>
	void GetNextSentence()
	{
		if (curSentence < allStrings.Length)
		{
			text.text = allStrings[curSentence].Replace("§", "");
			text.maxVisibleCharacters = 0;
			curStringWords = allStrings[curSentence].Split('§');
			curSentence++;
		}
	}

	/// <summary>
	/// Reveals up to the end of the next piece, wrapping to the next sentence once all pieces are
	/// shown. The count is the sum of piece lengths through curWord, which matches the displayed
	/// text because the § markers are stripped. With "Hello " and "there", the first call shows 6
	/// characters and the second shows 11.
	/// </summary>
	void AddNextWord()
	{
		if (curWord >= curStringWords.Length)
		{
			curWord = 0;
			GetNextSentence();
		}

		int curWordLength = 0;
		for (int i = 0; i <= curWord; i++)
		{
			curWordLength += curStringWords[i].Length;
		}

		text.maxVisibleCharacters = curWordLength;
		curWord++;
	}

	/// <summary>
	/// Selects the second character's behaviour. It starts inactive and has no weapons. It plays
	/// looping O/A/E/M voices instead of start clips, closes its mouth slowly when idle, and keeps
	/// its carry lines pointing in a fixed direction.
	/// </summary>
	public bool isSatan;

	/// <summary>
	/// Resolves children by fixed hierarchy paths. Sirens and audio sources are looked up as
	/// siblings under the parent, so a renamed object throws here.
	/// </summary>
	void Start()
	{
		theSkinnedMeshRenderer = transform.Find("Head").GetComponent<SkinnedMeshRenderer>();

		head = transform.Find("Armature/Body/Head");

		// startRot and startPos are the base pose that every random offset and eased return is
		// measured from.
		startRot = targetRot = transform.localRotation.eulerAngles;
		startPos = transform.localPosition;

		armUpperL = transform.Find("Armature/Body/ArmUpper_L");
		armLowerL = armUpperL.Find("ArmLower_L");
		armUpperR = transform.Find("Armature/Body/ArmUpper_R");
		armLowerR = armUpperR.Find("ArmLower_R");
		if (!isSatan)
		{
			shotgun = armLowerL.Find("Hand_L/Shotgun").gameObject;
			pistol = armLowerR.Find("Hand_R/Pistol").gameObject;
		}
		sirens1 = transform.parent.Find("Sirens1");
		sirens2 = transform.parent.Find("Sirens2");

		audioO = transform.parent.Find("Audio/O").GetComponent<AudioSource>();
		audioE = transform.parent.Find("Audio/E").GetComponent<AudioSource>();
		audioA = transform.parent.Find("Audio/A").GetComponent<AudioSource>();
		audioM = transform.parent.Find("Audio/M").GetComponent<AudioSource>();
		audioStartSound = transform.parent.Find("Audio/Start").GetComponent<AudioSource>();

		if (isSatan)
		{
			satanCarryLine1 = transform.Find("Armature/Body/HighResSatan_Line_L");
			satanCarryLine2 = transform.Find("Armature/Body/HighResSatan_Line_R");
			// These world-space directions are restored every frame, so the lines keep pointing
			// the same way while the body turns.
			satanCarryLine1StartRight = satanCarryLine1.right;
			satanCarryLine2StartRight = satanCarryLine2.right;
		}
	}

	/// <summary>
	/// Queues nr word advances that use a fixed opening and closing speed instead of random ones.
	/// The counts add up across calls. Speed maps to a close rate of 0.025 + 0.1 × speed per frame,
	/// so speed 1 closes 0.125 per frame. Both idle timers are set to 180 frames, which delays idle
	/// gestures after the talk ends.
	/// </summary>
	public void OpenMouthNrOfTimes(int nr, float openMouthAmount, float speed)
	{
		timesToOpenMouth += nr;
		mouthCloseTimer = 0f;
		timesToOpenMouthOpenAmount = openMouthAmount;
		timesToOpenMouthSpeed = speed;
		idleTimer1 = idleTimer2 = 180f;
	}

	public Color textColor;
	int timesToOpenMouth = 0;
	float timesToOpenMouthOpenAmount = 0;
	float timesToOpenMouthSpeed = 0;
	internal bool sadFace;
	internal float sadFaceBlend;
	/// <summary>
	/// Starting far below zero means the first sad-idle check passes the reset threshold at once
	/// and schedules a 280–400 frame wait instead of sniffling immediately.
	/// </summary>
	float sniffleTimer = -999f;
	Vector2 lStick = Vector2.zero;
	Transform armUpperL;
	Transform armLowerL;
	Vector2 armValueLSpeed;
	Vector2 armValueL;
	GameObject shotgun;

	Vector2 rStick = Vector2.zero;
	Transform armUpperR;
	Transform armLowerR;
	Vector2 armValueRSpeed;
	Vector2 armValueR;
	GameObject pistol;

	Transform sirens1;
	Transform sirens2;
	/// <summary>
	/// Running after animation lets the head offset be multiplied onto the pose already set this
	/// frame.
	/// </summary>
	void LateUpdate()
	{
		bool nextWord = false;
		// The else-if chain handles at most one hotkey per frame. A word advance only happens when
		// no hotkey was pressed.
		if (Input.GetKeyDown(KeyCode.F5))
		{
			satanInstance.gameObject.SetActive(false);
			instance.gameObject.SetActive(true);
			text.color = Color.white;
		}
		else if (Input.GetKeyDown(KeyCode.F6))
		{
			satanInstance.gameObject.SetActive(true);
			instance.gameObject.SetActive(false);
			text.color = satanInstance.textColor;
		}
		else if (Input.GetKeyDown(KeyCode.F9))
		{
			sirens1.gameObject.SetActive(!sirens1.gameObject.activeSelf);
			sirens2.gameObject.SetActive(!sirens2.gameObject.activeSelf);
		}
		else if (isSatan && Input.GetKeyDown(KeyCode.Space))
		{
			theAnimator.SetBool("FingerUp", !theAnimator.GetBool("FingerUp"));
		}
		else if (Input.GetKeyDown(KeyCode.F3))
		{
			cheatText.enabled = !cheatText.enabled;
		}
		else if (Input.GetKeyDown(KeyCode.F2))
		{
			text.maxVisibleCharacters = 0;
		}
		else if (Input.GetKeyDown(KeyCode.F1))
		{
			// F1 restarts the script at its first sentence with nothing visible.
			curWord = 0;
			curSentence = 0;
			GetNextSentence();
		}
		else
		{
			nextWord = Input.GetKeyDown(KeyCode.LeftShift) ||
				(controlArms && Gamepad.current != null && Gamepad.current.rightShoulder.wasPressedThisFrame	);
		}
		if (nextWord)
		{
			doTalk = true;
			AddNextWord();
		}

		// Scale from 60 fps frames to real time: m is 1 at 60 fps and 2 at 30 fps, so every
		// per-frame constant below assumes 60 fps.
		float m = Time.unscaledDeltaTime * 60f;

		if (sirens1.gameObject.activeSelf)
		{
			// 7 degrees per 60 fps frame comes to 420 degrees per second.
			sirens1.Rotate(Vector3.up, 7f * m);
			sirens2.Rotate(Vector3.up, 7f * m);
		}

		if (doTalk)
		{
			if (mouthCloseTimer <= 0f)
			{
				// The mouth closes linearly. An opening of 0.9 at speed 0.1 closes in 9 frames,
				// and that ends the talk below.
				mouthOpenAmount -= mouthMoveSpeed * m;
			}
			else
			{
				mouthCloseTimer -= m;
			}

			if (nextWord)
			{
				if (timesToOpenMouth > 0)
				{
					timesToOpenMouth--;
					mouthOpenAmount = timesToOpenMouthOpenAmount;
					mouthMoveSpeed = 0.025f + 0.1f * timesToOpenMouthSpeed;
				}
				else
				{
					mouthOpenAmount = UnityEngine.Random.Range(0.8f, 1f);
					mouthMoveSpeed = (isSatan ? UnityEngine.Random.Range(0.02f, 0.075f) : UnityEngine.Random.Range(0.05f, 0.2f));
				}
				mouthCloseTimer = 0f;
				// Clamping Random(-2, 1) leaves O at zero two times in three. The E shape then
				// takes part of what O leaves, and it is positive in half of the draws.
				mouthOShapeTarget = Mathf.Clamp01(UnityEngine.Random.Range(-2f, 1f));
				mouthEShapeTarget = Mathf.Clamp01((1f - mouthOShapeTarget) * UnityEngine.Random.Range(-1f, 1f));

				if (doTalk)
				{
					// Voice sources keep playing. One of the four is picked at 25% each and starts
					// at half its target volume, and the rest fade toward zero.
					if (isSatan)
					{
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
						audioOVolumeTarget = 0f;
						audioAVolumeTarget = 0f;
						audioEVolumeTarget = 0f;
						audioMVolumeTarget = 0f;
						float rnd = UnityEngine.Random.value;
						if (rnd <= 0.25f)
						{
							audioOVolumeTarget = UnityEngine.Random.Range(0.6f, 1f);
							audioO.volume = audioOVolumeTarget * 0.5f;
						}
						else if (rnd <= 0.5f)
						{
							audioAVolumeTarget = UnityEngine.Random.Range(0.6f, 1f);
							audioA.volume = audioAVolumeTarget * 0.5f;
						}
						else if (rnd <= 0.75f)
						{
							audioEVolumeTarget = UnityEngine.Random.Range(0.6f, 1f);
							audioE.volume = audioEVolumeTarget * 0.5f;
						}
						else
						{
							audioMVolumeTarget = UnityEngine.Random.Range(0.6f, 1f);
							audioM.volume = audioMVolumeTarget * 0.5f;
						}
					}
					else
					{
						// The regular character silences the vowel sources and instead plays a
						// random start clip, whose volume later follows the mouth opening.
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
						audioStartSound.clip = startSounds[UnityEngine.Random.Range(0, startSounds.Length)];
						audioStartSoundVolume = UnityEngine.Random.Range(0.7f, 1f);
						audioStartSound.Play();
					}
				}

				// The larger pose changes are limited to once per 20–90 frames of talking. Smaller
				// jitter below still changes with every word.
				if (eyebrowTimer <= 0f)
				{
					eyebrowLTarget = eyebrowRTarget = Mathf.Clamp01(UnityEngine.Random.Range(-0.25f, 1f));
					eyebrowRTarget += UnityEngine.Random.Range(0f, 0.1f);
					eyebrowLTarget += UnityEngine.Random.Range(0f, 0.1f);
					eyebrowBlendSpeed = UnityEngine.Random.Range(0.005f, 0.35f);
					eyebrowTimer = UnityEngine.Random.Range(20f, 90f);
					mouthAttitudeTarget = Mathf.Clamp01(UnityEngine.Random.Range(-1f, 0.75f));
					mouthAttitudeBlendSpeed = UnityEngine.Random.Range(0.025f, 0.3f);
					targetRot = startRot + new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-3f, 3f));
					headRotOffsetTarget = new Vector3(
						UnityEngine.Random.Range(-5f, 12f),
						UnityEngine.Random.Range(-10f, 10f),
						UnityEngine.Random.Range(-10f, 10f));
				}
				headRotExtraOffset = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));
				extraRot = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));

				eyebrowR += UnityEngine.Random.Range(0f, 0.025f);
				eyebrowL += UnityEngine.Random.Range(0f, 0.025f);

				eyebrowRTarget = Mathf.Clamp01(eyebrowRTarget + UnityEngine.Random.Range(-0.05f, 0.05f));
				eyebrowLTarget = Mathf.Clamp01(eyebrowLTarget + UnityEngine.Random.Range(-0.05f, 0.05f));
				mouthAttitude += UnityEngine.Random.Range(0f, 0.025f);
			}

			// Talking ends once the mouth has closed. The idle branch below then runs in the same
			// frame.
			if (mouthOpenAmount <= 0f)
			{
				doTalk = false;
			}

			transform.localPosition = Dampen.DampUnscaled(startPos, transform.localPosition, 0.3f);
		}

		if (!doTalk)
		{
			if (mouthOpenAmount > 0f)
			{
				// When idle, the regular mouth snaps shut at 0.1 per frame, while the isSatan
				// mouth fades out at 0.005 per frame.
				mouthOpenAmount = Mathf.Clamp01(mouthOpenAmount - (isSatan ? 0.005f : 0.1f) * m);
			}
			else
			{
				// Voice targets are zeroed only once the mouth is fully closed, so the voices fade
				// along with the closing mouth.
				audioOVolumeTarget = 0f;
				audioAVolumeTarget = 0f;
				audioEVolumeTarget = 0f;
				audioMVolumeTarget = 0f;
			}

			idleTimer1 -= m;
			idleTimer2 -= m;

			// Idle gestures come every 90–180 frames and are skipped while sadFace is set.
			if (idleTimer1 <= 0f && !sadFace)
			{
				targetRot = startRot + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 0.25f;
				headRotOffsetTarget = new Vector3(
						UnityEngine.Random.Range(-4f, 8f),
						UnityEngine.Random.Range(-13f, 13f),
						UnityEngine.Random.Range(-5f, 5f));
				eyebrowLTarget = eyebrowRTarget = Mathf.Clamp01(UnityEngine.Random.Range(-0.25f, 0.5f));
				eyebrowRTarget += UnityEngine.Random.Range(0f, 0.1f);
				eyebrowLTarget += UnityEngine.Random.Range(0f, 0.1f);
				eyebrowBlendSpeed = UnityEngine.Random.Range(0.005f, 0.35f);
				mouthOShapeTarget = Mathf.Clamp01(UnityEngine.Random.Range(-2f, 0.3f));
				mouthEShapeTarget = Mathf.Clamp01((1f - mouthOShapeTarget) * UnityEngine.Random.Range(-1f, 0.3f));
				idleTimer1 = UnityEngine.Random.Range(90f, 180f);
			}
			if (idleTimer2 <= 0f)
			{
				mouthAttitudeTarget = Mathf.Clamp01(UnityEngine.Random.Range(-1f, 0.75f));
				mouthAttitudeBlendSpeed = UnityEngine.Random.Range(0.025f, 0.3f);
				// Clamping Random(-1, 0.3) keeps the mouth shut about 77% of the time. Otherwise
				// it opens slightly, at most 0.3.
				mouthOpenAmount = Mathf.Clamp01(UnityEngine.Random.Range(-1f, 0.3f));
				idleTimer2 = UnityEngine.Random.Range(60f, 200f);
			}

			// The base position bobs by 0.005 units on a slow sine, and the head and body sway a
			// little behind it.
			transform.localPosition = Dampen.DampUnscaled(startPos + Vector3.up * Mathf.Sin(Time.unscaledTime * 0.9f) * 0.005f, transform.localPosition, 0.2f);
			headRotExtraOffset = new Vector3(Mathf.Sin(-0.5f + Time.unscaledTime * 0.9f) * 2f, 0f, 0f);
			extraRot = new Vector3(Mathf.Sin(-0.75f + Time.unscaledTime * 0.9f) * 2f, 0f, 0f);
		}

		// Targets sink toward zero every frame, so raised brows and mouth attitude relax. A blend
		// speed of 0.2 gives a drop of 0.0008 + 0.0025 = 0.0033 per frame.
		eyebrowLTarget = Mathf.Clamp01(eyebrowLTarget - (0.0008f + eyebrowBlendSpeed * 0.0125f) * m);
		eyebrowRTarget = Mathf.Clamp01(eyebrowRTarget - (0.0008f + eyebrowBlendSpeed * 0.0125f) * m);
		mouthAttitudeTarget = Mathf.Clamp01(mouthAttitudeTarget - (0.0008f + mouthAttitudeBlendSpeed * 0.0125f) * m);

		if (eyebrowTimer > 0f)
		{
			eyebrowTimer -= m;
		}

		// While sad, the face targets are overwritten every frame. Redrawing the brow targets each
		// frame makes them tremble within narrow ranges.
		if (sadFace)
		{
			if (sadFaceBlend < 1f)
			{
				sadFaceBlend = Dampen.DampUnscaled(1f, sadFaceBlend, 0.025f);
				// The added 0.001 per frame makes the blend actually reach 1 instead of only
				// approaching it.
				sadFaceBlend = Mathf.Clamp01(sadFaceBlend + 0.001f * m);
			}
			mouthAttitudeTarget = 0f;
			if (idleTimer1 <= 0f)
			{
				// Once the idle timer has run out, the mouth sways between -0.2 and 0.4.
				mouthOpenAmount = 0.1f + Mathf.Sin(Time.unscaledTime * 0.5f) * 0.3f;
			}
			mouthOpenAmountSmoothed += UnityEngine.Random.Range(0f, 0.03f);
			mouthOShapeTarget *= 0.1f;
			mouthEShapeTarget *= 0.1f;
			eyebrowLTarget = UnityEngine.Random.Range(0.3f, 0.4f);
			eyebrowRTarget = UnityEngine.Random.Range(0f, 0.1f);
			targetRot = startRot;
			headRotOffsetTarget = new Vector3(1.8f, 0f, 7.3f);
			headRotExtraOffset *= 0.25f;
			extraRot *= 0.25f;

			// After the countdown passes zero, the sniffle pose is applied each frame until the
			// timer drops below a threshold redrawn each frame between -30 and -10. A new 280–400
			// frame wait then starts.
			if (idleTimer1 <= 0f)
			{
				sniffleTimer -= m;
				if (sniffleTimer < 0f)
				{
					if (sniffleTimer < UnityEngine.Random.Range(-30f, -10f))
					{
						sniffleTimer = UnityEngine.Random.Range(280f, 400f);
						mouthAttitudeBlendSpeed = 0.1f;
					}
					else
					{
						mouthAttitudeTarget = UnityEngine.Random.Range(0.2f, 0.5f);
						mouthAttitudeBlendSpeed = UnityEngine.Random.Range(0.1f, 0.3f);
						mouthOpenAmount = 0f;
						eyebrowLTarget = UnityEngine.Random.Range(0f, 0.8f);
						eyebrowRTarget = UnityEngine.Random.Range(0f, 0.6f);
					}
				}
			}
		}
		else
		{
			if (sadFaceBlend > 0f)
			{
				sadFaceBlend = Dampen.DampUnscaled(0f, sadFaceBlend, 0.1f);
				sadFaceBlend = Mathf.Clamp01(sadFaceBlend - 0.001f * m);
			}
		}

		mouthAttitude = Dampen.DampUnscaled(mouthAttitudeTarget, mouthAttitude, mouthAttitudeBlendSpeed);
		mouthOpenAmountSmoothed = Dampen.DampUnscaled(mouthOpenAmount, mouthOpenAmountSmoothed, 0.3f);

		mouthOShape = Dampen.DampUnscaled(mouthOShapeTarget, mouthOShape, 0.1f);
		mouthEShape = Dampen.DampUnscaled(mouthEShapeTarget, mouthEShape, 0.1f);

		eyebrowR = Dampen.DampUnscaled(eyebrowRTarget, eyebrowR, eyebrowBlendSpeed);
		eyebrowL = Dampen.DampUnscaled(eyebrowLTarget, eyebrowL, eyebrowBlendSpeed);

		// Blend shape indices follow the mesh's shape order. Weights run from 0 to 100, so the 0–1
		// values are scaled by 100.
		theSkinnedMeshRenderer.SetBlendShapeWeight(0, mouthOpenAmountSmoothed * 100f);
		theSkinnedMeshRenderer.SetBlendShapeWeight(1, mouthAttitude * 100f);
		theSkinnedMeshRenderer.SetBlendShapeWeight(2, mouthOShape * 100f);
		theSkinnedMeshRenderer.SetBlendShapeWeight(3, mouthEShape * 100f);
		theSkinnedMeshRenderer.SetBlendShapeWeight(4, eyebrowR * 100f);
		theSkinnedMeshRenderer.SetBlendShapeWeight(5, eyebrowL * 100f);

		// Shapes 6 and 7 idle on slow waves of 0–10 and 0–5. sadFaceBlend moves them toward 100
		// and 0.
		theSkinnedMeshRenderer.SetBlendShapeWeight(6, Mathf.Lerp((1f + Mathf.Sin(Time.unscaledTime)) / 2f * 10f, 100f, sadFaceBlend));
		theSkinnedMeshRenderer.SetBlendShapeWeight(7, Mathf.Lerp((1f + Mathf.Cos(Time.unscaledTime)) / 2f * 5f, 0f, sadFaceBlend));

		float setX = speechAudioCurve.Evaluate(Mathf.Repeat(Time.unscaledTime / 2f, 1f));

		// Pitch rises with the curve sample and the mouth opening, from 0.8 up to 1.4.
		audioStartSound.pitch = 0.8f + setX * 0.4f + mouthOpenAmountSmoothed * 0.2f;
		audioStartSound.volume = audioStartSoundVolume * mouthOpenAmountSmoothed;

		if (isSatan)
		{
			audioOVolume = Dampen.DampUnscaled(audioOVolumeTarget, audioOVolume, 0.15f);
			audioAVolume = Dampen.DampUnscaled(audioAVolumeTarget, audioAVolume, 0.15f);
			audioEVolume = Dampen.DampUnscaled(audioEVolumeTarget, audioEVolume, 0.15f);
			audioMVolume = Dampen.DampUnscaled(audioMVolumeTarget, audioMVolume, 0.15f);

			float pitch = 1.5f + setX * 0.6f - Mathf.Sin(Time.unscaledTime * 14f) * 0.025f - mouthOpenAmountSmoothed * 0.3f;
			// The voices stay silent until the smoothed opening passes about 0.028. They reach
			// full volume near 0.58.
			float audioO_E_A_M_Multi = Mathf.Clamp01(-0.05f + mouthOpenAmountSmoothed * 1.8f);
			audioO.volume = audioOVolume * audioO_E_A_M_Multi;
			audioO.pitch = pitch;
			audioA.volume = audioAVolume * audioO_E_A_M_Multi;
			audioA.pitch = pitch;
			audioE.volume = audioEVolume * audioO_E_A_M_Multi;
			audioE.pitch = pitch;
			audioM.volume = audioMVolume * audioO_E_A_M_Multi;
			audioM.pitch = pitch;
		}

		transform.localRotation = Dampen.DampUnscaled(Quaternion.Euler(targetRot + extraRot * 0.25f), transform.localRotation, sadFace ? 0.05f : 0.15f);

		// The offset is multiplied onto the head's current local rotation rather than assigned, so
		// it adds to the pose already there.
		headRotOffset = Dampen.DampUnscaled(headRotOffsetTarget + headRotExtraOffset, headRotOffset, sadFace ? 0.03f : 0.1f);
		head.localRotation *= Quaternion.Euler(headRotOffset);

		if (isSatan)
		{
			satanCarryLine1.right = satanCarryLine1StartRight;
			satanCarryLine2.right = satanCarryLine2StartRight;
		}

		if (Gamepad.current != null)
		{
			if (Gamepad.current.startButton.wasPressedThisFrame)
			{
				controlArms = !controlArms;
			}
			if (!isSatan && Gamepad.current.selectButton.wasPressedThisFrame)
			{
				shotgun.SetActive(!shotgun.activeSelf);
				// The pistol copies the shotgun's new state, so both weapons show or hide
				// together.
				pistol.SetActive(shotgun.activeSelf);
			}
			if (controlArms)
			{
				lStick = Gamepad.current.leftStick.ReadValue();
				rStick = Gamepad.current.rightStick.ReadValue();
			}
		}

		// A damped spring: DampAddUnscaled adds a pull toward the stick, and velocity keeps 70%
		// per 60 fps frame. The arm value's length is the Slerp weight, so an arm at rest keeps
		// its current pose and a full push reaches the stick angle.
		armValueLSpeed += Dampen.DampAddUnscaled(lStick, armValueL, 0.08f);
		armValueLSpeed *= Mathf.Pow(0.7f, Time.unscaledDeltaTime * 60f);
		armValueL += armValueLSpeed * Time.unscaledDeltaTime * 60;
		float lStickLengthActual = armValueL.magnitude;
		armUpperL.localRotation = Quaternion.Slerp(
			armUpperL.localRotation,
			Quaternion.Euler(0, 0, -90f + Mathf.Atan2(armValueL.y, armValueL.x) * Mathf.Rad2Deg),
			lStickLengthActual);
		armLowerL.localRotation = Quaternion.Slerp(
			armLowerL.localRotation,
			Quaternion.Euler(0, 0, 0),
			lStickLengthActual);

		armValueRSpeed += Dampen.DampAddUnscaled(rStick, armValueR, 0.08f);
		armValueRSpeed *= Mathf.Pow(0.7f, Time.unscaledDeltaTime * 60f);
		armValueR += armValueRSpeed * Time.unscaledDeltaTime * 60;
		float rStickLengthActual = armValueR.magnitude;
		armUpperR.localRotation = Quaternion.Slerp(
			armUpperR.localRotation,
			Quaternion.Euler(0, 25f - 110f * Mathf.Clamp01(-armValueR.x), -90f + Mathf.Atan2(armValueR.y, armValueR.x) * Mathf.Rad2Deg),
			rStickLengthActual);
		armLowerR.localRotation = Quaternion.Slerp(
			armLowerR.localRotation,
			Quaternion.Euler(0, 180f * Mathf.Clamp01(-armValueR.x), 0),
			rStickLengthActual);
	}
}
