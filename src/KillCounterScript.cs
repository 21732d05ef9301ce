/*
 * Shows two two-digit readouts built from pairs of DigitalNumberScript: enemies killed and enemies
 * spawned. Both are read from RootScript's global counts and redrawn only when a count changes. A
 * kill also moves the "Flash" child from local z 1 to 0 for 5 timescale units.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



public class KillCounterScript : MonoBehaviour
{
    DigitalNumberScript killNrLeft;
    DigitalNumberScript killNrRight;
    DigitalNumberScript totalNrLeft;
    DigitalNumberScript totalNrRight;

    int prevNrOfEnemiesKilled;
    int prevNrOfEnemies;

    Transform flash;
    float flashTimer;

    void Start()
    {
        flash = transform.Find("Flash");
        flash.localPosition = Vector3.forward;
        killNrLeft = transform.Find("KillNrLeft").GetComponent<DigitalNumberScript>();
        killNrRight = transform.Find("KillNrRight").GetComponent<DigitalNumberScript>();
        totalNrLeft = transform.Find("TotalNrLeft").GetComponent<DigitalNumberScript>();
        totalNrRight = transform.Find("TotalNrRight").GetComponent<DigitalNumberScript>();

        SetNumber(killNrLeft, killNrRight, 0);
        SetNumber(totalNrLeft, totalNrRight, 0);
    }

    /// <summary>
    /// Shows the last two decimal digits of nr: the tens digit goes to l and the units digit to r.
    /// If there is no tens digit, -1 is passed to l. For example, 7 gives l=-1 and r=7, and 123
    /// gives l=2 and r=3, dropping the hundreds.
    /// </summary>
    void SetNumber(DigitalNumberScript l, DigitalNumberScript r, int nr)
    {
        string nrStr = nr.ToString();

        if(nrStr.Length < 2)
        {
            l.SetNumber(-1);
        }
        else
        {
            l.SetNumber((int)char.GetNumericValue(nrStr[nrStr.Length - 2]));
        }

        r.SetNumber((int)char.GetNumericValue(nrStr[nrStr.Length - 1]));
    }

    void Update()
    {
        // The previous values start at 0, matching the zeros drawn in Start, so nothing is redrawn
        // until a count actually changes.
        if(RootScript.nrOfSpawnedEnemies != prevNrOfEnemies)
        {
            SetNumber(totalNrLeft, totalNrRight, RootScript.nrOfSpawnedEnemies);
            prevNrOfEnemies = RootScript.nrOfSpawnedEnemies;
        }
        if (RootScript.nrOfSpawnedEnemiesKilled != prevNrOfEnemiesKilled)
        {
            flash.localPosition = Vector3.zero;
            flashTimer = 5;

            SetNumber(killNrLeft, killNrRight, RootScript.nrOfSpawnedEnemiesKilled);
            prevNrOfEnemiesKilled = RootScript.nrOfSpawnedEnemiesKilled;
        }
        if(flashTimer > 0)
        {
            flashTimer -= RootScript.timescale;
            if(flashTimer <= 0)
            {
                flash.localPosition = Vector3.forward;
            }
        }
    }
}
