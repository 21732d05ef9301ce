using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Holds the campaigns: the built-in main campaign, the list shown in the custom-campaign menu
/// and the campaign being played or edited. A local campaign is the folder
/// LvlBuilderScript.dataPath/Campaigns/&lt;name&gt;/, laid out like the game's Resources:
/// _playlist.txt (one level name a line), Lvls/&lt;level&gt;.txt (the level JSON), info.json
/// (description and workshop file id) and preview.png.
/// </summary>
public static class CampaignHandler
{
    /// <summary>
    /// What CreateNewCampaign did. Only Success comes with a campaign.
    /// </summary>
    public enum CampaignCreationStatus
    {
        Success,
        InvalidName,
        AlreadyExists
    }

    /// <summary>
    /// The contents of info.json, written and read with JsonUtility.
    /// </summary>
    [Serializable]
    public class CampaignInfo
    {
        public string description = "";
        public ulong steamworksFileId;
    }

    /// <summary>
    /// One campaign: a folder of levels with a playlist, a description, a preview image and an
    /// optional workshop file id. The main campaign has no folder: its levels and playlist are
    /// read from Resources and it is never written.
    /// </summary>
    public class Campaign
    {
        public string name;
        public CampaignInfo info;
        public Texture2D previewImage;
        public string ugcAuthor;
        public Steamworks.Ugc.Item ugcItem;

        // The campaign's folder without a trailing slash; null for the main campaign.
        string dataPath;

        /// <summary>
        /// A campaign read from its folder (a local or bonus one), or, with a null folder, the
        /// main campaign, which has no info.json and no preview. A missing info.json gives an
        /// empty description and no workshop id.
        /// </summary>
        internal Campaign(string campaignName, string folder)
        {
            name = campaignName;
            dataPath = folder;
            info = new CampaignInfo();

            if (dataPath != null)
            {
                if (File.Exists(dataPath + "/info.json"))
                {
                    info = JsonUtility.FromJson<CampaignInfo>(File.ReadAllText(dataPath + "/info.json"));
                }

                previewImage = LoadPreview();
            }
        }

        /// <summary>
        /// A workshop campaign: its folder is the item's installed directory, laid out like a
        /// local one. The title, description and id come from the item, not from info.json. The
        /// preview is the folder's preview.png, so previewUrl is not fetched.
        /// </summary>
        public Campaign(string title, string description, string author, string directory, string previewUrl, Steamworks.Data.PublishedFileId fileId)
        {
            name = title;
            ugcAuthor = author;
            dataPath = directory.TrimEnd('/', '\\');
            info = new CampaignInfo();
            info.description = description;
            info.steamworksFileId = fileId;

            previewImage = LoadPreview();
        }

        /// <summary>
        /// The campaign's folder, without a trailing slash.
        /// </summary>
        public string GetCampaignDataPath()
        {
            return dataPath;
        }

        public string GetDescription()
        {
            return info.description;
        }

        public void SetDescripition(string description)
        {
            info.description = description;
            SaveInfo();
        }

        public Steamworks.Data.PublishedFileId GetSteamworksFileId()
        {
            return info.steamworksFileId;
        }

        /// <summary>
        /// Called after the first upload of the campaign, so later uploads update the same item.
        /// </summary>
        public void SetSteamworksFileId(Steamworks.Data.PublishedFileId fileId)
        {
            info.steamworksFileId = fileId;
            SaveInfo();
        }

        public void SteamVote(bool up)
        {
            ugcItem.Vote(up);
        }

        public Texture2D GetImage()
        {
            return previewImage;
        }

        /// <summary>
        /// Shows the workshop campaign's preview on the given image.
        /// </summary>
        public void GetUGCImage(RawImage image)
        {
            image.texture = GetImage();
        }

        /// <summary>
        /// Makes this the active campaign and opens its world map, as the main menu does for the
        /// main campaign.
        /// </summary>
        public void PlayCampaign()
        {
            activeCampaign = this;
            ModeSelectorScript.instance.ActivateWorldMap();
        }

        /// <summary>
        /// Makes this the active campaign and opens the campaign edit menu (playlist, name,
        /// description, image, upload).
        /// </summary>
        public void EditCampaign()
        {
            activeCampaign = this;
            ModeSelectorScript.instance.ActivateCampaignEditMenu();
        }

