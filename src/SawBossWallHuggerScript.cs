/*
 * Moves a hugger along the inside edge of the boss arena on a loop of eight nodes at constant
 * speed, hurting the player on contact. DoActivate places it, picks the first segment from the
 * sign of the speed and measures how far along that segment it already is. Update advances that
 * distance each tick and carries any excess onto the next segment. bossArea must be set before the
 * loop is first built, because the nodes are computed once and cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class SawBossWallHuggerScript : MonoBehaviour
{
    #region Variables
    internal float speed;
    internal BossAreaScript bossArea;
    List<Vector2> nodes = null;
    int prevNode;
    int targetNode;
    float moveDist;
    #endregion Variables
    #region Methods
    void SetUpNodes()
    {
        if (nodes == null)
        {
            nodes = new List<Vector2>();
            // The nodes cut each arena corner 6 units in, forming an octagon. Rising indices run
            // right along the floor, up the right wall, left along the ceiling and down the left
            // wall, which is counter-clockwise.
            nodes.Add(new Vector2(bossArea.areaBounds.max.x - 6, bossArea.areaBounds.min.y));
            nodes.Add(new Vector2(bossArea.areaBounds.max.x, bossArea.areaBounds.min.y + 6));
            nodes.Add(new Vector2(bossArea.areaBounds.max.x, bossArea.areaBounds.max.y - 6));
            nodes.Add(new Vector2(bossArea.areaBounds.max.x - 6, bossArea.areaBounds.max.y));
            nodes.Add(new Vector2(bossArea.areaBounds.min.x + 6, bossArea.areaBounds.max.y));
            nodes.Add(new Vector2(bossArea.areaBounds.min.x, bossArea.areaBounds.max.y - 6));
            nodes.Add(new Vector2(bossArea.areaBounds.min.x, bossArea.areaBounds.min.y + 6));
            nodes.Add(new Vector2(bossArea.areaBounds.min.x + 6, bossArea.areaBounds.min.y));
        }
    }
    internal void DoActivate(Vector2 pos, float moveSpeed)
    {
        SetUpNodes();
        transform.position = pos;
        speed = moveSpeed;
        // Positive speed starts on the floor segment from node 7 to node 0, heading right;
        // negative speed starts on the same segment reversed.
        if (moveSpeed > 0)
        {
            prevNode = 7;
            targetNode = 0;
        }
        else
        {
            prevNode = 0;
            targetNode = 7;
        }
        moveDist = Vector2.Distance(nodes[prevNode], transform.position);
        gameObject.SetActive(true);
    }
    void NextNode(bool movingCounterClockwise)
    {
        prevNode = targetNode;
        targetNode = (int)Mathf.Repeat(targetNode + (movingCounterClockwise ? 1 : -1), 8);
    }
    #endregion Methods
    #region Mono
    // Use this for initialization
    void Start()
    {
        SetUpNodes();
    }

    // Update is called once per frame
    void Update()
    {
        moveDist += Mathf.Abs(speed) * RootScript.timescale;
        float dist = Vector2.Distance(nodes[prevNode], nodes[targetNode]);
        if (moveDist > dist)
        {
            // Only one node is passed per tick, and the leftover distance starts the next segment.
            moveDist -= dist;
            NextNode(speed > 0);
        }
        transform.position = nodes[prevNode] + (nodes[targetNode] - nodes[prevNode]).normalized * moveDist;
        // The spin follows direction: a speed of 0.3 turns it by −6 degrees per tick.
        transform.rotation *= Quaternion.Euler(0, 0, speed * -20f * RootScript.timescale);
        
        //DAMAGE PLAYER
        if (Vector2.Distance(PlayerScript.instance.transform.position, transform.position) < 2.75f)
        {
            PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
        }

    }


    #endregion Mono
}
