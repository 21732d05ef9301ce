/*
 * Drives one on-screen keyboard key: the shift key flips the keyboard's shared capitals flag, and
 * the backspace key erases the last character. Any other key appends its character to the
 * keyboard's target input field. DoSetup must run before use, since it fetches the label, and
 * Update then polls the shared flag to relabel the key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnScreenKeyboardKeyScript : MonoBehaviour
{
	public string keyChar;
	public string upperChar;
	TextMeshProUGUI displayText;

	bool isUsingCaptials;
	bool ignoreCapitalChange;

	public enum KeyType
	{
		key,
		shift,
		backspace
	}
	KeyType keyType;

	public void UseKey()
	{
		if(keyType == KeyType.shift)
		{
			OnScreenKeyboardScript.instance.useCapitals = !OnScreenKeyboardScript.instance.useCapitals;
		}
		else if (keyType == KeyType.backspace)
		{
			OnScreenKeyboardScript.instance.EraseLastChar();
		}
		else
		{
			OnScreenKeyboardScript.instance.targetInputField.text += GetChar();
		}
	}

	public void DoSetup(string key, bool dontChangeOnCapital, KeyType keyTypeToUse, string upperKey = null)
	{
		keyChar = key;
		// Left untouched when no upper key is passed, so a value already on the field stays.
		if(upperKey != null) { upperChar = upperKey; }
		displayText = transform.Find("Text").GetComponent<TextMeshProUGUI>();
		keyType = keyTypeToUse;

		// Cached so Update can spot a later change.
		isUsingCaptials = OnScreenKeyboardScript.instance.useCapitals;
		ignoreCapitalChange = dontChangeOnCapital;

		if(!ignoreCapitalChange)
		{
			RefreshDisplayText();
		}
		else
		{
			displayText.text = key;
		}

	}

	void RefreshDisplayText()
	{
		displayText.text = GetChar();
	}

	string GetChar()
	{
		// A set upperChar is used verbatim, e.g. "1" becomes "!"; otherwise keyChar is
		// case-converted, "a" becoming "A".
		if(upperChar != null && upperChar != "") //uses special values
		{
			if(!OnScreenKeyboardScript.instance.useCapitals)
			{
				return keyChar;
			}
			else
			{
				return upperChar;
			}
		}
		else
		{
			if(!OnScreenKeyboardScript.instance.useCapitals)
			{
				return keyChar.ToLower();
			}
			else
			{
				return keyChar.ToUpper();
			}
		}
	}

	void Update()
	{
		if((!ignoreCapitalChange) && (isUsingCaptials != OnScreenKeyboardScript.instance.useCapitals))
		{
			isUsingCaptials = OnScreenKeyboardScript.instance.useCapitals;

			RefreshDisplayText();
		}
	}
}
