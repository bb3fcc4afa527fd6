// Stand-in for the Unity engine: UI components, events and drag triggers, with their plain state.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public enum EventTriggerType { BeginDrag, Drag, EndDrag }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public void OnBeginDrag(PointerEventData data) { run(EventTriggerType.BeginDrag, data); }
        public void OnDrag(PointerEventData data) { run(EventTriggerType.Drag, data); }
        public void OnEndDrag(PointerEventData data) { run(EventTriggerType.EndDrag, data); }

        private void run(EventTriggerType type, BaseEventData data)
        {
            if (!enabled) return;
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == type) e.callback.Invoke(data);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        /// <summary>Whether any toggle below this group is on.</summary>
        public bool AnyTogglesOn()
        {
            // Looks at every active toggle below the group, unlike Unity, which checks the toggles
            // registered to the group through Toggle.group.
            foreach (Toggle t in GetComponentsInChildren<Toggle>())
                if (t.isOn) return true;
            return false;
        }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.UI
{
    /// <summary>A list to choose from: value is the chosen index.</summary>
    public class Dropdown : MonoBehaviour
    {
        /// <summary>
        /// A plain field: setting it raises no event and is not clamped, unlike Unity's Dropdown,
        /// whose value setter fires onValueChanged.
        /// </summary>
        public int value;
    }
}
