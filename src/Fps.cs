/*
 * Shows a frames-per-second label, refreshed from the unscaled frame time on a 0.1-second wait
 * loop.
 */
using System.Collections;
using UnityEngine;

public class Fps : MonoBehaviour
{
    float count;

    IEnumerator Start()
    {
        GUI.depth = 2;
        while (true)
        {
            count = 1 / Time.unscaledDeltaTime;
            yield return new WaitForSeconds(0.1f);
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(5, 40, 100, 25), "FPS: " + Mathf.Round(count));
    }
}
