/*
 * Builds a hint list each frame from DisplayPrompt and AddSpace calls, and shows it in LateUpdate.
 * It sizes a child "Line" to the text and moves the panel right while the piece menu is open. The
 * buffer empties after every LateUpdate, so callers must re-add prompts each frame.
 */
using UnityEngine;
using TMPro;

public class LvlEditorControlHintsScript : MonoBehaviour
{
    public static LvlEditorControlHintsScript instance;
    RectTransform theRectTransform;
    TextMeshProUGUI infoText;
    bool pieceMenuActiveDoOnce;
    Vector3 startPos;
    RectTransform line;
    string textToShow;

    void Awake()
    {
        instance = this;
        infoText = GetComponent<TextMeshProUGUI>();
        theRectTransform = GetComponent<RectTransform>();
        line = transform.Find("Line").GetComponent<RectTransform>();
        startPos = theRectTransform.anchoredPosition;
    }

    public void DisplayPrompt(string prompt)
    {
        textToShow += "\n" + prompt;
    }
    public void AddSpace() => textToShow += "\n<size=2> </size>";

    void LateUpdate()
    {
        if(infoText.text != textToShow)
        {
            infoText.text = textToShow;
            // The line is one font size shorter than the text: preferredHeight 100 with fontSize
            // 20 gives 80.
            line.sizeDelta = new Vector2 (1, infoText.preferredHeight - infoText.fontSize);
        }

        if(PieceMenuScript.instance.gameObject.activeSelf)
        {
            // The flag moves the panel once on opening and restores startPos once on closing.
            if (pieceMenuActiveDoOnce == false)
                theRectTransform.anchoredPosition = new Vector3(260, startPos.y, startPos.z);
            pieceMenuActiveDoOnce = true;
        }
        else
        {
            if (pieceMenuActiveDoOnce)
            {
                pieceMenuActiveDoOnce = false;
                theRectTransform.anchoredPosition = startPos;
            }
        }

        textToShow = "";
    }
}
