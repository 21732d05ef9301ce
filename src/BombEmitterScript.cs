/*
 * Runs an emitter with a six-blade aperture that opens while its input is active and its single
 * bomb is inactive. When fully open it waits, then respawns the bomb. Start instantiates that one
 * bomb under the same parent and hides it. Update moves openAmount between 0.2 and 1.1 and
 * spawnDelay between 0 and 30, then repositions the blades.
 */
using UnityEngine;

public class BombEmitterScript : MonoBehaviour
{
    Transform[] lines = new Transform[6];
    float openAmount = 0.2f;
    IOScript ioScript;
    public GameObject bombPrefab;
    GameObject bomb;
    BombScript bombScript;
    Transform aperture;

    private void PositionLines()
    {
        aperture.localScale = new Vector3(openAmount, openAmount, 1);
        for (int i = 0; i < lines.Length; i++)
        {
            // Blades sit on a 0.99-radius circle 60 degrees apart and slide back 41 degrees per
            // unit of openAmount. For example, blade 1 at openAmount 1 sits at 60 - 30 - 41 = -11
            // degrees.
            float angle = (i * 360 / 6) - 30 - 41 * openAmount;
            lines[i].localRotation = Quaternion.Euler(0, 0, i * 360 / 6 + 60);
            lines[i].localPosition = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad) * 0.99f, Mathf.Sin(angle * Mathf.Deg2Rad) * 0.99f, 0);
        }
    }

    void Start()
    {
        ioScript = GetComponent<IOScript>();
        aperture = transform.Find("Aperture");
        for (int i = 0; i < lines.Length; i++)
        {
            lines[i] = transform.Find("Line" + i.ToString());
        }
        PositionLines();
        bomb = Instantiate(bombPrefab, transform.position, Quaternion.Euler(0, 0, 0), transform.parent);
        bombScript = bomb.GetComponent<BombScript>();
        bomb.SetActive(false);
    }

    private float spawnDelay = 0;
    private bool doSpawn = false;
    void Update()
    {
        if (!LvlEditorScript.editMode)
        {
            // Opening from 0.2 to 1.1 takes 18 units at 0.05 per unit, then spawnDelay fills to 30
            // before ResetBomb is called. While the bomb stays inactive, that call repeats every
            // frame.
            doSpawn = !bomb.activeSelf && ioScript.IsInputActive();
            if (doSpawn)
            {
                if (openAmount < 1.1f)
                {
                    openAmount = Mathf.Clamp(openAmount + 0.05f * RootScript.timescale, 0.2f, 1.1f);
                }
                else
                {
                    if (spawnDelay < 30)
                    {
                        spawnDelay = Mathf.Clamp(spawnDelay + RootScript.timescale, 0, 30);
                    }
                    else
                    {
                        bombScript.ResetBomb(transform.position);
                    }
                }
            }
            else
            {
                // Closing first drains spawnDelay to zero and only then shrinks the aperture.
                if (spawnDelay > 0)
                {
                    spawnDelay = Mathf.Clamp(spawnDelay - RootScript.timescale, 0, 30);
                }
                else
                {
                    if (openAmount > 0.2f) openAmount = Mathf.Clamp(openAmount - 0.05f * RootScript.timescale, 0.2f, 1.1f);
                }
            }
            PositionLines();
        }
    }
}
