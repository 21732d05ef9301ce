/*
 * Controls a popup screen with a shop button and an animated image, which other code shows through
 * the static instance. While active, it keeps keyboard and gamepad focus on its own buttons, bobs
 * the image, holds WorldMapScript's input timer at 30 and closes on Cancel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DemoScreenScript : MonoBehaviour
{
    public static DemoScreenScript instance;
    GameObject defaultSelection;

    RectTransform shotgunCopManImage;
    Vector3 shotgunCopManImageStartPos;
    Quaternion shotgunCopManImageStartRot;

    /// <summary>
    /// Hiding itself in Awake means Start runs only when the screen is first shown.
    /// </summary>
    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);

        defaultSelection = transform.Find("Frame/ShopButton").gameObject;
    }

    public void CloseDemoScreen()
    {
        gameObject.SetActive(false);
    }

    public void ShoppingButton()
    {
        PlatformManager.instance.OpenShopPage();
    }

    // Start is called before the first frame update
    void Start()
    {
        shotgunCopManImage = transform.Find("Frame/Image").GetComponent<RectTransform>();
        shotgunCopManImageStartPos = shotgunCopManImage.anchoredPosition;
        shotgunCopManImageStartRot = shotgunCopManImage.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        // Rewritten every frame, so the timer stays at 30 for as long as the screen is open.
        WorldMapScript.disableInputTimer = 30f;

        // Sways the image up to 4 units sideways and 2.5 vertically at different frequencies, and
        // tilts it by up to 0.75 degrees.
        shotgunCopManImage.anchoredPosition = new Vector2(shotgunCopManImageStartPos.x + Mathf.Sin(Time.unscaledTime * 0.6f + 3f) * 4f, shotgunCopManImageStartPos.y + Mathf.Cos(Time.unscaledTime * 0.45f + 1f) * 2.5f);
        shotgunCopManImage.rotation = shotgunCopManImageStartRot * Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time * 0.6f + 2f) * -0.75f);

        // Focus returns to the shop button when nothing is selected, or when the selection's
        // grandparent exists and is not this screen. A selection whose parent or grandparent is
        // null is left alone.
        if (EventSystem.current.currentSelectedGameObject == null || (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.parent != null && EventSystem.current.currentSelectedGameObject.transform.parent.parent != null && EventSystem.current.currentSelectedGameObject.transform.parent.parent != transform))
        {
            EventSystem.current.SetSelectedGameObject(defaultSelection);
        }

        if (RootScript.rootInstance.playerInput.actions["Cancel"].WasPressedThisFrame())
        {
            CloseDemoScreen();
        }
    }
}
