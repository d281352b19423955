using System.Linq;
using DorneTix.Pooling;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;
using Xunit;

// Jobs 21 to 25: scenery, rig helpers, the car, the pool despawner, the boss.
public class SceneryTests
{
    [Fact]
    public void AMushroomHitByAProjectileJigglesAndSqueaks()
    {
        Game.Start();
        var mushroom = Game.Operator.Find<Mushroom>();
        Game.Run(0.1f);
        var rest = mushroom.transform.rotation;
        Game.Operator.In(() =>
        {
            var projectile = new GameObject("Projectile");
            projectile.layer = LayerMask.NameToLayer("Projectile");
            projectile.AddComponent<SphereCollider>().radius = 0.1f;
            projectile.AddComponent<Rigidbody>().isKinematic = true;
            projectile.transform.position = mushroom.transform.position;
        });
        Game.Run(0.1f);
        Assert.True(mushroom.GetComponent<AudioSource>().isPlaying);
        Assert.NotEqual(rest, mushroom.transform.rotation);
        Game.Run(1);
        Assert.True(Quaternion.Angle(rest, mushroom.transform.rotation) < 1f);
    }

    [Fact]
    public void TheCarTurnsWithTheRightArrowAndDrivesWithTheUpArrow()
    {
        Game.Start();
        var car = Game.Operator.In(() => new GameObject("Car").AddComponent<CarUserControl>());
        Game.Operator.Hold(KeyCode.RightArrow);
        Game.Run(0.5f);
        Assert.True(car.transform.eulerAngles.y > 10);
        Assert.Equal(Vector3.zero, car.transform.position);
        Game.Operator.Release(KeyCode.RightArrow);
        Game.Operator.Hold(KeyCode.UpArrow);
        var heading = car.transform.forward;
        Game.Run(1);
        Assert.True(Vector3.Dot(car.transform.position, heading) > 1);
    }

    [Fact]
    public void APooledObjectGoesBackAfterItsTimeLeavingItsEffect()
    {
        Game.Start();
        Game.Run(6);
        var egg = Game.Operator.In(() => SmartPool.Spawn("Egg_Blue"));
        egg.GetComponent<Rigidbody>().useGravity = false;
        egg.transform.position = new Vector3(3, 2, 1);
        Game.Run(2.9f);
        Assert.True(egg.activeSelf);
        Game.Run(0.2f);
        Assert.False(egg.activeSelf);
        var pop = Game.Operator.FindAll<PoolObjectDespawner>().Single(d => d.name == "EggPop");
        Assert.Equal(new Vector3(3, 2, 1), pop.transform.position);
    }
}
