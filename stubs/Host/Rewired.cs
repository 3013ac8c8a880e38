// Stand-in for Rewired, the game's input library, and for the IL2CPP proxies of the .NET list
// types that its API hands over (Il2CppSystem.Collections.Generic). It holds only what the
// plug-in, the example and the tests call.

using UnityEngine;

namespace Il2CppSystem.Collections.Generic
{
    public interface IList<T>
    {
        T this[int index] { get; }
    }

    public sealed class List<T> : IList<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new();
        public int Count => _items.Count;
        public T this[int index] => _items[index];
        public void Add(T item) => _items.Add(item);
    }
}

namespace Rewired
{
    using Il2CppSystem.Collections.Generic;

    public static class ReInput
    {
        public static bool isReady { get; set; }
    }

    public enum ControllerType { Keyboard }

    public sealed class Player
    {
        public ControllerHelper controllers { get; } = new();

        public sealed class ControllerHelper
        {
            public MapHelper maps { get; } = new();

            public sealed class MapHelper
            {
                private readonly System.Collections.Generic.List<ControllerMap> _maps = new();
                public void AddMap(ControllerMap map) => _maps.Add(map);

                /// <summary>Adds every map, enabled or not, to the results: the stand-in has keyboard maps only.</summary>
                public void GetAllMaps(ControllerType controllerType, List<ControllerMap> results)
                {
                    foreach (ControllerMap map in _maps) results.Add(map);
                }
            }
        }
    }

    public sealed class ControllerMap
    {
        public bool enabled = true;
        public List<ActionElementMap> AllMaps { get; } = new();
        public int elementMapCount => AllMaps.Count;
    }

    /// <summary>One binding of a map: a key to an action.</summary>
    public sealed class ActionElementMap
    {
        public KeyCode keyCode;
        public string actionDescriptiveName;
        public bool enabled = true;
    }
}
