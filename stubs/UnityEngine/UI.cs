// Stand-in for the Unity engine (UnityEngine.UI, .EventSystems, .Events): UI components that hold their
// state, buttons whose onClick keeps the scene's persistent calls (target, handler, string argument).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // a call as the scene holds it: a handler of an object, with the string argument it switches on
        internal readonly List<(Object target, string method, string arg)> persistent = new List<(Object, string, string)>();
        public void AddPersistentListener(Object target, string method, string arg = null) => persistent.Add((target, method, arg));
        protected void InvokePersistent()
        {
            foreach (var (target, method, arg) in persistent.ToArray())
            {
                if (target == null) continue;
                var mi = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == method && m.GetParameters().Length == (arg == null ? 0 : 1));
                mi.Invoke(target, arg == null ? null : new object[] { arg });
            }
        }
        internal UnityEventBase CloneWith(Func<Object, Object> remap)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var (t, m, a) in persistent) e.persistent.Add((remap(t), m, a));
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Invoke runs only the persistent calls. This stub has no AddListener, unlike Unity's
        /// UnityEvent, which also runs listeners added at runtime.
        /// </summary>
        public void Invoke() => InvokePersistent();
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public class PointerEventData { public Vector2 position; }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// A new Canvas starts as ScreenSpaceCamera in this stub, unlike Unity, where it starts as
        /// ScreenSpaceOverlay.
        /// </summary>
        public RenderMode renderMode = RenderMode.ScreenSpaceCamera;
        public Camera worldCamera;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam.WorldToScreenPoint(worldPoint);
        /// <summary>
        /// Always returns true and ignores rotation and pivot, unlike Unity, which returns false
        /// when the screen point does not reach the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            var d = world - rect.position;
            var s = rect.lossyScale;
            localPoint = new Vector2(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image => targetGraphic as Image ?? GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public float minValue = 0f, maxValue = 1f;
        float _value;
        public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ScrollRect : MonoBehaviour
    {
        public bool vertical = true;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
