/*
 * Animates a dropped-weapon icon on the HUD: it starts dark-tinted near a corner, spins and arcs
 * under gravity in unscaled time, and flashes between two tints until it drops below -100 and
 * destroys itself. While it exists it keeps the player's ammo HUD timer at 5 or more. For its
 * first 45 time units, while the player is alive, it calls the root fade from black each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DroppedWeaponHudScript : MonoBehaviour {
	RectTransform rectTransform;
	float ranRotSpeed;
	Vector2 speed;
	Image weaponIconFrame;
	Image weaponIcon;
	float flashTimer;
	bool flashHighlight;
	Color startColor;
	float blackTintTimer;

	void Start(){
		rectTransform = GetComponent<RectTransform> ();
		weaponIconFrame = GetComponent<Image> ();
		weaponIcon = transform.Find("Icon").GetComponent<Image> ();
		startColor = weaponIconFrame.color;
		weaponIconFrame.color = weaponIcon.color = Color.Lerp (new Color (0.2f, 0.2f, 0.2f, 1), startColor, 0.3f);
		ranRotSpeed = Random.Range (5f, 7f);
		speed = new Vector2 (Random.Range (-3f, -2f), Random.Range (10f, 12f));
		rectTransform.pivot = new Vector2 (0.5f, 0.5f);
		rectTransform.anchoredPosition = new Vector2(-23, 23);
		rectTransform.sizeDelta = new Vector2(100, 100);
	}

	void Update () {
		flashTimer += RootScript.unscaledTimescale;
		if (flashTimer > 4) {
			// The start tint is 0.3 of the way toward startColor; after that the flash alternates
			// between 0.5 and the full startColor each time the timer passes 4.
			if (flashHighlight) {
				weaponIconFrame.color = weaponIcon.color = Color.Lerp (new Color (0.2f, 0.2f, 0.2f, 1), startColor, 1f);
				flashHighlight = false;
			} else {
				weaponIconFrame.color = weaponIcon.color = Color.Lerp (new Color (0.2f, 0.2f, 0.2f, 1), startColor, 0.5f);
				flashHighlight = true;
			}
			flashTimer = 0;
		}
		if (blackTintTimer < 45 && !PlayerScript.instance.dead) {
			RootScript.rootInstance.FadeInFromBlack (1, 0.7f);
			blackTintTimer += RootScript.unscaledTimescale;
		}
		rectTransform.rotation *= Quaternion.Euler(new Vector3 (0f, 0f, ranRotSpeed * RootScript.unscaledTimescale));
		speed.y -= 0.2f * RootScript.unscaledTimescale;
		rectTransform.anchoredPosition += speed * RootScript.unscaledTimescale;
		if (PlayerScript.instance.showAmmoHudOverrideTimer < 5) {
			PlayerScript.instance.showAmmoHudOverrideTimer = 5;
		}
		if(rectTransform.anchoredPosition.y < -100){
			Destroy (gameObject);
		}
	}
}
