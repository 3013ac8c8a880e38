// BonkCoopNavigation.cs — optional layer for BonkCoop.
//
// Places an arrow from a player toward an alive teammate and a HUD marker for a player who
// is off-screen. BonkCoop stays unmodified; this plugin reads the loaded DLL's fields through
// reflection and throws on Initialize if one of them is missing.

using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using TMPro;
using BonkCoop;

namespace BonkCoopNavigation
{
    /// <summary>
    /// Result of a key-binding check: the state plus a message for the player, which is empty when
    /// the key is available.
    /// </summary>
    internal readonly record struct KeyBindingCheck(KeyBindingState State, string Message);

    internal static class ArrowHotkey
    {
        /// <summary>
        /// Returns true only when the UI's selected object has a TextMeshPro or legacy input field,
        /// so a key press can be told apart from typing into a field; no event system or no
        /// selection gives false.
        /// </summary>
        internal static bool EditingText()
        {
            EventSystem? current = EventSystem.current;
            if (current == null || current.currentSelectedGameObject == null) return false;
            GameObject field = current.currentSelectedGameObject;
            return field.GetComponent<TMP_InputField>() != null || field.GetComponent<InputField>() != null;
        }

        /// <summary>
        /// Also counts disabled maps and entries, so a key is refused even if its binding is only
        /// switched off at the moment.
        /// </summary>
        internal static bool CanEnable(KeyCode key, out string message)
        {
            KeyBindingCheck result = Check(key, true);
            message = result.Message;
            return result.State == KeyBindingState.Available;
        }

        /// <summary>
        /// Scans every keyboard map of the game's Rewired player and reports a conflict on the
        /// first entry whose key matches; any exception is turned into NotReady rather than thrown,
        /// so callers can retry later.
        /// </summary>
        internal static KeyBindingCheck Check(KeyCode key, bool includeDisabledMaps)
        {
            try
            {
                // MyInputManager.player is read only after Rewired reports itself ready; otherwise
                // the check ends as NotReady.
                Player? player = ReInput.isReady ? MyInputManager.player : null;
                if (player == null)
                    return new KeyBindingCheck(KeyBindingState.NotReady,
                        "Game bindings are not ready. Try the teammate toggle again in a moment.");

                Il2CppSystem.Collections.Generic.List<ControllerMap> maps = new();
                player.controllers.maps.GetAllMaps(ControllerType.Keyboard, maps);
                for (int m = 0; m < maps.Count; m++)
                {
                    ControllerMap map = maps[m];
                    // With includeDisabledMaps false, a disabled map is skipped whole, and
                    // disabled entries inside enabled maps are skipped too.
                    if (!includeDisabledMaps && !map.enabled) continue;
                    Il2CppSystem.Collections.Generic.IList<ActionElementMap> bindings = map.AllMaps;
                    for (int i = 0; i < map.elementMapCount; i++)
                    {
                        ActionElementMap entry = bindings[i];
                        if (!includeDisabledMaps && !entry.enabled) continue;
                        if (entry.keyCode == key)
                            return new KeyBindingCheck(KeyBindingState.Conflict,
                                $"{key} is assigned to {entry.actionDescriptiveName}.\n" +
                                "Choose another Toggle Key in Settings > MochiFlow Mods > BonkCoopNavigation.");
                    }
                }
                // Reached only when no scanned entry uses the key, including when the player has
                // no keyboard maps.
                return new KeyBindingCheck(KeyBindingState.Available, "");
            }
            catch (System.Exception error)
            {
                return new KeyBindingCheck(KeyBindingState.NotReady,
                    "Could not check game bindings: " + error.Message);
            }
        }
    }

    /// <summary>
    /// X and Z are an offset from the origin on the ground plane, and HeadingDegrees is the yaw
    /// pointing at the target.
    /// </summary>
    internal readonly record struct ArrowPlacement(float X, float Z, float HeadingDegrees);

