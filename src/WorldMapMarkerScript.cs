/*
 * Shows a world map level marker as locked or unlocked. It toggles the child LevelMarker_Inside
 * and flips wayLine 180 degrees around z while keeping its y angle.
 */
using UnityEngine;

public class WorldMapMarkerScript : MonoBehaviour {
	
	public string levelName;
	internal GameObject wayLine;
	internal bool levelUnlocked;
	GameObject inside;
	public bool disableChallenges;

	public void LockLevel () {
		if (wayLine != null) wayLine.transform.localRotation = Quaternion.Euler(0f, wayLine.transform.localRotation.eulerAngles.y, 180f);
		levelUnlocked = false;
		// Looks the child up again if locking runs before Awake has found it.
		if (inside == null) inside = transform.Find("LevelMarker_Inside").gameObject;
		inside.SetActive(false);
	}

	public void UnlockLevel () {
		if (wayLine != null) wayLine.transform.localRotation = Quaternion.Euler(0f, wayLine.transform.localRotation.eulerAngles.y, 0f);
		levelUnlocked = true;
		if (inside == null) inside = transform.Find("LevelMarker_Inside").gameObject;
		inside.SetActive(true);
	}

	void Awake () {
		inside = transform.Find("LevelMarker_Inside").gameObject;
	}
}
