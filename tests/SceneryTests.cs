using UnityEngine;
using Xunit;

public class SceneryTests
{
    [Fact]
    public void MushroomHitByProjectileJigglesAndPlays()
    {
        World.Reset();
        ProjectSettings.Apply();
        var world = new World("operator");
        Mushroom mushroom = null;
        GameObject projectile = null;
        world.Build(() =>
        {
            var go = new GameObject("Mushroom");
            go.AddComponent<BoxCollider>();
            go.AddComponent<AudioSource>().clip = AudioClip.Create("squeak", 44100, 1, 44100, false);
            mushroom = go.AddComponent<Mushroom>();
            projectile = new GameObject("Projectile");
            projectile.layer = LayerMask.NameToLayer("Projectile");
            projectile.AddComponent<SphereCollider>().radius = 0.1f;
            projectile.AddComponent<Rigidbody>().isKinematic = true;
            projectile.transform.position = new Vector3(0, 0, -3);
        });
        world.Step(0.1f);
        var rest = mushroom.transform.rotation;
        projectile.transform.position = Vector3.zero;
        world.Step(0.05f);
        world.Step(0.05f);
        Assert.True(mushroom.GetComponent<AudioSource>().isPlaying);
        Assert.NotEqual(rest, mushroom.transform.rotation);
        for (int i = 0; i < 20; i++) world.Step(0.05f);
        Assert.True(Quaternion.Angle(rest, mushroom.transform.rotation) < 1f);
    }
}