    internal static class ArrowLayout
    {
        /// <summary>
        /// Puts the arrow on a circle of the given radius around the origin, on the line toward the
        /// target. For example, origin (0,0), target (3,4) and radius 2 give distance 5, placement
        /// (1.2, 1.6) and heading atan2(3,4) ≈ 36.87°.
        /// </summary>
        internal static bool TryPlace(float originX, float originZ, float targetX, float targetZ,
                                      float radius, out ArrowPlacement placement)
        {
            placement = default;
            double dx = (double)targetX - originX;
            double dz = (double)targetZ - originZ;
            double distance = System.Math.Sqrt(dx * dx + dz * dz);
            // Returns false when the target is closer than 0.15 units, where the direction is
            // unreliable, or when a coordinate or the radius is non-finite or the radius is not
            // positive.
            if (!double.IsFinite(distance) || distance < 0.15 || !float.IsFinite(radius) || radius <= 0f)
                return false;
            placement = new ArrowPlacement((float)(dx / distance * radius), (float)(dz / distance * radius),
                (float)(System.Math.Atan2(dx, dz) * 180.0 / System.Math.PI));
            return true;
        }
    }

    internal static class CoopBridge
    {
        /// <summary>
        /// Non-public members are included because the fields read from BonkCoop are not all
        /// public.
        /// </summary>
        private const BindingFlags Static = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        private const BindingFlags Instance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// These fields stay null until Initialize runs, so every property below needs Initialize
        /// to have been called first.
        /// </summary>
        private static FieldInfo _roster = null!, _mySlot = null!, _go = null!, _avatars = null!,
            _down = null!, _marks = null!, _root = null!, _label = null!, _placed = null!;
        private static System.Func<TMP_FontAsset> _font = null!;

        /// <summary>
        /// Looks up every BonkCoop member by name and throws MissingFieldException,
        /// TypeLoadException or MissingMethodException on the first one it cannot find.
        /// </summary>
        internal static void Initialize()
        {
            FieldInfo Field(System.Type type, string name, BindingFlags flags) =>
                type.GetField(name, flags) ?? throw new System.MissingFieldException(type.FullName, name);
            System.Reflection.Assembly assembly = typeof(BonkCoop.Plugin).Assembly;
            // Passing true makes GetType throw instead of returning null when a BonkCoop type is
            // absent.
            System.Type Type(string name) => assembly.GetType("BonkCoop." + name, true)!;

            _roster = Field(Type("Coop"), "Roster", Static);
            _mySlot = Field(Type("Coop"), "MySlot", Static);
            _go = Field(Type("Game"), "Go", Static);
            _avatars = Field(Type("Players"), "_avatars", Static);
            _down = Field(Type("Team"), "Down", Static);
            _marks = Field(Type("Hud"), "_marks", Static);
            System.Type avatar = Type("Players").GetNestedType("Avatar", BindingFlags.NonPublic)
                ?? throw new System.TypeLoadException("BonkCoop.Players.Avatar is missing.");
            _root = Field(avatar, "Root", Instance);
            _label = Field(avatar, "Label", Instance);
            _placed = Field(avatar, "Placed", Instance);
            MethodInfo font = Type("Hud").GetProperty("Font", Static)?.GetGetMethod(true)
                ?? throw new System.MissingMethodException("BonkCoop.Hud.Font is missing.");
            // Binds the Hud.Font getter once, so each later Font access is a direct delegate call
            // instead of reflection.
            _font = font.CreateDelegate<System.Func<TMP_FontAsset>>();

            // Reads each value once so that a failed cast or lookup surfaces here, during setup,
            // and not on a later frame.
            _ = Roster; _ = MySlot; _ = Playing; _ = Avatars; _ = Down; _ = Marks;
        }

        /// <summary>
        /// Each property reads BonkCoop's live static value on every access, so the result follows
        /// its current state; the casts throw if the stored type differs.
        /// </summary>
        internal static Roster Roster => (Roster)_roster.GetValue(null)!;
        internal static byte MySlot => (byte)_mySlot.GetValue(null)!;
        internal static bool Playing => (bool)_go.GetValue(null)!;
        private static IDictionary Avatars => (IDictionary)_avatars.GetValue(null)!;
        private static IDictionary Down => (IDictionary)_down.GetValue(null)!;
        private static IDictionary Marks => (IDictionary)_marks.GetValue(null)!;
        internal static TMP_FontAsset Font => _font();
        /// <summary>
        /// A slot counts as down exactly when it is a key in Team.Down.
        /// </summary>
        internal static bool IsDown(byte slot) => Down.Contains(slot);
        internal static TextMeshProUGUI? NativeMarker(byte slot) => Marks[slot] as TextMeshProUGUI;

