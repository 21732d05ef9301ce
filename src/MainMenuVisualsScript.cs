/*
 * Drives the 3D backdrop behind the main menu: the camera holder sways around its starting
 * rotation on three slow sine waves, and the siren lights spin 5 degrees per unscaled tick about
 * Y. Start also hides the "Demo" badges on both logos when not in demo mode.
 */
using UnityEngine;

public class MainMenuVisualsScript : MonoBehaviour
{

    private Transform camHolder;
    private Quaternion camHolderStartRot;

    private Transform sirenLights;

    void Start()
    {
        this.camHolder = this.transform.Find("CamHolder").transform;
        this.camHolderStartRot = camHolder.rotation;

        this.sirenLights = this.transform.Find("SirenLights").transform;

        if(RootScript.rootInstance.demo == false)
        {
            this.transform.Find("Canvas/LogoHolder/Logo/Demo").gameObject.SetActive(false);
            this.transform.Find("Canvas/Menu/Logo/Demo").gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Offsets are applied to the rotation captured in Start, so the sway never accumulates
        // drift; amplitudes are 5, 5 and 3 degrees.
        this.camHolder.rotation = camHolderStartRot * Quaternion.Euler(Mathf.Sin(Time.unscaledTime * 0.1f) * 5.0f, Mathf.Cos(3 + Time.unscaledTime * 0.13f) * 5.0f, Mathf.Sin(2 + Time.unscaledTime * 0.05f) * 3.0f);

        this.sirenLights.rotation = this.sirenLights.rotation * Quaternion.Euler(0, 5.0f * RootScript.unscaledTimescale, 0);
    }
}
