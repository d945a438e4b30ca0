// A stand-in for the Unity engine: events, UI components, pointer events, TextMeshPro, Cinemachine and the audio mixer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    /// <summary>Persistent listeners are the ones set in the inspector; RemoveAllListeners keeps them.</summary>
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> persistent = new List<UnityAction>();
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction a in persistent.Concat(listeners).ToList()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToList()) a(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        /// <summary>Fires only while the button is shown, enabled and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button also ignores every pointer button but the left one and checks parent
            // CanvasGroups; this stub clicks on any pointer event.
            if (gameObject.activeInHierarchy && enabled && interactable) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float current, min, max = 1f;
        public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
        /// <summary>
        /// Unity lays this fill out to match the value; the stub never moves or resizes it.
        /// </summary>
        public RectTransform fillRect;

        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }

        /// <summary>Kept within minValue..maxValue; onValueChanged fires when it changes.</summary>
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, min, max);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        int current;
        public List<OptionData> options = new List<OptionData>();
        public UnityEngine.UI.Graphic placeholder;

        /// <summary>-1 while the placeholder shows and nothing is chosen.</summary>
        public int value
        {
            get => current;
            // Unlike TMP, which also refreshes the shown caption and raises onValueChanged, this
            // setter only stores the clamped index.
            set => current = UnityEngine.Mathf.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
        }
    }
}

namespace Unity.Cinemachine
{
    /// <summary>The live camera is the one of highest priority.</summary>
    public class CinemachineCamera : UnityEngine.MonoBehaviour
    {
        public int Priority { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>Each exposed parameter starts at 0 dB.</summary>
        public AudioMixer(string name, params string[] exposedParameters)
        {
            this.name = name;
            foreach (string p in exposedParameters) exposed[p] = 0f;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }
}
