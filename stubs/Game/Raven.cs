// Stand-in for the game's own assembly (Valheim's assembly_valheim): the ravens, effects, sounds and the game's helpers.
using System.Linq;
using UnityEngine;

public class Raven : MonoBehaviour
{
    public GameObject m_visual;
    public GameObject m_exclamation;
    public bool m_isMunin;
    public EffectList m_idleEffect = new();
    public EffectList m_despawnEffect = new();
}

/// <summary>Receives the animation's events; a script on the raven's model.</summary>
public class CharacterAnimEvent : MonoBehaviour { }

public class RandomFlyingBird : MonoBehaviour
{
    public EffectList m_randomNoise = new();
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
    }

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot)
        => m_effectPrefabs.Where(e => e.m_prefab != null).Select(e => Object.Instantiate(e.m_prefab, basePos, baseRot)).ToArray();
}

/// <summary>A sound: when it starts it plays one of its clips on its AudioSource, at its volume times the modifier.</summary>
public class ZSFX : MonoBehaviour
{
    public bool m_playOnAwake = true;
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_volume = 1f;
    private float m_volumeModifier = 1f;
    private AudioSource m_audioSource;

    private void Awake() => m_audioSource = GetComponent<AudioSource>();

    private void Start()
    {
        if (!m_playOnAwake || m_audioClips.Length == 0) return;
        m_audioSource.clip = m_audioClips[Random.Range(0, m_audioClips.Length)];
        m_audioSource.volume = m_volume * m_volumeModifier;
        m_audioSource.Play();
    }

    public void SetVolumeModifier(float v) => m_volumeModifier = v;
}

public static class Utils
{
    public static Camera GetMainCamera() => Camera.main;

    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)");
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    /// <summary>Searches the whole tree below the transform, depth first.</summary>
    public static Transform FindChild(Transform aParent, string aName)
    {
        for (int i = 0; i < aParent.childCount; i++)
        {
            var child = aParent.GetChild(i);
            if (child.name == aName) return child;
            if (FindChild(child, aName) is { } found) return found;
        }
        return null;
    }

    /// <summary>Shifts the rect back inside the screen.</summary>
    public static void ClampUIToScreen(RectTransform transform)
    {
        var corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        float dx = Mathf.Max(0f, -corners[0].x) - Mathf.Max(0f, corners[2].x - Screen.width);
        float dy = Mathf.Max(0f, -corners[0].y) - Mathf.Max(0f, corners[2].y - Screen.height);
        transform.position += new Vector3(dx, dy, 0f);
    }

    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float x = v1.x - v0.x, z = v1.z - v0.z;
        return Mathf.Sqrt(x * x + z * z);
    }
}
