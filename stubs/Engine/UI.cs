// Stand-in for the Unity engine's UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI): state only, no drawing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// UI components only hold the state written to them. Events call prefab-wired methods first,
    /// then run-time listeners, finding each wired method by name through reflection on the
    /// target's type and its bases.
    /// </summary>
    public delegate void UnityAction();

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
        internal List<PersistentCall> persistent = new();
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
        readonly List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var c in calls.ToArray()) c();
        }
    }

    // Prefab-wired calls only.
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokePersistent(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class UIBehaviour : MonoBehaviour { }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    // Entries are wired in prefabs (see Resources.cs); the player's `swipe` fires PointerDown then PointerUp.
    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry : IInstantiateClone
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new();
            object IInstantiateClone.CloneFor(Func<object, object> remap)
                => new Entry { eventID = eventID, callback = (TriggerEvent)((IInstantiateClone)callback).CloneFor(remap) };
        }

        public List<Entry> triggers = new();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data);
        }
        /// <summary>
        /// PointerEnter and PointerExit entries never fire here, since only down and up handlers
        /// exist, whereas Unity's EventTrigger dispatches every listed type.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        Sprite spriteValue, overrideValue;
        float fill = 1f;
        public Sprite sprite { get => spriteValue; set => spriteValue = value; }
        public Sprite overrideSprite { get => overrideValue != null ? overrideValue : spriteValue; set => overrideValue = value; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public void SetNativeSize()
        {
            var s = overrideSprite;
            if (s != null && transform is RectTransform rt) rt.sizeDelta = s.rect.size;
        }
    }

    public class Text : Graphic
    {
        string textValue = "";
        public string text { get => textValue; set => textValue = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Image image => GetComponent<Image>();
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Selectable
    {
        float val;
        /// <summary>
        /// Always clamped to 0..1 because there is no minValue or maxValue; in Unity those set the
        /// range and default to 0 and 1.
        /// </summary>
        public float value { get => val; set => val = Mathf.Clamp01(value); }
    }

    public class HorizontalLayoutGroup : UIBehaviour { public float spacing; }
}