        /// <summary>
        /// Moves the folder to the new name. The caller has checked that the name is valid and
        /// free. Progress saved under the old name stays under the old name.
        /// </summary>
        public void RenameCampaign(string newName)
        {
            string newPath = CampaignsFolder() + "/" + newName;
            Directory.Move(dataPath, newPath);
            dataPath = newPath;
            name = newName;
        }

        /// <summary>
        /// Deletes the folder. If this was the active campaign, the main campaign becomes active,
        /// so the active campaign is never one that is gone.
        /// </summary>
        public void DeleteCampaign()
        {
            Directory.Delete(dataPath, true);

            if (activeCampaign == this)
            {
                activeCampaign = mainCampaign;
            }
        }

        /// <summary>
        /// The level's JSON, or "" when the campaign has no such level.
        /// </summary>
        public string LoadLevel(string levelName)
        {
            if (this == mainCampaign)
            {
                TextAsset lvlText = Resources.Load<TextAsset>("Lvls/" + levelName);
                return (lvlText != null && lvlText.text != null) ? lvlText.text : "";
            }

            if (File.Exists(LevelFile(levelName)))
            {
                return File.ReadAllText(LevelFile(levelName));
            }

            return "";
        }

        /// <summary>
        /// Writes the level file; the playlist is left as it is. Does nothing for the main
        /// campaign.
        /// </summary>
        public void SaveLevel(string levelName, string json)
        {
            if (this == mainCampaign)
            {
                return;
            }

            Directory.CreateDirectory(dataPath + "/Lvls");
            File.WriteAllText(LevelFile(levelName), json);
        }

        public bool DoesLevelExist(string levelName)
        {
            return LoadLevel(levelName) != "";
        }

        /// <summary>
        /// The text of the playlist, one level name a line, or "" when there is none.
        /// </summary>
        public string GetRawPlaylist()
        {
            if (this == mainCampaign)
            {
                TextAsset playlistText = Resources.Load<TextAsset>("_playlist");
                return (playlistText != null && playlistText.text != null) ? playlistText.text : "";
            }

            if (File.Exists(dataPath + "/_playlist.txt"))
            {
                return File.ReadAllText(dataPath + "/_playlist.txt");
            }

            return "";
        }

        /// <summary>
        /// Appends the level to the end of the playlist unless it is already in it. Does nothing
        /// for the main campaign.
        /// </summary>
        public void AddLevelToPlaylist(string levelName)
        {
            if (this == mainCampaign)
            {
                return;
            }

            List<string> playlist = ReadPlaylist();
            if (!playlist.Contains(levelName))
            {
                playlist.Add(levelName);
                WritePlaylist(playlist);
            }
        }

        /// <summary>
        /// Deletes the level file and takes the level out of the playlist. Does nothing for the
        /// main campaign.
        /// </summary>
        public void DeleteLevel(string levelName)
        {
            if (this == mainCampaign)
            {
                return;
            }

            if (File.Exists(LevelFile(levelName)))
            {
                File.Delete(LevelFile(levelName));
            }

            List<string> playlist = ReadPlaylist();
            playlist.RemoveAll(entry => entry == levelName);
            WritePlaylist(playlist);
        }

        /// <summary>
        /// Renames the level file and its playlist entry, which keeps its place. Does nothing for
        /// the main campaign.
        /// </summary>
        public void RenameLevel(string oldName, string newName)
        {
            if (this == mainCampaign)
            {
                return;
            }

            if (File.Exists(LevelFile(oldName)))
            {
                File.Move(LevelFile(oldName), LevelFile(newName));
            }

            List<string> playlist = ReadPlaylist();
            for (int i = 0; i < playlist.Count; i++)
            {
                if (playlist[i] == oldName)
                {
                    playlist[i] = newName;
                }
            }
            WritePlaylist(playlist);
        }

        /// <summary>
        /// Swaps the level with the one before it (up) or after it (down) in the playlist. At
        /// either end nothing changes. Does nothing for the main campaign.
        /// </summary>
        public void MoveLevelInPlaylist(string levelName, bool up)
        {
            if (this == mainCampaign)
            {
                return;
            }

            List<string> playlist = ReadPlaylist();
            int from = playlist.IndexOf(levelName);
            int to = up ? from - 1 : from + 1;

            if (from >= 0 && to >= 0 && to < playlist.Count)
            {
                playlist[from] = playlist[to];
                playlist[to] = levelName;
                WritePlaylist(playlist);
            }
        }

