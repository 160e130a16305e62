// Stand-in for the Unity engine: application, log, scenes, addressable assets and the attributes
// that scripts carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

[assembly: InternalsVisibleTo("tests")]

namespace UnityEngine
{
    public static class Application
    {
        internal static readonly List<string> OpenedUrls = new List<string>();
        internal static bool quitRequested;

        /// <summary>The game's data folder; the host sets it.</summary>
        public static string dataPath { get; set; } = "";
        public static bool isPlaying => true;
        public static bool isFocused => true;

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log($"Opening URL: {url}");
        }

        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
    }

    public class SerializeField : Attribute { }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => Engine.Roots.Where(r => !r.persistent).ToArray();
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene();
        internal static void Loaded() => sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AsyncOperationHandle<T>
    {
        public T Result { get; internal set; }
        public event Action<AsyncOperationHandle<T>> Completed;
        internal void Complete() => Completed?.Invoke(this);
    }

    public static class Addressables
    {
        private static readonly Dictionary<object, Object> Registered = new Dictionary<object, Object>();

        /// <summary>The host's part: what a key loads.</summary>
        public static void Register(object key, Object asset) => Registered[key] = asset;

        /// <summary>Completes on the next frame with what was registered under the key.</summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var handle = new AsyncOperationHandle<T>();
            Engine.NextFrame.Add(() =>
            {
                handle.Result = Registered.TryGetValue(key, out Object asset) ? (T)(object)asset : default;
                handle.Complete();
            });
            return handle;
        }
    }
}
