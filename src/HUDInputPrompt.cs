/*
 * Turns prompt strings containing bracketed action tokens such as [fire] or [jump] into
 * TextMeshPro sprite tags, or into key-hint child objects, that match the active input device. A
 * static once-per-frame check (GlobalProcessing) reads the current control scheme and gamepad type
 * into a shared sprite-name prefix and watches the localization language. When either changes, it
 * re-runs UpdateHUDInputPrompt on every enabled prompt. Each prompt keeps its untranslated source
 * text and rebuilds its displayed text from that source, or from its translation, on every update,
 * so replacements never stack.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.UI;

public class HUDInputPrompt : MonoBehaviour
{
	/// <summary>
	/// Walks the shared list of enabled prompts, skipping destroyed entries, and rebuilds each one
	/// with the current prefix and language.
	/// </summary>
	public static void UpdateAllHUDInputPrompts()
	{
		foreach (HUDInputPrompt hudinputPrompt in HUDInputPrompt.activeHUDInputPrompts)
		{
			if (hudinputPrompt != null)
			{
				hudinputPrompt.UpdateHUDInputPrompt();
			}
		}
	}

	/// <summary>
	/// Does nothing unless Awake found either a world-space TextMeshPro or a UI TextMeshProUGUI on
	/// this object.
	/// </summary>
	public void UpdateHUDInputPrompt()
	{
		if (this.theText != null || this.theTextUI != null)
		{
			if (this.theTextUI != null)
			{
				// Clears any margin left by an earlier keyboard key hint, because the hint
				// branches below widen the margin and would otherwise keep the old width.
				this.theTextUI.margin = new Vector4(0f, 0f, 0f, 0f);
			}
			// With no localization id, the raw source text is used as is; otherwise the
			// translation is fetched fresh each time, so a language change shows up on the next
			// update.
			if (this.locId == "" || this.locId == null)
			{
				this.processedText = this.orgText;
			}
			else
			{
				this.processedText = LocalizationManager.GetTranslation(this.locId, true, 0, true, false, null, null, true);
			}
			if (HUDInputPrompt.gamepad)
			{
				// Removes key-hint objects created by a previous keyboard pass so they don't stay
				// visible next to gamepad sprites.
				this.DestroyAllChildren();
				// Stick sprites are looked up without the device prefix, so the same stick image
				// is used for every gamepad type.
				this.ProcessText("move", "LStick", false, true);
				this.ProcessText("aim", "RStick", false, true);
				this.ProcessText("fire", "RT", true, true);
				this.ProcessText("jumpdown", "LStickDown", false, true);
				this.ProcessText("skip", "X", true, true);
				// Compound actions become two sprites side by side, for example a stick-down
				// sprite followed by a trigger sprite.
				this.processedText = this.processedText.Replace("[jump]", HUDInputPrompt.GetSprite("RStickDown", false, true) + HUDInputPrompt.GetSprite("RT", true, true));
				this.processedText = this.processedText.Replace("[shotgunjump]", HUDInputPrompt.GetSprite("RStickDown", false, true) + HUDInputPrompt.GetSprite("LT", true, true));
				this.processedText = this.processedText.Replace("[shotgunjump2]", HUDInputPrompt.GetSprite("RStickLeft", false, true) + HUDInputPrompt.GetSprite("LT", true, true));
				this.ProcessText("speechskip", "X", true, true);
				this.ProcessText("pickup", "RB", true, true);
				// Retry is the only token drawn without tint, so its button sprite keeps its own
				// colours.
				this.ProcessText("retry", "X", true, false);
				this.ProcessText("menusavelevel", "X", true, true);
				this.ProcessText("menuresume", "B", true, true);
				this.ProcessText("previsland", "LB", true, true);
				this.ProcessText("nextisland", "RB", true, true);
				this.ProcessText("edit", "X", true, true);
				this.ProcessText("editoroptions", "X", true, true);
				// Gamepad text shows no prompt for [continue], so the token is simply removed.
				this.processedText = this.processedText.Replace("[continue]", "");
				this.ProcessText("back", "B", true, true);
				this.ProcessText("play", "A", true, true);
			}
			else
			{
				// Only the first matching token in this chain, checked against the untranslated
				// source text, gets real key-hint objects as children. The shared replacements
				// after the chain then handle whatever tokens remain.
				if (this.orgText.Contains("[move]"))
				{
					this.DestroyAllChildren();
					float leftHintWidth;
					ControlsHelperScript.instance.CreateKeyHint(ControlsHelperScript.instance.GetKeyForCompositeAction("Move", "Left"), new Vector2(-0.1f, 0.2f), ControlsHelperScript.KeyHintAlign.Right, base.transform, 2.5f, out leftHintWidth);
					float rightHintWidth;
					ControlsHelperScript.instance.CreateKeyHint(ControlsHelperScript.instance.GetKeyForCompositeAction("Move", "Right"), new Vector2(0.1f, 0.2f), ControlsHelperScript.KeyHintAlign.Left, base.transform, 2.5f, out rightHintWidth);
					// The whole text is cleared because the two key hints, placed left and right
					// of centre, replace it.
					this.processedText = "";
				}
				else if (this.orgText.Contains("[jumpdown]"))
				{
					this.DestroyAllChildren();
					float downHintWidth;
					ControlsHelperScript.instance.CreateKeyHint(ControlsHelperScript.instance.GetKeyForCompositeAction("Move", "Down"), new Vector2(0f, 0.2f), ControlsHelperScript.KeyHintAlign.Center, base.transform, 2.5f, out downHintWidth);
					this.processedText = "";
				}
				else if (this.orgText.Contains("[pickup]"))
				{
					if (this.theText != null)
					{
						this.DestroyAllChildren();
						float throwHintWidth;
						ControlsHelperScript.instance.CreateKeyHint(ControlsHelperScript.instance.GetKeyForAction("Throw"), new Vector2(0f, 0f), ControlsHelperScript.KeyHintAlign.Center, base.transform, 1.5f, out throwHintWidth);
						this.processedText = "";
					}
					else if (this.theTextUI != null)
					{
						this.DestroyAllChildren();
						this.processedText = this.processedText.Replace("[pickup]", "");
						this.theTextUI.text = this.processedText;
						// Assigning the text first lets the first character's bottom-left x be
						// measured. The hint is right-aligned at that point so it sits just before
						// the first word.
						float x = this.theTextUI.GetTextInfo(this.processedText).characterInfo[0].bottomLeft.x;
						float pickupHintWidth;
						RectTransform rectTransform = ControlsHelperScript.instance.CreateKeyHintUI(ControlsHelperScript.instance.GetKeyForAction("Throw"), new Vector3(x, 0f, 0f), ControlsHelperScript.KeyHintAlign.Right, base.transform, 1f, out pickupHintWidth);
						// The left margin equal to the hint's width pushes the text right to make
						// room. The hint is then moved right by half that width to stay next to
						// the text.
						this.theTextUI.margin = new Vector4(pickupHintWidth, 0f, 0f, 0f);
						rectTransform.localPosition += Vector3.right * pickupHintWidth / 2f;
					}
				}
				else if (this.orgText.Contains("[speechskip]"))
				{
					this.DestroyAllChildren();
					float speechSkipHintWidth;
					ControlsHelperScript.instance.CreateKeyHintUI(ControlsHelperScript.instance.GetKeyForAction("Interact"), new Vector3(0f, 0f, 0f), ControlsHelperScript.KeyHintAlign.Center, base.transform, 1f, out speechSkipHintWidth);
					this.processedText = "";
				}
				else if (this.orgText.Contains("[skip]"))
				{
					this.DestroyAllChildren();
					this.processedText = this.processedText.Replace("[skip]", "");
					// This branch and those below write to the UI text component only.
					this.theTextUI.text = this.processedText;
					float skipHintWidth;
					RectTransform skipHint = ControlsHelperScript.instance.CreateKeyHintUI(ControlsHelperScript.instance.GetKeyForAction("Interact"), new Vector3(10f, 0f, 0f), ControlsHelperScript.KeyHintAlign.Left, base.transform, 1f, out skipHintWidth);
					// The hint is placed left-aligned at x = 10 and then moved left by half its
					// width. A right margin of half the width balances the text against it.
					this.theTextUI.margin = new Vector4(0f, 0f, skipHintWidth / 2f, 0f);
					skipHint.localPosition += Vector3.left * skipHintWidth / 2f;
				}
				else if (this.orgText.Contains("[retry]"))
				{
					this.DestroyAllChildren();
					this.processedText = this.processedText.Replace("[retry]", "");
					this.theTextUI.text = this.processedText;
					// Retry uses a fixed left margin of 35 instead of one derived from the hint
					// width, and sets it before measuring so the measured first-character position
					// already includes the shift.
					this.theTextUI.margin = new Vector4(35f, 0f, 0f, 0f);
					float retryTextStartX = this.theTextUI.GetTextInfo(this.processedText).characterInfo[0].bottomLeft.x;
					float retryHintWidth;
					ControlsHelperScript.instance.CreateKeyHintUI(ControlsHelperScript.instance.GetKeyForAction("Interact"), new Vector3(retryTextStartX, 0f, 0f), ControlsHelperScript.KeyHintAlign.Right, base.transform, 1.1f, out retryHintWidth);
				}
				else if (this.orgText.Contains("[continue]"))
				{
					this.DestroyAllChildren();
					this.processedText = this.processedText.Replace("[continue]", "");
					this.theTextUI.text = this.processedText;
					float continueTextStartX = this.theTextUI.GetTextInfo(this.processedText).characterInfo[0].bottomLeft.x;
					float continueHintWidth;
					RectTransform continueHint = ControlsHelperScript.instance.CreateKeyHintUI(ControlsHelperScript.instance.GetKeyForAction("Interact"), new Vector3(continueTextStartX, 0f, 0f), ControlsHelperScript.KeyHintAlign.Right, base.transform, 1f, out continueHintWidth);
					this.theTextUI.margin = new Vector4(continueHintWidth, 0f, 0f, 0f);
					continueHint.localPosition += Vector3.right * continueHintWidth / 2f;
				}
				// Tokens left unhandled by the chain above fall back to inline keyboard sprites.
				// Tokens already stripped by a branch no longer match here.
				this.processedText = this.processedText.Replace("[move]", HUDInputPrompt.GetSprite("A", true, true) + " " + HUDInputPrompt.GetSprite("D", true, true));
				this.processedText = this.processedText.Replace("[aim]", "");
				this.ProcessText("fire", "MouseLeft", true, true);
				this.ProcessText("jumpdown", "S", true, true);
				this.ProcessText("skip", "E", true, true);
				this.processedText = this.processedText.Replace("[jump]", HUDInputPrompt.GetSprite("MouseMoveDown", true, true) + " " + HUDInputPrompt.GetSprite("MouseLeft", true, true));
				this.processedText = this.processedText.Replace("[shotgunjump]", HUDInputPrompt.GetSprite("MouseMoveDown", true, true) + HUDInputPrompt.GetSprite("MouseRight", true, true));
				this.processedText = this.processedText.Replace("[shotgunjump2]", HUDInputPrompt.GetSprite("MouseMoveLeft", true, true) + HUDInputPrompt.GetSprite("MouseRight", true, true));
				this.ProcessText("speechskip", "E", true, true);
				this.ProcessText("continue", "E", true, true);
				this.ProcessText("pickup", "F", true, true);
				this.ProcessText("retry", "E", true, false);
				// Keyboard text shows no prompt for saving a level, so the token is removed.
				this.processedText = this.processedText.Replace("[menusavelevel]", "");
				this.ProcessText("menuresume", "Esc", true, true);
				this.ProcessText("back", "Esc", true, true);
				this.ProcessText("play", "Enter", true, true);
				this.ProcessText("previsland", "Q", true, true);
				this.ProcessText("nextisland", "E", true, true);
				this.ProcessText("edit", "E", true, true);
				this.ProcessText("editoroptions", "Tab", true, true);
			}
			if (this.theText != null)
			{
				this.theText.text = this.processedText;
			}
			if (this.theTextUI != null)
			{
				this.theTextUI.text = this.processedText;
				// The maskable flag is set to true and then immediately back to false on every
				// update.
				this.theTextUI.maskable = true;
				this.theTextUI.maskable = false;
			}
		}
	}

	/// <summary>
	/// Builds a TextMeshPro sprite tag. For example, GetSprite("RT") with prefix "XB_" returns
	/// &lt;sprite name="XB_RT" tint=1&gt;. With useTint false, the tag ends in a space before
	/// '&gt;', and with usePrefix false the name is just "RT".
	/// </summary>
	public static string GetSprite(string spriteName, bool usePrefix = true, bool useTint = true)
	{
		return "<sprite name=\"" + (usePrefix ? HUDInputPrompt.gamepadPrefix : "") + spriteName + "\" " + (useTint ? "tint=1" : "") + ">";
	}

	/// <summary>
	/// Replaces every occurrence of the bracketed token, so a token used twice in one string gets
	/// two sprites.
	/// </summary>
	private void ProcessText(string toBeReplaced, string spriteName, bool usePrefix = true, bool useTint = true)
	{
		this.processedText = this.processedText.Replace("[" + toBeReplaced + "]", HUDInputPrompt.GetSprite(spriteName, usePrefix, useTint));
	}

	private void DestroyAllChildren()
	{
		// GetComponentsInChildren includes this object's own transform, so that transform is
		// skipped. Destroy is deferred, so the removed objects stay until the end of the frame.
		Transform[] componentsInChildren = base.transform.GetComponentsInChildren<Transform>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i] != base.transform)
			{
				UnityEngine.Object.Destroy(componentsInChildren[i].gameObject);
			}
		}
	}

	/// <summary>
	/// The source text is captured only when none is set in the inspector. A value entered there
	/// takes priority over the component's text.
	/// </summary>
	private void Awake()
	{
		this.theText = base.GetComponent<TextMeshPro>();
		if (this.theText != null)
		{
			if (this.orgText == "")
			{
				this.orgText = this.theText.text;
				return;
			}
		}
		else
		{
			this.theTextUI = base.GetComponent<TextMeshProUGUI>();
			if (this.orgText == "")
			{
				this.orgText = this.theTextUI.text;
			}
		}
	}

	private void OnEnable()
	{
		// Registering first lets GlobalProcessing's refresh include this prompt. The direct update
		// afterwards covers the case where GlobalProcessing already ran this frame, or found
		// nothing changed.
		HUDInputPrompt.activeHUDInputPrompts.Add(this);
		HUDInputPrompt.GlobalProcessing();
		this.UpdateHUDInputPrompt();
	}

	private void OnDisable()
	{
		HUDInputPrompt.activeHUDInputPrompts.Remove(this);
	}

	public static void GlobalProcessing()
	{
		// The frame-count guard makes this run at most once per frame, however many prompts call
		// it from Update or OnEnable.
		if (HUDInputPrompt.updateProcessFrame != Time.frameCount)
		{
			if (HUDInputPrompt.playerInput == null)
			{
				// The PlayerInput is found once by object name and cached. This depends on a scene
				// object called "PlayerInput" existing at that point.
				HUDInputPrompt.playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
			}
			HUDInputPrompt.gamepad = (HUDInputPrompt.playerInput.currentControlScheme == "Gamepad");
			HUDInputPrompt.prevGamepadPrefix = HUDInputPrompt.gamepadPrefix;
			if (HUDInputPrompt.gamepad)
			{
				// The device-type checks select a prefix for the sprite names: "NS_" or "PS_" for
				// the two matched controller classes, and "XB_" for any other gamepad. Keyboard
				// input gets "K_".
				if (Gamepad.current is SwitchProControllerHID)
				{
					HUDInputPrompt.gamepadPrefix = "NS_";
				}
				else if (Gamepad.current is DualShockGamepad)
				{
					HUDInputPrompt.gamepadPrefix = "PS_";
				}
				else
				{
					HUDInputPrompt.gamepadPrefix = "XB_";
				}
			}
			else
			{
				HUDInputPrompt.gamepadPrefix = "K_";
			}
			// A language change and a prefix change in the same frame cause just one refresh,
			// because the prefix check is in the else branch.
			if (HUDInputPrompt.prevLanguage != LocalizationManager.CurrentLanguage)
			{
				HUDInputPrompt.prevLanguage = LocalizationManager.CurrentLanguage;
				HUDInputPrompt.UpdateAllHUDInputPrompts();
			}
			else if (HUDInputPrompt.prevGamepadPrefix != HUDInputPrompt.gamepadPrefix)
			{
				HUDInputPrompt.UpdateAllHUDInputPrompts();
			}
			HUDInputPrompt.updateProcessFrame = Time.frameCount;
		}
	}

	private void Update()
	{
		HUDInputPrompt.GlobalProcessing();
	}

	/// <summary>
	/// Holds the prompts that are currently enabled: added in OnEnable, removed in OnDisable.
	/// </summary>
	public static List<HUDInputPrompt> activeHUDInputPrompts = new List<HUDInputPrompt>();

	private static PlayerInput playerInput;

	private static bool gamepad;

	/// <summary>
	/// Starts as "XB_" so sprite tags built before the first GlobalProcessing call still carry a
	/// gamepad prefix.
	/// </summary>
	private static string gamepadPrefix = "XB_";

	private static string prevGamepadPrefix;

	private static string prevLanguage;

	/// <summary>
	/// Frame number of the last GlobalProcessing run, used to skip repeated calls within the same
	/// frame.
	/// </summary>
	private static int updateProcessFrame;

	private TextMeshPro theText;

	private TextMeshProUGUI theTextUI;

	/// <summary>
	/// Untranslated source text; the tokens are always searched for here rather than in the
	/// translated text.
	/// </summary>
	public string orgText;

	private string processedText;

	public string locId;
}