        /// <summary>
        /// Returns true only for a placed avatar whose root exists and is active in the hierarchy.
        /// Root and label may still be filled in when the result is false, for example when the
        /// root is inactive.
        /// </summary>
        internal static bool TryAvatar(byte slot, out GameObject? root, out TextMeshPro? label)
        {
            root = null; label = null;
            object? avatar = Avatars[slot];
            if (avatar == null || !(bool)_placed.GetValue(avatar)!) return false;
            root = _root.GetValue(avatar) as GameObject;
            label = _label.GetValue(avatar) as TextMeshPro;
            return root != null && root.activeInHierarchy;
        }
    }

    /// <summary>
    /// X and Y are pixel offsets from the screen centre; Direction is an arrow-glyph prefix that is
    /// empty while the target is on screen.
    /// </summary>
    internal readonly record struct MarkerPosition(float X, float Y, bool OffScreen, string Direction);

    internal static class MarkerLayout
    {
        /// <summary>
        /// Converts a viewport point to centred pixels and clamps off-screen targets onto an inset
        /// rectangle. For example, width 1920, height 1080 and a 200×40 label give xLimit 836 and
        /// yLimit 496; viewport (1.5, 0.5) maps to x 960, which is past 836, so scale is about
        /// 1.148 and the marker lands at (836, 0) with "&gt; ".
        /// </summary>
        internal static MarkerPosition Project(float viewportX, float viewportY, float depth,
                                               float width, float height,
                                               float labelWidth, float labelHeight)
        {
            float x = (viewportX - 0.5f) * width;
            float y = (viewportY - 0.5f) * height;
            // The inset keeps the whole label plus a 24-pixel margin inside the screen; the floor
            // of 1 keeps the later division from being by zero.
            float xLimit = System.MathF.Max(1f, (width - labelWidth) * 0.5f - 24f);
            float yLimit = System.MathF.Max(1f, (height - labelHeight) * 0.5f - 24f);
            bool visible = !(depth <= 0f || System.MathF.Abs(x) > xLimit || System.MathF.Abs(y) > yLimit);
            if (visible) return new MarkerPosition(x, y, false, "");

            if (depth <= 0f) { x = -x; y = -y; } // behind the camera flips the projection
            // A point exactly at the centre would give a scale of zero, so it is nudged downward
            // and pinned to the bottom edge with "v ".
            if (System.MathF.Abs(x) + System.MathF.Abs(y) < 0.001f) y = -1f;
            float scale = System.MathF.Max(System.MathF.Abs(x) / xLimit, System.MathF.Abs(y) / yLimit);
            x /= scale; y /= scale;
            // The axis nearer its limit picks the glyph, so a point that touches a corner gets the
            // left or right arrow.
            string direction = System.MathF.Abs(x) / xLimit >= System.MathF.Abs(y) / yLimit
                ? x < 0f ? "< " : "> " : y < 0f ? "v " : "^ ";
            return new MarkerPosition(x, y, true, direction);
        }
    }

    /// <summary>
    /// A one-line on-screen message with an expiry time, plus a pending toggle key that is
    /// rechecked until the game's bindings are ready.
    /// </summary>
    internal sealed class NavigationNotice
    {
        private GameObject? _root;
        private TextMeshProUGUI? _label;
        private string _message = "";
        private float _until;
        private bool _warning;
        private KeyCode? _pendingKey;
        private float _nextKeyCheck;

        /// <summary>
        /// Resetting the next-check time makes the new key checked at once instead of waiting out
        /// an earlier retry delay.
        /// </summary>
        internal void KeyChanged(KeyCode key)
        {
            _pendingKey = key;
            _nextKeyCheck = 0f;
            CheckPendingKey();
        }

