/*
 * Drives a single on-screen boss health bar reached through the static instance. DoActivate sets
 * the boss name and opens the bar over 60 timescale units, or at once when skipAnimation is set.
 * Clearing activated closes it twice as fast. SetHealth scales the bar and starts a white flash,
 * and ResetBar restores full health and hides the bar on entering edit mode or loading a level.
 * Start hides the object, so Update does not run until DoActivate shows it again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BossHealthBarScript : MonoBehaviour
{
    public static BossHealthBarScript instance;

    internal bool activated;
    private float activationTimer;
    private RectTransform rTransform;
    private RectTransform nameBox;
    private TextMeshProUGUI nameText;
    private Transform healthBar;
    private Image healthBarImage;
    private Color startColor;
    private float hitTimer;

    public AudioClip startSound;
    public AudioClip deadSound;

    public void DoActivate(string bossName, bool skipAnimation = false)
    {
        nameText.text = bossName;
        // The name box is 10 units wider than the rendered text.
        nameBox.sizeDelta = new Vector2(nameText.preferredWidth + 10, nameBox.sizeDelta.y);

        activated = true;

        if (skipAnimation)
        {
            activationTimer = 1f;
        }
        else
        {
            activationTimer = 0f;
        }

        UpdateTransitionGraphics();

        SFX.Play(startSound, PlayerScript.instance.transform.position);

        gameObject.SetActive(true);
    }

    public void SetHealth(float normalizedHealth)
    {
        healthBar.localScale = new Vector3(Mathf.Clamp01(normalizedHealth), 1f, 1f);
        hitTimer = 1f;
    }

    private void ResetBar()
    {
        SetHealth(1f);
        activated = false;
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        rTransform = GetComponent<RectTransform>();
        nameBox = transform.Find("Name").GetComponent<RectTransform>();
        healthBar = transform.Find("HealthBar");
        healthBarImage = healthBar.GetComponent<Image>();
        startColor = healthBarImage.color;
        nameText = nameBox.Find("Text").GetComponent<TextMeshProUGUI>();

        // Starts collapsed: zero bar width and zero name box height.
        rTransform.sizeDelta = new Vector2(0, rTransform.sizeDelta.y);
        nameBox.sizeDelta = new Vector2(nameBox.sizeDelta.x, 0f);

        LvlBuilderScript.enterEditMode.AddListener(ResetBar);
        LvlBuilderScript.levelJustLoaded.AddListener(ResetBar);

        gameObject.SetActive(false);
    }

    private void UpdateTransitionGraphics()
    {
        // Bar width runs from 0 to 400, while the name box stays at zero height until the halfway
        // point and then grows to 18; a timer of 0.75 gives a height of 9.
        rTransform.sizeDelta = new Vector2(activationTimer * (40f*10f), rTransform.sizeDelta.y);
        nameBox.sizeDelta = new Vector2(nameBox.sizeDelta.x, Mathf.Clamp01(-1f + activationTimer * 2f) * 18f);
    }

    private void Update()
    {
        float activationSpeed = 1f / 60f;

        if (activated)
        {
            if (activationTimer < 1f)
            {
                activationTimer = Mathf.Clamp01(activationTimer + activationSpeed * RootScript.timescale);
                UpdateTransitionGraphics();
            }
        }
        else
        {
            if (activationTimer > 0f)
            {
                // Closing hides the bar but leaves the object active until ResetBar runs.
                activationTimer = Mathf.Clamp01(activationTimer - activationSpeed * 2f * RootScript.timescale);
                UpdateTransitionGraphics();
            }
        }

        if (hitTimer > 0f)
        {
            // The flash lasts 8 timescale units: the colour stays pure white while hitTimer is at
            // least 0.5, then fades back over the last 4.
            hitTimer = Mathf.Max(hitTimer - 0.125f * RootScript.timescale, 0f);
            healthBarImage.color = Color.Lerp(startColor, Color.white, Mathf.Clamp01(hitTimer * 2f));
        }
    }
}
