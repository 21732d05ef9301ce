using UnityEngine;

/// <summary>
/// Turns the cog in proportion to how far its block moved since the last frame, so it rolls with
/// the block.
/// </summary>
public class MovingBlockCogScript : MonoBehaviour
{
    Vector2 prevPos;

    public float verticalMovementMultiplier = 1f;
    public float horizontalMovementMultiplier = 1f;

    // Start is called before the first frame update
    void Start()
    {
        prevPos = transform.position;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Each unit of movement turns it 40 degrees times the multiplier; moving right turns it
        // the other way from moving up. Runs in LateUpdate so it follows this frame's movement.
        transform.rotation *= Quaternion.Euler(0f,0f,((transform.position.x-prevPos.x)*-horizontalMovementMultiplier + (transform.position.y - prevPos.y) * -verticalMovementMultiplier) *-40f);
        prevPos = transform.position;
    }
}
