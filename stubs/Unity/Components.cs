// Stand-in for Unity's engine (UnityEngine, UnityEngine.UI, UnityEngine.Audio, TMPro): the components the plug-in touches.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color = new(1f, 1f, 1f);
        public float range = 10f;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new();
        private readonly HashSet<string> _triggers = new();
        public bool fireEvents = true;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;

        /// <summary>Moves the parameter towards the value, reaching it over dampTime.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            _floats[name] = dampTime > 0f ? current + (value - current) * Mathf.Clamp01(deltaTime / dampTime) : value;
        }

        /// <summary>
        /// Triggers are only recorded in this stub and never reset, unlike Unity, where the
        /// transition that uses a trigger consumes it.
        /// </summary>
        public void SetTrigger(string name) => _triggers.Add(name);
    }

    /// <summary>A box collider: its box is center and size in local space.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = center + Vector3.Scale(size / 2f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = transform.TransformPoint(corner);
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds { min = min, max = max };
            }
        }
    }

    public class Rigidbody : Component { }

    /// <summary>
    /// Unlike Unity, whose Camera.main needs the MainCamera tag, any enabled camera qualifies here.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera in the scene.</summary>
        public static Camera main => Engine.s_objects.Where(o => o.scene.IsValid() && o.activeInHierarchy)
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class AudioClip : Object
    {
        public float length;
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        private float _startedAt = float.MinValue;
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;

        public void Play() => _startedAt = Time.time;
        /// <summary>
        /// isPlaying here is just the clip's length timed from Play, so a looping clip stops
        /// counting as playing, and pitch and pausing are ignored.
        /// </summary>
        public bool isPlaying => clip != null && Time.time >= _startedAt && Time.time < _startedAt + clip.length;
    }

    public class Sprite : Object { }

    public static class Resources
    {
        /// <summary>Every object of the type, assets and scene alike.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => Engine.s_objects.SelectMany(o => o.m_components.OfType<T>()).ToArray();
    }

    public class Canvas : Behaviour
    {
        public Canvas rootCanvas => transform.parent?.GetComponentInParent<Canvas>()?.rootCanvas ?? this;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public bool raycastTarget = true;
    }

    public static class LayoutRebuilder
    {
        private const float Padding = 12f;

        /// <summary>A vertical layout: the rect's height becomes its labels' heights plus padding.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Unity would consult layout groups and fitters; here the height is always 24 plus the
            // labels, e.g. one-line labels at 20 and 16 points give 24 + 25 + 20 = 69.
            float height = Padding * 2f + layoutRoot.GetComponentsInChildren<TMPro.TMP_Text>().Sum(t => t.preferredHeight);
            layoutRoot.sizeDelta = new Vector2(layoutRoot.sizeDelta.x, height);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 16f;
        public float preferredHeight => string.IsNullOrEmpty(text) ? 0f : (text.Count(c => c == '\n') + 1) * fontSize * 1.25f;
    }
}
