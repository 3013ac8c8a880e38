// Stand-in for BonkCoop.dll, the co-op plug-in whose state BonkCoopNavigation reads through
// reflection. It holds exactly the members that CoopBridge.Initialize looks up, under those names
// and types, plus Players.Place, which puts a player's avatar in the world as BonkCoop does when
// a player spawns, and Coop.Leave, which ends the session.

using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace BonkCoop
{
    /// <summary>BonkCoop's plug-in class; the bridge finds the assembly through it.</summary>
    public sealed class Plugin { }

    /// <summary>The slots in the session, in the order they joined.</summary>
    public sealed class Roster : IEnumerable<byte>
    {
        private readonly List<byte> _slots = new();

        internal void Add(byte slot)
        {
            if (!_slots.Contains(slot)) _slots.Add(slot);
        }

        public IEnumerator<byte> GetEnumerator() => _slots.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Coop
    {
        public static Roster Roster = new();
        /// <summary>The slot of this machine's own player.</summary>
        public static byte MySlot;

        /// <summary>Forgets the session's slots, avatars, marks and downed players, as leaving it does.</summary>
        public static void Leave()
        {
            Roster = new Roster();
            MySlot = 0;
            Game.Go = false;
            Team.Down.Clear();
            Players._avatars.Clear();
            Hud._marks.Clear();
        }
    }

    public static class Game
    {
        /// <summary>True while a run is playing.</summary>
        public static bool Go;
    }

    public static class Team
    {
        /// <summary>The slots that are down, each with the time it went down.</summary>
        public static Dictionary<byte, float> Down = new();
    }

    public static class Hud
    {
        internal static readonly Dictionary<byte, TextMeshProUGUI> _marks = new();
        public static TMP_FontAsset Font { get; } = new() { name = "BonkCoop HUD font" };
    }

    public static class Players
    {
        internal sealed class Avatar
        {
            public GameObject Root;
            public TextMeshPro Label;
            public bool Placed;
        }

        internal static readonly Dictionary<byte, Avatar> _avatars = new();

        /// <summary>
        /// Puts the slot's avatar at the position, with its name label above it and its HUD mark,
        /// and lists the slot in the roster; an avatar placed before moves.
        /// </summary>
        public static void Place(byte slot, Vector3 position, string name)
        {
            if (!_avatars.TryGetValue(slot, out Avatar avatar))
            {
                avatar = _avatars[slot] = new Avatar { Root = new GameObject($"Player {slot}") };
                avatar.Label = new GameObject("Name").AddComponent<TextMeshPro>();
                avatar.Label.transform.SetParent(avatar.Root.transform, false);
                avatar.Label.font = Hud.Font;
                TextMeshProUGUI mark = new GameObject($"Mark {slot}").AddComponent<RectTransform>().gameObject
                    .AddComponent<TextMeshProUGUI>();
                mark.rectTransform.sizeDelta = new Vector2(200f, 40f);
                mark.font = Hud.Font;
                Hud._marks[slot] = mark;
            }
            avatar.Root.transform.position = position;
            avatar.Label.transform.position = position + new Vector3(0f, 2f, 0f);
            avatar.Label.text = Hud._marks[slot].text = name;
            avatar.Placed = true;
            Coop.Roster.Add(slot);
        }
    }
}
