/*
 * Defines a boss arena rectangle from four object options given in tiles, shows it as a sprite
 * marker only in edit mode, and switches the music on start unless a final boss instance exists.
 * Every frame it also sets dontSaveCheckpoint on the player.
 */
using UnityEngine;

public class BossAreaScript : MonoBehaviour
{
    private ObjSettingsScript objSettings;
    private SpriteRenderer areaMarker;
    internal Bounds areaBounds;

    public int leftSideOptionId = 3;
    public int rightSideOptionId = 4;
    public int upSideOptionId = 5;
    public int downSideOptionId = 6;

    private void enterEditMode()
    {
        areaMarker.gameObject.SetActive(true);
    }

    private void enterPlayMode()
    {
        areaMarker.gameObject.SetActive(false);
    }

    private void Start()
    {
        objSettings = GetComponent<ObjSettingsScript>();
        areaMarker = transform.Find("AreaMarker").GetComponent<SpriteRenderer>();

        if (FinalBossScript.instance == null)
        {
            MusicMixerScript.instance.ChangeSong(true);
        }

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    /// <summary>
    /// Removes the static event listeners so the level builder does not call into a destroyed
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    private void Update()
    {
        // The bounds are recomputed only when the options change; before that areaBounds keeps its
        // default value.
        if (objSettings.optionsHaveBeenUpdated)
        {
            // Adding 0.5 puts each edge on a tile border; an option value of 3 places the edge 3.5
            // tiles from the object's centre.
            float leftSide = (objSettings.GetOptionValue(leftSideOptionId) + 0.5f) * LvlBuilderScript.tileSize;
            float rightSide = (objSettings.GetOptionValue(rightSideOptionId) + 0.5f) * LvlBuilderScript.tileSize;
            float upSide = (objSettings.GetOptionValue(upSideOptionId) + 0.5f) * LvlBuilderScript.tileSize;
            float downSide = (objSettings.GetOptionValue(downSideOptionId) + 0.5f) * LvlBuilderScript.tileSize;

            // Starts from zero-size bounds at the object and grows them to the two opposite
            // corners, so each side can have a different extent.
            areaBounds = new Bounds(transform.position, Vector3.zero);
            areaBounds.Encapsulate(new Vector3(transform.position.x - leftSide, transform.position.y - downSide, 0));
            areaBounds.Encapsulate(new Vector3(transform.position.x + rightSide, transform.position.y + upSide, 0));

            areaMarker.transform.position = areaBounds.center;
            areaMarker.size = areaBounds.size;
        }

        // Set every frame, including in edit mode.
        PlayerScript.instance.dontSaveCheckpoint = true;
    }
}
