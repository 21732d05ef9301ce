/*
 * Animates one main-menu button whose state follows the EventSystem selection, so mouse hover and
 * gamepad navigation take the same path. On the frame the button becomes selected it turns its
 * text white, plays a select sound and starts a spring that kicks the text left and lets it
 * return. A disabled button only plays a quieter select sound. Every frame the text also drifts
 * and tilts on a slow sine path whose phase differs per button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuItemScript : MonoBehaviour, IPointerEnterHandler
{

    private TextMeshProUGUI buttonText;
    private bool selected;
    private bool selectedDoOnce;
    private Button buttonComponent;

    private RectTransform rTransform;

    /// <summary>
    /// cockSpeed and cockAmount form the kick spring: cockAmount is the horizontal offset added to
    /// the text position, cockSpeed is its change per tick, and both are 0 at rest.
    /// </summary>
    private float cockSpeed = 0;
    private float cockAmount = 0;

    /// <summary>
    /// Random phase between 0 and 10 added to every sine below, so buttons do not drift in step.
    /// </summary>
    private float ranTimeOffset;

    public AudioClip selectAudio;
    public AudioClip clickAudio;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering makes this button the selected object, and Update reacts to selection only, so
        // mouse and gamepad end up in the same branch.
        EventSystem.current.SetSelectedGameObject(this.gameObject);
    }

    private void Start()
    {
        this.buttonText = this.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        this.rTransform = this.buttonText.GetComponent<RectTransform>();
        this.buttonComponent = this.GetComponent<Button>();

        this.ranTimeOffset = Random.value * 10.0f;
    }

    // Update is called once per frame
    void Update()
    {

        this.selected = (EventSystem.current.currentSelectedGameObject == this.gameObject);


        //for cool ostentatious effect lol
        if (this.selected == true)
        {
            // selectedDoOnce gives edge detection: each branch runs once when selection is gained
            // or lost, not every frame.
            if (this.selectedDoOnce == false)
            {
                if (this.buttonComponent.interactable)
                {
                    this.buttonText.color = Color.white;
                    this.cockSpeed = -10;

                    SFX.Play(selectAudio, this.transform.position, 0.9f, 1.1f, 0.7f, 1.0f);
                }
                else //grayed out item
                {
                    SFX.Play(selectAudio, this.transform.position, 0.4f, 0.6f, 0.3f, 0.4f);
                }


                this.selectedDoOnce = true;
            }
        }
        else
        {
            if (this.selectedDoOnce == true)
            {
                if (this.buttonComponent.interactable)
                {
                    // Only interactable buttons go back to black; a disabled button keeps the
                    // faded colour MainMenuScript gave it.
                    this.buttonText.color = Color.black;
                }

                this.selectedDoOnce = false;
            }
        }

        rTransform.anchoredPosition = new Vector2(Mathf.Sin(Time.unscaledTime * 0.6f + 3.0f + this.ranTimeOffset) * 3 + this.cockAmount, Mathf.Cos(Time.unscaledTime * 0.45f + 1.0f + this.ranTimeOffset) * 1.5f);
        rTransform.rotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.unscaledTime * 0.6f + 2.0f + this.ranTimeOffset) * -0.6f);


        //cock animation when selected
        if (this.cockAmount < 0 || this.cockSpeed < 0)
        {
            // Worked trace at timescale 1 from cockSpeed -10: speed goes -8.5, -7, -5.5, -4, -2.5,
            // -1, then positive, and cockAmount goes -8.5, -15.5, -21, -25, -27.5, -28.5, then
            // climbs back and passes 0 after about 13 ticks, where the check below zeroes both
            // values.
            this.cockSpeed += 1.5f * RootScript.unscaledTimescale;
            this.cockAmount += this.cockSpeed * RootScript.unscaledTimescale;

            if (this.cockAmount >= 0)
            {
                this.cockAmount = 0;
                this.cockSpeed = 0;
            }

        }

        // Lower bound so a large negative speed cannot move the text more than 50 units left;
        // zeroing the speed lets the spring above pull it back from there.
        if (this.cockAmount < -50.0f)
        {
            this.cockAmount = -50.0f;
            this.cockSpeed = 0.0f;
        }

    }
}
