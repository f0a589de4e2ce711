// Part of a small stand-in for the Unity engine (package com.unity.inputsystem), not Unity itself.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        readonly string control;
        internal KeyControl(string control) { this.control = control; }
        public bool isPressed => InputDevices.IsDown(control);
        public bool wasPressedThisFrame => InputDevices.WentDown(control);
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl eKey { get; } = new KeyControl("e");
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public static InputActionAsset FromJson(string json)
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (var doc = JsonDocument.Parse(json, options))
            {
                var root = doc.RootElement;
                var asset = new InputActionAsset { name = Str(root, "name") };
                foreach (var m in Arr(root, "maps"))
                {
                    var map = new InputActionMap(Str(m, "name"));
                    foreach (var a in Arr(m, "actions")) map.actions.Add(new InputAction(Str(a, "name")));
                    InputBinding composite = null;
                    foreach (var b in Arr(m, "bindings"))
                    {
                        string path = Str(b, "path");
                        if (Bool(b, "isPartOfComposite")) { composite?.parts.Add((Str(b, "name"), path)); continue; }
                        var binding = new InputBinding { path = path, parts = Bool(b, "isComposite") ? new List<(string, string)>() : null };
                        composite = binding.parts != null ? binding : null;
                        map.FindAction(Str(b, "action"))?.bindings.Add(binding);
                    }
                    asset.maps.Add(map);
                }
                return asset;
            }
        }

        static string Str(JsonElement e, string p) => e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        static bool Bool(JsonElement e, string p) => e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.True;
        static IEnumerable<JsonElement> Arr(JsonElement e, string p) =>
            e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : (IEnumerable<JsonElement>)Array.Empty<JsonElement>();
    }

    /// <summary>One binding: a control path, or a composite (path "2DVector") with its named parts.</summary>
    internal class InputBinding
    {
        internal string path;
        internal List<(string name, string path)> parts;

        internal Vector2 Evaluate()
        {
            if (parts == null) return Control(path);
            if (!path.StartsWith("2DVector", StringComparison.OrdinalIgnoreCase)) return Vector2.zero;
            return new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
        }

        float Part(string name)
        {
            float v = 0f;
            foreach (var p in parts)
                if (string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase)) v = Math.Max(v, Control(p.path).magnitude);
            return v;
        }

        static Vector2 Control(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return Vector2.zero;
            string device = path.Substring(0, slash).Trim('<', '>'), control = path.Substring(slash + 1);
            bool mouse = device.Equals("Mouse", StringComparison.OrdinalIgnoreCase);
            if (!mouse && !device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase)) return Vector2.zero;
            if (mouse && control.Equals("delta", StringComparison.OrdinalIgnoreCase)) return InputDevices.MouseDelta;
            return InputDevices.IsDown(control) ? new Vector2(1f, 0f) : Vector2.zero;
        }
    }

    public class InputActionMap
    {
        static readonly List<InputActionMap> enabledMaps = new List<InputActionMap>();
        internal readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; }
        public bool enabled { get; private set; }

        internal InputActionMap(string name) { this.name = name; }

        public InputAction FindAction(string actionName) =>
            actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledMaps.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            enabledMaps.Remove(this);
            foreach (var a in actions) a.value = Vector2.zero;
        }

        /// <summary>Evaluates every action of every enabled map against the device state (called each frame).</summary>
        internal static void UpdateEnabledMaps()
        {
            foreach (var map in enabledMaps.ToArray())
                foreach (var action in map.actions)
                {
                    if (!map.enabled) break;
                    action.Update();
                }
        }

        /// <summary>Disables every enabled map (used when the input devices are reset).</summary>
        internal static void ResetEnabledMaps()
        {
            foreach (var map in enabledMaps.ToArray()) map.Disable();
        }
    }

    public class InputAction
    {
        internal readonly List<InputBinding> bindings = new List<InputBinding>();
        internal Vector2 value;

        public string name { get; }
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(string name) { this.name = name; }

        internal void Update()
        {
            var v = Vector2.zero;
            foreach (var b in bindings)
            {
                var bv = b.Evaluate();
                if (bv.magnitude > v.magnitude) v = bv;
            }
            if (v.x == value.x && v.y == value.y) return;
            value = v;
            bool active = v.x != 0f || v.y != 0f;
            if (active) performed?.Invoke(new CallbackContext(v, true));
            else canceled?.Invoke(new CallbackContext(v, false));
        }

        public struct CallbackContext
        {
            readonly Vector2 value;
            readonly bool isPerformed;

            internal CallbackContext(Vector2 value, bool performed) { this.value = value; isPerformed = performed; }

            public bool performed => isPerformed;
            public bool canceled => !isPerformed;

            public T ReadValue<T>() where T : struct
            {
                if (typeof(T) == typeof(Vector2)) return (T)(object)value;
                if (typeof(T) == typeof(float)) return (T)(object)value.magnitude;
                throw new InvalidOperationException("Cannot read value of type " + typeof(T).Name + " from action");
            }

            public bool ReadValueAsButton() => value.magnitude >= 0.5f;
        }
    }

    public class PlayerInput : Behaviour
    {
        public InputActionAsset actions;
        public InputActionMap currentActionMap => actions != null && actions.actionMaps.Count > 0 ? actions.actionMaps[0] : null;
    }
}
