/// <summary>
/// Physics layer masks (1 << layer). Solid terrain is layer 6 and living enemies layer 7, as in the
/// raw masks used elsewhere (64, 9792); gibs and the player's explosions have layers of their own.
/// </summary>
public enum LayerMasks
{
    solid = 1 << 6,
    livingEnemy = 1 << 7,
    gib = 1 << 12,
    playerExplo = 1 << 14
}
