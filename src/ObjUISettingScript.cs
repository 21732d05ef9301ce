/*
 * Drives one UI row that edits a single option, identified by posRef and idRef. The value lives in
 * LvlBuilderScript and is read again on every redraw, never cached. SetUpOption must run before
 * anything else: it finds the child widgets by name once, shows only the widget for optionType and
 * draws the current value. UpdateValue and ToggleValue write through SetOptionValue and then
 * redraw through UpdateVisualState, which calls the same setter per type that SetUpOption uses.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjUISettingScript : MonoBehaviour
{
    public Vector2 posRef;
    public int idRef;
    public ObjSettingsScript.ObjSetting.OptionType
        optionType;
    public Sprite displayImage;

    /// <summary>
    /// This is the upper clamp for every option type except EnemyPreview.
    /// </summary>
    public int maxValue = 100;

    internal RectTransform theRectTransform;
    private RectTransform sliderIndicator;
    private RectTransform sliderIndicatorSlider;
    internal RectTransform sliderIndicatorMinRef;
    internal RectTransform sliderIndicatorMaxRef;
    private RectTransform toggleIndicator;
    private RectTransform toggleIndicatorTick;
    private RectTransform numberIndicator;
    private TextMeshProUGUI numberIndicatorText;
    private RectTransform previewIndicator;
    private ObjPreviewGeneratorScript
        previewGenerator;
    private Image image;
    internal CanvasGroup canvasGroup;

    private int GetOptionValue()
    {
        return LvlBuilderScript
            .instance
            .GetOptionValue(
                posRef,
                idRef
            );
    }

    /// <summary>
    /// Additive mode adds value to the stored value, and absolute mode writes value itself. Both
    /// clamp to 0 to maxValue, so with maxValue 50, a stored 40 plus 20 becomes 50. An additive 0
    /// writes nothing but still redraws. For EnemyPreview, additive results are clamped to 0 to 100
    /// and absolute ones are not clamped. The value is written only if GetEnemyPieceInfo returns
    /// non-null for it, so stepping from 3 to an index without an enemy leaves 3 stored.
    /// </summary>
    public void UpdateValue(
        int value,
        bool additive = true
    )
    {
        if (value != 0 || !additive)
        {
            if (
                optionType ==
                ObjSettingsScript.ObjSetting.OptionType.EnemyPreview
            )
            {
                int valueChecked;
                if (additive)
                {
                    valueChecked =
                        Mathf.Clamp(
                            GetOptionValue() +
                            value,
                            0,
                            100
                        );
                }
                else
                {
                    valueChecked =
                        value;
                }

                if (
                    LvlBuilderScript
                        .instance
                        .GetEnemyPieceInfo(
                            valueChecked
                        ) !=
                    null
                )
                {
                    LvlBuilderScript
                        .instance
                        .SetOptionValue(
                            posRef,
                            idRef,
                            valueChecked
                        );
                }
            }
            else if (additive)
            {
                LvlBuilderScript.instance.SetOptionValue(
                    posRef,
                    idRef,
                    Mathf.Clamp(
                        GetOptionValue() + value,
                        0,
                        maxValue
                    )
                );
            }
            else
            {
                LvlBuilderScript.instance.SetOptionValue(
                    posRef,
                    idRef,
                    Mathf.Clamp(
                        value,
                        0,
                        maxValue
                    )
                );
            }
        }

        UpdateVisualState();
    }

    /// <summary>
    /// This flips around a threshold of 50: 51 or more becomes 0, and 50 or less becomes 100.
    /// SetToggleTick uses the same threshold.
    /// </summary>
    public void ToggleValue()
    {
        LvlBuilderScript.instance.SetOptionValue(
            posRef,
            idRef,
            GetOptionValue() > 50 ? 0 : 100
        );
        UpdateVisualState();
    }

    /// <summary>
    /// This only refreshes the widget's content. Which widget is visible is decided in SetUpOption.
    /// </summary>
    private void UpdateVisualState()
    {
        if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Slider
        )
        {
            SetSliderPosition();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Toggle
        )
        {
            SetToggleTick();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Number
        )
        {
            SetNumber();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.EnemyPreview
        )
        {
            SetEnemyPreview();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Time
        )
        {
            SetTime();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.LogicChannel
        )
        {
            SetLogicChannel();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.TimeLong
        )
        {
            SetTimeLong();
        }
    }

    /// <summary>
    /// The null check on sliderIndicator makes the lookups run once per component. If a named child
    /// is missing, Find returns null and the GetComponent call that follows throws.
    /// </summary>
    public void SetUpOption()
    {
        if (sliderIndicator == null)
        {
            theRectTransform = GetComponent<
                RectTransform
            >();
            sliderIndicator =
                transform
                    .Find("Slider")
                    .GetComponent<
                        RectTransform
                    >();
            sliderIndicatorSlider =
                sliderIndicator
                    .Find("Indicator")
                    .GetComponent<
                        RectTransform
                    >();
            sliderIndicatorMinRef =
                sliderIndicator
                    .Find("Min")
                    .GetComponent<
                        RectTransform
                    >();
            sliderIndicatorMaxRef =
                sliderIndicator
                    .Find("Max")
                    .GetComponent<
                        RectTransform
                    >();
            toggleIndicator =
                transform
                    .Find("Toggle")
                    .GetComponent<
                        RectTransform
                    >();
            toggleIndicatorTick =
                toggleIndicator
                    .Find("Tick")
                    .GetComponent<
                        RectTransform
                    >();
            numberIndicator =
                transform
                    .Find("Number")
                    .GetComponent<
                        RectTransform
                    >();
            numberIndicatorText =
                numberIndicator.GetComponent<
                    TextMeshProUGUI
                >();
            previewIndicator =
                transform
                    .Find("Preview")
                    .GetComponent<
                        RectTransform
                    >();
            previewGenerator =
                previewIndicator.GetComponent<
                    ObjPreviewGeneratorScript
                >();
            canvasGroup = GetComponent<
                CanvasGroup
            >();
            image = transform
                .Find("DisplayImage")
                .GetComponent<Image>();
        }

        if (displayImage == null)
        {
            image
                .gameObject
                .SetActive(false);
        }
        else
        {
            image.sprite =
                displayImage;
        }

        // All widgets are hidden before one is shown. Number, Time, LogicChannel and TimeLong
        // share the same number text.
        toggleIndicator
            .gameObject
            .SetActive(false);
        numberIndicator
            .gameObject
            .SetActive(false);
        sliderIndicator
            .gameObject
            .SetActive(false);
        previewIndicator
            .gameObject
            .SetActive(false);

        if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Slider
        )
        {
            sliderIndicator
                .gameObject
                .SetActive(true);
            SetSliderPosition();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Toggle
        )
        {
            toggleIndicator
                .gameObject
                .SetActive(true);
            SetToggleTick();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Number
        )
        {
            numberIndicator
                .gameObject
                .SetActive(true);
            SetNumber();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.EnemyPreview
        )
        {
            previewIndicator
                .gameObject
                .SetActive(true);
            SetEnemyPreview();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.Time
        )
        {
            numberIndicator
                .gameObject
                .SetActive(true);
            SetTime();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.LogicChannel
        )
        {
            numberIndicator
                .gameObject
                .SetActive(true);
            SetLogicChannel();
        }
        else if (
            optionType ==
            ObjSettingsScript.ObjSetting
                .OptionType.TimeLong
        )
        {
            numberIndicator
                .gameObject
                .SetActive(true);
            SetTimeLong();
        }
    }

    /// <summary>
    /// The indicator moves two units per value point, so 50 places it 100 units from its anchor.
    /// </summary>
    private void SetSliderPosition()
    {
        sliderIndicatorSlider.anchoredPosition =
            new Vector2(
                GetOptionValue() * 2,
                0
            );
    }

    private void SetToggleTick()
    {
        toggleIndicatorTick
            .gameObject
            .SetActive(
                GetOptionValue() > 50
            );
    }

    private void SetNumber()
    {
        numberIndicatorText.text =
            GetOptionValue().ToString();
    }

    /// <summary>
    /// A value with no enemy info clears the preview, and any other value rebuilds it. A scale of
    /// 0.6 gives the holder a scale of 12.
    /// </summary>
    private void SetEnemyPreview()
    {
        var value =
            LvlBuilderScript.instance.GetEnemyPieceInfo(
                GetOptionValue()
            );

        if (value != null)
        {
            previewGenerator.GeneratePreview(
                value.refObj,
                0.6f
            );
        }
        else
        {
            previewGenerator
                .ClearPreview();
        }
    }

    private void SetTime()
    {
        // The stored value counts tenths, so 25 shows as "2.5s".
        numberIndicatorText.text =
            (GetOptionValue() * 0.1)
            .ToString() + "s";
    }

    private void SetTimeLong()
    {
        // Values of 99 and above are replaced with 210 before doubling, so ConvertFloatToTime
        // receives 420 for them, and 60 for a stored 30.
        int value = GetOptionValue();
        if (value >= 99)
            value = 210;
        numberIndicatorText.text =
            RootScript.ConvertFloatToTime(
                value * 2,
                false,
                false
            );
    }

    private void SetLogicChannel()
    {
        // Channel 0 shows the localized text for key "eoNoChan" instead of a number.
        if (GetOptionValue() == 0)
        {
            numberIndicatorText.text =
                LocalizationManager.GetTranslation("eoNoChan");
        }
        else
        {
            numberIndicatorText.text =
                GetOptionValue().ToString();
        }
    }
}
