using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;



/// <summary>
/// Controls one level entry in a playlist menu. SetupItem stores the level name and fetches the
/// child references that Update uses, so it has to run before this item can become editItem. The
/// static activeItem holds the last item to gain UI selection. The static editItem marks the single
/// item drawn highlighted with black text.
/// </summary>
public class LevelPlaylistMenuItemScript : MonoBehaviour
{
    public static LevelPlaylistMenuItemScript activeItem;

    public static LevelPlaylistMenuItemScript editItem;

    public string lvlName;

    internal RectTransform theRectTransform;

    bool selectedDoOnce;
    bool editItemDoOnce;

    TextMeshProUGUI text;
    CopyColorFromParentScript textColorCopy;

    GameObject highlight;

    public void SetupItem(string levelName)
    {
        lvlName = levelName;

        text = transform.Find("Name").GetComponent<TextMeshProUGUI>();
        textColorCopy = text.GetComponent<CopyColorFromParentScript>();
        text.text = lvlName;

        theRectTransform = GetComponent<RectTransform>();

        highlight = transform.Find("Highlight").gameObject;
        highlight.SetActive(false);
    }

    void Update()
    {
        // Assigned only on the frame this item gains selection. Losing selection does not clear
        // activeItem, so it keeps pointing at the last item that was selected.
        if (EventSystem.current.currentSelectedGameObject == gameObject)
        {
            if (!selectedDoOnce)
            {
                activeItem = this;
                selectedDoOnce = true;
            }
        }
        else
        {
            selectedDoOnce = false;
        }

        // editItemDoOnce records which look is applied, so changes happen only when editItem
        // switches to or away from this item. Colour copying is paused while the item is
        // highlighted in black and resumes with white text afterwards.
        if (editItem == this)
        {
            if (!editItemDoOnce)
            {
                highlight.SetActive(true);
                textColorCopy.enabled = false;
                text.color = Color.black;

                editItemDoOnce = true;
            }
        }
        else
        {
            if (editItemDoOnce)
            {
                highlight.SetActive(false);
                textColorCopy.enabled = true;
                text.color = Color.white;

                editItemDoOnce = false;
            }
        }
    }
}
