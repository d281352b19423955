// Stand-in for the NGUI asset-store plug-in: the widgets (UILabel, UITexture) and tweens (TweenPosition, TweenRotation) the game uses.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    [SerializeField]
    string mText = "";
    [SerializeField]
    float mAlpha = 1f;
    bool awoken;

    public float alpha { get { return mAlpha; } set { mAlpha = value; } }

    // Prints a change made while active, as UnityEngine.UI.Text does.
    public string text
    {
        get { return mText; }
        set
        {
            if (value == mText) return;
            mText = value;
            if (awoken && gameObject.activeInHierarchy) Debug.Log("text " + name + ": " + value);
        }
    }

    void Awake()
    {
        awoken = true;
    }
}

public class UITexture : MonoBehaviour
{
    [SerializeField]
    float mAlpha = 1f;

    public float alpha { get { return mAlpha; } set { mAlpha = value; } }
}

// Moves localPosition from `from` to `to` over duration while enabled, then disables itself.
public class TweenPosition : MonoBehaviour
{
    public Vector3 from;
    public Vector3 to;
    public float duration = 1f;
    float factor;
    bool reversed;

    public void PlayReverse()
    {
        reversed = true;
        enabled = true;
    }

    void OnEnable()
    {
        if (reversed ? factor <= 0f : factor >= 1f) factor = reversed ? 1f : 0f;
    }

    void Update()
    {
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        factor = Mathf.Clamp01(factor + (reversed ? -step : step));
        transform.localPosition = Vector3.Lerp(from, to, factor);
        if (reversed ? factor > 0f : factor < 1f) return;
        reversed = false;
        enabled = false;
    }
}

public class TweenRotation : MonoBehaviour
{
}
