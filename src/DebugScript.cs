/*
 * Debug helper that draws a box outline in the Unity editor with Debug.DrawLine.
 */
using UnityEngine;

public class DebugScript : MonoBehaviour
{
    /// <summary>
    /// Treats size as half-extents: corners sit at center ± size on each axis, so size (1, 1, 1)
    /// draws a 2-unit cube. The first four lines trace the +z face, the next four the -z face, and
    /// the last four join matching corners. A duration of 0 shows the lines for a single frame.
    /// </summary>
    public static void DrawWireCube(Vector3 center, Vector3 size, Color color, float duration = 0)
    {
        Debug.DrawLine(center + new Vector3(size.x, size.y, size.z), center + new Vector3(-size.x, size.y, size.z), color, duration);
        Debug.DrawLine(center + new Vector3(-size.x, size.y, size.z), center + new Vector3(-size.x, -size.y, size.z), color, duration);
        Debug.DrawLine(center + new Vector3(-size.x, -size.y, size.z), center + new Vector3(size.x, -size.y, size.z), color, duration);
        Debug.DrawLine(center + new Vector3(size.x, -size.y, size.z), center + new Vector3(size.x, size.y, size.z), color, duration);

        Debug.DrawLine(center + new Vector3(size.x, size.y, -size.z), center + new Vector3(-size.x, size.y, -size.z), color, duration);
        Debug.DrawLine(center + new Vector3(-size.x, size.y, -size.z), center + new Vector3(-size.x, -size.y, -size.z), color, duration);
        Debug.DrawLine(center + new Vector3(-size.x, -size.y, -size.z), center + new Vector3(size.x, -size.y, -size.z), color, duration);
        Debug.DrawLine(center + new Vector3(size.x, -size.y, -size.z), center + new Vector3(size.x, size.y, -size.z), color, duration);

        Debug.DrawLine(center + new Vector3(size.x, size.y, size.z), center + new Vector3(size.x, size.y, -size.z), color, duration);
        Debug.DrawLine(center + new Vector3(-size.x, size.y, size.z), center + new Vector3(-size.x, size.y, -size.z), color, duration);
        Debug.DrawLine(center + new Vector3(size.x, -size.y, size.z), center + new Vector3(size.x, -size.y, -size.z), color, duration);
        Debug.DrawLine(center + new Vector3(-size.x, -size.y, size.z), center + new Vector3(-size.x, -size.y, -size.z), color, duration);
    }
}
