// The project's settings, as Unity keeps them beside the scenes: the layers of the game's own.
using UnityEngine;

public static class ProjectSettings
{
    public static void Apply()
    {
        LayerMask.Layers["Projectile"] = 8;
        LayerMask.Layers["Enemy"] = 9;
        LayerMask.Layers["Eggs"] = 10;
        LayerMask.Layers["FactoryFloor"] = 11;
    }
}
