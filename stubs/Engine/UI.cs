// Stand-in for the Unity engine's UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI): state only, no drawing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call wired in a prefab: a method (no parameter, or one taking the event's argument) of a target component.
    internal sealed class PersistentCall
    {
        public Object target;
        public string method;
        public void Invoke(object arg)
        {
            if (target == null) return;
            MethodInfo m = null;
            for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = mi.GetParameters();
                    if (mi.Name == method && (ps.Length == 0 || ps.Length == 1 && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg)))) { m = mi; break; }
                }
            if (m == null) { Debug.LogError("Persistent call: no method " + target.GetType().Name + "." + method); return; }
            m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
        }
    }

    public abstract class UnityEventBase : IInstantiateClone
    {
        internal List<PersistentCall> persistent = new List<PersistentCall>();
        public int GetPersistentEventCount() => persistent.Count;
        public abstract void RemoveAllListeners();
        internal void AddPersistent(Object target, string method) => persistent.Add(new PersistentCall { target = target, method = method });
        protected void InvokePersistent(object arg) { foreach (var p in persistent.ToArray()) p.Invoke(arg); }
        // Instantiate keeps the prefab's persistent wiring (retargeted into the copy), not listeners added at run time.
        object IInstantiateClone.CloneFor(Func<object, object> remap)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var p in persistent) e.persistent.Add(new PersistentCall { target = (Object)remap(p.target), method = p.method });
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var c in calls.ToArray()) c();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class UIBehaviour : MonoBehaviour { }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
        Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class BaseEventData
    {
        public BaseEventData() { }
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, pressPosition, delta;
        public int pointerId;
        public PointerEventData() { }
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem current_;
        public static EventSystem current => current_ ??= new EventSystem();
        // No UI raycasting in the stand-in: the pointer is never over UI.
        public bool IsPointerOverGameObject() => false;
    }

    // Entries are wired in prefabs (see Resources.cs); the player's `swipe` fires PointerDown then PointerUp.
    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry : IInstantiateClone
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
            object IInstantiateClone.CloneFor(Func<object, object> remap)
                => new Entry { eventID = eventID, callback = (TriggerEvent)((IInstantiateClone)callback).CloneFor(remap) };
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data);
        }
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        Color colorValue = Color.white;
        public virtual Color color { get => colorValue; set => colorValue = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        Sprite spriteValue, overrideValue;
        float fill = 1f;
        public Sprite sprite { get => spriteValue; set => spriteValue = value; }
        public Sprite overrideSprite { get => overrideValue != null ? overrideValue : spriteValue; set => overrideValue = value; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s != null && rectTransform != null) rectTransform.sizeDelta = s.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        string textValue = "";
        public virtual string text { get => textValue; set => textValue = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        bool interactableValue = true;
        public Graphic targetGraphic;
        public bool interactable { get => interactableValue; set => interactableValue = value; }
        public Image image { get => (targetGraphic != null ? targetGraphic : GetComponent<Image>()) as Image; set => targetGraphic = value; }
        public bool IsInteractable() => interactableValue && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent onClickValue = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => onClickValue; set => onClickValue = value; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float val;
        public float minValue = 0f, maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => val;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == val) return;
                val = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class LayoutGroup : UIBehaviour { }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing; }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class CanvasScaler : UIBehaviour { }
    public class GraphicRaycaster : UIBehaviour { }
}
