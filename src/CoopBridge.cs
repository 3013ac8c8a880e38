/*
 * Reads another mod's internal static state through reflection. Initialize must run first: it
 * resolves the fields on BonkCoop types and the Hud.Font getter, caching the FieldInfo objects and
 * a delegate. The accessors then read current values on each access. Missing members throw during
 * Initialize, not at first use. Dictionaries keyed by slot supply per-player avatars, down state
 * and native HUD markers.
 */
namespace BonkCoopNavigation;

using System;
using System.Reflection;
using BonkCoop;
using TMPro;
using UnityEngine;

internal static class CoopBridge
{
    private const BindingFlags Static =
        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    private const BindingFlags Instance =
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static FieldInfo _roster, _mySlot, _go, _avatars, _down, _marks;
    private static FieldInfo _root, _label, _placed;

    private static Func<TMP_FontAsset> _font;

    internal static void Initialize()
    {
        // This local helper turns an absent field into a MissingFieldException naming the type and
        // the field.
        static FieldInfo Field(Type type, string name, BindingFlags flags) =>
            type.GetField(name, flags) ??
            throw new MissingFieldException(type.FullName, name);

        Assembly assembly = typeof(BonkCoop.Plugin).Assembly;
        // throwOnError makes an absent type throw here.
        Type Type(string name) =>
            assembly.GetType($"BonkCoop.{name}", throwOnError: true);

        _roster = Field(Type("Coop"), "Roster", Static);
        _mySlot = Field(Type("Coop"), "MySlot", Static);
        _go = Field(Type("Game"), "Go", Static);
        _avatars = Field(Type("Players"), "_avatars", Static);
        _down = Field(Type("Team"), "Down", Static);
        _marks = Field(Type("Hud"), "_marks", Static);

        // Avatar is a non-public nested type of Players; its instance fields are read from each
        // value in the avatar dictionary.
        Type avatar = Type("Players").GetNestedType(
            "Avatar",
            BindingFlags.NonPublic)
            ?? throw new TypeLoadException("BonkCoop.Players.Avatar is missing.");
        _root = Field(avatar, "Root", Instance);
        _label = Field(avatar, "Label", Instance);
        _placed = Field(avatar, "Placed", Instance);

        MethodInfo font = Type("Hud")
            .GetProperty("Font", Static)
            ?.GetGetMethod(nonPublic: true)
            ?? throw new MissingMethodException("BonkCoop.Hud.Font is missing.");
        // The getter is bound to a typed delegate, so reading Font needs no reflective Invoke.
        _font = font.CreateDelegate<Func<TMP_FontAsset>>();

        // Force immediate validation.
        _ = Roster;
        // Each read performs its cast, so a field of an unexpected type also fails here.
        _ = MySlot;
        _ = Playing;
        _ = Avatars;
        _ = Down;
        _ = Marks;
    }

    internal static Roster Roster => (Roster)_roster.GetValue(null);
    internal static byte MySlot => (byte)_mySlot.GetValue(null);
    internal static bool Playing => (bool)_go.GetValue(null);

    private static System.Collections.IDictionary Avatars =>
        (System.Collections.IDictionary)_avatars.GetValue(null);

    private static System.Collections.IDictionary Down =>
        (System.Collections.IDictionary)_down.GetValue(null);

    private static System.Collections.IDictionary Marks =>
        (System.Collections.IDictionary)_marks.GetValue(null);

    internal static TMP_FontAsset Font => _font();

    /// <summary>
    /// A slot counts as down when it is present as a key, whatever its value.
    /// </summary>
    internal static bool IsDown(byte slot) => Down.Contains(slot);

    /// <summary>
    /// An entry that is not a TextMeshProUGUI yields null.
    /// </summary>
    internal static TextMeshProUGUI NativeMarker(byte slot) =>
        Marks[slot] as TextMeshProUGUI;

    internal static bool TryAvatar(
        byte slot,
        out GameObject root,
        out TextMeshPro label)
    {
        root = null;
        label = null;
        object avatar = Avatars[slot];
        // A missing or unplaced avatar returns false with both outputs null.
        if (avatar is null || !(bool)_placed.GetValue(avatar))
        {
            return false;
        }

        root = _root.GetValue(avatar) as GameObject;
        label = _label.GetValue(avatar) as TextMeshPro;
        // Root and label are still set when an inactive root makes the result false, and label can
        // be null while true is returned.
        return root != null && root.activeInHierarchy;
    }
}
