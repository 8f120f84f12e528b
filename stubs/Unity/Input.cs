// Stand-in for UnityEngine (Unity engine): keyboard, buttons and axes, as set by EngineHost.SetInput. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the scripts read; the host names them as written here.
    public enum KeyCode { Escape, Alpha1, Alpha2, F, R, V, X, LeftShift }

    public static class Input
    {
        static HashSet<string> held = new HashSet<string>(), now = new HashSet<string>(), before = new HashSet<string>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static void Set(IEnumerable<string> keys, IDictionary<string, float> values)
        {
            held = keys == null ? new HashSet<string>() : new HashSet<string>(keys);
            axes = values == null ? new Dictionary<string, float>() : new Dictionary<string, float>(values);
        }

        // Down/Up compare this frame's held set with the previous frame's.
        internal static void NextFrame() { before = now; now = new HashSet<string>(held); }

        public static bool GetKey(KeyCode key) => now.Contains(key.ToString());
        public static bool GetKeyDown(KeyCode key) => Down(key.ToString());
        public static bool GetKeyUp(KeyCode key) => Up(key.ToString());
        public static bool GetButton(string buttonName) => now.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => Down(buttonName);
        public static bool GetButtonUp(string buttonName) => Up(buttonName);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        static bool Down(string name) => now.Contains(name) && !before.Contains(name);
        static bool Up(string name) => !now.Contains(name) && before.Contains(name);
    }
}
