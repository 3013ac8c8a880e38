// Tests of BonkCoopNavigation through the example host: the plug-in loaded as BepInEx loads it,
// BonkCoop's state set as BonkCoop sets it, and frames run by the stand-in engine.

using System;
using System.IO;
using System.Linq;
using BonkCoop;
using BonkCoopNavigation.Example;
using Rewired;
using TMPro;
using UnityEngine;
using Xunit;

// The host is static, so one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BonkCoopNavigation.Tests
{
    public sealed class NavigationTests
    {
        /// <summary>
        /// Finds the notice only while its HUD text named "Message" is active, so null means it is
        /// hidden or gone; a second active "Message" text would make SingleOrDefault throw.
        /// </summary>
        private static TextMeshProUGUI? Notice =>
            UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().SingleOrDefault(text => text.gameObject.name == "Message");

        /// <summary>
        /// LateUpdate deactivates every arrow before placing any, so null here means the slot got
        /// no arrow in the last frame, not that its arrow was never made.
        /// </summary>
        private static TextMeshPro? ArrowOf(byte slot) =>
            UnityEngine.Object.FindObjectsOfType<TextMeshPro>().SingleOrDefault(text => text.gameObject.name == $"BonkCoopNavigation_Arrow_{slot}");

        /// <summary>Starts a new host from an empty world and session, then plays the events.</summary>
        private static GameHost Start(params string[] events)
        {
            // The includeInactive search also reaches hidden objects such as the settings menu,
            // the enum prefab and old arrows, so each test sees only what its own host makes.
            foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
                UnityEngine.Object.Destroy(gameObject);
            // Session and input readiness are static and outlive the previous test, so they are
            // reset before the new host loads the plug-in with its default Toggle Key N.
            Coop.Leave();
            ReInput.isReady = false;
            GameHost host = new();
            Run(host, events);
            return host;
        }

        private static void Run(GameHost host, params string[] events)
        {
            foreach (string line in events) host.Run(line);
        }

        [Fact]
        public void BridgeReadsWhatBonkCoopHolds()
        {
            Start("player 1 0 0 0 Me", "player 2 0 0 5 Ann", "player 3 0 0 9 Bob", "down 3");
            CoopBridge.Initialize();

            Assert.Equal(new byte[] { 1, 2, 3 }, CoopBridge.Roster);
            Assert.True(CoopBridge.TryAvatar(2, out GameObject? root, out TextMeshPro? label));
            Assert.Equal(5f, root!.transform.position.z);
            Assert.Equal("Ann", label!.text);
            Assert.False(CoopBridge.TryAvatar(7, out _, out _));
            // A root that is inactive fails TryAvatar yet still comes back through the out
            // parameter, as the next assertion requires.
            root.SetActive(false);
            Assert.False(CoopBridge.TryAvatar(2, out root, out _));
            Assert.NotNull(root);
            Assert.True(CoopBridge.IsDown(3));
            Assert.False(CoopBridge.IsDown(2));
            Assert.Equal("Bob", CoopBridge.NativeMarker(3)!.text);
            Assert.Null(CoopBridge.NativeMarker(7));
        }

        [Fact]
        public void ToggleKeyNoticeTellsWhetherTheKeyIsFree()
        {
            // The plug-in's log writes to the console, so capturing it is how the conflict warning
            // is checked below.
            StringWriter log = new();
            Console.SetOut(log);
            // Changing the key from N to M fires SettingChanged; "wait 0.1" rounds to 6 frames of
            // 1/60 s.
            GameHost host = Start("key M", "wait 0.1");
            Assert.Equal("Key saved. The game binding check is waiting for input to initialize.", Notice!.text);
            // Retried once a second: ready half a second later is not yet told.
            Run(host, "ready", "wait 0.5");
            Assert.StartsWith("Key saved.", Notice!.text);
            // Together with the previous wait, 1.1 s have now passed since the key changed, past
            // the one-second retry.
            Run(host, "wait 0.5");
            Assert.Equal("Teammate toggle key: M", Notice!.text);
            Assert.Equal("BonkCoop HUD font", Notice.font.name);

            // With the settings menu open, the notice takes the enum prefab's "Settings font"
            // instead of BonkCoop's HUD font.
            Run(host, "bind G Jump", "settings on", "key G", "wait 0.1");
            const string conflict = "G is assigned to Jump.\nChoose another Toggle Key in Settings > MochiFlow Mods > BonkCoopNavigation.";
            Assert.Equal(conflict, Notice!.text);
            Assert.Equal("Settings font", Notice.font.name);
            Assert.Equal(new Color(1f, 0.78f, 0.35f), Notice.color);
            Assert.Contains("[Warning:BonkCoopNavigation] " + conflict, log.ToString());

            Run(host, "key None", "wait 0.1");
            Assert.Equal("Teammate toggle disabled. Choose a key to enable it.", Notice!.text);
            Assert.Equal(Color.white, Notice.color);
            // Five seconds are 300 frames; after them the notice no longer counts as active.
            Run(host, "wait 5");
            Assert.Null(Notice);
        }

        [Fact]
        public void ToggleKeyTurnsNavigationOnAndOff()
        {
            // "ready" is missing, so the first press is refused with a message and no arrow is
            // placed.
            GameHost host = Start("player 1 0 0 0 Me", "me 1", "player 2 0 0 5 Ann", "go on", "press N", "wait 0.1");
            Assert.Equal("Game bindings are not ready. Try the teammate toggle again in a moment.", Notice!.text);
            Assert.Null(ArrowOf(2));

            // "typing on" selects the chat's TMP_InputField object, so the press is read as text.
            Run(host, "ready", "typing on", "press N", "wait 0.1");
            Assert.Null(ArrowOf(2));
            Run(host, "typing off", "press N", "wait 0.1");
            Assert.NotNull(ArrowOf(2));
            Run(host, "press N", "wait 0.1");
            Assert.Null(ArrowOf(2));

            // Navigation is off here, so this press tries to enable it, and the new Crouch binding
            // on N refuses.
            Run(host, "bind N Crouch", "press N", "wait 0.1");
            Assert.Null(ArrowOf(2));
            Assert.StartsWith("N is assigned to Crouch.", Notice!.text);
        }

        [Fact]
        public void NavigationPointsAtTeammatesAndPinsOffScreenMarks()
        {
            // "ready" comes first so that the single press of N turns navigation on.
            GameHost host = Start("ready", "player 1 0 0 5 Me", "me 1", "player 2 3 0 9 Ann", "player 3 -9 0 -6 Bob",
                "player 4 40 0 8 Cat", "player 5 0 3 5 Eve", "down 3", "go on", "press N", "wait 0.1");

            Transform arrow = ArrowOf(2)!.transform;
            // Me is at (0, 0, 5) and Ann at (3, 0, 9): the offset (3, 4) has length 5, and 1.5 ×
            // (3, 4) / 5 = (0.9, 1.2) added to Me gives (0.9, 0, 6.2); atan2(3, 4) is 36.87°.
            Assert.Equal((0.9f, 0f, 6.2f), (MathF.Round(arrow.position.x, 3), arrow.position.y, MathF.Round(arrow.position.z, 3)));
            Assert.Equal((90f, 36.87f, 0f), (arrow.eulerAngles.x, MathF.Round(arrow.eulerAngles.y, 2), arrow.eulerAngles.z));
            Assert.NotNull(ArrowOf(4));
            // Bob is down, and Eve stands right above: no way to point.
            Assert.Null(ArrowOf(3));
            Assert.Null(ArrowOf(5));

            (string, float, float) Mark(byte slot)
            {
                TextMeshProUGUI mark = CoopBridge.NativeMarker(slot)!;
                return (mark.text, MathF.Round(mark.rectTransform.anchoredPosition.x, 1), MathF.Round(mark.rectTransform.anchoredPosition.y, 1));
            }
            // Ann is 9 in front of the camera, where the half width is tan 30° × 9 × 1920/1080 ≈
            // 9.24, so viewport x ≈ 0.662 and (0.662 − 0.5) × 1920 ≈ 311.8 pixels right of centre.
            Assert.Equal(("Ann", 311.8f, 0f), Mark(2));
            Assert.Equal(("> Cat", 836f, 0f), Mark(4));
            // Behind the camera and to the left: the left edge, not the right.
            Assert.Equal(("< Bob", -836f, 0f), Mark(3));

            Run(host, "go off", "wait 0.1");
            Assert.Null(ArrowOf(2));
            Assert.Null(ArrowOf(4));
        }

        [Fact]
        public void DeadCentreBehindTheCameraGoesToTheBottomEdge()
        {
            // A mark straight behind the camera has no sideways direction, and is expected at the
            // bottom with a "v " prefix.
            Assert.Equal(new MarkerPosition(0f, -496f, true, "v "), MarkerLayout.Project(0.5f, 0.5f, -2f, 1920f, 1080f, 200f, 40f));
        }

        [Fact]
        public void DisabledBindingsStillTakeTheKey()
        {
            Start("ready");
            // The map and its binding are both disabled, and GetAllMaps still hands this map over
            // with the enabled ones.
            ControllerMap map = new() { enabled = false };
            map.AllMaps.Add(new ActionElementMap { keyCode = KeyCode.T, actionDescriptiveName = "Taunt", enabled = false });
            MyInputManager.player.controllers.maps.AddMap(map);
            Assert.False(ArrowHotkey.CanEnable(KeyCode.T, out string message));
            Assert.StartsWith("T is assigned to Taunt.", message);
        }
    }
}
