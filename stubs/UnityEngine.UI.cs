// Stand-in for Unity's UI, its EventSystems and TextMeshPro: the texts and selectables that the
// Hub's scripts use, with the host's clicks (Button.Click) and explicit up/down neighbours.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Selectable selectOnUp, selectOnDown;

        /// <summary>
        /// Returns the neighbour as set, whatever the layout; Unity keeps it in Navigation and uses
        /// it only in Explicit mode, otherwise searching by position.
        /// </summary>
        public Selectable FindSelectableOnUp() => selectOnUp;
        public Selectable FindSelectableOnDown() => selectOnDown;
        public void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable
    {
        public Action onClick;

        public void Click()
        {
            if (interactable)
                onClick?.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        bool on;
        public Action<bool> onValueChanged;

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged?.Invoke(value);
            }
        }
    }

    public class InputField : Selectable, IDeselectHandler
    {
        /// <summary>
        /// A plain field: setting it raises no event, unlike Unity's InputField.text, which fires
        /// onValueChanged.
        /// </summary>
        public string text = "";
        public Action<string> onEndEdit;

        public void OnDeselect(BaseEventData eventData) => onEndEdit?.Invoke(text);
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() { current = this; }

        public void SetSelectedGameObject(GameObject selected)
        {
            var previous = currentSelectedGameObject;
            if (previous == selected)
                return;
            currentSelectedGameObject = selected;
            var eventData = new BaseEventData(this);
            if (previous != null)
                foreach (var handler in previous.GetComponents<IDeselectHandler>())
                    handler.OnDeselect(eventData);
            if (selected != null)
                foreach (var handler in selected.GetComponents<ISelectHandler>())
                    handler.OnSelect(eventData);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public UnityEngine.Color color = new UnityEngine.Color(1, 1, 1, 1);
    }
}
