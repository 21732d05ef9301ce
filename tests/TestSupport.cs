using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game keeps static state (singletons, save paths), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    /// <summary>Drops every object and points GAME_DATA_DIR at a new empty folder.</summary>
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        StandInPlayerLoop.Reset();
        // As after a restart: the main campaign is the active one.
        CampaignHandler.activeCampaign = CampaignHandler.mainCampaign;
        CampaignHandler.isUGC = CampaignHandler.showBonusLevels = false;
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        return dir;
    }
}
