/*
 * Plain level data: dimensions, string data, cursor position, style and flags; visualStyle
 * defaults to 1.
 */
using UnityEngine;

public class Lvl
{
    public int visualStyle = 1;

    public int width;
    public int height;


    public string[] lvlData;
    public Vector2 cursorPos;
    public bool disableChallenges;

    public bool hideOnMap;
}
