/*
 * Keeps a hat either on the player's head or loose in the world. PickupHat parents it to the
 * player's head and makes it the shared activeHat; RemoveHatFromHead hands it back to FakePhysics
 * with a small push and starts a pickup cooldown. While loose, Update settles the hat on the
 * ground and swings it back toward its drop point until it first lands. It pulses a highlight once
 * the hat has fallen fast enough, and picks the hat up again when the player is within 2 units
 * after the cooldown. Entering edit mode puts the hat back on when no hat is worn.
 */
using UnityEngine;

#pragma warning disable 0108

public class HatScript : MonoBehaviour
{
	/// <summary>
	/// Shared by every hat: the one on the head, or null while none is worn; lastUsedHat keeps the
	/// most recent one after a drop.
	/// </summary>
	static public HatScript activeHat;
	static public HatScript lastUsedHat;

	FakePhysics fakePhysics;
	/// <summary>
	/// Set to 60 on drop and reduced by RootScript.timescale each frame, so a player standing next
	/// to the hat does not pick it up again at once.
	/// </summary>
	float pickupCoolDown;
	/// <summary>
	/// Until the hat first touches ground, its x speed is pulled back toward this drop x.
	/// </summary>
	Vector2 dropPos;
	bool touchedGround;



	Transform hatHighlighter;
	Transform hatHighlighterOutline;
	bool showHighlight;

	void enterEditMode()
	{
		if (activeHat == null)
		{
			PickupHat();
		}
	}

	public void PickupHat()
	{
		activeHat = lastUsedHat = this;
		fakePhysics.enabled = false;

		transform.parent = PlayerScript.instance.head;
		transform.localPosition = PlayerScript.instance.orgHatPos;
		transform.localRotation = PlayerScript.instance.orgHatRot;
		transform.localScale = Vector3.one;

		// Zero x/y scale hides both highlight sprites while the hat is worn.
		hatHighlighterOutline.localScale = hatHighlighter.localScale = new Vector3(0, 0, 1);
	}

	public void RemoveHatFromHead()
	{
		activeHat = null;
		fakePhysics.enabled = true;
		fakePhysics.speed = new Vector3(0.2f, 0.1f, 0);
		dropPos = transform.position;
		touchedGround = false;
		showHighlight = false;
		transform.parent = null;
		pickupCoolDown = 60;
	}

	void Start()
	{
		fakePhysics = GetComponent<FakePhysics>();
		hatHighlighter = transform.Find("HatHighlighter");
		hatHighlighterOutline = transform.Find("HatHighlighterOutline");
		hatHighlighterOutline.localScale = hatHighlighter.localScale = new Vector3(0, 0, 1);
		LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
	}

	void OnDestroy()
	{
		LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
	}

	void Update ()
    {
		if (activeHat != this)
		{
			if (fakePhysics.onGround)
			{
				touchedGround = true;
				// Align with the slope and decay x speed by 0.9 per time unit so the hat stops
				// sliding.
				transform.up = fakePhysics.groundNormal;
				fakePhysics.speed.x *= Mathf.Pow(0.9f, RootScript.timescale);
			}

			if (!touchedGround)
			{
				fakePhysics.speed.x += Dampen.DampAdd(dropPos.x, transform.position.x, 0.015f);
				fakePhysics.speed.x *= Mathf.Pow(0.995f, RootScript.timescale);
				// Tilt against the offset from the drop point, capped at 15 degrees (0.5 clamp
				// times -30), which gives a swaying fall.
				transform.rotation = Dampen.Damp(Quaternion.Euler(0, 0, Mathf.Clamp(dropPos.x - transform.position.x,-0.5f,0.5f) * -30), transform.rotation, 0.2f);
			}

			if (showHighlight)
			{
				// fac swings between 1 and 3; the outline always stays 0.3 larger than the fill.
				float fac = Mathf.Abs(Mathf.Sin(Time.time * 3)) * 2 +1;
				hatHighlighter.localScale = Dampen.Damp(new Vector3(fac,fac,1), hatHighlighter.localScale, 0.05f);
				hatHighlighterOutline.localScale = hatHighlighter.localScale + new Vector3(0.3f, 0.3f, 0);
			}

			// Falling faster than 0.05 turns the highlight on and caps the fall speed at that
			// value.
			if (fakePhysics.speed.y < -0.05f)
			{
				showHighlight = true;
				fakePhysics.speed.y = -0.05f;
			}

			if (pickupCoolDown > 0)
			{
				pickupCoolDown -= RootScript.timescale;
			}
			else
			{
				if (Vector2.Distance(PlayerScript.instance.transform.position, transform.position) < 2)
				{
					PickupHat();
				}
			}
		}
	}
}
