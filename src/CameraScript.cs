using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The game camera. It follows the player, eased toward positions that scripts ask to focus on each
/// frame, and shakes. Shakes are scaled by screenshakeMultiplier and decay each frame. A door pan
/// freezes gameplay while the camera travels to the door, waits there and comes back.
/// </summary>
public class CameraScript : MonoBehaviour
{
    public static CameraScript instance;
    public static Camera mainCamera;
    public static Camera worldMapCamera;
    public static UniversalAdditionalCameraData additionalCameraData;

    public static float screenshakeMultiplier = 1f;

    /// <summary>
    /// Set before a level starts; the next CenterOnPlayer starts zoomed out and eases in.
    /// </summary>
    public static bool zoomOutAtStart;

    public float cameraDistance = 30f;
    public float zoomOutAtStartDistance = 20f;
    public float followSmoothing = 0.15f;
    public float shakeDecay = 0.1f;
    public float pushbackSpring = 0.15f;

    internal float shakeAmount;
    internal float shakeAmountUnscaled;
    internal Vector3 pushbackShakeSpeed;
    internal bool freezePanning;
    internal bool freezePanReachedTarget;

    Vector3 followPos;
    Vector3 pushbackOffset;
    float zoom;

    Vector3 focusPos;
    Vector2 focusAmount;
    float focusZoom;
    bool focusThisFrame;

    Vector3 panTarget;
    Vector3 panStart;
    float panTimer;
    float panDelay, panTime, panHoldTime, panReturnTime;

    void Awake()
    {
        instance = this;
        mainCamera = GetComponent<Camera>();
        additionalCameraData = GetComponent<UniversalAdditionalCameraData>();
        followPos = transform.position;
    }

    /// <summary>
    /// Asks the camera to look at pos for this frame. amount is how far, per axis, the view moves
    /// from the player toward pos (0 is the player, 1 is pos); zoom moves the camera further out.
    /// </summary>
    public void FocusOnPos(Vector3 pos, Vector2 amount, float zoom = 0f)
    {
        focusPos = pos;
        focusAmount = amount;
        focusZoom = zoom;
        focusThisFrame = true;
    }

    public void Screenshake(float amount)
    {
        shakeAmount = Mathf.Max(shakeAmount, amount * screenshakeMultiplier);
    }

    /// <summary>
    /// Like Screenshake, but it decays in real time, so it also shakes while the game is paused or
    /// frozen.
    /// </summary>
    public void ScreenshakeUnscaled(float amount)
    {
        shakeAmountUnscaled = Mathf.Max(shakeAmountUnscaled, amount * screenshakeMultiplier);
    }

    /// <summary>
    /// Kicks the camera in dir; it springs back to its place.
    /// </summary>
    public void ScreenshakePushback(Vector3 dir)
    {
        pushbackShakeSpeed += dir * screenshakeMultiplier;
    }

    /// <summary>
    /// Freezes gameplay and pans to pos: it waits delay ticks, travels for panTime, holds for
    /// holdTime and travels back for returnTime (ticks of 1/60 s). freezePanReachedTarget is true
    /// while the camera is at pos.
    /// </summary>
    public void FreezeGameplayAndPan(Vector3 pos, float delay, float panTime, float holdTime, float returnTime)
    {
        panTarget = new Vector3(pos.x, pos.y, 0);
        panStart = followPos;
        panTimer = 0f;
        panDelay = delay;
        this.panTime = panTime;
        panHoldTime = holdTime;
        panReturnTime = returnTime;
        freezePanning = true;
        freezePanReachedTarget = false;
        RootScript.FreezeFrame(delay + panTime + holdTime + returnTime);
    }

    public void CenterOnPlayer()
    {
        if (zoomOutAtStart)
        {
            zoom = zoomOutAtStartDistance;
            zoomOutAtStart = false;
        }
        followPos = TargetPos();
        pushbackOffset = Vector3.zero;
        pushbackShakeSpeed = Vector3.zero;
        shakeAmount = 0f;
        shakeAmountUnscaled = 0f;
        PlaceCamera();
    }

    public static bool IsPointOnScreen(Vector3 point)
    {
        Vector3 viewportPos = mainCamera.WorldToViewportPoint(point);
        return viewportPos.z > 0 && viewportPos.x >= 0 && viewportPos.x <= 1 && viewportPos.y >= 0 && viewportPos.y <= 1;
    }

    Vector3 TargetPos()
    {
        Vector3 target = followPos;
        if (PlayerScript.instance != null)
        {
            target = PlayerScript.instance.transform.position;
        }
        if (focusThisFrame)
        {
            target = new Vector3(Mathf.Lerp(target.x, focusPos.x, focusAmount.x), Mathf.Lerp(target.y, focusPos.y, focusAmount.y), 0);
        }
        return new Vector3(target.x, target.y, 0);
    }

    void LateUpdate()
    {
        if (freezePanning)
        {
            UpdatePan();
        }
        else
        {
            followPos = Dampen.Damp(TargetPos(), followPos, followSmoothing);
        }

        zoom = Dampen.Damp(focusThisFrame ? focusZoom : 0f, zoom, followSmoothing);
        focusThisFrame = false;

        shakeAmount = Dampen.Damp(0f, shakeAmount, shakeDecay);
        shakeAmountUnscaled = Dampen.DampUnscaled(0f, shakeAmountUnscaled, shakeDecay);
        pushbackOffset += pushbackShakeSpeed * RootScript.timescale;
        pushbackShakeSpeed = Dampen.Damp(Vector3.zero, pushbackShakeSpeed, 0.5f);
        pushbackOffset = Dampen.Damp(Vector3.zero, pushbackOffset, pushbackSpring);

        PlaceCamera();
    }

    void UpdatePan()
    {
        panTimer += RootScript.unscaledTimescale;
        float t = panTimer - panDelay;
        if (t < 0)
        {
            return;
        }
        if (t < panTime)
        {
            followPos = Vector3.Lerp(panStart, panTarget, t / panTime);
            return;
        }
        t -= panTime;
        if (t < panHoldTime)
        {
            followPos = panTarget;
            freezePanReachedTarget = true;
            return;
        }
        t -= panHoldTime;
        if (t < panReturnTime)
        {
            followPos = Vector3.Lerp(panTarget, TargetPos(), t / panReturnTime);
            return;
        }
        freezePanning = false;
        freezePanReachedTarget = false;
    }

    void PlaceCamera()
    {
        float shake = shakeAmount + shakeAmountUnscaled;
        Vector3 shakeOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * shake;
        transform.position = followPos + pushbackOffset + shakeOffset + new Vector3(0, 0, -cameraDistance - zoom);
    }
}
