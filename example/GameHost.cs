// The example host: a console program that does the part of BepInEx and of the game around the
// plug-in and no more. It loads the plug-in as BepInEx does, then plays host events read one a
// line from standard input (README.md lists them) and prints what a player sees on `show`.

using System;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using BonkCoop;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BonkCoopNavigation.Example
{
    public sealed class GameHost
    {
        private readonly ControllerMap _keyboard = new();
        private readonly GameObject _menu = new("Settings");
        private readonly GameObject _field = new("Chat");
        private readonly EventSystem _events = new GameObject("EventSystem").AddComponent<EventSystem>();
        private readonly ConfigEntry<KeyCode> _toggleKey;

        /// <summary>
        /// A 1920x1080 screen, a main camera at (0, 0, 0), Rewired not yet ready, the settings menu
        /// closed; then the plug-in loads, and an exception out of Load goes to the caller.
        /// </summary>
        public GameHost()
        {
            Screen.width = 1920;
            Screen.height = 1080;
            new GameObject("Main Camera").AddComponent<Camera>();
            EventSystem.current = _events;
            _field.AddComponent<TMP_InputField>();
            MyInputManager.player = new Player();
            MyInputManager.player.controllers.maps.AddMap(_keyboard);
            _menu.SetActive(false);
            Settings.Instance = _menu.AddComponent<Settings>();
            // The menu's enum control is a prefab: it never shows itself.
            GameObject prefab = new("EnumSetting");
            prefab.SetActive(false);
            Settings.Instance.enumPrefab = prefab;
            TextMeshProUGUI valueText = prefab.AddComponent<TextMeshProUGUI>();
            valueText.font = new TMP_FontAsset { name = "Settings font" };
            prefab.AddComponent<EnumSetting>().valueText = valueText;

            Plugin plugin = new();
            plugin.Load();
            plugin.Config.TryGetEntry("Navigation", "Toggle Key", out _toggleKey!);
        }

        public void Run(string line)
        {
            string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float Number(int index) => float.Parse(word[index], CultureInfo.InvariantCulture);
            byte Slot() => byte.Parse(word[1], CultureInfo.InvariantCulture);
            bool On() => word[1] == "on";
            KeyCode Key() => Enum.Parse<KeyCode>(word[1], true);
            string Rest(int from) => string.Join(' ', word.Skip(from));

            switch (word[0])
            {
                case "player": Players.Place(Slot(), new Vector3(Number(2), Number(3), Number(4)), Rest(5)); break;
                case "me": Coop.MySlot = Slot(); break;
                case "down": Team.Down[Slot()] = Time.unscaledTime; break;
                case "go": Game.Go = On(); break;
                case "camera": Camera.main.transform.position = new Vector3(Number(1), Number(2), Number(3)); break;
                case "bind": _keyboard.AllMaps.Add(new ActionElementMap { keyCode = Key(), actionDescriptiveName = Rest(2) }); break;
                case "ready": ReInput.isReady = true; break;
                case "typing": _events.currentSelectedGameObject = On() ? _field : null; break;
                case "settings": _menu.SetActive(On()); break;
                case "key": _toggleKey.Value = Key(); break;
                case "press": Engine.Press(Key()); break;
                case "wait":
                    for (int frames = (int)MathF.Round(Number(1) * 60f); frames > 0; frames--) Engine.RunFrame(1f / 60f);
                    break;
                case "show": Show(); break;
                default: throw new FormatException($"Unknown event: {word[0]}");
            }
        }

        /// <summary>Each active text: on the HUD at its anchored position, in the world at its position and heading.</summary>
        private static void Show()
        {
            foreach (TextMeshProUGUI text in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>())
                Console.WriteLine($"  HUD   \"{text.text.Replace("\n", " / ")}\" at {text.rectTransform.anchoredPosition}, {text.font?.name}, {text.color}");
            foreach (TextMeshPro text in UnityEngine.Object.FindObjectsOfType<TextMeshPro>())
                Console.WriteLine($"  world \"{text.text}\" at {text.transform.position}, heading {text.transform.eulerAngles.y.ToString("F1", CultureInfo.InvariantCulture)}");
        }

        private static int Main()
        {
            GameHost host;
            try { host = new GameHost(); }
            catch (Exception error)
            {
                Console.WriteLine($"[Error  :   BepInEx] Error loading [BonkCoopNavigation]: {error}");
                return 1;
            }
            for (string? line; (line = Console.ReadLine()) != null;)
            {
                if (line.Trim().Length == 0 || line.StartsWith('#')) continue;
                Console.WriteLine("> " + line);
                try { host.Run(line); }
                catch (Exception error) when (error is FormatException or ArgumentException or IndexOutOfRangeException or OverflowException)
                {
                    Console.WriteLine($"  (not understood: {error.Message})");
                }
            }
            return 0;
        }
    }
}
