// Part of a small stand-in for the Unity engine (UnityEngine assets, animation, audio, rendering, attributes; Audio and Animation Rigging packages), not Unity itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// In this stub IsName and IsTag always return false and length is always 0, whereas Unity
        /// reports the state the Animator is actually in.
        /// </summary>
        public bool IsName(string name) => false;
        public bool IsTag(string tag) => false;
        public float length => 0f;
    }

    /// <summary>Keeps the parameters and layer weights it is given; plays no animation.</summary>
    public class Animator : Behaviour
    {
        [SerializeField] private string[] layerNames = new string[0];
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public void SetTrigger(string name) => bools[name] = true;
        public void ResetTrigger(string name) => bools[name] = false;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        public int GetLayerIndex(string layerName) => layerNames == null ? -1 : Array.IndexOf(layerNames, layerName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        readonly List<AudioClip> played = new List<AudioClip>();
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        /// <summary>Every clip passed to PlayOneShot, in order.</summary>
        public IReadOnlyList<AudioClip> playedClips => played;
        /// <summary>
        /// PlayOneShot only records the clip and plays no sound, unlike Unity; clip, loop and
        /// volume are kept but never used.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => played.Add(clip);
    }

    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// This copy constructor copies only the color, while Unity copies every property of the
        /// source material.
        /// </summary>
        public Material(Material source) { color = source != null ? source.color : Color.white; }
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class MeshRenderer : Renderer { }
    public class Sprite : Object { }
    public class Texture2D : Object { }
    public class ScriptableObject : Object { }

    /// <summary>Editor drawing helpers; nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true is returned, whereas Unity returns false when the mixer has
        /// no exposed parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class MultiAimConstraint : Behaviour
    {
        public float weight { get; set; } = 1f;
    }
}
