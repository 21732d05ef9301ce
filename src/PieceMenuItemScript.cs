/*
 * Handles navigation and highlighting for items in the piece menu. Each item adds itself to a
 * static list in Awake, and navigateToOtherMenuItem picks the listed item nearest one tile step
 * away in a given direction. Start shrinks oversized models to fit, and Update shows the selected
 * item at full scale, others at 75%, and selects an item when the mouse hovers near it.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class PieceMenuItemScript : MonoBehaviour
{
    public static List<PieceMenuItemScript> allItems = new List<PieceMenuItemScript>();

    public int itemIdNr;
    internal RectTransform rectTransform;

    private Vector3 startScale;

    /// <summary>
    /// Aims one tile past this item along the normalized direction and returns the listed item
    /// nearest that point, e.g. from (0,0) with direction (1,0) and tileSize 100, the target is
    /// (100,0); this item is also a candidate, so it is returned if nothing is closer.
    /// </summary>
    public PieceMenuItemScript navigateToOtherMenuItem(Vector2 moveDir, float tileSize)
    {
        moveDir = moveDir.normalized;
        Vector2 idealTargetPos = rectTransform.anchoredPosition + moveDir * tileSize;

        float closestDist = float.MaxValue;
        PieceMenuItemScript closestItem = this;
        foreach (var item in allItems)
        {
            float dist = Vector2.Distance(idealTargetPos, item.rectTransform.anchoredPosition);
            if (dist < closestDist)
            {
                closestDist = dist;
                closestItem = item;
            }
        }

        return closestItem;
    }

    void Awake()
    {
        allItems.Add(this);
        rectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {
        startScale = transform.localScale;

        //get scale from renderers
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        if (renderers.Length > 0)
        {
            // Bounds starts at the first renderer's centre with zero size, so it grows from there
            // rather than from the world origin.
            Bounds bounds = new Bounds();
            bounds.center = renderers[0].bounds.center;

            foreach (MeshRenderer r in renderers)
            {
                bounds.Encapsulate(r.bounds);
            }

            // Shrinks only models wider or taller than 4 units, e.g. 8 by 2 gives scales 0.5 and
            // 2, and the smaller, 0.5, is used.
            float optimalSize = 4.0f;
            float scaleX = optimalSize / bounds.size.x;
            float scaleY = optimalSize / bounds.size.y;

            float scaleRequired = scaleX;
            if (scaleY < scaleX) { scaleRequired = scaleY; }

            if (scaleRequired < 1f)
            {
                startScale *= scaleRequired;
            }
        }

        transform.localScale = startScale * 0.75f;
    }

    void Update()
    {
        if (PieceMenuScript.instance.selectedItem == this)
        {
            transform.localScale = startScale;
        }
        else
        {
            transform.localScale = startScale * 0.75f;

            if (!LvlEditorScript.instance.gamepad)
            {
                Vector2 mousePos = LvlEditorScript.instance.editorCanvasCamera.ScreenToWorldPoint(Input.mousePosition);
                if (mousePos.x < PieceMenuScript.instance.mousePosMeasurer.position.x)
                {
                    // Hover area is a 4 by 4 unit box centred on the item, checked only while the
                    // mouse is left of mousePosMeasurer.
                    if (mousePos.x > transform.position.x - 2f && mousePos.y > transform.position.y - 2f && mousePos.x < transform.position.x + 2f && mousePos.y < transform.position.y + 2f)
                    {
                        PieceMenuScript.instance.selectedItem = this;
                    }
                }
            }
        }
    }
}
