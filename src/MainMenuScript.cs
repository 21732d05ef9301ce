/*
 * Runs the title screen as three phases: waiting for any key while a "press to start" label pulses
 * and the logo drifts, waiting for the intro animation to finish, then showing the menu with a
 * white flash and a springy logo scale. Start looks up the child objects by name, hides debug,
 * bonus and buy buttons as configured, and stacks the remaining buttons with even spacing. The
 * public methods are button handlers that play a click sound and pass control to
 * ModeSelectorScript or the platform. Awake publishes the static instance and holder before any
 * Start runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class MainMenuScript : MonoBehaviour
{
    public static MainMenuScript instance;

    /// <summary>
    /// Parent of this object, stored statically so other code can reach the whole main menu.
    /// </summary>
    public static GameObject mainMenuHolder;

    public GameObject initialSelectedMenuItem;

    public AudioClip reloadSound;
    public AudioClip shootSound;
    public AudioClip clickSound;

    private Image blackFade;

    private PlayerInput playerInput;

    private RectTransform logoHolder;
    private Animator introAnimator;
    private GameObject menu;

    private RectTransform menuLogo;
    /// <summary>
    /// menuLogoScale and menuLogoScaleSpeed are a spring pair: Update adds the speed to the scale
    /// each tick and damps the speed.
    /// </summary>
    private float menuLogoScale;
    private float menuLogoScaleSpeed;
    private Vector2 menuLogoStartPos;
    private Image whiteFlash;

    /// <summary>
    /// Counts down in unscaled ticks; when it reaches 0 the logo gets a small random nudge and the
    /// timer restarts at 60.
    /// </summary>
    private float menuLogoBompTimer;

    private TextMeshProUGUI pressToStart;

    /// <summary>
    /// buttonHasBeenPressed and showMenu select the phase: both false is the title screen, only the
    /// first true is the intro animation, showMenu true is the live menu.
    /// </summary>
    private bool buttonHasBeenPressed = false;
    private bool showMenu = false;

    public bool grayOutCustomCampaigns = false;

    public RectTransform[] menuOptions;
    public float menuOptionsYOffset = 0;
    public bool hideBonusCampaigns = false;

    public RectTransform[] menuOptionsConsole;
    public float menuOptionsConsoleYOffset = 0;
    public bool hideBonusCampaignsConsole = false;

    public void DebugUnlockAllLevels()
    {
        WorldMapScript.unlockAllLevels = true;
    }
    public void EnableGodMode()
    {
        PlayerScript.godMode = true;
    }

    public void ShowOptions()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.9f, 1.1f, 0.8f, 1.0f);
        ModeSelectorScript.instance.ShowSettings();
    }

    public void OpenShopPage()
    {
        PlatformManager.instance.OpenShopPage();
    }

    public void OpenWorldMap()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.9f, 1.1f, 0.8f, 1.0f);
        CampaignHandler.showBonusLevels = false;
        CampaignHandler.activeCampaign = CampaignHandler.mainCampaign;
        ModeSelectorScript.instance.ActivateWorldMap();
    }

    public void CustomCampaigns()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.9f, 1.1f, 0.8f, 1.0f);
        ModeSelectorScript.instance.ActivateCustomCampaignMenu(false);
    }
    public void BonusCampaigns()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.9f, 1.1f, 0.8f, 1.0f);
        ModeSelectorScript.instance.ActivateCustomCampaignMenu(true);
    }

    public void Credits()
    {
        ModeSelectorScript.instance.ActivateCredits(false);
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void Awake()
    {
        mainMenuHolder = this.transform.parent.gameObject;

        instance = this;
    }

    void Start()
    {
        LvlBuilderScript.RefreshPlaylist();

        // Gives gamepad navigation a starting point; Update restores this object whenever the
        // selection is lost.
        EventSystem.current.SetSelectedGameObject(initialSelectedMenuItem);

        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        this.logoHolder = this.transform.Find("LogoHolder").GetComponent<RectTransform>();
        this.introAnimator = this.logoHolder.GetComponent<Animator>();
        this.menu = this.transform.Find("Menu").gameObject;
        this.menuLogo = this.menu.transform.Find("Logo").GetComponent<RectTransform>();
        this.menuLogoStartPos = this.menuLogo.anchoredPosition;

        this.whiteFlash = this.transform.Find("WhiteFlash").GetComponent<Image>();
        this.blackFade = this.transform.Find("BlackFade").GetComponent<Image>();

        this.pressToStart = this.transform.Find("PressToStart").GetComponent<TextMeshProUGUI>();

        //check debug
        if (RootScript.rootInstance.debugMode == false)
        {
            // These debug buttons are deactivated before the layout loop below, which skips
            // inactive buttons, so they leave no gap.
            this.menu.transform.Find("UnlockAll").gameObject.SetActive(false);
            this.menu.transform.Find("GodMode").gameObject.SetActive(false);
        }


        //calculate menu options spacing
        RectTransform[] menu = this.menuOptions;
        float yStart = 135 + this.menuOptionsYOffset;
        if (this.hideBonusCampaigns == true)
        {
            this.menu.transform.Find("BonusCampaign").gameObject.SetActive(false);
        }
        // Logo sits 120 units above the first button. Example: with menuOptionsYOffset 0, yStart
        // is 135 and the logo rests at y 255.
        this.menuLogoStartPos = new Vector2(0, yStart + 120);

        if(RootScript.rootInstance.demo || this.grayOutCustomCampaigns)
        {
            Button btn = this.menu.transform.Find("CustomCampaign").GetComponent<Button>();

            // A real game with the flag set shows a different localized term; in the demo the
            // original label stays and only the greying applies.
            if(this.grayOutCustomCampaigns == true && RootScript.rootInstance.demo == false)
            {
                btn.transform.Find("Text").GetComponent<I2.Loc.Localize>().SetTerm("mCustomCampComing");
            }

            btn.interactable = false;
            // Alpha 0.1 makes the label nearly invisible, and MainMenuItemScript leaves this
            // colour alone because the button is not interactable.
            btn.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = new Color(0, 0, 0, 0.1f);
        }

        if (RootScript.rootInstance.demo == false)
        {
            this.menu.transform.Find("BuyGame").gameObject.SetActive(false);
        }

        // Stacks only active buttons, 45 units apart, downward from yStart. Example with yStart
        // 135 and four active buttons: y 135, 90, 45, 0; a hidden BuyGame or BonusCampaign takes
        // no slot.
        float ySpace = 0;
        for (int i = 0; i < menu.Length; i++)
        {
            if (menu[i].gameObject.activeSelf == true)
            {
                menu[i].anchoredPosition = new Vector2(0, yStart - ySpace);
                ySpace += 45;
            }
        }
    }

    void Update()
    {
        if (RootScript.rootInstance.debugMode == true && Input.GetKeyDown(KeyCode.F9)) //hide gui for showing off stuff
        {
            this.gameObject.SetActive(false);
        }

        if(this.blackFade.color.a > 0.0f)
        {
            // Fades the black overlay out by 0.05 alpha per unscaled tick, so from full black it
            // clears in about 20 ticks.
            this.blackFade.color = new Color(0, 0, 0, this.blackFade.color.a - RootScript.unscaledTimescale * 0.05f);
        }

        // If nothing is selected, or the selected object has been hidden, the initial item is
        // reselected so the gamepad never loses its place in the menu.
        if(EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.activeInHierarchy == false)
        {
            EventSystem.current.SetSelectedGameObject(initialSelectedMenuItem);
        }


        //gamepad cursor handling
        if (playerInput.currentControlScheme == "Gamepad")
        {
            // Cursor state is only written when it differs, and it is hidden and locked while the
            // gamepad scheme is active.
            if (Cursor.visible == true)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
        else
        {
            if (Cursor.visible == false)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
        }


        if(this.showMenu == false)
        {
            if (this.buttonHasBeenPressed == false)
            {

                //nice and slick logo beat
                this.pressToStart.color = new Color(1, 1, 1, Mathf.Clamp01(Mathf.Abs(Mathf.Sin(Time.unscaledTime * 1.7f) - 0.1f) * 1.1f));
                logoHolder.anchoredPosition = new Vector2(Mathf.Sin(Time.unscaledTime * 0.6f + 3.0f) * 8, Mathf.Cos(Time.unscaledTime * 0.45f + 1.0f) * 5);
                logoHolder.rotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.time * 0.6f + 2.0f) * -1.5f);

                //debug, show trailer mode

                if(RootScript.rootInstance.debugMode == true && Input.GetKey(KeyCode.RightShift))
                {
                    if(Input.GetKeyDown(KeyCode.F12))
                    {
                        this.pressToStart.gameObject.SetActive(false);
                        RootScript.trailerMode = true;
                    }

                    // Returning while right shift is held keeps the any-key check below from
                    // starting the intro when the shortcut is used.
                    return;
                }


                //on button pressed
                if (MenuPromptsScript.IsPromptActive() == false && Input.anyKeyDown == true)
                {
                    this.pressToStart.gameObject.SetActive(false);

                    this.introAnimator.Play("Start");
                    SFX.Play(reloadSound, this.transform.position, 1.0f, 1.0f, 1.0f, 1.0f);

                    buttonHasBeenPressed = true;
                    return;
                }
            }
            else
            {

                // normalizedTime reaches 1.0 when the first pass of the current state on layer 0
                // ends, which marks the end of the "Start" intro.
                if(this.introAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {
                    this.whiteFlash.gameObject.SetActive(true);
                    this.menu.SetActive(true);
                    this.introAnimator.gameObject.SetActive(false);
                    // The logo appears at twice its size and the spring in the menu phase shrinks
                    // it from there.
                    this.menuLogoScale = 2;

                    SFX.Play(shootSound, this.transform.position, 1.0f, 1.0f, 1.0f, 1.0f);

                    this.showMenu = true;
                    return;
                }

            }
        }
        else //ouh yeah!
        {

            //menuy boi stuff

            if(whiteFlash.color.a > 0.0f)
            {
                // White flash loses 0.1 alpha per unscaled tick, so it is gone in about 10 ticks.
                whiteFlash.color = new Color(1, 1, 1, Mathf.Clamp01(whiteFlash.color.a - 0.1f * RootScript.unscaledTimescale));
            }


            // Speed gets a Dampen step toward 0.6 and then decays by a factor of 0.7 per tick;
            // raising 0.7 to the timescale keeps the decay per unit of time the same at any frame
            // rate.
            menuLogoScaleSpeed += Dampen.DampAddUnscaled(0.6f, this.menuLogoScale, 0.1f);
            menuLogoScaleSpeed *= Mathf.Pow(0.7f, RootScript.unscaledTimescale);

            menuLogoScale += menuLogoScaleSpeed * RootScript.unscaledTimescale;
            menuLogo.localScale = Vector3.one * menuLogoScale;

            menuLogoBompTimer -= RootScript.unscaledTimescale;
            if(menuLogoBompTimer <= 0.0f) //(awful hack) if a frame drop happens while scaling, then the logo gets stuck growing really quickly
            {
                // A random push of 0.005 to 0.01 off the speed once every 60 ticks.
                menuLogoScaleSpeed -= Random.Range(0.005f, 0.01f);
                menuLogoBompTimer = 60.0f;
            }

            // Drifts around menuLogoStartPos, the spot fixed in Start above the top button.
            this.menuLogo.anchoredPosition = this.menuLogoStartPos + new Vector2(Mathf.Sin(Time.unscaledTime * 0.6f + 3.0f) * 6, Mathf.Cos(Time.unscaledTime * 0.45f + 1.0f) * 3);
            this.menuLogo.rotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.unscaledTime * 0.6f + 2.0f) * -1.0f);
        }

    }
}
