// Stand-in for the engine's UI, TextMeshPro, event system and Input System types that the project
// calls. The host (host.cs) sends the pointer events and fires the input actions.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            event Action listeners;
            public void AddListener(Action call) => listeners += call;
            public void Invoke() => listeners?.Invoke();
        }
    }

    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// A plain field here, so setting isOn raises no value-changed event, unlike Unity's
        /// Toggle, whose isOn setter notifies its listeners.
        /// </summary>
        public bool isOn;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public RectTransform rectTransform => (RectTransform)transform;

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    // A drag moves the content with the pointer and the wheel scrolls it.
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Drag and wheel move content by the raw deltas, with no sensitivity, bounds or
        /// elasticity, unlike Unity's ScrollRect.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) => content.localPosition += (Vector3)eventData.delta;
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public void OnScroll(PointerEventData eventData) => content.localPosition -= (Vector3)eventData.scrollDelta;
    }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position, delta, scrollDelta;
    }
}

namespace UnityEngine.InputSystem
{
    // Fired by the host for the binding it feeds; only enabled actions fire.
    public class InputAction : IDisposable
    {
        internal static System.Collections.Generic.List<InputAction> enabled = new System.Collections.Generic.List<InputAction>();
        readonly string binding;
        public event Action<CallbackContext> performed, canceled;

        public InputAction(string name = null, string binding = null) { this.binding = binding; }
        public void Enable() { if (!enabled.Contains(this)) enabled.Add(this); }
        public void Disable() => enabled.Remove(this);
        public void Dispose() => Disable();

        internal static void fire(string binding, object value, bool cancel)
        {
            foreach (var a in enabled.FindAll(a => a.binding == binding))
                host.guard(() => (cancel ? a.canceled : a.performed)?.Invoke(new CallbackContext(value)));
        }

        public struct CallbackContext
        {
            readonly object value;
            internal CallbackContext(object value) { this.value = value; }
            /// <summary>
            /// A value of another type gives default here, where Unity's ReadValue throws
            /// InvalidOperationException.
            /// </summary>
            public T ReadValue<T>() where T : struct => value is T t ? t : default;
        }
    }
}
