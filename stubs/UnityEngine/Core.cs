// Stand-in for the Unity engine: time, input, logging, scenes, layers, yield instructions,
// attributes and the few global settings the game touches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float time { get { return (float)now; } }
    }

    public enum KeyCode
    {
        None, Backspace, Space, LeftShift, UpArrow, DownArrow, LeftArrow, RightArrow,
        Alpha1, Alpha2, Alpha3, Alpha4, A, B, C, D, H, L, P, R, S, T, V, W, X,
        F1, F2, F3, F4, F5, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static World W { get { return World.Current; } }

        public static bool GetKey(KeyCode key)
        {
            return W.held.Contains(key) || W.pressed.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return W.down.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            // Unity ramps keyboard axes by the Input Manager's sensitivity and gravity. Here an
            // axis jumps straight to -1, 0 or 1, so holding D and A together gives 1 - 1 = 0.
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
            }
            throw new ArgumentException("Input axis " + axisName + " is not set up");
        }

        static float Axis(KeyCode a, KeyCode b)
        {
            return GetKey(a) || GetKey(b) ? 1f : 0f;
        }
    }

    public static class Debug
    {
        static void Print(string kind, object message)
        {
            Console.WriteLine((World.Current == null ? "" : World.Current.Name + ": ") + kind + message);
        }

        public static void Log(object message)
        {
            Print("", message);
        }

        public static void LogWarning(object message)
        {
            Print("warning: ", message);
        }

        public static void LogError(object message)
        {
            Print("error: ", message);
        }

        public static void LogException(Exception exception)
        {
            // Only the first line of the stack trace is printed, where Unity logs the whole trace.
            var frame = (exception.StackTrace ?? "").Split('\n').FirstOrDefault();
            Print("exception: ", exception.GetType().Name + ": " + exception.Message + " " + (frame ?? "").Trim());
        }
    }

    public struct LayerMask
    {
        // Project settings: Unity's built-in layers; the start adds the project's own.
        public static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        public static int NameToLayer(string layerName)
        {
            int layer;
            return Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Shader
    {
        public static int globalMaximumLOD = int.MaxValue;
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>
        /// Gizmo calls draw nothing here. Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A scene load that takes LoadSeconds of simulated time: progress rises to 0.9, then the scene loads.
    public class AsyncOperation : YieldInstruction
    {
        internal const float LoadSeconds = 3f;
        internal int scene;
        internal double started;
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : Mathf.Min(0.9f, 0.9f * (float)(Time.now - started) / LoadSeconds); } }
        internal bool loaded { get { return Time.now - started >= LoadSeconds - 1e-6; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class SpaceAttribute : Attribute
    {
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class MultilineAttribute : Attribute
    {
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type;

        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        static int IndexOf(string sceneName)
        {
            int index = World.BuildList.FindIndex(s => s.Name == sceneName);
            // Unity logs an error and loads nothing for a scene that is not in the build list.
            // This stub throws instead.
            if (index < 0) throw new ArgumentException("Scene " + sceneName + " is not in the build list");
            return index;
        }

        public static Scene GetActiveScene()
        {
            return World.Current.scene;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            World.Current.pendingScene = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(IndexOf(sceneName));
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var w = World.Current;
            w.pendingAsync = new AsyncOperation { started = Time.now, scene = sceneBuildIndex };
            return w.pendingAsync;
        }
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : Behaviour
    {
    }
}
