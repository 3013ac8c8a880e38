// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems) and for
// TextMeshPro, which ship with the game and no registry serves. It holds only what the plug-in,
// the example and the tests call, and it renders nothing: objects live in one list, and Engine
// runs frames by calling Update and then LateUpdate, as Unity's player loop does.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Live = new();
        public Object() => Live.Add(this);
        public string name { get; set; } = "";

        /// <summary>Destroys at once, where Unity waits for the end of the frame; a game object takes its components and children along.</summary>
        public static void Destroy(Object obj)
        {
            Live.Remove(obj);
            if (obj is Component component) component.gameObject.Components.Remove(component);
            if (obj is not GameObject gameObject) return;
            foreach (Component part in gameObject.Components.ToArray()) Destroy(part);
            foreach (Transform child in Live.OfType<Transform>().Where(t => t.parent == gameObject.transform).ToArray())
                Destroy(child.gameObject);
        }

        /// <summary>The stand-in loads no scenes, so every object already outlives them.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Game objects and components count only while active in the hierarchy, unless includeInactive.</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            Live.OfType<T>().Where(o => includeInactive || o switch
            {
                GameObject gameObject => gameObject.activeInHierarchy,
                Component component => component.gameObject.activeInHierarchy,
                _ => true,
            }).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;
        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        /// <summary>A RectTransform takes the place of the plain Transform, as in Unity.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Components injected into IL2CPP are built around a native pointer, which the stand-in has not.
            T component = typeof(T).GetConstructor(new[] { typeof(IntPtr) }) is ConstructorInfo native
                ? (T)native.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance<T>();
            component.gameObject = this;
            if (component is Transform replacement && transform != null)
            {
                Destroy(transform);
                transform = replacement;
            }
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) { }
    }

    /// <summary>Position and angles are the world's; a parent only decides what is active.</summary>
    public class Transform : Component
    {
        public Transform parent { get; private set; }
        public Vector3 position;
        public Vector3 eulerAngles;
        public void SetParent(Transform parent, bool worldPositionStays) => this.parent = parent;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, sizeDelta, offsetMin, offsetMax, anchoredPosition;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    /// <summary>Unity's values, for the keys a player is likely to pick.</summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new();
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    public sealed class Camera : Component
    {
        private const float FieldOfView = 60f;

        /// <summary>The first active camera, where Unity takes the one tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        /// <summary>
        /// A plain perspective projection of a camera that looks along +Z, with a vertical field of
        /// view of 60° and the screen's aspect. A point behind the camera comes out mirrored, with
        /// a negative depth, as in Unity.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float depth = position.z - eye.z;
            float halfHeight = MathF.Tan(FieldOfView * MathF.PI / 360f) * depth;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(0.5f + (position.x - eye.x) / (2f * halfWidth),
                0.5f + (position.y - eye.y) / (2f * halfHeight), depth);
        }
    }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public enum RenderMode { ScreenSpaceOverlay }

    /// <summary>Not Unity's: the stand-in's own player loop, which a host runs frame by frame.</summary>
    public static class Engine
    {
        private static readonly HashSet<KeyCode> Pressed = new();

        /// <summary>The key goes down in the next frame, as if pressed between two frames.</summary>
        public static void Press(KeyCode key) => Pressed.Add(key);

        /// <summary>Time moves on, every active MonoBehaviour gets Update and then every one LateUpdate, and the frame's key presses end.</summary>
        public static void RunFrame(float seconds)
        {
            Time.unscaledTime += seconds;
            Input.Down.UnionWith(Pressed);
            Pressed.Clear();
            Call("Update");
            Call("LateUpdate");
            Input.Down.Clear();
        }

        private static void Call(string message)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class Image : MonoBehaviour
    {
        public Color color;
        public bool raycastTarget = true;
    }

    public sealed class InputField : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject;
    }
}

namespace TMPro
{
    using UnityEngine;

    public sealed class TMP_FontAsset : Object { }

    public enum TextAlignmentOptions { Center }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public bool richText = true;
        public bool raycastTarget = true;
        public string text = "";
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    /// <summary>Text in the world.</summary>
    public sealed class TextMeshPro : TMP_Text { }

    /// <summary>Text on a canvas, as HUD.</summary>
    public sealed class TextMeshProUGUI : TMP_Text { }

    public sealed class TMP_InputField : MonoBehaviour { }
}
