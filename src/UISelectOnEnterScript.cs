/*
 * Selects this object in the EventSystem when the pointer enters it, or moves over it if
 * selectOnHover is set. It can also clear that selection when the pointer leaves, if
 * unselectOnMouseExit is set. None of this happens while RootScript.gamepad is true. With
 * disableSelectionDuringMovement set, DoMoveCheck marks the object as moving whenever it has
 * shifted since the last check. While it is moving, the pointer does not select it if the last
 * input was from the keyboard.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UISelectOnEnterScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
{
    public bool selectOnHover;

    public bool unselectOnMouseExit;

    public bool disableSelectionDuringMovement;

    private bool isMoving;
    private Vector2 prevPos;

    public void OnPointerMove(PointerEventData eventData)
    {
        if (selectOnHover)
        {
            if (disableSelectionDuringMovement)
            {
                DoMoveCheck();
            }

            if (!RootScript.gamepad)
            {
                // Selection is skipped only when the object is moving and the last input was from
                // the keyboard; either condition alone does not block it.
                if (!isMoving || !RootScript.lastInputWasKeyboardNotMouse)
                {
                    EventSystem.current.SetSelectedGameObject(gameObject);
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (disableSelectionDuringMovement)
        {
            DoMoveCheck();
        }

        if (!RootScript.gamepad)
        {
            if (!isMoving || !RootScript.lastInputWasKeyboardNotMouse)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (unselectOnMouseExit)
        {
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                if (disableSelectionDuringMovement)
                {
                    DoMoveCheck();
                }

                if (!RootScript.gamepad)
                {
                    // On exit, the selection is cleared only while this object holds it and is not
                    // moving; the keyboard flag is not checked here.
                    if (!isMoving)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }
            }
        }
    }

    private void DoMoveCheck()
    {
        // The threshold is 0.01 units on x or y. prevPos updates only when a move is found, so
        // small drifts add up across checks until they pass the threshold.
        if (Mathf.Abs(transform.position.x - prevPos.x) > 0.01f || Mathf.Abs(transform.position.y - prevPos.y) > 0.01f)
        {
            isMoving = true;
            prevPos = transform.position;
        }
        else
        {
            isMoving = false;
        }
    }
}
