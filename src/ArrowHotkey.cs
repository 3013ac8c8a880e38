/*
 * Decides whether a teammate-navigation hotkey may be enabled. It reports whether a UI text field
 * currently holds focus. It also scans the Rewired player's enabled keyboard maps for an enabled
 * binding on the same key, and returns a user-facing message explaining any refusal. Both methods
 * are static and keep no state.
 */
namespace BonkCoopNavigation;

using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Rewired;

internal static class ArrowHotkey
{
    internal static bool EditingText()
    {
        EventSystem events = EventSystem.current;
        // With no event system or nothing selected, no text entry can be in progress.
        if (events == null || events.currentSelectedGameObject == null) return false;
        GameObject selected = events.currentSelectedGameObject;
        // Both TextMeshPro and legacy uGUI input fields count as editing text.
        return selected.GetComponent<TMP_InputField>() != null ||
               selected.GetComponent<UnityEngine.UI.InputField>() != null;
    }

    internal static bool CanEnable(KeyCode key, out string message)
    {
        try
        {
            // The player is read only after Rewired reports ready; otherwise it stays null and the
            // key is refused.
            Player candidate = ReInput.isReady ? MyInputManager.player : null;
            if (candidate is null)
            {
                message = "Game bindings are not ready. Try the teammate toggle again in a moment.";
                return false;
            }

            var maps = new Il2CppSystem.Collections.Generic.List<ControllerMap>();
            candidate.controllers.maps.GetAllMaps(ControllerType.Keyboard, maps);
            for (var mapIndex = 0; mapIndex < maps.Count; mapIndex++)
            {
                ControllerMap map = maps[mapIndex];
                if (!map.enabled) continue;

                var elements = map.AllMaps;
                int count = map.elementMapCount;
                // Iterates elementMapCount entries of AllMaps for each enabled map.
                for (var elementIndex = 0; elementIndex < count; elementIndex++)
                {
                    ActionElementMap binding = elements[elementIndex];
                    // The first enabled element bound to the key refuses it. Disabled maps or
                    // elements never block, so a key bound only there is accepted.
                    if (binding.enabled && binding.keyCode == key)
                    {
                        message =
                            $"{key} is assigned to {binding.actionDescriptiveName}.\n" +
                            "Change Navigation > ToggleArrowsKey in the mod config.";
                        return false;
                    }
                }
            }

            message = string.Empty;
            return true;
        }
        catch (Exception error)
        {
            // Any exception refuses the key instead of enabling it, and the reason is logged as a
            // warning.
            Plugin.Instance.Log.LogWarning($"Could not check arrow key bindings: {error.Message}");
            message = "Could not check game bindings; teammate navigation remains off. See LogOutput.log.";
            return false;
        }
    }
}
