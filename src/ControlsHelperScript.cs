/*
 * Builds on-screen key hint badges and reads keyboard binding names from the player's input
 * actions. OnEnable caches the PlayerInput that both lookup methods depend on, so those methods
 * need an enabled instance first. CreateKeyHint makes a world-space sprite badge and
 * CreateKeyHintUI makes a canvas badge; each sizes its badge to the text and returns it with the
 * width through the out parameter.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlsHelperScript : MonoBehaviour
{
    public static ControlsHelperScript instance;

    public GameObject rebindScreen;

    internal PlayerInput playerInput;

    private void OnEnable()
    {
        // Only the first instance to enable claims the static and looks up PlayerInput; any later
        // instance keeps a null playerInput.
        if (instance == null)
        {
            instance = this;

            playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
        }
    }

    public enum KeyHintAlign
    {
        Center,
        Left,
        Right
    }

    public Transform CreateKeyHint(string keyText, Vector3 localPos, KeyHintAlign align, Transform parent, float scale, out float width)
    {
        Transform inputKey = GameObject.Instantiate(Resources.Load("InputKey") as GameObject, parent).transform;

        TextMeshPro keyTextTMP = inputKey.Find("Text").GetComponent<TextMeshPro>();

        keyTextTMP.text = keyText;

        SpriteRenderer sprite = inputKey.GetComponent<SpriteRenderer>();

        // Badge width is the text width plus 0.5 padding, but at least 1.2 so short labels stay
        // square: a label 2.0 wide gives a badge 2.5 wide.
        width = Mathf.Max(1.2f, keyTextTMP.preferredWidth + 0.5f);

        sprite.size = new Vector2(width, 1.2f);

        inputKey.localPosition = localPos;

        inputKey.localScale = Vector3.one * scale;

        // Shifting by half the scaled width turns localPos into the left edge for Left and the
        // right edge for Right; Center leaves it at the middle.
        if (align == KeyHintAlign.Left)
        {
            inputKey.localPosition += Vector3.right * (width / 2) * scale;
        }
        else if (align == KeyHintAlign.Right)
        {
            inputKey.localPosition += Vector3.left * (width / 2) * scale;
        }

        return inputKey;
    }

    public RectTransform CreateKeyHintUI(string keyText, Vector3 localPos, KeyHintAlign align, Transform parent, float scale, out float width)
    {
        RectTransform inputKey = GameObject.Instantiate(Resources.Load("InputKeyUI") as GameObject, parent).GetComponent<RectTransform>();

        TextMeshProUGUI keyTextTMP = inputKey.Find("Text").GetComponent<TextMeshProUGUI>();

        keyTextTMP.text = keyText;
        // Follows the same rule in canvas units: text width plus 10, at least 30, matching the
        // fixed height of 30.
        width = Mathf.Max(30, keyTextTMP.preferredWidth + 10);
        inputKey.sizeDelta = new Vector2(width, 30);

        inputKey.localPosition = localPos;

        inputKey.localScale = Vector3.one * scale;

        // The UI badge aligns by moving its pivot instead of its position, so localPos stays on
        // the aligned edge.
        if(align == KeyHintAlign.Left)
        {
            inputKey.pivot = new Vector2(0, 0.5f);
        }
        else if (align == KeyHintAlign.Right)
        {
            inputKey.pivot = new Vector2(1, 0.5f);
        }

        return inputKey;
    }

    public string GetKeyForAction(string actionName)
    {
        var action = playerInput.actions[actionName];

        // Takes the first binding in the "Keyboard&Mouse" group.
        var bindingIndex = action.GetBindingIndex(InputBinding.MaskByGroup("Keyboard&Mouse"));
        
        return action.GetBindingDisplayString(bindingIndex);
    }

    public string GetKeyForCompositeAction(string mainAction, string subAction)
    {
        var action = playerInput.actions[mainAction];

        for (int i = 0; i < action.bindings.Count; i++)
        {
            // Composite parts are matched by the lower-cased name, and only a part shown on the
            // "Keyboard" device is returned; if nothing matches, the result is an empty string.
            if (action.bindings[i].name == subAction.ToLower())
            {
                var text = action.GetBindingDisplayString(i, out var dev, out var control);

                if (dev == "Keyboard")
                {
                    return text;
                }
            }
        }

        return "";
    }
}
