/*
 * Draws a rectangular outline around a range of tiles using four child edge objects named N, E, S
 * and W. Start caches the edges and hides the object, and it stays hidden until Encapsule
 * positions them and shows it; other code reaches it through the static instance set in Awake.
 */
using UnityEngine;

public class BoxSelectorScript : MonoBehaviour
{
    public static BoxSelectorScript instance;

    Transform n;
    Transform e;
    Transform s;
    Transform w;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        n = transform.Find("N");
        e = transform.Find("E");
        s = transform.Find("S");
        w = transform.Find("W");

        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Encapsule(Vector2 startPoint, Vector2 endPoint)
    {
        // Both points are tile coordinates. Example with tile size t, start (0,0) and end (2,1):
        // dif is (2t, t), the centre is (t, t/2), N and S get width 3t, W and E get 2t, and N sits
        // t above the centre. Mathf.Abs lets the end lie left of or below the start.
        Vector2 dif = (endPoint - startPoint) * LvlBuilderScript.tileSize;

        transform.position = startPoint * LvlBuilderScript.tileSize + dif / 2f;

        n.localScale = s.localScale = new Vector3(Mathf.Abs(dif.x) + LvlBuilderScript.tileSize, 1f, 1f);
        w.localScale = e.localScale = new Vector3(Mathf.Abs(dif.y) + LvlBuilderScript.tileSize, 1f, 1f);

        n.localPosition = new Vector3(0f, Mathf.Abs(dif.y / 2f) + LvlBuilderScript.tileSize/2f, 0f);
        s.localPosition = new Vector3(0f, -Mathf.Abs(dif.y / 2f) - LvlBuilderScript.tileSize / 2f, 0f);
        e.localPosition = new Vector3(Mathf.Abs(dif.x / 2f) + LvlBuilderScript.tileSize / 2f, 0f, 0f);
        w.localPosition = new Vector3(-Mathf.Abs(dif.x / 2f) - LvlBuilderScript.tileSize / 2f, 0f, 0f);

        Show();
    }
}
