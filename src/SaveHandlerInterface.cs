/// <summary>
/// Save backend behind SaveHandler.
/// </summary>
public interface SaveHandlerInterface
{
    void Awake();

    void TransferDemoSaveData();

    void SetInt(string saveString, int saveData);

    int GetInt(string saveString, int defaultValue);

    void SetString(string saveString, string saveData);

    string GetString(string saveString, string defaultValue);

    void SetFloat(string saveString, float saveData);

    float GetFloat(string saveString, float defaultValue);

    bool HasKey(string saveString);

    void DeleteKey(string saveString);

    void DeleteAll();

    void Save();
}
