/*
 * Draws the grave list as an on-screen tooltip that fades in, holds and fades out. Each LateUpdate
 * handles the toggle key and the post-respawn showing, and hides the copy whenever the HUD rules
 * forbid it. It builds the copy lazily and, every half second, has GraveScanner rebuild its list
 * and GraveText render the title and body. Timing lives in _shownAt for the fade-in and in
 * _fadeOutStart plus _fadeOutLength, which mark when the panel stops counting as open.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OdinsRavenReturns;

/// <summary>
/// A Valheim-style tooltip drawn over the HUD at a configured spot, fading in and out. Built as a copy of the game's own
/// tooltip prefab, so it looks and sizes like every other tooltip in the game. The copy lives on the GUI canvas and the vanilla
/// HUD is left as it is.
///
/// Toggle it with the configured key.
/// </summary>
internal class GravePanel : MonoBehaviour
{
    /// <summary>
    /// Seconds between text rebuilds while open; RespawnDelay is how long after coming back up the
    /// automatic showing waits.
    /// </summary>
    private const float RefreshInterval = 0.5f;
    private const float RespawnDelay = 2.5f;

    /// <summary>
    /// A reused buffer for GetWorldCorners, so no array is allocated each frame.
    /// </summary>
    private readonly Vector3[] _corners = new Vector3[4];

    private GameObject _tooltip;
    private RectTransform _panel;
    private TMPro.TMP_Text _topic;
    private TMPro.TMP_Text _text;
    private CanvasGroup _group;

    private float _shownAt;
    /// <summary>
    /// At -1 with a length of 0, IsOpen is false from the start.
    /// </summary>
    private float _fadeOutStart = -1f;
    private float _fadeOutLength;
    private float _nextRefresh;
    private int _seed;

    // When the respawn was first seen with the panel allowed to show; the pages wait RespawnDelay after that.
    private float _respawnSeenAt = -1f;

    private void LateUpdate()
    {
        bool canShow = CanShow();
        if (canShow && ShowKeyDown())
        {
            // A press while fully shown starts the fade-out; a press while closed or already
            // fading reopens.
            if (IsOpen() && !IsFading()) Close();
            else Open();
        }
        ShowAfterRespawn(canShow);

        // Hiding only deactivates the copy and the timers keep running, so if the menu closes in
        // time the panel reappears mid-fade.
        if (!canShow || !IsOpen())
        {
            Hide();
            return;
        }
        // Creation fails until the game's inventory GUI can supply a tooltip; it's simply retried
        // next frame.
        if (_tooltip == null && !CreateTooltip()) return;

        if (Time.time >= _nextRefresh)
        {
            _nextRefresh = Time.time + RefreshInterval;
            GraveScanner.Refresh();   // reads the last scan and the saved records
            _topic.text = GraveText.Title(GraveScanner.Graves);
            _text.text  = GraveText.Body(GraveScanner.Graves, Player.m_localPlayer, _seed);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_panel);   // the body's height follows how many graves there are
        }

        if (!_tooltip.activeSelf) { _tooltip.SetActive(true); _tooltip.transform.SetAsLastSibling(); }   // above the rest of the canvas
        _group.alpha = Alpha();
        Place();
    }

    private void OnDestroy()
    {
        if (_tooltip != null) Destroy(_tooltip);
    }

    /// <summary>True while toggled on - including the fade-out tail of a toggle-off.</summary>
    private bool IsOpen() => Time.time < _fadeOutStart + _fadeOutLength;
    /// <summary>
    /// True from the scheduled fade-out start onward; Open sets that start ShowSeconds ahead, and
    /// Close sets it to now.
    /// </summary>
    private bool IsFading() => Time.time >= _fadeOutStart;

    private void Open()
    {
        // A fade-out in progress becomes a fade-in from where it was.
        float a = IsOpen() ? Alpha() : 0f;
        // Backdating _shownAt makes the fade-in resume at alpha a. With a 1 s fade-in and a = 0.4,
        // it's set 0.4 s in the past, so Alpha starts at 0.4.
        _shownAt = Time.time - a * Plugin.FadeInSeconds.Value;
        _fadeOutStart = Time.time + Plugin.ShowSeconds.Value;
        _fadeOutLength = Plugin.FadeOutSeconds.Value;
        // Zero forces a text rebuild on the next frame.
        _nextRefresh = 0f;
        // A new seed is drawn only for a fresh opening, so reopening out of a fade keeps the same
        // text.
        if (a == 0f) _seed = Random.Range(0, int.MaxValue);
    }

    /// <summary>Shows the pages once, as you come back up, when the config says so.</summary>
    private void ShowAfterRespawn(bool canShow)
    {
        // Outside the death-to-respawn window the wait resets, so each death times its own delay.
        if (!GraveRecords.JustDied) { _respawnSeenAt = -1f; return; }
        if (!canShow) return;   // a loading screen or an open menu still counts as "not yet" - we're actually up when it clears
        if (_respawnSeenAt < 0f) _respawnSeenAt = Time.time;
        if (Time.time - _respawnSeenAt < RespawnDelay) return;

        // Cleared whether or not the config wants the pages, so this happens once per death.
        GraveRecords.JustDied = false;
        if (Plugin.ShowAfterRespawn.Value)
        {
            GraveScanner.Poke();   // let the scan see the new grave straight away
            Open();
        }
    }

    private void Close()
    {
        _fadeOutStart = Time.time;
        // Toggling off fades out over the fade-in duration, not the configured fade-out.
        _fadeOutLength = Plugin.FadeInSeconds.Value;
    }

    /// <summary>How transparent the panel is right this moment: fading in, holding, fading out.</summary>
    private float Alpha()
    {
        float fadeIn = Plugin.FadeInSeconds.Value;
        float inAlpha = fadeIn > 0f ? Mathf.Clamp01((Time.time - _shownAt) / fadeIn) : 1f;
        // Before _fadeOutStart the ratio is negative and clamps to 0, and with a zero length
        // outAlpha jumps to 1 at the fade-out start. For example, 0.5 s into a 2 s fade-out
        // outAlpha is 0.25, so a fully faded-in panel shows at 0.75.
        float outAlpha = _fadeOutLength > 0f ? Mathf.Clamp01((Time.time - _fadeOutStart) / _fadeOutLength) : IsFading() ? 1f : 0f;
        return inAlpha * (1f - outAlpha);
    }

    /// <summary>
    /// The HUD's own rules: a tooltip shouldn't fight an open menu, a dialogue or the chat for the screen.
    /// </summary>
    private static bool CanShow()
    {
        var player = Player.m_localPlayer;
        if (player == null || player.IsDead() || !HudVisible()) return false;
        return !InventoryGui.IsVisible()
            && !Menu.IsVisible()
            && !Minimap.IsOpen()
            && !TextInput.IsVisible()
            && !Console.IsVisible()
            && (Chat.instance == null || !Chat.instance.HasFocus());
    }

    /// <summary>The vanilla HUD is there, showing and not hidden by the player.</summary>
    private static bool HudVisible() => Hud.instance != null && !Hud.IsUserHidden() && Hud.instance.IsVisible();

    /// <summary>The configured key pressed this frame, with all its modifiers held.</summary>
    private static bool ShowKeyDown()
    {
        var shortcut = Plugin.ShowKey.Value;
        // With no main key bound, the panel can't be toggled by key at all.
        if (shortcut.MainKey == KeyCode.None || !ZInput.GetKeyDown(shortcut.MainKey, false)) return false;
        foreach (var modifier in shortcut.Modifiers)
            if (!ZInput.GetKey(modifier, false)) return false;
        return true;
    }

    /// <summary>Pins the panel's middle to the configured fraction of the screen.</summary>
    private void Place()
    {
        var target = new Vector2(Plugin.PositionX.Value * Screen.width, Plugin.PositionY.Value * Screen.height);
        _tooltip.transform.position = target;
        // Then shift the whole thing so the panel's middle, not its pivot, sits on that point.
        _panel.GetWorldCorners(_corners);
        // Corners 0 and 2 are bottom-left and top-right, so their average is the panel's centre.
        var middle = (Vector2)((_corners[0] + _corners[2]) / 2f);
        _tooltip.transform.position += (Vector3)(target - middle);
        Utils.ClampUIToScreen(_panel);
    }

    /// <summary>
    /// Copies the game's tooltip prefab onto the GUI canvas and makes it ignore the mouse. Returns false while there's no
    /// tooltip to copy yet, so it is retried each frame.
    /// </summary>
    private bool CreateTooltip()
    {
        GameObject prefab = FindTooltipPrefab();
        if (prefab == null) return false;

        var root = InventoryGui.instance.GetComponentInParent<Canvas>()?.rootCanvas;
        if (root == null) return false;

        _tooltip = Instantiate(prefab, root.transform);   // our own - never touches the element it was copied from
        _tooltip.name = "OdinsRavenReturns";

        // The first child is taken as the panel that is measured and placed. A copy lacking it, or
        // lacking the Topic or Text label, is destroyed and retried next frame.
        _panel = _tooltip.transform.GetChild(0) as RectTransform;
        _topic = Utils.FindChild(_tooltip.transform, "Topic")?.GetComponent<TMPro.TMP_Text>();
        _text  = Utils.FindChild(_tooltip.transform, "Text")?.GetComponent<TMPro.TMP_Text>();
        if (_panel == null || _topic == null || _text == null)
        {
            Destroy(_tooltip);
            _tooltip = null;
            return false;
        }

        // Every graphic stops catching raycasts and the CanvasGroup blocks none, so clicks pass
        // through to the game beneath.
        foreach (var graphic in _tooltip.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
        _group = _tooltip.GetComponent<CanvasGroup>();
        if (_group == null) _group = _tooltip.AddComponent<CanvasGroup>();
        _group.interactable = false;
        _group.blocksRaycasts = false;
        _group.alpha = 0f;
        return true;
    }

    /// <summary>The prefab the game's tooltips are made of, found on the inventory's grids.</summary>
    private static GameObject FindTooltipPrefab()
    {
        var inv = InventoryGui.instance;
        if (inv == null) return null;

        // The first choice is the tooltip on the player grid's element prefab; otherwise any
        // UITooltip under the inventory GUI that has a prefab.
        var fromGrid = inv.m_playerGrid != null && inv.m_playerGrid.m_elementPrefab != null
            ? inv.m_playerGrid.m_elementPrefab.GetComponentInChildren<UITooltip>(true) : null;
        if (fromGrid != null && fromGrid.m_tooltipPrefab != null) return fromGrid.m_tooltipPrefab;

        foreach (var tooltip in inv.GetComponentsInChildren<UITooltip>(true))   // the upgrade and recipe slots have them too
            if (tooltip.m_tooltipPrefab != null) return tooltip.m_tooltipPrefab;

        return null;
    }

    private void Hide()
    {
        if (_tooltip != null && _tooltip.activeSelf) _tooltip.SetActive(false);
    }
}
