// Stand-in for the game's own global classes (its Assembly-CSharp), which ship with the game only.
// It holds only what the plug-in, the example and the tests call.

using Rewired;
using TMPro;
using UnityEngine;

/// <summary>The game's input manager, which holds its Rewired player once input is set up.</summary>
public static class MyInputManager
{
    public static Player player;
}

/// <summary>The game's settings menu, active while it is open.</summary>
public sealed class Settings : MonoBehaviour
{
    public static Settings Instance;
    /// <summary>The prefab of the menu's enum control, whose value text has the menu's font.</summary>
    public GameObject enumPrefab;
}

public sealed class EnumSetting : MonoBehaviour
{
    public TextMeshProUGUI valueText;
}
