// Stand-in for Google VR's GvrControllerInput: the Daydream controller, one per world, at rest unless a driver sets it.
using UnityEngine;

public static class GvrControllerInput
{
    class Device
    {
        public bool isTouching, clickButton, appButtonDown;
        public Quaternion orientation = Quaternion.identity;
    }

    static Device Current { get { return World.Current.Service<Device>(); } }

    public static bool IsTouching { get { return Current.isTouching; } set { Current.isTouching = value; } }
    public static bool ClickButton { get { return Current.clickButton; } set { Current.clickButton = value; } }
    public static bool AppButtonDown { get { return Current.appButtonDown; } set { Current.appButtonDown = value; } }
    public static Quaternion Orientation { get { return Current.orientation; } set { Current.orientation = value; } }
}
