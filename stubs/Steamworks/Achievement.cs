// Stands in for Facepunch.Steamworks' Steamworks.Data.Achievement: unlocks are written to a file.
using System.Collections.Generic;
using System.IO;

namespace Steamworks.Data
{
    public struct Achievement
    {
        string id;

        public Achievement(string name)
        {
            id = name;
        }

        /// <summary>Adds the id to achievements.txt in the stand-in folder, one id a line, once.</summary>
        public bool Trigger(bool apply = true)
        {
            string path = StandInFolder.AchievementsFile;
            List<string> ids = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();

            if (!ids.Contains(id))
            {
                ids.Add(id);
                Directory.CreateDirectory(StandInFolder.Root);
                File.WriteAllLines(path, ids);
            }

            return true;
        }
    }
}
