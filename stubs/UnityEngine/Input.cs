// Part of a small stand-in for the Unity engine (UnityEngine legacy Input and device state), not Unity itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keyboard and mouse state, set by the host and read by Input and the Input System.
    /// Controls are named by their Input System control names (w, leftShift, leftButton...).</summary>
    internal static class InputDevices
    {
        static readonly HashSet<string> pending = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> current = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> previous = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Pending mouse delta, applied at the next BeginFrame.</summary>
        internal static Vector2 mouseDelta;
        /// <summary>This frame's mouse delta.</summary>
        internal static Vector2 MouseDelta { get; private set; }

        internal static void SetKey(string name, bool down)
        {
            if (down) pending.Add(name); else pending.Remove(name);
        }

        internal static void BeginFrame()
        {
            var t = previous; previous = current; current = t;
            current.Clear();
            current.UnionWith(pending);
            MouseDelta = mouseDelta;
            InputSystem.InputActionMap.UpdateEnabledMaps();
        }

        internal static bool IsDown(string name) => current.Contains(name);
        internal static bool WentDown(string name) => current.Contains(name) && !previous.Contains(name);

        internal static void Reset()
        {
            pending.Clear(); current.Clear(); previous.Clear();
            mouseDelta = Vector2.zero; MouseDelta = Vector2.zero;
            InputSystem.InputActionMap.ResetEnabledMaps();
        }
    }

    public enum KeyCode { None, LeftShift, LeftControl }

    public static class Input
    {
        static string Control(KeyCode key) => key == KeyCode.LeftShift ? "leftShift" : key == KeyCode.LeftControl ? "leftCtrl" : "";

        static float Axis(string neg1, string neg2, string pos1, string pos2) =>
            (InputDevices.IsDown(pos1) || InputDevices.IsDown(pos2) ? 1f : 0f) - (InputDevices.IsDown(neg1) || InputDevices.IsDown(neg2) ? 1f : 0f);

        public static bool GetKey(KeyCode key) => InputDevices.IsDown(Control(key));
        public static bool GetKeyDown(KeyCode key) => InputDevices.WentDown(Control(key));

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis("a", "leftArrow", "d", "rightArrow");
                case "Vertical": return Axis("s", "downArrow", "w", "upArrow");
                case "Mouse X": return InputDevices.MouseDelta.x;
                case "Mouse Y": return InputDevices.MouseDelta.y;
                default: return 0f;
            }
        }

        public static bool GetButton(string buttonName) => buttonName == "Jump" && InputDevices.IsDown("space");
    }
}
