// Stand-in for UnityEngine.Events and UnityEngine.UI (Unity engine): events and the UI controls' values. Nothing is
// drawn; the host clicks and sets values itself. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Only listeners added from code are held. Unity's UnityEvent also invokes persistent
    /// listeners set up in the Inspector.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    // Setting value raises onValueChanged when it changes (no clamping here).
    public class Slider : Selectable
    {
        [SerializeField] float m_Value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float value
        {
            get => m_Value;
            set { if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); }
        }
    }

    public class Toggle : Selectable
    {
        [SerializeField] bool m_IsOn = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Image : MonoBehaviour
    {
        [SerializeField] float m_FillAmount = 1f;
        public Color color = Color.white;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }
}