        /// <summary>
        /// A level name not used yet: baseName followed by the first free number from 1
        /// ("New level " gives "New level 1"). With tryBaseNameFirst, baseName itself is
        /// returned when it is a valid name and free.
        /// </summary>
        public string GetAvailableNewLevelName(bool tryBaseNameFirst, string baseName)
        {
            if (tryBaseNameFirst && ValidName(baseName) && !DoesLevelExist(baseName))
            {
                return baseName;
            }

            int nr = 1;
            while (DoesLevelExist(baseName + nr))
            {
                nr++;
            }

            return baseName + nr;
        }

        /// <summary>
        /// Saves a new level the size of a small room, with a floor of fill pieces (id 1) and the
        /// level settings piece (id 12) standing on it, and adds it to the end of the playlist.
        /// Returns the level's name, the one to select.
        /// </summary>
        public string CreateNewDefaultLevel(string levelName)
        {
            Lvl newLvl = new Lvl();
            newLvl.width = defaultLevelWidth;
            newLvl.height = defaultLevelHeight;
            newLvl.lvlData = new string[newLvl.width * newLvl.height];

            // Stored row-major by y, as LvlBuilderScript.SaveLevel writes it: cell (x, y) is
            // index y * width + x.
            for (int i = 0; i < newLvl.lvlData.Length; i++)
            {
                newLvl.lvlData[i] = (i < newLvl.width) ? "1" : "0";
            }
            // The level settings piece, with its visual style (option 1) set to 1.
            newLvl.lvlData[1 * newLvl.width + 2] = "12.0001";
            newLvl.cursorPos = new Vector2(2, 1);

            SaveLevel(levelName, JsonUtility.ToJson(newLvl, false));
            AddLevelToPlaylist(levelName);

            return levelName;
        }

        string LevelFile(string levelName)
        {
            return dataPath + "/Lvls/" + levelName + ".txt";
        }

        /// <summary>
        /// The playlist's lines, blank ones left out.
        /// </summary>
        List<string> ReadPlaylist()
        {
            List<string> playlist = new List<string>();

            foreach (string line in GetRawPlaylist().Split('\n'))
            {
                string entry = line.TrimEnd('\r');
                if (entry != "")
                {
                    playlist.Add(entry);
                }
            }

            return playlist;
        }

        void WritePlaylist(List<string> playlist)
        {
            File.WriteAllText(dataPath + "/_playlist.txt", string.Join("\n", playlist) + "\n");
        }

        internal void SaveInfo()
        {
            File.WriteAllText(dataPath + "/info.json", JsonUtility.ToJson(info, true));
        }

        internal void SavePreview()
        {
            File.WriteAllBytes(dataPath + "/preview.png", previewImage.EncodeToPNG());
        }

        /// <summary>
        /// The folder's preview.png, or a blank (transparent) texture of a new preview's size when
        /// there is none or it cannot be read.
        /// </summary>
        Texture2D LoadPreview()
        {
            Texture2D texture = new Texture2D(previewWidth, previewHeight);
            texture.SetPixels(new Color[previewWidth * previewHeight]);

            if (File.Exists(dataPath + "/preview.png"))
            {
                texture.LoadImage(File.ReadAllBytes(dataPath + "/preview.png"));
            }

            texture.Apply();
            return texture;
        }
    }

    // Size of the blank preview of a new campaign, in pixels.
    const int previewWidth = 256;
    const int previewHeight = 256;

    // Size of a new campaign's default level, in tiles.
    const int defaultLevelWidth = 10;
    const int defaultLevelHeight = 5;

    const int maxNameLength = 30;

    // Characters not allowed in a file name on any of the platforms (control characters are
    // refused too).
    static readonly char[] invalidNameChars = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

    /// <summary>
    /// The built-in campaign. Its name prefixes the save keys of its progress.
    /// </summary>
    public static Campaign mainCampaign = new Campaign("Main", null);

    /// <summary>
    /// The campaign being played or edited; never null.
    /// </summary>
    public static Campaign activeCampaign = mainCampaign;

    /// <summary>
    /// The campaigns the custom-campaign menu shows, filled by RefreshCampaignList.
    /// </summary>
    public static List<Campaign> campaignList = new List<Campaign>();

    /// <summary>
    /// The custom-campaign menu shows the workshop (subscribed) campaigns.
    /// </summary>
    public static bool isUGC;

