/*
 * Stand-in for Unity's UI, event system and event types: Text, Button and Toggle; EventTrigger
 * with its pointer entries; UnityEvent and UnityAction. The host presses buttons and sends
 * pointer-down and pointer-up to triggers.
 */
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            if (calls != null)
                calls();
        }
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call)
        {
            calls += call;
        }

        public void Invoke(T0 arg0)
        {
            if (calls != null)
                calls(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = string.Empty;
    }

    public class Button : Component
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>
    /// Empty here, whereas Unity's Toggle has isOn and onValueChanged.
    /// </summary>
    public class Toggle : Component
    {
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerDown,
        PointerUp
    }

    public class BaseEventData
    {
    }

    public class EventTrigger : Component
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> delegates = new List<Entry>();
    }
}