        private void CheckPendingKey()
        {
            // Uses unscaled time, so retries and notice lifetimes keep running while the game is
            // paused.
            if (!_pendingKey.HasValue || Time.unscaledTime < _nextKeyCheck) return;

            KeyCode key = _pendingKey.Value;
            if (key == KeyCode.None)
            {
                _pendingKey = null;
                Show("Teammate toggle disabled. Choose a key to enable it.", 5f);
                return;
            }

            KeyBindingCheck check = ArrowHotkey.Check(key, true);
            if (check.State == KeyBindingState.NotReady)
            {
                // A key still waiting on bindings is retried once per second from Tick until Check
                // returns Available or Conflict.
                _nextKeyCheck = Time.unscaledTime + 1f;
                Show("Key saved. The game binding check is waiting for input to initialize.", 3f);
                return;
            }

            _pendingKey = null;
            if (check.State == KeyBindingState.Conflict)
            {
                Plugin.Instance.Log.LogWarning(check.Message);
                Show(check.Message, 8f, true);
            }
            else Show($"Teammate toggle key: {key}", 3f);
        }

        /// <summary>
        /// Replaces any current message, so only the most recent notice is shown.
        /// </summary>
        internal void Show(string message, float seconds = 3f, bool warning = false)
        {
            _message = message; _until = Time.unscaledTime + seconds; _warning = warning;
        }

        /// <summary>
        /// On any drawing error the UI is destroyed and the message expires; the next Show followed
        /// by Tick builds it again.
        /// </summary>
        internal void Tick()
        {
            try { TickCore(); }
            catch (System.Exception error)
            {
                Dispose();
                _until = 0f;
                Plugin.Instance.Log.LogWarning($"Could not draw the settings notice: {error.Message}");
            }
        }

        private void TickCore()
        {
            CheckPendingKey();
            if (Time.unscaledTime >= _until)
            {
                if (_root != null) _root.SetActive(false);
                return;
            }

            Settings? settings = Settings.Instance;
            TMP_FontAsset? font = null;
            // Prefers the font of the game's settings enum control while the settings menu is
            // open, falling back to BonkCoop's HUD font.
            if (settings != null && settings.gameObject.activeInHierarchy && settings.enumPrefab != null)
                font = settings.enumPrefab.GetComponent<EnumSetting>()?.valueText?.font;
            font ??= CoopBridge.Font;
            // With no font nothing is drawn this frame, but the message stays pending until it
            // expires.
            if (font == null) return;
            if (_root == null || _label == null) Create(font);

            _root!.SetActive(true);
            _label!.font = font;
            _label.text = _message;
            _label.color = _warning ? new Color(1f, 0.78f, 0.35f) : Color.white;
        }

        private void Create(TMP_FontAsset font)
        {
            // Destroys any partly built or stale notice first, so only one notice object exists.
            Dispose();
            _root = new GameObject("BonkCoopNavigation_Notice");
            // The notice survives scene loads; Dispose is the only place it is destroyed.
            Object.DontDestroyOnLoad(_root);

            Canvas canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 300;
            CanvasScaler scaler = _root.AddComponent<CanvasScaler>();
            // Scales from a 1920×1080 reference that weighs width and height equally, so the panel
            // keeps its proportions across resolutions.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            RectTransform panel = new GameObject("KeyBindingNotice").AddComponent<RectTransform>();
            panel.SetParent(_root.transform, false);
            // Centred horizontally and placed 12% up from the bottom of the screen.
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.12f);
            panel.sizeDelta = new Vector2(1080f, 90f);
            Image background = panel.gameObject.AddComponent<Image>();
            background.color = new Color(0.025f, 0.04f, 0.065f, 0.95f);
            background.raycastTarget = false;

            RectTransform labelRect = new GameObject("Message").AddComponent<RectTransform>();
            labelRect.SetParent(panel, false);
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = new Vector2(20f, 8f);
            labelRect.offsetMax = new Vector2(-20f, -8f);
            _label = labelRect.gameObject.AddComponent<TextMeshProUGUI>();
            _label.font = font;
            _label.fontSize = 23f;
            _label.alignment = TextAlignmentOptions.Center;
            // Rich text is off, so a message built from key and action names is shown literally.
            _label.richText = false;
            // Neither the panel nor the text takes raycasts, so the notice never blocks clicks on
            // the menu below.
            _label.raycastTarget = false;
        }

        internal void Dispose()
        {
            if (_root != null) Object.Destroy(_root);
            _root = null; _label = null;
        }
    }
}
