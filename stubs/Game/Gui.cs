// Stand-in for the game's own assembly (Valheim's assembly_valheim): the GUI's windows and the input, each with the state a host part sets.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Stand-in only: a window of the GUI, open while m_visible is set.</summary>
public abstract class GuiWindow<T> : MonoBehaviour where T : GuiWindow<T>
{
    public static T instance;
    public bool m_visible;

    protected virtual void Awake() => instance = (T)this;
    protected static bool Shown => instance != null && instance.m_visible;
}

public class InventoryGui : GuiWindow<InventoryGui>
{
    public InventoryGrid m_playerGrid;
    public static bool IsVisible() => Shown;
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
}

public class Menu : GuiWindow<Menu>
{
    public static bool IsVisible() => Shown;
}

/// <summary>m_visible: the large map is open.</summary>
public class Minimap : GuiWindow<Minimap>
{
    public static bool IsOpen() => Shown;
}

public class TextInput : GuiWindow<TextInput>
{
    public static bool IsVisible() => Shown;
}

public class Console : GuiWindow<Console>
{
    public static bool IsVisible() => Shown;
}

/// <summary>m_visible: the chat has the keyboard.</summary>
public class Chat : GuiWindow<Chat>
{
    public bool HasFocus() => m_visible;
}

/// <summary>m_visible starts set; m_userHidden is the player's own hiding of the HUD.</summary>
public class Hud : GuiWindow<Hud>
{
    public bool m_userHidden;

    protected override void Awake()
    {
        base.Awake();
        m_visible = true;
    }

    public static bool IsUserHidden() => instance != null && instance.m_userHidden;
    public bool IsVisible() => m_visible;
}

public static class ZInput
{
    private static readonly Dictionary<KeyCode, int> s_pressed = new();
    private static readonly HashSet<KeyCode> s_held = new();

    /// <summary>Stand-in only: the key goes down in the next frame.</summary>
    public static void Press(KeyCode key) => s_pressed[key] = Time.frameCount + 1;

    /// <summary>Stand-in only: the key is held until released.</summary>
    public static void Hold(KeyCode key, bool held)
    {
        if (held) s_held.Add(key);
        else s_held.Remove(key);
    }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => s_pressed.TryGetValue(key, out var frame) && frame == Time.frameCount;
    public static bool GetKey(KeyCode key, bool logWarning = true) => s_held.Contains(key) || GetKeyDown(key);
}
