/*
 * Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): plain
 * components holding the values the scripts set and read. Text changes are printed, so a person can
 * follow what the game shows; nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        readonly List<KeyValuePair<Object, MethodInfo>> persistent = new List<KeyValuePair<Object, MethodInfo>>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        /// <summary>Host: a call set in the inspector (a method of a scene object). Unlike AddListener's, it
        /// stays when the object is cloned, and then calls the clone's own component.</summary>
        public void AddPersistentListener(UnityAction call)
        {
            persistent.Add(new KeyValuePair<Object, MethodInfo>((Object)call.Target, call.Method));
        }

        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (var call in persistent.ToArray())
            {
                if (call.Key == null) continue;
                try { call.Value.Invoke(call.Key, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            foreach (UnityAction call in listeners.ToArray()) call();
        }

        /// <summary>Instantiate: a new event with the persistent calls pointed at the clone (runtime listeners are not copied).</summary>
        internal UnityEvent CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach (var call in persistent)
                copy.persistent.Add(new KeyValuePair<Object, MethodInfo>(call.Key != null && map.TryGetValue(call.Key, out Object to) ? to : call.Key, call.Value));
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        string value = string.Empty;

        public string text
        {
            get { return value; }
            set
            {
                // Unity's Text turns a null into an empty string; this stub stores the null as it
                // is.
                if (this.value == value) return;
                this.value = value;
                if (!gameObject.isPrefab && !EngineHost.building) EngineHost.Print("[text] " + gameObject.Path() + ": " + value);
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue;
        public float maxValue = 1f;

        public float value
        {
            // The raw value is kept and clamped only when read, so widening the range later brings
            // back an earlier out-of-range value. Unity's Slider clamps when the value is set and
            // has an onValueChanged event, which this stub lacks.
            get { return Math.Max(minValue, Math.Min(maxValue, current)); }
            set { current = value; }
        }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// A plain field: unlike Unity's InputField, setting it raises no change event.
        /// </summary>
        public string text = string.Empty;
    }

    public class ScrollRect : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
    }

    public class VertexHelper
    {
        readonly List<UIVertex> stream = new List<UIVertex>();

        public void GetUIVertexStream(List<UIVertex> vertices)
        {
            vertices.Clear();
            vertices.AddRange(stream);
        }

        public void Clear() { stream.Clear(); }

        public void AddUIVertexTriangleStream(List<UIVertex> vertices) { stream.AddRange(vertices); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
