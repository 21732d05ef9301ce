/*
 * Builds and runs a level-select world map. The active campaign's playlist is split into islands
 * wherever the level style changes. Each island is then generated with markers, way lines, base
 * pieces and decoration, with Unity's Random seeded from the campaign name's hash, and consecutive
 * islands are chained by arcs of arch points. Update turns UI, mouse and gamepad input into
 * changes of activeIslandNr/activeMarkerNr, and those two indices must stay in step with the
 * cached activeIsland/activeMarker. It also follows the selection with the camera and fades
 * between level styles. Submitting zooms in behind a black fade and hands the level to the game.
 * Start must have cached the template children before GenerateMap runs. When doNewIslandTransition
 * is set, GenerateMap arms a timed explosion, jump and arch animation that Update plays out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.Audio;
using UnityEngine.UI;
using I2.Loc;

public class WorldMapScript : MonoBehaviour
{
	/// <summary>
	/// One island: a run of consecutive non-skipped playlist levels sharing one style, plus the
	/// scene objects GenerateIsland and GenerateMap create for it.
	/// </summary>
	public class IslandInfo
	{
		/// <summary>
		/// A playlist entry copied into an island before its marker exists; GenerateIsland copies
		/// both fields onto the marker.
		/// </summary>
		public class LevelInfo
		{
			public string name;
			public bool disableChallenges;

			public LevelInfo(string _name, bool _disableChallenges)
			{
				name = _name;
				disableChallenges = _disableChallenges;
			}
		}

		/// <summary>
		/// Index into LvlBuilderScript.lvlStyles, used by Update for style fading, and matched as
		/// "S" plus the number against background asset names.
		/// </summary>
		public int lvlStyle;
		public List<LevelInfo> levelList = new List<LevelInfo>();

		public Transform islandHolder;
		/// <summary>
		/// Position of the island's last marker in the holder's local space; GenerateMap places the
		/// next island relative to it.
		/// </summary>
		public Vector3 localExitPoint;
		/// <summary>
		/// Unit vector from the second-to-last to the last marker. It is Vector3.forward when the
		/// previous marker position is the origin, as on a one-level island.
		/// </summary>
		public Vector3 exitDirection;
		public List<WorldMapMarkerScript> markers = new List<WorldMapMarkerScript>();
		/// <summary>
		/// Points of the arc leading into this island from the previous one; they are parented to
		/// this island's holder, so ClearMap destroys them with it.
		/// </summary>
		public List<Transform> archPoints = new List<Transform>();
		public IslandInfo nextIsland;

		/// <summary>
		/// Grows the arc point by point: point i reaches full size once the time reaches i / Count.
		/// Example with 19 points and time 0.5: point 9 gets 0.5 / (9/19) ≈ 1.06, clamped to 1,
		/// while point 18 gets 0.5 / (18/19) ≈ 0.53 of the curve. For point 0 the divisor is 0, so
		/// the float result is infinite and clamps to 1. The floor on normalizedTime keeps that
		/// case from becoming 0/0, which would be NaN.
		/// </summary>
		public void AnimateArch(float normalizedTime)
		{
			normalizedTime = Mathf.Max(normalizedTime, 0.0001f);

			for (int i = 0; i < archPoints.Count; i++)
			{
				float localNormalizedTime = normalizedTime / ((float)i / (float)archPoints.Count);
				archPoints[i].localScale = Vector3.one * WorldMapScript.instance.archPointUnlockAnimCurve.Evaluate(Mathf.Clamp01(localNormalizedTime));
			}
		}
	}

	/// <summary>
	/// Set in Awake; IslandInfo.AnimateArch reads archPointUnlockAnimCurve through it.
	/// </summary>
	public static WorldMapScript instance;
	/// <summary>
	/// When true, UpdateProgression unlocks every marker and ignores saved unlock state.
	/// </summary>
	public static bool unlockAllLevels = false;

	/// <summary>
	/// Index into activeIsland.markers; every change here is followed by reassigning activeMarker.
	/// </summary>
	[HideInInspector] internal int activeMarkerNr = 0;
	/// <summary>
	/// Selection from the previous frame, compared at the end of Update to decide whether
	/// ArrowShowCheck must run. GenerateMap sets both to -1 to force that refresh.
	/// </summary>
	int prevActiveMarkerNr = 0;
	[HideInInspector] internal WorldMapMarkerScript activeMarker;

	[HideInInspector] internal int activeIslandNr = 0;
	int prevActiveIslandNr;
	[HideInInspector] internal IslandInfo activeIsland;

	/// <summary>
	/// Null until the first GenerateMap, so methods that read it guard against null first.
	/// </summary>
	[HideInInspector] internal List<IslandInfo> islandInfos;
	/// <summary>
	/// Decorations placed on the island currently being generated; reset per island by
	/// PrepareVisualDecorationRefList and pruned at the end of GenerateIsland.
	/// </summary>
	List<MeshRenderer> placedVisualDecoration;
	/// <summary>
	/// Holder of the island being generated; AddBasePiece and the decoration methods parent their
	/// clones to it.
	/// </summary>
	Transform islandHolder;
	List<Transform> placedBasePieces;

	PlayerInput playerInput;
	Camera mapCamera;
	/// <summary>
	/// Camera offset from the selected marker, lowered by 3 units; scaling it down toward zero
	/// moves the camera in on the marker.
	/// </summary>
	Vector3 mapCameraOffet;
	GameObject levelBackgroundAssets;
	GameObject mapBasePieceRef;
	GameObject levelMarkerRef;
	GameObject wayLineRef;
	GameObject archPoint;
	List<GameObject> visualDecorationRefs;
	List<GameObject> visualDecorationJunkRefs;
	Transform levelMarkerHighlighter;
	List<MeshRenderer> levelMarkers;
	/// <summary>
	/// Rays along each way line, used to remove decorations that sit on a path.
	/// </summary>
	List<Ray> markerRays;
	/// <summary>
	/// Rays from markers and way-line points toward the camera, used to remove decorations that
	/// would hide them from view.
	/// </summary>
	List<Ray> markerCameraRays;

	bool gamepadDoOnce = false;

	/// <summary>
	/// Distance between consecutive markers; it also sizes base-piece offsets and way-line ray
	/// lengths.
	/// </summary>
	const float levelMarkerSpacing = 6f;
	bool zoomIn;
	float zoomInAmount;
	/// <summary>
	/// Repeat delay for held horizontal input, counted in RootScript.unscaledTimescale units. The
	/// multiplier shortens the delay while the input stays held.
	/// </summary>
	float inputTimer;
	float inputTimerMultiplier = 1f;
	TextMeshProUGUI levelText;
	TextMeshProUGUI campaignNameText;
	TextMeshProUGUI bestTimeText;
	Image challengeKillAllFrame;
	Image challengeKillAllIcon;
	Image challengeDontDieFrame;
	Image challengeDontDieIcon;
	Image challengeTimeFrame;
	Image challengeTimeIcon;
	Image challengeAllInOneFrame;
	Image challengeAllInOneIcon;
	Image blackfade;
	/// <summary>
	/// The fade from black waits until this passes 3, so the first frames after enabling stay fully
	/// black.
	/// </summary>
	int framesSinceEnabled = 0;
	GameObject blackBars;
	GameObject nextButton;
	GameObject prevButton;
	GameObject nextLevelButton;
	GameObject previousLevelButton;
	GameObject playButton;
	GameObject blackLower;

	LvlBuilderScript.LvlStyle styleFadeFrom, styleFadeTo;
	/// <summary>
	/// Progress from 0 to 1 of the fade between styleFadeFrom and styleFadeTo; 1 means no fade is
	/// running.
	/// </summary>
	float styleFadeValue = 1f;

	public AudioMixer theAudioMixer;
	ParticleSystem explosion;

	public AudioClip islandTransitionExplosionSound;
	/// <summary>
	/// Read by GenerateMap to arm the scripted island transition, and by Update to run it. Update
	/// clears it when the transition ends.
	/// </summary>
	public bool doNewIslandTransition = false;
	public AnimationCurve archPointUnlockAnimCurve;
	/// <summary>
	/// Time since the transition started, in unscaledTimescale units. Update fires its steps at the
	/// thresholds 15, 25, 40 to 100, 100 and 150.
	/// </summary>
	float newIslandTransitionTimer = 0f;
	bool haveTriggeredJump = false;
	bool haveExploded = false;
	bool haveTriggeredWalkRight = false;

	/// <summary>
	/// OnEnable can run before Start on the first enable, so PlayerInput is looked up here if it is
	/// missing. blackfade is still null at that point, hence its guard. Setting the fade to opaque
	/// black lets Update fade the map in again each time it is shown.
	/// </summary>
	void OnEnable()
	{
		if (playerInput == null) { playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>(); }
		playerInput.SwitchCurrentActionMap("UI");

		zoomIn = false;
		zoomInAmount = 0f;
		framesSinceEnabled = 0;
		if (blackfade != null) { blackfade.color = Color.black; }
	}

	/// <summary>
	/// Camera setup happens in Awake so the offset and CameraScript.worldMapCamera exist before any
	/// other script's Start.
	/// </summary>
	void Awake()
	{
		instance = this;
		mapCamera = transform.Find("WorldMapCamera").GetComponent<Camera>();
		mapCameraOffet = mapCamera.transform.localPosition + Vector3.down * 3f;
		CameraScript.worldMapCamera = mapCamera;
	}

	/// <summary>
	/// Caches template children and UI elements by hierarchy path; a renamed child makes Find
	/// return null and the following access fail. The templates are then disabled so they stay
	/// hidden, and GenerateMap enables them only while cloning.
	/// </summary>
	void Start()
	{
		playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
		levelBackgroundAssets = Resources.Load("BackgroundAssets") as GameObject;
		
		mapBasePieceRef = transform.Find("WorldMapBase").gameObject;
		levelMarkerRef = transform.Find("LevelMarker").gameObject;
		wayLineRef = transform.Find("WayLine").gameObject;
		archPoint = transform.Find("ArchPoint").gameObject;
		levelMarkerHighlighter = transform.Find("LevelMarkerHighlight");

		explosion = transform.Find("Explosion").GetComponent<ParticleSystem>();

		levelText = transform.Find("Canvas/Black/LevelText").GetComponent<TextMeshProUGUI>();
		campaignNameText = transform.Find("Canvas/Black/CampaignName").GetComponent<TextMeshProUGUI>();
		bestTimeText = transform.Find("Canvas/Black/BestTime").GetComponent<TextMeshProUGUI>();

		challengeKillAllFrame = transform.Find("Canvas/Black/ChallengeIcon1").GetComponent<Image>();
		challengeKillAllIcon = challengeKillAllFrame.transform.Find("Icon").GetComponent<Image>();
		challengeDontDieFrame = transform.Find("Canvas/Black/ChallengeIcon2").GetComponent<Image>();
		challengeDontDieIcon = challengeDontDieFrame.transform.Find("Icon").GetComponent<Image>();
		challengeTimeFrame = transform.Find("Canvas/Black/ChallengeIcon3").GetComponent<Image>();
		challengeTimeIcon = challengeTimeFrame.transform.Find("Icon").GetComponent<Image>();
		challengeAllInOneFrame = transform.Find("Canvas/Black/ChallengeIcon4").GetComponent<Image>();
		challengeAllInOneIcon = challengeAllInOneFrame.transform.Find("Icon").GetComponent<Image>();

		blackfade = transform.Find("Canvas/Fade").GetComponent<Image>();

		blackBars = transform.Find("Canvas/BlackBars").gameObject;

		nextButton = transform.Find("Canvas/Next").gameObject;
		prevButton = transform.Find("Canvas/Previous").gameObject;
		nextLevelButton = transform.Find("Canvas/NextLevel").gameObject;
		previousLevelButton = transform.Find("Canvas/PreviousLevel").gameObject;
		playButton = transform.Find("Canvas/Play").gameObject;
		blackLower = transform.Find("Canvas/BlackLower").gameObject;

		blackBars.SetActive(false);

		mapBasePieceRef.SetActive(false);
		levelMarkerRef.SetActive(false);
		wayLineRef.SetActive(false);
		archPoint.SetActive(false);
	}

	/// <summary>
	/// Destroys every island holder together with its markers, base pieces, decorations and arch
	/// points. DestroyImmediate removes them at once, so a GenerateMap in the same frame starts
	/// from an empty map. Nothing happens if the map was never generated.
	/// </summary>
	public void ClearMap()
	{
		if (islandInfos != null)
		{
			for (int i = 0; i < islandInfos.Count; i++)
			{
				DestroyImmediate(islandInfos[i].islandHolder.gameObject);
			}
			islandInfos = new List<IslandInfo>();
		}
	}

	/// <summary>
	/// The order of steps matters. Islands are cleared and regrouped, templates are enabled so
	/// their clones come out active, and islands are generated and placed in sequence. The saved
	/// progress marker is then selected, lock states and achievements are updated, the transition
	/// is set up, and finally the player and UI are placed.
	/// </summary>
	public void GenerateMap()
	{
		ClearMap();
		DivideUpLevelsAmongIslands();

		prevActiveIslandNr = -1;
		prevActiveMarkerNr = -1;

		mapBasePieceRef.SetActive(true);
		levelMarkerRef.SetActive(true);
		wayLineRef.SetActive(true);
		archPoint.SetActive(true);

		// The seed comes from the campaign name's hash, so the same hash value reproduces the same
		// random layout.
		Random.InitState(CampaignHandler.activeCampaign.name.GetHashCode());

		for (int i = 0; i < islandInfos.Count; i++)
		{
			GenerateIsland(islandInfos[i]);
			if (i > 0)
			{
				// Each island is placed after the one before it, which must already be positioned.
				// It sits 50 units beyond the previous exit point along that island's exit
				// direction and 30 units lower.
				islandInfos[i].islandHolder.position = islandInfos[i - 1].islandHolder.TransformPoint(islandInfos[i - 1].localExitPoint) + islandInfos[i - 1].exitDirection * 50f + Vector3.down * 30f;
				
				if (i < islandInfos.Count) {
					islandInfos[i - 1].nextIsland = islandInfos[i];
										
					// j runs from 1 to 19, giving 19 points at t = j/20; the arc's endpoints at 0
					// and 1 are left out.
					float pointTotalAmount = 20f;
					for (float j = 1; j < pointTotalAmount; j++) {
						Transform pointRef = Instantiate(archPoint, islandInfos[i].islandHolder).transform;
						pointRef.position = GetIslandTransitionArchPos(islandInfos[i - 1], islandInfos[i], j / pointTotalAmount);
						islandInfos[i].archPoints.Add(pointRef);
					}					
				}
			}
		}

		mapBasePieceRef.SetActive(false);
		levelMarkerRef.SetActive(false);
		wayLineRef.SetActive(false);
		archPoint.SetActive(false);

		// FindLevel falls back to island 0, marker 0 when the saved level name is not on the map.
		MoveToLevelMarker(LvlBuilderScript.instance.GetGameProgression(CampaignHandler.activeCampaign.name));
		UpdateProgression();

		if (CampaignHandler.IsMainCampaignActive() && PlatformManager.instance.AllowAchievements()) {
			ChallengesAchievementCheck();
		}

		if (doNewIslandTransition)
		{
			// The transition plays when the saved position is the first marker of a later island,
			// meaning the player has just reached it, or when forceExplosion is set. In the first
			// case the player is moved back to the last marker of the previous island, so the
			// scripted walk can carry them across.
			if ((activeMarkerNr == 0 && activeIslandNr > 0) || forceExplosion) {

				if (!forceExplosion) {
					MoveToLevelMarker(islandInfos[activeIslandNr - 1].markers[islandInfos[activeIslandNr - 1].markers.Count - 1].levelName);
				} else {
					// forceExplosion is one-shot and is cleared as soon as it is used.
					forceExplosion = false;
				}

				newIslandTransitionTimer = 0f;
				haveTriggeredJump = false;
				haveExploded = false;
				haveTriggeredWalkRight = false;

				// All navigation buttons are hidden while the script runs; Update restores them
				// through ArrowShowCheck when the transition ends.
				blackBars.SetActive(true);
				nextButton.SetActive(false);
				prevButton.SetActive(false);
				nextLevelButton.SetActive(false);
				previousLevelButton.SetActive(false);
				playButton.SetActive(false);
				blackLower.SetActive(false);
			}
		}
		else
		{
			ArrowShowCheck();
		}

		// Setting targetPos together with the position keeps the player from walking toward an old
		// target.
		WorldMapPlayerScript.instance.transform.position = WorldMapPlayerScript.instance.targetPos = activeMarker.transform.position;

		UpdateLevelUI();
	}

	/// <summary>
	/// Selects a level by name and snaps camera and player to it. The camera starts at 10% of its
	/// offset, and Update's damping then pulls it out to the full offset. Replacing the style with
	/// a new LvlStyle makes it differ from the island's style, so Update starts a fade toward that
	/// style.
	/// </summary>
	public void MoveToLevelMarker(string levelName)
	{
		if (islandInfos == null) { return; }

		SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
		LvlBuilderScript.instance.SetLvlStyle(new LvlBuilderScript.LvlStyle());

		FindLevel(levelName, out activeIslandNr, out activeMarkerNr);

		activeIsland = islandInfos[activeIslandNr];
		activeMarker = activeIsland.markers[activeMarkerNr];

		mapCamera.transform.position = activeMarker.transform.position + mapCameraOffet * 0.1f;
		WorldMapPlayerScript.instance.TeleportToMarker(activeIslandNr, activeMarkerNr);
	}

	public bool forceExplosion = false;

	/// <summary>
	/// Returns the first marker whose levelName matches. If nothing matches, or the name is null or
	/// empty, it returns 0, 0.
	/// </summary>
	void FindLevel(string levelName, out int islandNr, out int markerNr)
	{
		islandNr = 0;
		markerNr = 0;

		if (islandInfos == null || levelName == null || levelName == "") { return; }

		for (int i = 0; i < islandInfos.Count; i++)
		{
			for (int j = 0; j < islandInfos[i].markers.Count; j++)
			{
				if (islandInfos[i].markers[j].levelName == levelName)
				{
					islandNr = i;
					markerNr = j;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Walks all markers in map order. The first marker of the first island is always unlocked; any
	/// other marker is unlocked only if its saved state says so. Once a locked marker is found,
	/// every later marker is locked whatever its saved state. Example with saved states T, T, F, T:
	/// markers 1 and 2 unlock, and markers 3 and 4 lock.
	/// </summary>
	void UpdateProgression()
	{
		if (islandInfos == null) { return; }

		bool nextToBeUnlocked = false;

		for (int i = 0; i < islandInfos.Count; i++)
		{
			for (int j = 0; j < islandInfos[i].markers.Count; j++)
			{
				if (unlockAllLevels)
				{
					islandInfos[i].markers[j].UnlockLevel();
				}
				else
				{
					if (nextToBeUnlocked) { islandInfos[i].markers[j].LockLevel(); continue; }

					if ((i == 0 && j == 0 || LvlBuilderScript.instance.GetLevelUnlockState(CampaignHandler.activeCampaign.name, islandInfos[i].markers[j].levelName)))
					{
						islandInfos[i].markers[j].UnlockLevel();
					}
					else
					{
						islandInfos[i].markers[j].LockLevel();
						nextToBeUnlocked = true;
					}
				}
			}
		}

		//Update island arc visualization
		for (int i = 1; i < islandInfos.Count; i++)
		{
			// Islands whose first marker is still locked have their incoming arc shrunk to quarter
			// scale.
			if (!islandInfos[i].markers[0].levelUnlocked)
			{
				foreach (Transform p in islandInfos[i].archPoints) { p.localScale = Vector3.one * 0.25f; }
			}
		}
	}

	/// <summary>
	/// Each flag stays true only if every playlist level with challenges enabled has that challenge
	/// done. dontDie maps to achievement 3, killAll to 4 and beatTime to 5, and achievement 6 needs
	/// all four flags.
	/// </summary>
	void ChallengesAchievementCheck()
	{
		bool success1 = true;
		bool success2 = true;
		bool success3 = true;
		bool success4 = true;

		for (int i = 0; i < LvlBuilderScript.lvlPlaylist.Count; i++)
		{
			LvlBuilderScript.LevelChallengeState challengeInfo = LvlBuilderScript.instance.GetLevelChallengeState(CampaignHandler.activeCampaign.name, LvlBuilderScript.lvlPlaylist[i]);

			if (!challengeInfo.disableChallenges) {
				if (!challengeInfo.dontDie) { success1 = false; }
				if (!challengeInfo.killAll) { success2 = false; }
				if (!challengeInfo.beatTime) { success3 = false; }
				if (!challengeInfo.allInOne) { success4 = false; }
			}
		}

		if (success1) { PlatformManager.instance.UnlockAchievement(3); }
		if (success2) { PlatformManager.instance.UnlockAchievement(4); }
		if (success3) { PlatformManager.instance.UnlockAchievement(5); }
		if (success2 && success1 && success3 && success4) { PlatformManager.instance.UnlockAchievement(6); }
	}

	/// <summary>
	/// Refreshes the bottom panel for activeMarker. Locked levels dim the level and best-time texts
	/// to alpha 0.1, show "-" as the best time, and flip the highlighter 180 degrees about X.
	/// </summary>
	void UpdateLevelUI()
	{
		Color colorOn = new Color(1f, 1f, 1f, 0.8f);
		Color colorOff = new Color(1f, 1f, 1f, 0.1f);

		if (CampaignHandler.IsMainCampaignActive())
		{
			// Main-campaign labels are island number (from 0) and marker number (from 1). Island
			// 2, marker index 0 gives "… 2-1". The two Chinese locales drop the space and append a
			// translated suffix.
			if(LocalizationManager.CurrentLanguage=="ZhTW" || LocalizationManager.CurrentLanguage=="ZhCN")
			{   
				levelText.text = LocalizationManager.GetTranslation("mLvl") + activeIslandNr.ToString() + "-" + (activeMarkerNr + 1).ToString();
				levelText.text += LocalizationManager.GetTranslation("mLvlChineseEnd");
			}
			else
			{
				levelText.text = LocalizationManager.GetTranslation("mLvl") + " " + activeIslandNr.ToString() + "-" + (activeMarkerNr + 1).ToString();
			}
			campaignNameText.text = "";
		}
		else
		{
			// Custom campaigns show the raw level name and the campaign name instead of a number.
			levelText.text = activeMarker.levelName;
			campaignNameText.text = CampaignHandler.activeCampaign.name;
		}
		
		levelText.color = (activeMarker.levelUnlocked ? Color.white : colorOff);

		LvlBuilderScript.LevelChallengeState challengeState = LvlBuilderScript.instance.GetLevelChallengeState(CampaignHandler.activeCampaign.name, activeMarker.levelName);

		if (activeMarker.disableChallenges) {
			challengeKillAllFrame.enabled = challengeKillAllIcon.enabled = challengeDontDieFrame.enabled = challengeDontDieIcon.enabled =
			challengeTimeFrame.enabled = challengeTimeIcon.enabled = challengeAllInOneFrame.enabled = challengeAllInOneIcon.enabled = false;
		}
		else {

			// Frames stay visible and dim to alpha 0.1 until their challenge is done; an icon
			// shows only once its challenge is done.
			challengeKillAllFrame.enabled = challengeDontDieFrame.enabled = challengeTimeFrame.enabled = challengeAllInOneFrame.enabled = true;
		
			challengeKillAllFrame.color = (challengeState.killAll ? colorOn : colorOff);
			challengeKillAllIcon.enabled = (challengeState.killAll);
			challengeDontDieFrame.color = (challengeState.dontDie ? colorOn : colorOff);
			challengeDontDieIcon.enabled = (challengeState.dontDie);
			challengeTimeFrame.color = (challengeState.beatTime ? colorOn : colorOff);
			challengeTimeIcon.enabled = (challengeState.beatTime);
			challengeAllInOneFrame.color = (challengeState.allInOne ? colorOn : colorOff);
			challengeAllInOneIcon.enabled = (challengeState.allInOne);
		}

		bestTimeText.text = LocalizationManager.GetTranslation("mBestTime") + " " + (activeMarker.levelUnlocked ? RootScript.ConvertFloatToTime(challengeState.bestTime, true, false) : "-");
		bestTimeText.color = (activeMarker.levelUnlocked ? Color.white : colorOff);

		if (activeMarker.levelUnlocked)
		{
			levelMarkerHighlighter.localRotation = Quaternion.Euler(0f, 0f, 0f);
		}
		else
		{
			levelMarkerHighlighter.localRotation = Quaternion.Euler(180f, 0f, 0f);
		}
	}

	/// <summary>
	/// Interpolates from the source island's world exit point to the destination holder's position
	/// and adds a sine hump 20 units high. At t = 0.5 the point is the midpoint raised by 20; at t
	/// = 0 and t = 1 the hump is 0.
	/// </summary>
	public Vector3 GetIslandTransitionArchPos(IslandInfo fromIsland, IslandInfo toIsland, float normalizedTransitionValue)
	{
		return (Vector3.Lerp(fromIsland.islandHolder.TransformPoint(fromIsland.localExitPoint), toIsland.islandHolder.position, normalizedTransitionValue)
					 + Vector3.up * Mathf.Sin(Mathf.PI * normalizedTransitionValue) * 20f);
	}

	/// <summary>
	/// Starts a new island whenever a non-skipped level's style differs from the previous
	/// non-skipped level's. Styles 1, 1, 2, 2, 1 give the islands [1,1], [2,2] and [1]. A skipped
	/// level does not split a run, so 1, skipped, 1 stays one island. The value -999 marks that no
	/// island exists yet.
	/// </summary>
	void DivideUpLevelsAmongIslands()
	{
		LvlBuilderScript.RefreshPlaylist(false);

		islandInfos = new List<IslandInfo>();
		int currentLvlStyle = -999;
		for (int i = 0; i < LvlBuilderScript.lvlPlaylist.Count; i++)
		{
			int lvlStyle;
			bool skipLevel, disableChallenges;
			LvlBuilderScript.instance.GetLevelInfo(LvlBuilderScript.lvlPlaylist[i], out lvlStyle, out disableChallenges, out skipLevel);

			if(!skipLevel)
			{
				if (currentLvlStyle == -999 || currentLvlStyle != lvlStyle)
				{
					islandInfos.Add(new IslandInfo());
					islandInfos[islandInfos.Count - 1].lvlStyle = lvlStyle;
					currentLvlStyle = lvlStyle;
				}
				islandInfos[islandInfos.Count - 1].levelList.Add(new IslandInfo.LevelInfo(LvlBuilderScript.lvlPlaylist[i], disableChallenges));
			}
		}
	}

	/// <summary>
	/// Returns the label for a level file in the same island-from-0, level-from-1 form that
	/// UpdateLevelUI shows. It returns "" when the level is not found or the islands have not been
	/// built.
	/// </summary>
	public string GetMainCampaignLevelName(string filename)
	{
		if (islandInfos != null)
		{
			for (int i = 0; i < islandInfos.Count; i++)
			{
				for (int j = 0; j < islandInfos[i].levelList.Count; j++)
				{
					if (islandInfos[i].levelList[j].name == filename)
					{
						return i.ToString() + "-" + (j + 1).ToString();
					}
				}
			}
		}
		return "";
	}

	/// <summary>
	/// Collects direct children of BackgroundAssets whose names contain "S" plus the style number:
	/// junk objects go to one list, floor objects and pillars to the other. It also resets the
	/// placed-decoration list, so it must run at the start of every island.
	/// </summary>
	void PrepareVisualDecorationRefList(int style)
	{
		visualDecorationRefs = new List<GameObject>();
		visualDecorationJunkRefs = new List<GameObject>();
		placedVisualDecoration = new List<MeshRenderer>();

		foreach (Transform t in levelBackgroundAssets.GetComponentsInChildren<Transform>())
		{
			if (t.parent == levelBackgroundAssets.transform && t.name.Contains("S" + style.ToString()))
			{
				if (t.name.Contains("Junk")) {
					visualDecorationJunkRefs.Add(t.gameObject);
				}
				if (t.name.Contains("FloorObject")) {
					visualDecorationRefs.Add(t.gameObject);
				}
				if (t.name.Contains("Pillar")) {
					visualDecorationRefs.Add(t.gameObject);
				}
			}
		}

		// A style without non-junk decorations falls back to style 1. The recursive call rebuilds
		// both lists, junk included, and cannot recurse again because style 1 stops the check.
		if (style != 1 && visualDecorationRefs.Count == 0)
		{
			PrepareVisualDecorationRefList(1);
		}
	}

	/// <summary>
	/// Lays the island's markers out along a random walk from the holder's origin and surrounds
	/// them with base pieces and decorations. It then removes decorations that overlap markers, sit
	/// on way lines or block camera rays. Finally it adds undecorated base pieces under surviving
	/// decorations that no piece covers.
	/// </summary>
	void GenerateIsland(IslandInfo islandInfo)
	{
		PrepareVisualDecorationRefList(islandInfo.lvlStyle);

		levelMarkers = new List<MeshRenderer>();
		markerRays = new List<Ray>();
		markerCameraRays = new List<Ray>();
		placedBasePieces = new List<Transform>();

		islandHolder = new GameObject("IslandS" + islandInfo.lvlStyle.ToString()).transform;
		islandHolder.parent = transform;
		islandHolder.localPosition = Vector3.zero;
		islandInfo.islandHolder = islandHolder;
		
		Vector3 curMarkerPos = Vector3.zero;
		Vector3 prevMarkerPos = Vector3.zero;

		for (int i = 0; i < islandInfo.levelList.Count; i++)
		{
			Transform thisMarker = Instantiate(levelMarkerRef, islandHolder).transform;
			WorldMapMarkerScript thisMarkerScript = thisMarker.GetComponent<WorldMapMarkerScript>();
			thisMarkerScript.levelName = islandInfo.levelList[i].name;
			thisMarkerScript.disableChallenges = islandInfo.levelList[i].disableChallenges;
			islandInfo.markers.Add(thisMarkerScript);
			levelMarkers.Add(thisMarker.GetComponent<MeshRenderer>());

			thisMarker.localPosition = curMarkerPos;
			// Rays point opposite the camera's forward, from the scene toward the camera, so
			// anything they hit lies between the marker and the camera.
			markerCameraRays.Add(new Ray(thisMarker.position, -mapCamera.transform.forward));

			AddBasePiece(curMarkerPos, true);

			// Only the first marker has previous and current positions both at the origin, so it
			// gets no way line.
			if (prevMarkerPos != curMarkerPos)
			{
				Transform wayLine = Instantiate(wayLineRef, islandHolder).transform;
				thisMarkerScript.wayLine = wayLine.gameObject;
				wayLine.localPosition = prevMarkerPos + Vector3.up * 0.02f;
				wayLine.forward = (curMarkerPos - prevMarkerPos).normalized;
				// The line's local Z scale is set to the segment length, stretching it from the
				// previous marker to this one.
				wayLine.localScale = new Vector3(1f, 1f, Vector3.Distance(curMarkerPos, prevMarkerPos));

				markerRays.Add(new Ray(wayLine.position + Vector3.up * 0.5f, wayLine.forward));
				// Three more camera rays at a quarter, half and three quarters of the spacing keep
				// the path itself visible.
				markerCameraRays.Add(new Ray(wayLine.position + wayLine.forward * levelMarkerSpacing * 0.25f, -mapCamera.transform.forward));
				markerCameraRays.Add(new Ray(wayLine.position + wayLine.forward * levelMarkerSpacing * 0.5f, -mapCamera.transform.forward));
				markerCameraRays.Add(new Ray(wayLine.position + wayLine.forward * levelMarkerSpacing * 0.75f, -mapCamera.transform.forward));
			}

			if (i < islandInfo.levelList.Count - 1)
			{
				// Angles between 20 and 160 degrees give a positive Z component, so each step
				// moves forward in local Z. The last step is held to 90–150 degrees, which bends
				// the exit toward negative X.
				float angle = Random.Range(20f, 160f);
				if (i == islandInfo.levelList.Count - 2)
				{
					angle = Random.Range(90f, 150f);
				}
				
				Vector3 dir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0f, Mathf.Sin(angle * Mathf.Deg2Rad));
				Vector3 dirNorm = dir.normalized;
				AddBasePiece(curMarkerPos + dirNorm * levelMarkerSpacing * 0.5f, true);

				// The cross product with up is the horizontal perpendicular to the step. Each side
				// has a 90% chance of a piece between 2.1 and 3.6 units from the marker.
				if (Random.value > 0.1f) { AddBasePiece(curMarkerPos + Vector3.Cross(dirNorm, Vector3.up) * Random.Range(levelMarkerSpacing * 0.35f, levelMarkerSpacing * 0.6f), true); }
				if (Random.value > 0.1f) { AddBasePiece(curMarkerPos + Vector3.Cross(dirNorm, Vector3.up) * -Random.Range(levelMarkerSpacing * 0.35f, levelMarkerSpacing * 0.6f), true); }

				prevMarkerPos = curMarkerPos;
				curMarkerPos += dirNorm * levelMarkerSpacing;
			}
			else
			{
				// Only the last level reaches this branch, so the exit data always comes from the
				// final marker.
				islandInfo.localExitPoint = curMarkerPos;
				if(prevMarkerPos == Vector3.zero)
				{
					islandInfo.exitDirection = Vector3.forward;
				}
				else
				{
					islandInfo.exitDirection = (curMarkerPos - prevMarkerPos).normalized;
				}
			}
		}

		//DEBUG
		foreach (Ray r in markerRays)
		{
			// Draws the pruning rays for 10 seconds in the editor's scene view.
			Debug.DrawLine(r.origin, r.origin + r.direction * levelMarkerSpacing, Color.green, 10f);
		}

		foreach (Ray r in markerCameraRays)
		{
			Debug.DrawLine(r.origin, r.origin + r.direction * 20f, Color.yellow, 10f);
		}
			
		//Finishing touch: remove placed visual decorations that collide with level objects
		foreach (MeshRenderer m in placedVisualDecoration)
		{
			foreach (MeshRenderer l in levelMarkers)
			{
				Bounds lbounds = l.bounds;
				// Each axis of the marker bounds grows by 1, adding 0.5 on every side before the
				// overlap test.
				lbounds.size = lbounds.size + Vector3.one;
				Bounds mbounds = m.bounds;

				if (mbounds.Intersects(lbounds))
				{
					DestroyImmediate(m.gameObject);
					break;
				}
			}

			if (m != null)
			{
				foreach (Ray r in markerRays)
				{
					float dist;
					Bounds mbounds = m.bounds;
					// A hit counts only within one marker spacing, the length of a single path
					// segment.
					if (mbounds.IntersectRay(r, out dist) && dist < levelMarkerSpacing)
					{
						DestroyImmediate(m.gameObject);
						break;
					}
				}
			}

			if (m != null)
			{
				foreach (Ray r in markerCameraRays)
				{
					if (m.bounds.IntersectRay(r))
					{
						DestroyImmediate(m.gameObject);
						break;
					}
				}
			}

			//Finishing touch: add extra BasePieces where decorations are (floating islands effect)
			if (m != null)
			{
				bool shouldPlace = true;
				foreach (Transform b in placedBasePieces)
				{
					Bounds mbounds = m.bounds;
					// A decoration counts as supported when its XZ center lies within 4.5 times a
					// base piece's scale of that piece. A piece of scale 2 covers a radius of 9.
					if (Vector2.Distance(new Vector2(mbounds.center.x, mbounds.center.z), new Vector2(b.position.x, b.position.z)) < 4.5f * b.localScale.x)
					{
						shouldPlace = false;
						break;
					}
				}

				// Converting through the map's transform works because the holder still sits at
				// its parent's origin; GenerateMap moves it only after this method returns.
				// Passing addDecoration false also keeps placedVisualDecoration from changing
				// while it is being enumerated, which would throw.
				if (shouldPlace) { AddBasePiece(transform.InverseTransformPoint(new Vector3(m.bounds.center.x, 0, m.bounds.center.z)), false, Random.Range(0.7f, 1f)); }
			}
		}
	}

	/// <summary>
	/// Places the given number of decoration clones around pos, between radius/2 and radius away,
	/// with random scale from 0.3 to 1.2 and random yaw. The angle steps are theta + 360/(i+1):
	/// +360, +180, +120, +90 and so on. Nothing is placed when the list is empty.
	/// </summary>
	void AddVisualDecoration(Vector3 pos, float radius, int amount)
	{
		if (visualDecorationRefs.Count > 0)
		{
			float theta = Random.value * 360f;
			for (int i = 0; i < amount; i++)
			{
				MeshRenderer newDecoration = Instantiate(visualDecorationRefs[Random.Range(0, visualDecorationRefs.Count)], islandHolder).GetComponent<MeshRenderer>();
				placedVisualDecoration.Add(newDecoration);

				float theta2 = theta + (360f) / (i + 1);
				Vector3 thetaV = new Vector3(Mathf.Cos(theta2 * Mathf.Deg2Rad), 0, Mathf.Sin(theta2 * Mathf.Deg2Rad));

				newDecoration.transform.localPosition = pos + thetaV * Random.Range(radius / 2f, radius);
				newDecoration.transform.localScale = Vector3.one * Random.Range(0.3f, 1.2f);
				newDecoration.transform.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
			}
		}
	}

	/// <summary>
	/// Works like AddVisualDecoration but draws from the junk list, with flatter and larger
	/// scaling: 1 to 3 wide and 0.8 to 2 high.
	/// </summary>
	void AddVisualJunkDecoration(Vector3 pos, float radius, int amount)
	{
		if (visualDecorationJunkRefs.Count > 0)
		{
			float theta = Random.value * 360f;
			for (int i = 0; i < amount; i++)
			{
				MeshRenderer newDecoration = Instantiate(visualDecorationJunkRefs[Random.Range(0, visualDecorationJunkRefs.Count)], islandHolder).GetComponent<MeshRenderer>();
				placedVisualDecoration.Add(newDecoration);

				float theta2 = theta + (360f) / (i + 1);
				Vector3 thetaV = new Vector3(Mathf.Cos(theta2 * Mathf.Deg2Rad), 0, Mathf.Sin(theta2 * Mathf.Deg2Rad));

				newDecoration.transform.localPosition = pos + thetaV * Random.Range(radius / 2f, radius);

				float scale = Random.Range(1f, 3f);
				newDecoration.transform.localScale = new Vector3(scale, Random.Range(0.8f, 2f), scale);
				newDecoration.transform.localRotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
			}
		}
	}

	/// <summary>
	/// A forceScale of -1 means a random scale from 1 to 2.4. Height ranges from 0.8 up to 1 + 1.5
	/// × scale, so scale 2 allows up to 4. Decorated pieces get 2 decorations within 6 × scale and
	/// 10 junk objects within 4 × scale.
	/// </summary>
	void AddBasePiece(Vector3 pos, bool addDecoration = true, float forceScale = -1f)
	{
		Transform newBasePiece = Instantiate(mapBasePieceRef, islandHolder).transform;
		placedBasePieces.Add(newBasePiece);
		newBasePiece.localPosition = pos;
		newBasePiece.localRotation = Quaternion.Euler(0f, Random.Range(0, 360f), 0f);
		
		float scale;
		if(forceScale == -1f) { scale = Random.Range(1f, 2.4f); } else { scale = forceScale; }
		
		newBasePiece.localScale = new Vector3(scale, Random.Range(0.8f, 1f + scale * 1.5f), scale);

		if (addDecoration)
		{
			AddVisualDecoration(pos, scale * 6, 2);
			AddVisualJunkDecoration(pos, scale * 4, 10);
		}
	}
	
	/// <summary>
	/// Steps the selection one marker. Negative input moves back, and from a first marker it moves
	/// to the last marker of the previous island. Other input moves forward, and from a last marker
	/// it moves to the first marker of the next island. At either end of the map the selection
	/// stays put, but the click and UI refresh still run.
	/// </summary>
	void LevelSelectLogic(float inputDir) {
				
		if (inputDir < 0)
		{
			if (activeMarkerNr > 0)
			{
				activeMarkerNr--;
			}
			else
			{
				if (activeIslandNr > 0)
				{
					activeIslandNr--;
					activeMarkerNr = islandInfos[activeIslandNr].markers.Count - 1;
				}													
			}			
		}
		else
		{
			if (activeMarkerNr < activeIsland.markers.Count - 1)
			{
				activeMarkerNr++;
			}
			else
			{
				if (activeIslandNr < islandInfos.Count - 1)
				{
					activeIslandNr++;
					activeMarkerNr = 0;
				}				
			}
		}
		
		SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
		activeIsland = islandInfos[activeIslandNr];
		activeMarker = activeIsland.markers[activeMarkerNr];
		UpdateLevelUI();
	}

	void Update()
	{
		if (zoomIn)
		{
			// At 0.05 per unscaledTimescale unit, the zoom takes about 20 steps at a timescale of
			// 1. The fade alpha runs 1.1 times ahead, so the screen is black slightly before the
			// zoom finishes.
			zoomInAmount = Mathf.Clamp01(zoomInAmount + 0.05f * RootScript.unscaledTimescale);
			mapCamera.transform.position = Dampen.DampUnscaled(activeMarker.transform.position + mapCameraOffet * (1f - zoomInAmount), mapCamera.transform.position, 0.3f);
			blackfade.color = new Color(0f, 0f, 0f, zoomInAmount * 1.1f);

			// zoomIn stays true after the hand-off; OnEnable clears it the next time the map is
			// shown.
			if (zoomInAmount >= 1f)
			{
				CameraScript.zoomOutAtStart = true;
				RootScript.rootInstance.FadeInFromBlack(1f, 1f);
				LvlBuilderScript.lvlName = activeMarker.levelName;
				ModeSelectorScript.instance.ActivateGame();
			}
		}
		else
		{
			//Fade from black
			if (blackfade.color.a > 0f && framesSinceEnabled > 3)
			{
				blackfade.color = new Color(0f, 0f, 0f, Mathf.Clamp01(blackfade.color.a - 0.05f * RootScript.unscaledTimescale));
			}

			//Input
			Vector2 inputDir = playerInput.actions["Navigate"].ReadValue<Vector2>();
			bool inputCancel = (playerInput.actions["Cancel"].ReadValue<float>() > 0.5f);
			bool inputSubmit = (playerInput.actions["Submit"].ReadValue<float>() > 0.5f);
			bool inputNextIsland = playerInput.actions["NextIsland"].WasPressedThisFrame();
			bool inputPreviousIsland = playerInput.actions["PreviousIsland"].WasPressedThisFrame();
			
			// disableInputTimer is a public static countdown: while it is above zero, all input is
			// discarded.
			if (disableInputTimer > 0f)
			{
				inputDir = Vector2.zero;
				inputCancel = false;
				inputSubmit = false;
				inputNextIsland = false;
				inputPreviousIsland = false;
				
				disableInputTimer -= RootScript.unscaledTimescale;
			}

			//NEW ISLAND TRANSITION
			if (doNewIslandTransition)
			{
				inputDir = Vector2.zero;
				inputCancel = false;
				inputSubmit = false;
				inputNextIsland = false;
				inputPreviousIsland = false;

				if (!haveExploded && newIslandTransitionTimer > 15f)
				{
					SFX.Play(islandTransitionExplosionSound, WorldMapPlayerScript.instance.transform.position, 0.7f, 0.8f, 0.7f, 0.8f, false);
					explosion.transform.position = WorldMapPlayerScript.instance.transform.position + Vector3.up * 2f;

					explosion.Play();
					haveExploded = true;
				}

				if (!haveTriggeredJump && newIslandTransitionTimer > 25f)
				{
					WorldMapPlayerScript.instance.DoJump();
					haveTriggeredJump = true;
				}

				newIslandTransitionTimer += RootScript.unscaledTimescale;

				// This animates the arch of the island after the active one; before the right step
				// at 100, that is the island the player is heading to.
				if (activeIslandNr < islandInfos.Count - 1)
				{
					islandInfos[activeIslandNr + 1].AnimateArch(Mathf.Clamp01((-40f + newIslandTransitionTimer) / 60f));
				}
				
				if(!haveTriggeredWalkRight && newIslandTransitionTimer > 100f)
				{
					// inputDir was zero on every earlier transition frame, so inputTimer is 0 and
					// the step below fires on this frame. It moves the player from the previous
					// island's last marker onto the new island.
					inputDir.x = 1f;
					haveTriggeredWalkRight = true;
				}

				if (newIslandTransitionTimer > 150f)
				{
					if(RootScript.rootInstance.demo && activeIsland.lvlStyle > 1 && !CampaignHandler.showBonusLevels)
					{
						ModeSelectorScript.instance.ShowDemoScreen();
					}
					
					doNewIslandTransition = false;
					blackBars.SetActive(false);
					ArrowShowCheck();
				}
			}
			else if (Input.GetMouseButtonDown(0))
			{
				float shortestRange = 999f;
				int nearestLevelMarkerNr = -1;

				for (int i = 0; i < activeIsland.markers.Count; i++)
				{
					// The viewport point becomes a Vector2 and its depth is dropped, so the
					// distance is measured in screen fractions against the normalized mouse
					// position.
					float range = Vector2.Distance(mapCamera.WorldToViewportPoint(activeIsland.markers[i].transform.position), new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height));

					// Only markers within 0.1 viewport units count, and the nearest one wins. The
					// click sound plays each time a closer candidate is found.
					if (range < 0.1f && range < shortestRange)
					{
						SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
						shortestRange = range;
						nearestLevelMarkerNr = i;
					}
				}

				if (nearestLevelMarkerNr != -1)
				{
					// Clicking the already selected marker plays it; clicking another marker only
					// selects it.
					if (activeMarkerNr == nearestLevelMarkerNr)
					{
						PlayLevel();
					}
					else
					{
						activeMarkerNr = nearestLevelMarkerNr;
						activeMarker = activeIsland.markers[activeMarkerNr];
						UpdateLevelUI();
					}
				}
			}

			//cancel and exit
			if (inputCancel)
			{
				// The DoOnce flags fire cancel and submit once per press; holding the input does
				// not repeat them.
				if (!inputCancelDoOnce)
				{
					BackButton();
					inputCancelDoOnce = true;
				}
			}
			else
			{
				inputCancelDoOnce = false;
			}

			//submit and play
			if (inputSubmit)
			{
				if (!inputSubmitDoOnce)
				{
					PlayLevel();
					inputSubmitDoOnce = true;
				}
			}
			else
			{
				inputSubmitDoOnce = false;
			}

			//next level
			if (Mathf.Abs(inputDir.x) > 0.05f)
			{
				// The first step fires at once, and held input then repeats after waits of 10, 7,
				// 4, 3, 3… units. The multiplier drops by 0.3 per step and stops at 0.3. Releasing
				// the input resets both values.
				if (inputTimer <= 0f)
				{
					LevelSelectLogic(inputDir.x);
					inputTimer = 10f * inputTimerMultiplier;
					inputTimerMultiplier = Mathf.Clamp(inputTimerMultiplier - 0.3f, 0.3f, 1f);
				}
				else
				{
					inputTimer -= RootScript.unscaledTimescale;
				}
			}
			else
			{
				inputTimer = 0f;
				inputTimerMultiplier = 1f;
			}
			
			if (inputNextIsland)
			{
				NextIsland();
			}
			else if (inputPreviousIsland)
			{
				PreviousIsland();
			}
			
			
			//Camera Move
			mapCamera.transform.position = Dampen.DampUnscaled(activeMarker.transform.position + mapCameraOffet, mapCamera.transform.position, 0.1f);
		}

		//Level marker highlighter
		levelMarkerHighlighter.position = activeMarker.transform.position + Vector3.up * 0.01f;
		// The highlighter's width pulses between 1.2 and 2.2.
		float highlightScale = 1.7f + Mathf.Sin(Time.unscaledTime * 3.8f) * 0.5f;
		levelMarkerHighlighter.localScale = new Vector3(highlightScale, 1f, highlightScale);

		//Style handling
		if (LvlBuilderScript.instance.activeLvlStyle == null) { LvlBuilderScript.instance.SetLvlStyle(LvlBuilderScript.instance.lvlStyles[activeIsland.lvlStyle]); }

		// A mismatch between the active style and the island's style restarts the fade from
		// whatever style is active now.
		if (LvlBuilderScript.instance.activeLvlStyle != LvlBuilderScript.instance.lvlStyles[activeIsland.lvlStyle])
		{
			styleFadeValue = 0f;
			styleFadeFrom = LvlBuilderScript.instance.activeLvlStyle;
			styleFadeTo = LvlBuilderScript.instance.lvlStyles[activeIsland.lvlStyle];
		}

		if (styleFadeValue < 1f && styleFadeFrom != null && styleFadeTo != null)
		{
			styleFadeValue = Mathf.Clamp01(styleFadeValue + 0.05f * RootScript.unscaledTimescale);
			LvlBuilderScript.instance.FadeBetweenStyles(styleFadeFrom, styleFadeTo, styleFadeValue);
		}
				
		// A gamepad hides and locks the cursor; any other control scheme shows and frees it again.
		if (playerInput.currentControlScheme == "Gamepad")
		{
			if (!gamepadDoOnce)
			{
				gamepadDoOnce = true;
			}
			if (Cursor.visible)
			{
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
			}
		}
		else
		{
			if (gamepadDoOnce)
			{
				gamepadDoOnce = false;
			}
			if (!Cursor.visible)
			{
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
			}
		}
		
		if (!doNewIslandTransition) {
			// prevActive values are written last in Update, so this comparison sees any selection
			// change made by this frame's input.
			if (prevActiveIslandNr != activeIslandNr || prevActiveMarkerNr != activeMarkerNr) {
				ArrowShowCheck();
			}
		}
		
		
		framesSinceEnabled++;
		prevActiveIslandNr = activeIslandNr;
		prevActiveMarkerNr = activeMarkerNr;
	}
	
	/// <summary>
	/// Returns to the campaign editor when that was the previous mode. It goes to the custom
	/// campaign menu after a custom campaign or for any non-main campaign, and otherwise to the
	/// main menu.
	/// </summary>
	public void BackButton()
	{
		SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.9f, 1.1f);

		if (ModeSelectorScript.instance.prevActiveMode == ModeSelectorScript.ActiveMode.CampaignEdit) {
			ModeSelectorScript.instance.ActivateCampaignEditMenu();
		} else if(ModeSelectorScript.instance.prevActiveMode == ModeSelectorScript.ActiveMode.CustomCampaign || !CampaignHandler.IsMainCampaignActive()) {
			ModeSelectorScript.instance.ActivateCustomCampaignMenu(CampaignHandler.showBonusLevels);
		} else {
			ModeSelectorScript.instance.ActivateMainMenu();
		}
	}

	/// <summary>
	/// Jumps to the first marker of the next island; on the last island it does nothing, not even
	/// the click.
	/// </summary>
	public void NextIsland()
	{
		if (activeIslandNr < islandInfos.Count - 1)
		{
			SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
			activeIslandNr++;
			activeMarkerNr = 0;
			activeIsland = islandInfos[activeIslandNr];
			activeMarker = activeIsland.markers[activeMarkerNr];
			UpdateLevelUI();
		}
	}

	/// <summary>
	/// Jumps to the last marker of the previous island, so moving back lands next to the arc.
	/// </summary>
	public void PreviousIsland()
	{
		if (activeIslandNr > 0)
		{
			SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
			activeIslandNr--;
			activeMarkerNr = islandInfos[activeIslandNr].markers.Count - 1;
			activeIsland = islandInfos[activeIslandNr];
			activeMarker = activeIsland.markers[activeMarkerNr];
			UpdateLevelUI();
		}
	}

	/// <summary>
	/// Play is shown only for unlocked levels. Level arrows hide only when the island has no
	/// markers, and island arrows hide at the first and last islands.
	/// </summary>
	void ArrowShowCheck()
	{
		playButton.SetActive(activeMarker.levelUnlocked);
		blackLower.SetActive(true);
		
		//Level navigation
		if(islandInfos[activeIslandNr].markers.Count <= 0)
		{
			nextLevelButton.SetActive(false);
			previousLevelButton.SetActive(false);
		}
		else
		{
			nextLevelButton.SetActive(true);
			previousLevelButton.SetActive(true);
		}
		
		//Island navigation
		if(islandInfos.Count <= 0)
		{
			nextButton.SetActive(false);
			prevButton.SetActive(false);		
			return;
		}
		
		if(activeIslandNr < islandInfos.Count - 1)
		{
			nextButton.SetActive(true);
		}
		else
		{
			nextButton.SetActive(false);
		}
		
		if(activeIslandNr > 0)
		{
			prevButton.SetActive(true);
		}
		else
		{
			prevButton.SetActive(false);
		}
	}

	/// <summary>
	/// Static so other scripts can block map input for a while; Update counts it down.
	/// </summary>
	public static float disableInputTimer;
	bool inputCancelDoOnce = false;
	bool inputSubmitDoOnce = false;

	/// <summary>
	/// Locked levels ignore the request. In the demo, islands with a style above 1 show the demo
	/// screen unless bonus levels are shown. Otherwise the mixer returns to its "Default" snapshot
	/// and the zoom starts, and Update completes the hand-off.
	/// </summary>
	public void PlayLevel()
	{
		if (activeMarker.levelUnlocked)
		{
			if(RootScript.rootInstance.demo && activeIsland.lvlStyle > 1 && !CampaignHandler.showBonusLevels)
			{
				ModeSelectorScript.instance.ShowDemoScreen();
			}
			else
			{
				theAudioMixer.FindSnapshot("Default").TransitionTo(0.8f);
				SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 1.5f, 1.7f);
				zoomInAmount = 0f;
				zoomIn = true;
			}
		}
	}

	/// <summary>
	/// Button handler that steps forward one level.
	/// </summary>
	public void NextLevel()
	{
		SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
		LevelSelectLogic(1f);
	}

	/// <summary>
	/// Button handler that steps back one level.
	/// </summary>
	public void PreviousLevel()
	{
		SFX.Play(SFX.instance.clickSimpleAudio, transform.position, 0.9f, 1.1f);
		LevelSelectLogic(-1f);
	}
}
