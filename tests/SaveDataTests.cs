/*
 * Checks that values set through SaveHandler are stored in a file under the data folder and user
 * ID, survive a rebuilt Root, and are erased by DeleteAll.
 */
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class SaveDataTests
{
    /// <summary>The Root object as the game has it: platform first, then saves, then the root script.</summary>
    static void BuildRoot()
    {
        new GameObject("PlayerInput").AddComponent<PlayerInput>();
        var root = new GameObject("Root");
        // Adding components to an inactive object holds back their Awake calls until activation,
        // so all three are attached first.
        root.SetActive(false);
        root.AddComponent<PlatformManager>();
        root.AddComponent<SaveHandler>();
        root.AddComponent<RootScript>();
        root.SetActive(true);
    }

    [Fact]
    public void ValuesAreWrittenToTheUsersSaveFileAndReadBackAfterARestart()
    {
        string dir = TestSupport.NewDataDir();
        BuildRoot();
        SaveHandler.SetInt("lives", 3);
        SaveHandler.SetFloat("volume", 0.25f);
        SaveHandler.SetString("name", "abc");
        SaveHandler.SetInt("gone", 1);
        SaveHandler.DeleteKey("gone");

        string file = Path.Combine(dir, PlatformManager.instance.GetUserID(), "SaveData.scm");
        Assert.NotEqual("", PlatformManager.instance.GetUserID());
        Assert.True(File.Exists(file));

        // Only the loop is reset here, so GAME_DATA_DIR still points at the same folder and the
        // rebuilt Root reads the file just written.
        StandInPlayerLoop.Reset();
        BuildRoot();
        Assert.Equal(3, SaveHandler.GetInt("lives"));
        Assert.Equal(0.25f, SaveHandler.GetFloat("volume"));
        Assert.Equal("abc", SaveHandler.GetString("name"));
        Assert.False(SaveHandler.HasKey("gone"));
        // A deleted key yields the passed default, 7, rather than its old 1.
        Assert.Equal(7, SaveHandler.GetInt("gone", 7));

        SaveHandler.DeleteAll();
        Assert.False(File.Exists(file));
        Assert.False(SaveHandler.HasKey("lives"));
    }
}
