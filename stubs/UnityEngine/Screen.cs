// Stand-in for the Unity engine: what would be drawn. Nothing renders; cameras print when they are
// switched on and UI texts when they change, so a run can be followed on standard output.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        int changedFrame = -1;
        bool onBefore, printed;

        // Prints in a frame in which it went from off to on, not when switched off and on again.
        internal override void OnEnabledChanged()
        {
            int frame = gameObject.world.frameCount;
            if (changedFrame != frame)
            {
                changedFrame = frame;
                onBefore = !enabled;
                printed = false;
            }
            if (enabled && !onBefore && !printed)
            {
                printed = true;
                Debug.Log("camera " + name);
            }
        }
    }

    public sealed class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset;

        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        bool m_Enabled = true;
        public Material sharedMaterial;
        Material instance;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // The first read makes this renderer's own copy, as Unity does.
        public Material material
        {
            get
            {
                if (instance == null)
                {
                    instance = sharedMaterial == null ? new Material("Default-Material") : new Material(sharedMaterial);
                    instance.name += " (Instance)";
                    sharedMaterial = instance;
                }
                return instance;
            }
            set { instance = sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class ParticleSystem : Component
    {
        bool playing;

        /// <summary>
        /// Play and Stop change only this system here, while Unity's versions also play or stop
        /// child particle systems by default.
        /// </summary>
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        [SerializeField]
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                if (value == m_Text) return;
                m_Text = value;
                if (gameObject.activeInHierarchy && !gameObject.world.loading) Debug.Log("text " + name + ": " + value);
            }
        }
    }

    public class Image : Behaviour
    {
    }

    public class Scrollbar : Behaviour
    {
        /// <summary>
        /// Size is a plain field with no clamping, while Unity's Scrollbar clamps it to the range 0
        /// to 1 and redraws its handle.
        /// </summary>
        public float size;
    }
}
