// Plugin.cs — the BepInEx entry point of BonkCoopNavigation and its one per-frame component.
//
// Load binds the Toggle Key, whose every change the notice reports, and adds the component that
// turns teammate navigation on and off and lays out its arrows and markers each frame.

using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using TMPro;
using UnityEngine;

namespace BonkCoopNavigation
{
    [BepInPlugin("BonkCoopNavigation", "BonkCoopNavigation", "1.0.0")]
    [BepInDependency("BonkCoop")]
    public sealed class Plugin : BasePlugin
    {
        internal static Plugin Instance { get; private set; } = null!;
        internal NavigationNotice Notice { get; } = new();
        internal ConfigEntry<KeyCode> ToggleKey { get; private set; } = null!;

        /// <summary>
        /// Initializes the bridge first, so that a BonkCoop without one of the members it reads
        /// stops the load here, where BepInEx logs it, before anything is bound or added.
        /// </summary>
        public override void Load()
        {
            Instance = this;
            CoopBridge.Initialize();
            ToggleKey = Config.Bind("Navigation", "Toggle Key", KeyCode.N,
                "Shows or hides the arrows toward teammates and the edge markers of players off-screen.");
            ToggleKey.SettingChanged += (_, _) => Notice.KeyChanged(ToggleKey.Value);
            AddComponent<NavigationBehaviour>();
        }
    }

    /// <summary>
    /// Turns navigation on and off in Update, and lays it out in LateUpdate, after the game and
    /// BonkCoop have moved the players for the frame. Navigation starts off.
    /// </summary>
    public sealed class NavigationBehaviour : MonoBehaviour
    {
        /// <summary>The radius of the circle around the own avatar that the arrows stand on.</summary>
        private const float ArrowRadius = 1.5f;
        private readonly Dictionary<byte, TextMeshPro> _arrows = new();
        private bool _on;

        /// <summary>IL2CPP builds injected components around their native object.</summary>
        public NavigationBehaviour(System.IntPtr pointer) : base(pointer) { }

        private void Update()
        {
            Plugin plugin = Plugin.Instance;
            KeyCode key = plugin.ToggleKey.Value;
            // A key typed into a text field is text, not the toggle.
            if (Input.GetKeyDown(key) && !ArrowHotkey.EditingText())
            {
                if (_on) _on = false;
                else if (ArrowHotkey.CanEnable(key, out string message)) _on = true;
                else plugin.Notice.Show(message, 8f, true);
            }
            plugin.Notice.Tick();
        }

        private void LateUpdate()
        {
            // Every arrow is hidden first, so only those placed in this frame show.
            foreach (TextMeshPro arrow in _arrows.Values) arrow.gameObject.SetActive(false);
            if (!_on || !CoopBridge.Playing) return;
            byte mine = CoopBridge.MySlot;
            if (!CoopBridge.TryAvatar(mine, out GameObject? own, out _)) return;
            Vector3 origin = own!.transform.position;
            Camera? camera = Camera.main;
            foreach (byte slot in CoopBridge.Roster)
            {
                if (slot == mine || !CoopBridge.TryAvatar(slot, out GameObject? root, out TextMeshPro? label)) continue;
                Vector3 target = root!.transform.position;
                if (!CoopBridge.IsDown(slot) &&
                    ArrowLayout.TryPlace(origin.x, origin.z, target.x, target.z, ArrowRadius, out ArrowPlacement placement))
                {
                    TextMeshPro arrow = Arrow(slot);
                    arrow.transform.position = origin + new Vector3(placement.X, 0f, placement.Z);
                    // Laid flat and turned to the heading, the "^" points at the teammate.
                    arrow.transform.eulerAngles = new Vector3(90f, placement.HeadingDegrees, 0f);
                    arrow.gameObject.SetActive(true);
                }

                TextMeshProUGUI? mark = CoopBridge.NativeMarker(slot);
                if (mark == null || camera == null) continue;
                Vector3 view = camera.WorldToViewportPoint(target);
                Vector2 size = mark.rectTransform.sizeDelta;
                MarkerPosition position = MarkerLayout.Project(view.x, view.y, view.z,
                    Screen.width, Screen.height, size.x, size.y);
                mark.rectTransform.anchoredPosition = new Vector2(position.X, position.Y);
                mark.text = position.Direction + label?.text;
            }
        }

        /// <summary>Made once per slot, and kept across scene loads as the notice is.</summary>
        private TextMeshPro Arrow(byte slot)
        {
            if (_arrows.TryGetValue(slot, out TextMeshPro? arrow)) return arrow;
            arrow = new GameObject($"BonkCoopNavigation_Arrow_{slot}").AddComponent<TextMeshPro>();
            DontDestroyOnLoad(arrow.gameObject);
            arrow.font = CoopBridge.Font;
            arrow.text = "^";
            arrow.alignment = TextAlignmentOptions.Center;
            return _arrows[slot] = arrow;
        }
    }
}
