/*
 * Shows an InputField's placeholder while the field is empty, hides it when the field is selected,
 * and moves keyboard focus with Tab and Shift+Tab. The placeholder is shown only on enable or
 * after Clear, so text typed and later deleted does not bring it back by itself. Focus moves down
 * or up from whichever Selectable the EventSystem currently has selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LanleVik.Utilities
{
public class ToggleInputPlaceholder : MonoBehaviour, ISelectHandler
{
    public GameObject placeholderText;
    public InputField myField;
    // The frame whose Tab press has moved the focus, so that one press moves it once however many
    // fields carry this component.
    private static int tabFrame = -1;

    private void Awake()
    {
        // Falls back to an InputField on the same object when none is assigned.
        if(myField == null)
        {
            myField = GetComponent<InputField>();
        }
    }
    private void OnEnable()
    {
        CheckIfShow();
    }
    public void TogglePlaceholder()
    {
        placeholderText.SetActive(!placeholderText.activeSelf);
    }

    public void OnSelect(BaseEventData data)
    {
        if (placeholderText.activeSelf)
        {
            TogglePlaceholder();
        }
    }
    public void CheckIfShow()
    {
        // Only ever shows the placeholder; hiding is left to OnSelect.
        if (myField.text.Length < 1)
        {
            if (!placeholderText.activeSelf)
            {
                TogglePlaceholder();
            }
        }
    }
    public void Clear()
    {
        myField.text = "";
        CheckIfShow();
    }
    private void Update()
    {
        // Every instance runs this check, but the first one in a frame records the frame in the
        // static field, so the rest skip that press.
        if (Input.GetKeyDown(KeyCode.Tab) && tabFrame != Time.frameCount)
        {
            tabFrame = Time.frameCount;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (EventSystem.current.currentSelectedGameObject != null)
                {
                    // Requires the selected object to carry a Selectable component.
                    Selectable next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();

                    if (next != null)
                    {
                        next.Select();
                    }
                }
            }
            else
            {
                if (EventSystem.current.currentSelectedGameObject != null)
                {
                    Selectable next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                    if (next != null)
                        next.Select();
                }
            }
        }
    }
}
}