    /// <summary>
    /// The custom-campaign menu shows the bonus campaigns shipped with the game. Their progress
    /// is saved under "BonusCampaign/" + name.
    /// </summary>
    public static bool showBonusLevels;

    public static bool IsMainCampaignActive()
    {
        return activeCampaign == mainCampaign;
    }

    /// <summary>
    /// Fills campaignList: the bonus campaigns (read-only folders shipped under
    /// Resources/BonusCampaigns) when showBonusLevels, the workshop campaigns when isUGC (they
    /// arrive later, one by one, from the platform), else the local campaign folders.
    /// </summary>
    public static void RefreshCampaignList()
    {
        campaignList.Clear();

        if (showBonusLevels)
        {
            AddCampaignsInFolder(Application.dataPath + "/Resources/BonusCampaigns");
        }
        else if (isUGC)
        {
            PlatformManager.instance.GetUGCCampaigns();
        }
        else
        {
            AddCampaignsInFolder(CampaignsFolder());
        }
    }

    /// <summary>
    /// Used for campaign and level names, which become folder and file names: not blank, at
    /// most 30 characters, no character that a file name cannot hold, and no space or dot at
    /// either end.
    /// </summary>
    public static bool ValidName(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name.Length > maxNameLength)
        {
            return false;
        }

        char first = name[0];
        char last = name[name.Length - 1];
        if (first == ' ' || first == '.' || last == ' ' || last == '.')
        {
            return false;
        }

        foreach (char c in name)
        {
            if (char.IsControl(c) || Array.IndexOf(invalidNameChars, c) >= 0)
            {
                return false;
            }
        }

        return true;
    }

    public static void InvalidNameErrorMessage()
    {
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccError"), LocalizationManager.GetTranslation("mccInvalidName"), false);
    }

    /// <summary>
    /// Whether a local campaign of that name exists, or the name is the main campaign's (its progress keys would be
    /// shared); false for an invalid name.
    /// </summary>
    public static bool DoesCampaignExist(string name)
    {
        return ValidName(name) && (name == mainCampaign.name || Directory.Exists(CampaignsFolder() + "/" + name));
    }

    /// <summary>
    /// A local campaign name not used yet: the localized "new campaign" text and the first free
    /// number from 1.
    /// </summary>
    public static string GetAvailableNewCampaignName()
    {
        string baseName = LocalizationManager.GetTranslation("mccNewCampaign") + " ";

        int nr = 1;
        while (DoesCampaignExist(baseName + nr))
        {
            nr++;
        }

        return baseName + nr;
    }

    /// <summary>
    /// Creates a local campaign folder with an empty info.json, a blank preview.png and one
    /// default level in its playlist. Returns null, with the reason in status, when the name is
    /// invalid or taken.
    /// </summary>
    public static Campaign CreateNewCampaign(string name, out CampaignCreationStatus status)
    {
        if (!ValidName(name))
        {
            status = CampaignCreationStatus.InvalidName;
            return null;
        }

        if (DoesCampaignExist(name))
        {
            status = CampaignCreationStatus.AlreadyExists;
            return null;
        }

        string folder = CampaignsFolder() + "/" + name;
        Directory.CreateDirectory(folder + "/Lvls");

        Campaign campaign = new Campaign(name, folder);
        campaign.SaveInfo();
        campaign.SavePreview();
        campaign.CreateNewDefaultLevel(campaign.GetAvailableNewLevelName(false, LocalizationManager.GetTranslation("mccNewLevel") + " "));

        status = CampaignCreationStatus.Success;
        return campaign;
    }

    static string CampaignsFolder()
    {
        return LvlBuilderScript.dataPath + "/Campaigns";
    }

    /// <summary>
    /// Adds a campaign for each subfolder, in name order. A missing folder adds none.
    /// </summary>
    static void AddCampaignsInFolder(string folder)
    {
        if (!Directory.Exists(folder))
        {
            return;
        }

        string[] campaignNames = Directory.GetDirectories(folder);
        for (int i = 0; i < campaignNames.Length; i++)
        {
            campaignNames[i] = Path.GetFileName(campaignNames[i]);
        }
        Array.Sort(campaignNames, StringComparer.OrdinalIgnoreCase);

        foreach (string campaignName in campaignNames)
        {
            campaignList.Add(new Campaign(campaignName, folder + "/" + campaignName));
        }
    }
}
