using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



//Input-Output
[DefaultExecutionOrder(-2)]
public class IOScript : MonoBehaviour
{
    //0: no signal. larger than 0: signal on
    static int[] channel = new int[100];

    //ensures output signals only last 1 frame irrelevant of timescale
    static bool[] hasCountedDownChannelTimer = new bool[100];

    //generic input/output scripts that can be inherited from.
    //simply set the IDs and call IsInputActive or ActivateOutput to use

    //if id is <0 the input is always on (and inverture applies)
    [Range(-1, 20)]
    public int inputChannelOptionId = -1;

    /// <summary>
    /// Like the input id, an id of 0 or less leaves this option unread and invertInput stays false.
    /// </summary>
    [Range(-1, 20)]
    public int invertInputOptionId = -1;

    internal int inputChannel;
    internal bool invertInput;

    //if id is <1 output will never be activated
    [Range(-1, 20)]
    public int outputChannelOptionId = -1;

    internal int outputChannel;

    public static List<IOScript> allIoScripts = new List<IOScript>();

    ObjSettingsScript objSettings;

    void Awake()
    {
        allIoScripts.Add(this);

        objSettings = GetComponent<ObjSettingsScript>();

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
        allIoScripts.Remove(this);
    }

    void enterEditMode()
    {
        channel = new int[100];
        hasCountedDownChannelTimer = new bool[100];
    }

    void enterPlayMode()
    {
        channel = new int[100];
        hasCountedDownChannelTimer = new bool[100];
    }

    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            if (inputChannelOptionId > 0)
            {
                inputChannel = objSettings.GetOptionValue(inputChannelOptionId);
            }

            if(outputChannelOptionId > 0)
            {
                outputChannel = objSettings.GetOptionValue(outputChannelOptionId);
            }

            if (invertInputOptionId > 0)
            {
                invertInput = objSettings.GetOptionValue(invertInputOptionId) > 50;
            }

            //also update in editor if any of these values changed
            LvlEditorScript.instance.doBuildGizmos = true;
        }

        if (!LvlEditorScript.editMode)
        {
            // Reset every frame so each LateUpdate below counts the channel down at most once per
            // frame, even if several scripts output on it.
            hasCountedDownChannelTimer[outputChannel] = false;
        }
    }

    private void LateUpdate()
    {
        if (!LvlEditorScript.editMode)
        {
            // ActivateOutput sets 2, so a channel drops to 0 two frames after the last activation
            // unless it is refreshed; readers see it on during that time.
            if(outputChannelOptionId > 0 && !hasCountedDownChannelTimer[outputChannel] && channel[outputChannel] > 0)
            {
                channel[outputChannel]--;
                hasCountedDownChannelTimer[outputChannel] = true;
            }
        }
    }

    public bool IsInputActive()
    {
        // Channel 0 or below always reads as on, or as off when inverted; a positive channel with
        // no input option reads as off.
        if (inputChannel > 0)
        {
            if (inputChannelOptionId > 0)
            {
                if (invertInput)
                {
                    return channel[inputChannel] <= 0;
                }
                else
                {
                    return channel[inputChannel] > 0;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return !invertInput;
        }
    }

    public void ActivateOutput()
    {
        if (outputChannelOptionId > 0)
        {
            //channel 0 is always off. must eventually decrease
            channel[outputChannel] = 2;
        }
    }
}
