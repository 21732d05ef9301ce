/*
 * Sizes and positions a scrollbar thumb for content that holder moves inside mask, hiding the bar
 * when nothing needs scrolling.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarScript : MonoBehaviour
{
    #region Variables
    public RectTransform holder;
    public RectTransform mask;
    float scrollHeight;
    Vector2 holderStartPos;
    internal bool isShowing;
    RectTransform scrollbar;
    Image scrollbarImage;
    RectTransform scroll;
    Image topFill;
    Image bottomFill;
    Image darkFill;
    #endregion Variables
    #region Methods
    public void SetupScrollbar(float height)
    {
        scrollHeight = height;
        if (scrollHeight <= mask.rect.size.y)
        {
            scrollbarImage.enabled = false;
            topFill.enabled = false;
            bottomFill.enabled = false;
            darkFill.enabled = false;
            scroll.gameObject.SetActive(false);
            isShowing = false;
        }
        else
        {
            scrollbarImage.enabled = true;
            topFill.enabled = true;
            bottomFill.enabled = true;
            darkFill.enabled = true;
            scroll.gameObject.SetActive(true);
            isShowing = true;
            // The thumb length is the visible fraction of the track: a 200-high mask over 800 of
            // content on a 400 track gives a 100 thumb.
            scroll.sizeDelta = new Vector2(scroll.sizeDelta.x, (mask.rect.size.y / scrollHeight) * scrollbar.rect.size.y);
            CalculateBarPos();
        }

    }
    void CalculateBarPos()
    {
        // The scroll fraction is holder's offset from its Awake position over (content height −
        // track height), clamped to 0–1. With a 400 track, a 100 thumb, 800 of content and an
        // offset of 200, the fraction is 0.5 and the thumb sits at −150.
        float perc = Mathf.Clamp01((holder.anchoredPosition.y - holderStartPos.y) / (scrollHeight - scrollbar.rect.size.y));
        
        scroll.anchoredPosition = new Vector2(scroll.anchoredPosition.x, (scrollbar.rect.size.y - scroll.rect.size.y) * -perc);

    }
    
    #endregion Methods
    #region Mono

    // Use this for initialization
    void Awake()
    {
        scrollbar = GetComponent<RectTransform>();
        scrollbarImage = GetComponent<Image>();
        scroll = transform.Find("Scroll").GetComponent<RectTransform>();
        topFill = transform.Find("TopFiller").GetComponent<Image>();
        bottomFill = transform.Find("BottomFiller").GetComponent<Image>();
        darkFill = transform.Find("DarkInside").GetComponent<Image>();
        // The holder's position here is taken as the unscrolled start.
        holderStartPos = holder.anchoredPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // Recomputed every frame, so the thumb follows holder however it is moved.
        CalculateBarPos();
    }


    #endregion Mono
}
