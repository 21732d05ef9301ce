/*
 * Builds a stripped-down visual copy of a prefab for display inside UI. CreateNewPreview makes a
 * RectTransform anchored at the parent's top centre, adds this component to it and calls
 * GeneratePreview. GeneratePreview destroys any earlier copy, instantiates the prefab under a
 * fresh holder, and strips components that are not transforms, mesh filters, mesh renderers or
 * sprite renderers. The holder is the only state kept, so one instance can swap previews
 * repeatedly.
 */
using UnityEngine;

public class ObjPreviewGeneratorScript : MonoBehaviour
{
    private Transform previewHolder;

    public static GameObject CreateNewPreview(
        GameObject orgObj,
        float scale,
        Transform parent,
        Vector3 anchoredPos)
    {
        GameObject tempObj = new GameObject(
            "Preview",
            typeof(RectTransform)
        );

        tempObj.transform.SetParent(parent, false);
        tempObj.transform.localScale = Vector3.one; // ALWAYS 1
        tempObj.transform.localPosition = new Vector3(
            0,
            0,
            anchoredPos.z
        );

        RectTransform rt = tempObj.GetComponent<RectTransform>();
        // Both anchors sit at (0.5, 1), so anchoredPos is an offset from the parent's top centre;
        // (0, -40) sits 40 units below the top edge. The z written above is kept.
        Vector2 anchor = new Vector2(0.5f, 1);
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.anchoredPosition = anchoredPos;

        ObjPreviewGeneratorScript tempScript =
            tempObj.AddComponent<ObjPreviewGeneratorScript>();

        tempScript.GeneratePreview(orgObj, scale);

        return tempObj;
    }

    public void ClearPreview()
    {
        if (previewHolder != null)
        {
            // DestroyImmediate removes the old copy at once. A deferred Destroy would leave it
            // showing beside the new copy until the frame ends.
            DestroyImmediate(previewHolder.gameObject);
        }
    }

    public void GeneratePreview(
        GameObject orgObj,
        float scale)
    {
        ClearPreview();

        previewHolder = new GameObject("PreviewHolder").transform;
        previewHolder.parent = transform;
        previewHolder.localPosition =
            Vector3.forward * -5;
        previewHolder.localRotation =
            Quaternion.Euler(0, 0, 0);
        previewHolder.localScale =
            Vector3.one;

        GameObject tempPreview =
            Instantiate(orgObj, previewHolder, false);

        Component[] components =
            tempPreview.transform
                .GetComponentsInChildren<Component>();

        for (int i = 0; i < components.Length; i++)
        {
            if (
                !(
                    components[i] is MeshRenderer ||
                    components[i] is Transform ||
                    components[i] is MeshFilter ||
                    components[i] is SpriteRenderer
                )
            )
            {
                // Destroy is deferred until the frame ends, so the array stays usable for the rest
                // of the loop.
                Destroy(components[i]);
            }
            else if (
                components[i] is Transform &&
                components[i].tag ==
                "DestroyWhenGeneratingPreview"
            )
            {
                Destroy(
                    components[i].gameObject
                );
            }
        }

        // The scale is applied after the copy is built. A scale of 0.6 gives a holder scale of 12.
        previewHolder.localScale =
            Vector3.one * 20 * scale;
    }
}
