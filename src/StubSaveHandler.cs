/*
 * A do-nothing save backend: writes are dropped, reads ignore the given default and return 0, an
 * empty string or 0, and HasKey always returns false, so nothing persists between calls.
 */
using UnityEngine;

public class StubSaveHandler : SaveHandlerInterface
{
    public void Awake()
    {
    }

    public void TransferDemoSaveData()
    {
    }

    public void SetInt(string saveString, int saveData) { }

    /// <summary>
    /// Callers get 0 even when they pass a different default.
    /// </summary>
    public int GetInt(string saveString, int defaultValue)
    {
        return 0;
    }


    public void SetString(string saveString, string saveData) { }

    public string GetString(string saveString, string defaultValue)
    {
        return "";
    }


    public void SetFloat(string saveString, float saveData) { }

    public float GetFloat(string saveString, float defaultValue)
    {
        return 0;
    }


    public bool HasKey(string saveString)
    {
        return false;
    }

    public void DeleteKey(string saveString) { }

    public void DeleteAll() { }

    //This isn't necessary with ES3 because it automatically saves whenever you write, so just don't use this
    public void Save()
    {
    }
}
