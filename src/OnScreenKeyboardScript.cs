/*
 * Builds an on-screen keyboard at startup by cloning a template key child into four staggered
 * character rows plus Shift, Space and Backspace keys, then sizes its own panel to fit them and
 * hides itself. OpenKeyboard chooses the input field to type into, falling back to the prompt
 * menu's field, switches the player's controls to the "UI" action map and shows the panel. While
 * the panel is shown, Update polls the "Erase" and "Uppercase" actions to delete the last
 * character or toggle useCapitals. Awake sets the static instance, so other scripts reach the
 * keyboard through it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class OnScreenKeyboardScript : MonoBehaviour
{
    public static OnScreenKeyboardScript instance;

    /// <summary>
    /// Toggled by the Uppercase action in Update; nothing in this class reads it.
    /// </summary>
    internal bool useCapitals;
    /// <summary>
    /// The field that EraseLastChar edits; it stays null until OpenKeyboard sets it.
    /// </summary>
    internal TMP_InputField targetInputField;
    private PlayerInput playerInput;
    public void OpenKeyboard(TMP_InputField inputField = null)
    {
        if (inputField != null)
        {
            targetInputField = inputField;
        }
        else
        {
            targetInputField = MenuPromptsScript.instance.inputField; 
        }
        // Switches controls to the "UI" action map; CloseKeyboard only hides the panel.
        playerInput.SwitchCurrentActionMap("UI");
        gameObject.SetActive(true);
    }

    public void CloseKeyboard()
    {
        gameObject.SetActive(false);
    }


    private void Awake()
    {
        instance = this;
        // Needs a scene object named exactly "PlayerInput" that has a PlayerInput component, or
        // this line throws.
        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
        BuildKeyboard();
        // Hidden right after building, so Update does not run until OpenKeyboard activates the
        // panel.
        gameObject.SetActive(false);
    }

    void BuildKeyboard()
    {
        // Template key that every key is cloned from; it is hidden once all keys exist.
        GameObject model = transform.Find("Key").gameObject;
        Vector2 buttonSize = new Vector2(45, 38);
        float gap = 5f;
        List<string> alphabet = new List<string>();
        alphabet.Add("1234567890-");
        alphabet.Add("qwertyuiop");
        alphabet.Add("asdfghjkl");
        alphabet.Add("zxcvbnm,.");
        Vector2 maxSize = Vector2.zero;
        for (int row = 0; row < alphabet.Count; row++)
        {
            for (int i = 0; i < alphabet[row].Length; i++)
            {
                OnScreenKeyboardKeyScript newKey = Instantiate(model, model.transform.parent, false).GetComponent<OnScreenKeyboardKeyScript>();
                RectTransform newRect = newKey.GetComponent<RectTransform>();
                // Each row shifts right by half a key width, 22.5 per row, which staggers the
                // rows.
                float extraSpace = row * (buttonSize.x / 2);
                newRect.sizeDelta = buttonSize;
                // Key i sits at x = extraSpace + 5*(i+1) + 45*i and y = -(5*(row+1) + 38*row). For
                // example, "-" (row 0, i 10) lands at x 505.
                newRect.anchoredPosition = new Vector2(extraSpace + gap * (1 + i) + (buttonSize.x * i), -gap * (1 + row) - (buttonSize.y * row));

                // Letters keep a null alternate, while digits and punctuation get the character
                // paired with them in the switch.
                string altKey = null;
                string currentKey = alphabet[row][i].ToString();
                switch (currentKey)
                {
                    case "-":
                        altKey = "_";
                        break;
                    case ".":
                        altKey = ":";
                        break;
                    case ",":
                        altKey = ";";
                        break;
                    case "1":
                        altKey = "!";
                        break;
                    case "2":
                        altKey = "\"";
                        break;
                    case "3":
                        altKey = "?";
                        break;
                    case "4":
                        altKey = "/";
                        break;
                    case "5":
                        altKey = "(";
                        break;
                    case "6":
                        altKey = ")";
                        break;
                    case "7":
                        altKey = "&";
                        break;
                    case "8":
                        altKey = "+";
                        break;
                    case "9":
                        altKey = "=";
                        break;
                    case "0":
                        altKey = "#";
                        break;
                }
                                
                    newKey.DoSetup(currentKey, false, OnScreenKeyboardKeyScript.KeyType.key, altKey);
                // Tracks the farthest right edge and lowest bottom edge over all keys. The digit
                // row is widest, so maxSize ends at (550, -172).
                Vector2 maxPoint = new Vector2(newRect.anchoredPosition.x + newRect.sizeDelta.x, newRect.anchoredPosition.y - newRect.sizeDelta.y);
                if (maxPoint.x > maxSize.x)
                {
                    maxSize.x = maxPoint.x;
                }
                if (maxPoint.y < maxSize.y)
                {
                    maxSize.y = maxPoint.y;
                }
            }
        }
        // Rows grow downward, so the lowest edge is negated to get a positive height.
        maxSize.y = -maxSize.y;


        //SHIFT

        {
            OnScreenKeyboardKeyScript newKey = Instantiate(model, model.transform.parent, false).GetComponent<OnScreenKeyboardKeyScript>();
            RectTransform newRect = newKey.GetComponent<RectTransform>();
            // Shift fills the fourth row's indent at (5, -134). It is 62.5 wide and ends at 67.5,
            // one gap before "z" at 72.5.
            newRect.anchoredPosition = new Vector2(gap, -gap * 4 - (buttonSize.y * 3));
            newRect.sizeDelta = new Vector2((3*buttonSize.x/2)-gap, buttonSize.y);
            newKey.DoSetup("Shift", true, OnScreenKeyboardKeyScript.KeyType.shift);
            // Adds height for the Space and Backspace row below, so maxSize.y becomes 215.
            maxSize.y += buttonSize.y + gap;
        }

       

        //SPACE
        {
            OnScreenKeyboardKeyScript newKey = Instantiate(model, model.transform.parent, false).GetComponent<OnScreenKeyboardKeyScript>();
            RectTransform newRect = newKey.GetComponent<RectTransform>();
            // Space is 200 wide and centred on the panel width (275 - 100 = 175), in a fifth row
            // at y -177.
            newRect.anchoredPosition = new Vector2(maxSize.x / 2 - 100, -gap * 5 - (buttonSize.y * 4));
            newRect.sizeDelta = new Vector2(200, buttonSize.y);
            newKey.DoSetup(" ", true, OnScreenKeyboardKeyScript.KeyType.key);
        }
        //BACKSPACE
        {
            OnScreenKeyboardKeyScript newKey = Instantiate(model, model.transform.parent, false).GetComponent<OnScreenKeyboardKeyScript>();
            RectTransform newRect = newKey.GetComponent<RectTransform>();
            // Backspace starts one gap after Space's right edge, at x 380.
            newRect.anchoredPosition = new Vector2(maxSize.x / 2 + 100 + gap, -gap * 5 - (buttonSize.y * 4));
            newRect.sizeDelta = new Vector2(100, buttonSize.y);

            newKey.DoSetup("Backspace", true, OnScreenKeyboardKeyScript.KeyType.backspace);
        }


        //KEYBOARD SIZE
        GetComponent<RectTransform>().sizeDelta = maxSize + Vector2.one * gap;
        //MODEL
        model.SetActive(false);

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // These actions are polled only while the panel is active.
        if (playerInput.actions["Erase"].WasPressedThisFrame())
        {
            EraseLastChar();
        }
        if (playerInput.actions["Uppercase"].WasPressedThisFrame())
        {
            useCapitals = !useCapitals;
        }
    }

    public void EraseLastChar()
    {
        // Empty text is left unchanged; otherwise the last character is removed.
        if (targetInputField.text.Length > 0)
        {
            targetInputField.text = targetInputField.text.Remove(targetInputField.text.Length - 1);
        }
    }
}
