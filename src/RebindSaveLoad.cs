/*
 * Stores input binding overrides as JSON under the "rebinds" save key. They are loaded in Start,
 * skipped when nothing is stored, and written whenever the component is disabled. Awake publishes
 * the static instance.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RebindSaveLoad : MonoBehaviour
{
    public static RebindSaveLoad instance;
    public InputActionAsset actions;
    private void Awake()
    {
        instance = this;
    }
    public void Start()
    {
        LoadBindings();
    }

    public void LoadBindings()
    {
        var rebinds = SaveHandler.GetString("rebinds", "");
        if (!string.IsNullOrEmpty(rebinds)) actions.LoadBindingOverridesFromJson(rebinds);
    }

    public void OnDisable()
    {
        SaveBindings();
    }

    public void SaveBindings()
    {
        var rebinds = actions.SaveBindingOverridesAsJson();
        SaveHandler.SetString("rebinds", rebinds);
    }
}
