/*
 * Lets the user paint on the active campaign's preview image. On enable it copies the preview into
 * an editable texture. Each Update turns mouse or gamepad input into a cursor position in texture
 * pixels, stamps the current brush shape along the path moved since the previous frame, and
 * applies the texture. A snapshot goes into the undo list on enable, on Clear and whenever a
 * stroke ends, and Undo/Redo move an index through that list. Save copies the result back to the
 * preview and writes it as a PNG.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class ImageEditorScript : MonoBehaviour
{
    public static ImageEditorScript instance;

    public RawImage displayImage;
    public Button fallbackButton;
    RectTransform displayImageRect;
    public RawImage visualBrush;
    RectTransform visualBrushRect;
    Vector2 mousePos;
    Vector2 prevMousePos;
    Texture2D textureEdit;
    /// <summary>
    /// Newest snapshot is at index 0. Older snapshots follow it, with at most 100 kept by
    /// CreateUndo.
    /// </summary>
    List<Texture2D> undoPoints = new List<Texture2D>();
    /// <summary>
    /// Index into brushShapes, used for both the drawn stamp and the on-screen brush preview.
    /// </summary>
    int curBrush = 0;
    public Texture2D[] brushShapes;
    /// <summary>
    /// True from the first frame a draw press is active until it is released, so the single
    /// starting stamp happens once per press.
    /// </summary>
    bool applyDoOnce = false;
    /// <summary>
    /// Tracks whether the brush preview is currently shown, so it is toggled only when the cursor
    /// crosses the texture bounds.
    /// </summary>
    bool hideBrushDoOnce = false;
    bool isDrawing = false;
    bool isDrawingDoOnce = false;

    PlayerInput playerInput;
    bool allowGamepadEdit = false;
    bool ignoreInitialDrawPress = false;

    Button drawingFrame;
    Image drawingFrameImage;

    /// <summary>
    /// How many steps back from undoPoints[0] the visible texture is; 0 means the newest snapshot
    /// is shown.
    /// </summary>
    int undoNr = 0;

    public void BrushPlus()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        curBrush = Mathf.Clamp(curBrush + 1, 0, brushShapes.Length - 1);
        SetBrush();
    }

    public void BrushMinus()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        curBrush = Mathf.Clamp(curBrush - 1, 0, brushShapes.Length - 1);
        SetBrush();
    }

    public void Clear()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        // Sets every pixel to fully transparent black, then records the cleared state as an undo
        // step.
        for (int x = 0; x < textureEdit.width; x++)
        {
            for (int y = 0; y < textureEdit.height; y++)
            {
                textureEdit.SetPixel(x, y, new Color(0, 0, 0, 0));
            }
        }
        textureEdit.Apply();
        CreateUndo();
    }

    public void Save()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        // previewImage has the same size as textureEdit because OnEnable built textureEdit from
        // its dimensions, so the pixel arrays match.
        CampaignHandler.activeCampaign.previewImage.SetPixels(textureEdit.GetPixels());
        CampaignHandler.activeCampaign.previewImage.Apply();
        byte[] bytes = CampaignHandler.activeCampaign.previewImage.EncodeToPNG();
        File.WriteAllBytes(CampaignHandler.activeCampaign.GetCampaignDataPath() + "/preview.png", bytes);

        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Any snapshots in front of undoNr form the redo history and are destroyed before the new
    /// snapshot is inserted. Example: with 5 snapshots and undoNr 2, indexes 0 and 1 are destroyed,
    /// 3 remain, and the new one makes 4.
    /// </summary>
    void CreateUndo()
    {
        Texture2D tex = new Texture2D(textureEdit.width, textureEdit.height);
        tex.SetPixels(textureEdit.GetPixels());
        tex.Apply();
        for (int i = 0; i < undoNr; i++)
        {
            Destroy(undoPoints[i]);
        }
        undoPoints.RemoveRange(0, undoNr);
        undoNr = 0;
        undoPoints.Insert(0, tex);
        // Only one snapshot is added per call, so dropping the single entry at index 100 keeps the
        // list at 100.
        if (undoPoints.Count > 100)
        {
            Destroy(undoPoints[100]);
            undoPoints.RemoveAt(100);
        }
    }

    public void Undo()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        // Stops at the oldest snapshot. Right after OnEnable the list holds one entry, so Undo
        // does nothing.
        if (undoNr < undoPoints.Count - 1)
        {
            undoNr++;
            textureEdit.SetPixels(undoPoints[undoNr].GetPixels());
            textureEdit.Apply();
        }
    }

    public void Redo()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position);
        if (undoNr > 0)
        {
            undoNr--;
            textureEdit.SetPixels(undoPoints[undoNr].GetPixels());
            textureEdit.Apply();
        }
    }

    void SetBrush()
    {
        // Builds a tinted preview of the brush. Pixels with alpha 0.95 or more become invisible,
        // and softer pixels are shown at 90% alpha. For example, alpha 0.5 is shown as 0.45, and
        // alpha 1 is shown as 0.
        Texture2D tex = new Texture2D(brushShapes[curBrush].width, brushShapes[curBrush].height);
        for (int x = 0; x < tex.width; x++)
        {
            for (int y = 0; y < tex.height; y++)
            {
                Color c = brushShapes[curBrush].GetPixel(x, y);
                tex.SetPixel(x, y, new Color(0.8f, 0.5f, 0.4f, (c.a >= 0.95f) ? 0 : c.a * 0.9f));
                tex.Apply();
            }
        }

        visualBrush.texture = tex;
        // The preview is sized in UI units equal to the brush's pixel size.
        visualBrushRect.sizeDelta = new Vector2(visualBrush.texture.width, visualBrush.texture.height);
    }

    public void StartGamepadEdit()
    {
        if (playerInput.currentControlScheme == "Gamepad")
        {
            if (!allowGamepadEdit)
            {
                allowGamepadEdit = true;
                // Keeps the button press that started gamepad editing from also painting; Update
                // clears this flag once the draw button is released.
                ignoreInitialDrawPress = true;
                visualBrushRect.gameObject.SetActive(true);
                mousePos.x = textureEdit.width / 2f;
                mousePos.y = textureEdit.height / 2f;
                // Turning off navigation on the frame keeps stick input moving the cursor instead
                // of changing the UI selection.
                Navigation nav = new Navigation();
                nav.mode = Navigation.Mode.None;
                drawingFrame.navigation = nav;
                drawingFrameImage.pixelsPerUnitMultiplier = 0.4f;
            }
        }
    }

    public void EndGamepadEdit()
    {
        allowGamepadEdit = false;
        visualBrushRect.gameObject.SetActive(false);
        Navigation nav = new Navigation();
        nav.mode = Navigation.Mode.Automatic;
        drawingFrame.navigation = nav;
        drawingFrameImage.pixelsPerUnitMultiplier = 2;
    }

    void Awake()
    {
        // SetBrush needs visualBrushRect, so the rect lookups must run before it.
        instance = this;

        displayImageRect = displayImage.GetComponent<RectTransform>();
        visualBrushRect = visualBrush.GetComponent<RectTransform>();

        drawingFrame = transform.Find("Frame").GetComponent<Button>();
        drawingFrameImage = drawingFrame.GetComponent<Image>();

        curBrush = 2;
        SetBrush();

        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        // The editor starts hidden; OnEnable does the per-session setup each time it is opened.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        undoNr = 0;
        // Releases the textures from the previous session before new ones are made.
        foreach (Texture2D oldTex in undoPoints)
        {
            Destroy(oldTex);
        }
        if (textureEdit != null)
        {
            Destroy(textureEdit);
        }
        undoPoints = new List<Texture2D>();
        textureEdit = new Texture2D(CampaignHandler.activeCampaign.previewImage.width, CampaignHandler.activeCampaign.previewImage.height);
        textureEdit.SetPixels(CampaignHandler.activeCampaign.previewImage.GetPixels());
        // Point filtering and clamping keep the edited pixels sharp and stop edges from wrapping.
        textureEdit.filterMode = FilterMode.Point;
        textureEdit.wrapMode = TextureWrapMode.Clamp;
        textureEdit.Apply();
        displayImage.texture = textureEdit;

        if (EditCampaignMenuScript.instance != null)
        {
            EditCampaignMenuScript.instance.theCanvasGroup.interactable = false;
        }

        if (playerInput != null)
        {
            playerInput.SwitchCurrentActionMap("Editor");
        }

        visualBrushRect.gameObject.SetActive(false);
        hideBrushDoOnce = false;
        EventSystem.current.SetSelectedGameObject(fallbackButton.gameObject);
        CreateUndo();
    }

    void OnDisable()
    {
        if (EditCampaignMenuScript.instance != null)
        {
            EditCampaignMenuScript.instance.theCanvasGroup.interactable = true;
        }

        if (playerInput != null)
        {
            playerInput.SwitchCurrentActionMap("UI");
        }
    }

    void Update()
    {
        // Input mode is chosen every frame from the active control scheme, so switching devices
        // mid-session works.
        bool gamePad = playerInput.currentControlScheme == "Gamepad";

        bool isPressingButton = false;
        bool isPressingDraw = false;
        if (gamePad)
        {
            drawingFrame.interactable = true;
            if (allowGamepadEdit)
            {
                // Focus is forced back onto the frame while gamepad editing is active.
                if (EventSystem.current.currentSelectedGameObject != drawingFrame.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(drawingFrame.gameObject);
                }
                float rTrigger = playerInput.actions["R-Trigger"].ReadValue<float>();
                float lTrigger = playerInput.actions["L-Trigger"].ReadValue<float>();

                // Cursor speed in pixels per frame before timescale. With no triggers:
                // 2×(0.2+0.8)=2. With the left trigger fully pressed: 2×0.2=0.4. With the right
                // trigger fully pressed and no left trigger: 2+4=6.
                float movementSpeed = 2f * (0.2f + (1 - lTrigger) * 0.8f) + rTrigger * 4;
                mousePos += playerInput.actions["L-Stick"].ReadValue<Vector2>() * movementSpeed * RootScript.timescale;
                mousePos.x = Mathf.Clamp(mousePos.x, 0, textureEdit.width - 1);
                mousePos.y = Mathf.Clamp(mousePos.y, 0, textureEdit.height - 1);

                isPressingDraw = playerInput.actions["A-Button"].ReadValue<float>() > 0.5f;
                if (isPressingDraw == false)
                {
                    ignoreInitialDrawPress = false;
                }
                if (ignoreInitialDrawPress)
                {
                    isPressingDraw = false;
                }

                // Holding the right trigger turns the shoulder buttons into redo/undo instead of
                // brush size changes.
                if (rTrigger > 0.5f)
                {
                    if (playerInput.actions["R-Button"].WasPressedThisFrame())
                    {
                        Redo();
                    }
                    else if (playerInput.actions["L-Button"].WasPressedThisFrame())
                    {
                        Undo();
                    }
                }
                else
                {
                    if (playerInput.actions["R-Button"].WasPressedThisFrame())
                    {
                        BrushPlus();
                    }
                    else if (playerInput.actions["L-Button"].WasPressedThisFrame())
                    {
                        BrushMinus();
                    }
                }

                // Y acts as the eraser. isPressingButton later selects erase mode in Brush.
                isPressingButton = playerInput.actions["Y-Button"].ReadValue<float>() > 0.5f;
                isPressingDraw = isPressingButton || isPressingDraw;

                if (playerInput.actions["B-Button"].ReadValue<float>() > 0.5f)
                {
                    EndGamepadEdit();
                }
            }
            else if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.activeInHierarchy == false)
            {
                EventSystem.current.SetSelectedGameObject(fallbackButton.gameObject);
            }
        }
        else
        {
            drawingFrame.interactable = false;
            if (allowGamepadEdit)
            {
                EndGamepadEdit();
            }

            // The local point in the display image is used directly as a texture pixel coordinate
            // by the bounds checks and Brush calls below.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(displayImageRect, Input.mousePosition, null, out mousePos);
            isPressingButton = Input.GetMouseButton(1);
            isPressingDraw = isPressingButton || Input.GetMouseButton(0);
        }

        if (isPressingDraw == false)
        {
            isDrawing = false;
        }

        // Once a stroke has started, isDrawing keeps it going even if the cursor leaves the
        // texture. Otherwise, leaving the texture hides the preview and cancels the draw press.
        if (isDrawing || (mousePos.x >= 0 && mousePos.x < textureEdit.width && mousePos.y >= 0 && mousePos.y < textureEdit.height))
        {
            if (hideBrushDoOnce == false)
            {
                // In gamepad mode the preview's visibility is handled by StartGamepadEdit and
                // EndGamepadEdit instead.
                if (gamePad == false)
                {
                    visualBrushRect.gameObject.SetActive(true);
                }
                hideBrushDoOnce = true;
            }
            visualBrushRect.anchoredPosition = mousePos;
        }
        else
        {
            if (hideBrushDoOnce == true)
            {
                if (gamePad == false)
                {
                    visualBrushRect.gameObject.SetActive(false);
                }
                hideBrushDoOnce = false;
            }
            isPressingDraw = false;
        }

        if (isPressingDraw)
        {
            // On the first frame of a press, prevMousePos equals mousePos, so only this single
            // stamp is made and the distance below is 0.
            if (applyDoOnce == false)
            {
                prevMousePos = mousePos;
                Brush((int)mousePos.x, (int)mousePos.y, !isPressingButton);
                isDrawing = true;
                applyDoOnce = true;
            }

            float mouseDist = Vector2.Distance(prevMousePos, mousePos);
            if (mouseDist > 0)
            {
                Vector2 dir = (mousePos - prevMousePos).normalized;
                // Stamps are placed every quarter brush width along the movement, so fast moves
                // still leave a continuous line. Example: with a 16-pixel brush and a 10-pixel
                // move, stamps are at 0, 4 and 8, plus the endpoint.
                for (float f = 0; f < mouseDist; f += brushShapes[curBrush].width / 4f)
                {
                    Vector2 brushPos = prevMousePos + (dir * f);
                    Brush((int)brushPos.x, (int)brushPos.y, !isPressingButton);
                }
                Brush((int)mousePos.x, (int)mousePos.y, !isPressingButton);
            }
            textureEdit.Apply();
        }
        else
        {
            if (applyDoOnce == true)
            {
                applyDoOnce = false;
            }
        }

        // An undo snapshot is taken only on the frame isDrawing falls from true to false, giving
        // one undo step per stroke.
        if (isDrawing)
        {
            if (isDrawingDoOnce == false)
            {
                isDrawingDoOnce = true;
            }
        }
        else
        {
            if (isDrawingDoOnce == true)
            {
                CreateUndo();
                isDrawingDoOnce = false;
            }
        }

        // Stored so next frame's interpolation starts from this position.
        prevMousePos = mousePos;
    }

    void Brush(int x, int y, bool add)
    {
        // Centers the brush on (x, y) using integer half sizes. When erasing, only the brush's
        // alpha is used.
        for (int xx = 0; xx < brushShapes[curBrush].width; xx++)
        {
            for (int yy = 0; yy < brushShapes[curBrush].height; yy++)
            {
                Color c = brushShapes[curBrush].GetPixel(xx, yy);
                if (add == false)
                {
                    c = new Color(0, 0, 0, c.a);
                }
                SetPixelIfValid(x - brushShapes[curBrush].width / 2 + xx, y - brushShapes[curBrush].height / 2 + yy, c, add);
            }
        }
    }

    void SetPixelIfValid(int x, int y, Color color, bool add)
    {
        if (x >= 0 && x < textureEdit.width && y >= 0 && y < textureEdit.height)
        {
            Color backCol = textureEdit.GetPixel(x, y);
            // Painting replaces a pixel only when the brush alpha is higher, so overlapping stamps
            // in a stroke take the maximum alpha and do not stack.
            if (add)
            {
                if (backCol.a < color.a)
                {
                    textureEdit.SetPixel(x, y, color);
                }
            }
            else
            {
                // Erasing caps alpha at 1 minus the brush alpha and keeps the colour. Example: a
                // brush alpha of 0.7 lowers a pixel at 0.9 to 0.3, but leaves a pixel at 0.2
                // unchanged.
                if (backCol.a > (1 - color.a))
                {
                    textureEdit.SetPixel(x, y, new Color(backCol.r, backCol.g, backCol.b, 1 - color.a));
                }
            }
        }
    }


}
