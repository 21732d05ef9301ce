/*
 * Keeps a static reference to the instance that ran Awake last, and restores the count of enemies
 * blown to pieces from saved data in Start (0 if nothing is saved).
 */
using UnityEngine;

public class AchievementsStats : MonoBehaviour
{
    public static AchievementsStats instance;

    public int nrOfEnemiesBlownToPieces = 0;
    public bool haveTriedToUnlockEnemyBlowToPiecesAchievement = false;

    void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        nrOfEnemiesBlownToPieces = SaveHandler.GetInt("AchEnemyBlownToPieces", 0);
    }
}
