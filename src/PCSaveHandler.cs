using System.IO;
using UnityEngine;

//Uses Easy Save 3 (http://www.moodkie.com/easy-save-3/)
//Inherits from the SaveHandlerInterface class.
//implement this class if you want to use another way to save/load data, such as binary files (.dat xml+json or other file types).
//just make sure to create a new script that inherits from SaveHandlerInterface and overrides the necessary functions 
public class PCSaveHandler : SaveHandlerInterface
{
    public static string saveDataPath;
    string demoSaveDataPath;

    public void Awake()
    {
        saveDataPath = Application.persistentDataPath;

        string id = PlatformManager.instance.GetUserID();

        if(id != "")
        {
            saveDataPath = saveDataPath + "/" + id;
        }

        saveDataPath += "/SaveData.scm";

        // Only the full game looks for a demo save, and only when it has no save of its own yet.
        // The demo folder is a sibling of this game's data folder.
        if(!GameObject.Find("Root").GetComponent<RootScript>().demo)
        {
            if (!File.Exists(saveDataPath))
            {
                DirectoryInfo demoSaveGamePath = Directory.GetParent(Application.persistentDataPath);

                demoSaveDataPath = demoSaveGamePath.FullName + @"\" + "Shotgun Cop Man Demo" + @"\";

                if (id != "")
                {
                    demoSaveDataPath = demoSaveDataPath + id + "\\" + "SaveData.scm";
                }
                else
                {
                    demoSaveDataPath += "SaveData.scm";
                }
                // The separators above are Windows ones; "/" works on every platform.
                demoSaveDataPath = demoSaveDataPath.Replace('\\', '/');

                if (File.Exists(demoSaveDataPath))
                {
                    MenuPromptsScript.doDemoTransferNoticePrompt = true;
                }
            }
        }
    }

    public void TransferDemoSaveData()
    {
        // Any existing save is deleted first because File.Copy will not overwrite.
        File.Delete(saveDataPath);
        File.Copy(demoSaveDataPath, saveDataPath);
    }

    public void SetInt(string saveString, int saveData)
    {
        ES3.Save(saveString, saveData, saveDataPath);
    }

    public int GetInt(string saveString, int defaultValue)
    {
        return ES3.Load<int>(saveString, saveDataPath, defaultValue);
    }


    public void SetString(string saveString, string saveData)
    {
        ES3.Save(saveString, saveData, saveDataPath);
    }

    public string GetString(string saveString, string defaultValue)
    {
        return ES3.Load<string>(saveString, saveDataPath, defaultValue);
    }


    public void SetFloat(string saveString, float saveData)
    {
        ES3.Save(saveString, saveData, saveDataPath);
    }

    public float GetFloat(string saveString, float defaultValue)
    {
        return ES3.Load<float>(saveString, saveDataPath, defaultValue);
    }


    public bool HasKey(string saveString)
    {
        return ES3.FileExists(saveDataPath) && ES3.KeyExists(saveString, saveDataPath);
    }

    public void DeleteKey(string saveString)
    {
        ES3.DeleteKey(saveString, saveDataPath);
    }

    public void DeleteAll()
    {
        ES3.DeleteFile(saveDataPath);
    }

    //This isn't necessary with ES3 because it automatically saves whenever you write, so just don't use this
    public void Save()
    {
    }
}
