/*
 * Places the player at one start point when play begins and applies the level-wide settings stored
 * in a start point's options. Every enabled start point is kept in a static list. On entering play
 * mode, the first one to respond stores a random entry in a shared static field, so all agree on
 * one winner, and only that one resets the player and camera. Entering edit mode clears the
 * choice, so the next session picks again. Whenever its options change, a start point writes the
 * visual style, seed, challenge switch, time to beat and allowed weapon drops.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class StartPointScript : MonoBehaviour
{
    //Start point being used
    static StartPointScript startPointToUse;

    //All available start points
    public static List<StartPointScript> allStartPoints = new List<StartPointScript>();
    /// <summary>
    /// OnEnable and OnDisable limit this list to the start points currently enabled, which are the
    /// only ones the random pick can choose.
    /// </summary>
    private void OnEnable()
    {
        allStartPoints.Add(this);
    }
    private void OnDisable()
    {
        allStartPoints.Remove(this);
    }

    //Local references
    ObjSettingsScript objSettings;

    void enterEditMode()
    {
        startPointToUse = null;
    }
    void enterPlayMode()
    {
        //Pick a random start point
        if (!startPointToUse) startPointToUse = allStartPoints[Random.Range(0, allStartPoints.Count)];

        //Activate?
        if (startPointToUse == this && !LvlBuilderScript.instance.usingDebugSpawnPoint)
        {
            // When a debug spawn point is in use, the chosen start point does nothing. Game
            // progression is saved only when the active mode is not EditMode.
            if (ModeSelectorScript.instance.activeMode != ModeSelectorScript.ActiveMode.EditMode)
            {
                LvlBuilderScript.instance.SetGameProgression(CampaignHandler.activeCampaign.name, LvlBuilderScript.lvlName);
            }

            // Resetting the player here and then centring the camera puts both at this start point
            // at once.
            PlayerScript.instance.ResetPlayer(transform.position);
            CameraScript.instance.CenterOnPlayer();
        }
    }

    void Start()
    {
        objSettings = GetComponent<ObjSettingsScript>();
        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

        // Outside edit mode the object hides its editor icon and plays its appear sound with
        // random pitch 0.7 to 1.2 and volume 0.5 to 1. It then runs the play-mode setup at once.
        if (!LvlEditorScript.editMode)
        {
            //Disable arrow
            transform.Find("Icon").gameObject.SetActive(false);

            //Appear sound
            AudioSource appearSound = GetComponent<AudioSource>();
            appearSound.pitch = Random.Range(0.7f, 1.2f);
            appearSound.volume = Random.Range(0.5f, 1f);
            appearSound.Play();
            enterPlayMode();
        }
        else
        {
            // In edit mode the start marker animation is hidden, leaving the icon.
            transform.Find("StartEndPointVisuals").gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    void Update()
    {
        //Update settings
        if (objSettings.optionsHaveBeenUpdated)
        {
            // Options 1 and 2 set the level's visual style and random seed, and option 3 above 50
            // disables challenges.
            LvlBuilderScript.instance.visualStyle = objSettings.GetOptionValue(1);
            LvlBuilderScript.instance.visualsRandomSeed = objSettings.GetOptionValue(2);

            RootScript.disableChallenges = objSettings.GetOptionValue(3) > 50;

            int levelTimeAdjust = objSettings.GetOptionValue(4);

            if (levelTimeAdjust >= 99)
            {
                // Option 4 is doubled into the time to beat: 45 gives 90, any value of 99 or more
                // gives 420, and -999 gives 44.
                levelTimeAdjust = 210;
            }
            if (levelTimeAdjust == -999)
            {
                levelTimeAdjust = 22;
            }

            RootScript.levelTimeToBeat = levelTimeAdjust * 2;


            // The old list is kept by reference before a new list replaces it, so the two can be
            // compared below.
            List<PlayerScript.PrimaryWeapon> oldDroppedWeapons = PlayerScript.instance.allowedDroppedWeapons;
            PlayerScript.instance.allowedDroppedWeapons = new List<PlayerScript.PrimaryWeapon>();
            // Options 5 to 20 each switch one weapon on above 50 and are added in a fixed order,
            // so the same settings always build the same list.
            if (objSettings.GetOptionValue(5) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.BurstPistol);
            }
            if (objSettings.GetOptionValue(6) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.MachineGun);
            }
            if (objSettings.GetOptionValue(7) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.Bouncer);
            }
            if (objSettings.GetOptionValue(8) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.Penetrator);
            }
            if (objSettings.GetOptionValue(9) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.Flamethrower);
            }
            if (objSettings.GetOptionValue(10) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.Minigun);
            }
            if (objSettings.GetOptionValue(11) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.SpreadPistol);
            }
            if (objSettings.GetOptionValue(12) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.Exploder);
            }
            if (objSettings.GetOptionValue(13) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.Laser);
            }
            if (objSettings.GetOptionValue(14) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.SplinterGun);
            }
            if (objSettings.GetOptionValue(15) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.SplitAutoAimer);
            }
            if (objSettings.GetOptionValue(16) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.DoubleShooter);
            }
            if (objSettings.GetOptionValue(17) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.CloudGun);
            }
            if (objSettings.GetOptionValue(18) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.SplitLaser);
            }
            if (objSettings.GetOptionValue(19) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.HomingBouncer);
            }
            if (objSettings.GetOptionValue(20) > 50)
            {
                PlayerScript.instance.allowedDroppedWeapons.Add(PlayerScript.PrimaryWeapon.ZigZagZapper);
            }

            //Check if lists are different. If they are different, randomize generated drops starting list!
            bool equalLists = true;
            // The comparison checks the count and then each position, so the same weapons in a
            // different order count as changed and lead to a new random order.
            if (oldDroppedWeapons.Count != PlayerScript.instance.allowedDroppedWeapons.Count) equalLists = false;

            //Check element to element
            if (equalLists)
            {
                for (int i = 0; i < oldDroppedWeapons.Count; i++)
                {
                    if (oldDroppedWeapons[i] != PlayerScript.instance.allowedDroppedWeapons[i])
                    {
                        equalLists = false;
                        break;
                    }
                }
            }

            //Lists differ, randomize the order
            if (!equalLists)
            {
                PlayerScript.instance.RandomizeOrderOfAllowedDroppedWeapons();
            }
        }
    }
}
