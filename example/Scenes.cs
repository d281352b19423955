// The start's scenes, built in code where Unity would load them from the project: the build list
// (0 splash, 1 loading, 2 the game) and the helpers the scene builders share. Art is a blank
// placeholder: an empty GameObject, a silent clip of a few seconds, a plain material.
using System.Reflection;
using DorneTix.Networking;
using EllaTo.Utilities;
using UnityEngine;
using UnityEngine.UI;

// What differs between the devices of a run: the operator's PC or a phone, and how it connects.
public class Device
{
    /// <summary>
    /// Defaults to Host, the operator's mode; Program.Start overwrites it on each world it makes,
    /// and Program.Main picks Server with --server and Client or Lobby for the phones.
    /// </summary>
    public NetworkManager.NetworkMode mode = NetworkManager.NetworkMode.Host;
    public bool offline;
}

public static partial class Scenes
{
    public const string RoomName = "Village";
    /// <summary>
    /// Parent of everything Prefab makes; it has to be assigned before Prefab runs, because
    /// prefabs.gameObject on a null reference throws.
    /// </summary>
    static Transform prefabs;
    /// <summary>
    /// Last ID that View gave a scene view; it is pre-incremented, so the first scene view gets 1
    /// and 0 is never handed out here.
    /// </summary>
    static int sceneViewId;

    public static void Register()
    {
        // The layer names go in first, so any scene builder that looks a layer up by name finds
        // it.
        ProjectSettings.Apply();
        // The order of these Add calls sets the build indexes: Splash is 0 (what Program.Start
        // loads), Loading is 1 and Game is 2. Reordering them would change which scene each index
        // loads.
        World.BuildList.Add(new World.SceneEntry { Name = "Splash", Build = Splash });
        World.BuildList.Add(new World.SceneEntry { Name = "Loading", Build = Loading });
        World.BuildList.Add(new World.SceneEntry { Name = "Game", Build = Game });
    }

    static void Splash()
    {
        var splash = Go("Splash");
        var loader = splash.AddComponent<LoadSceneAfterTime>();
        loader.canvasToFadeInOut = splash.AddComponent<CanvasGroup>();
        // Both sources get a 6-second silent clip, so the splash has something to play for that
        // long.
        loader.audioSources = new[] { Audio(Go("Jingle", splash), 6), Audio(Go("Birdsong", splash), 6) };
        foreach (var source in loader.audioSources) source.playOnAwake = true;
        // Index 1 is Loading in the build list that Register fills.
        loader.sceneID = 1;
    }

    static void Loading()
    {
        var loading = Go("Loading");
        var loader = loading.AddComponent<LevelLoader>();
        // Index 2 is Game in the build list that Register fills.
        loader.sceneIndex = 2;
        loader.scrollBar = Go("ProgressBar", loading).AddComponent<Scrollbar>();
        loader.messageText = Go("LoadingMessage", loading).AddComponent<Text>();
        var wheel = Go("LoadingWheel", loading);
        wheel.AddComponent<RectTransform>();
        loader.loadingWheel = wheel.AddComponent<Image>();
        loader.loadingMessages.AddRange(new[] { "Counting eggs", "Oiling the wheels", "Waking the bunnies" });
    }

    static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        // Passing false keeps the local transform, so the position set next is relative to the
        // parent rather than to the world.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static GameObject Prefab(string name)
    {
        return Go(name, prefabs.gameObject);
    }

    static AudioClip Clip(string name, float seconds = 3)
    {
        // The sample count is seconds times 44100, mono at 44.1 kHz and not streamed; for example,
        // 6 s gives 264600 samples.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static AudioSource Audio(GameObject go, float seconds = 2)
    {
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip(go.name, seconds);
        return source;
    }

    static PhotonView View(GameObject go, bool scene = true)
    {
        var view = go.AddComponent<PhotonView>();
        // With scene false, viewID stays 0; PhotonClient.Setup gives network-instantiated objects
        // their IDs when they spawn.
        if (scene) view.viewID = ++sceneViewId;
        return view;
    }

    static T Scene<T>(GameObject go) where T : Component
    {
        View(go);
        return go.AddComponent<T>();
    }

    static Camera Cam(string name, GameObject parent, float x, float y, float z, Vector3 look, bool listener = true)
    {
        var go = Go(name, parent, x, y, z);
        // Runs after Go has placed the object, because LookAt turns it from its current position
        // toward the point.
        go.transform.LookAt(look);
        var cam = go.AddComponent<Camera>();
        cam.enabled = false;
        if (listener) go.AddComponent<AudioListener>().enabled = false;
        return cam;
    }

    static Text Label(string name, GameObject parent)
    {
        return Go(name, parent).AddComponent<Text>();
    }

    static BoxCollider Box(GameObject go, float sx, float sy, float sz, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(sx, sy, sz);
        box.isTrigger = trigger;
        return box;
    }

    // A private [SerializeField] that the scene sets, as the inspector would.
    static void Set(object target, string field, object value)
    {
        // GetField sees only the runtime type's own private fields, not private fields of a base
        // class; a name it can't find gives null, and SetValue then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
