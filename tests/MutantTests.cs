/*
 * Tests of shooting, mutants, bomb barrels, the boss laser, victory and reset, each built on
 * Game.Start worlds and stepped at 60 frames per second. Helpers at the end shape the start:
 * SeatedPhone gives a Server-mode operator with one seated phone player, Started gives a Host
 * operator already InGame after optional character cycles, and FirstThrow runs a thrower up to its
 * first throw. Spawn always instantiates through PhotonNetwork inside the operator's world. Active
 * filters a world's objects by name and activeInHierarchy, which is how pooled objects count as
 * present or gone.
 */
using System.Collections.Generic;
using System.Linq;
using DorneTix.Networking;
using DorneTix.PathFinding;
using EllaTo.EasterSquad;
using UnityEngine;
using Xunit;

// Jobs 10 to 17: shooting; mutants spawning, walking, throwing, being hit; bomb barrels; the boss laser; victory and reset.
public class MutantTests
{
    [Fact]
    public void TheSpawnerTakesMutantsFromThePoolsUntilTheirStockIsEmpty()
    {
        // F5 is followed by 3600 frames. FindAll returns active objects only, so six active
        // Mutant_Large must exist while the pool's stock is 0.
        Game.Start();
        Assert.True(Game.RunUntil(() => Game.Operator.Find<GameManager>() != null, 10));
        var output = Game.Output(() =>
        {
            Game.Operator.Press(KeyCode.F5);
            Game.Run(60);
        });
        var large = Game.Operator.In(() => SmartPool.GetPoolByName("Mutant_Large"));
        Assert.Equal(0, large.InStock);
        Assert.Equal(6, Game.Operator.FindAll<MutantCollision>().Count(m => m.name == "Mutant_Large"));
        Assert.DoesNotContain("pool gave no", output);
    }

    [Fact]
    public void AHeldClickFiresTheSeatedPlayersGunWithRecoilAndShotsThatFlyForTheirLifetime()
    {
        var phone = SeatedPhone();
        var muzzle = Player(phone).GetComponentInChildren<NetworkProjectileEmitterPoint>().transform;
        // After 3 frames of holding, the gun's parent has recoiled back to a local z between -0.05
        // and -0.03.
        phone.Hold(KeyCode.Mouse0);
        Game.Run(0.05f);
        Assert.InRange(muzzle.parent.localPosition.z, -0.05f, -0.03f);
        Game.Run(0.95f);
        phone.Release(KeyCode.Mouse0);
        // Shots are sorted farthest first. The oldest, fired about a second ago, is 19 to 20.5 m
        // out, consistent with about 20 m per second; neighbours about 5 m apart then mean one
        // shot every quarter second.
        var shots = Active(phone, "Projectile").Select(s => s.transform).OrderByDescending(s => Vector3.Distance(s.position, muzzle.position)).ToArray();
        Assert.InRange(shots.Length, 4, 5);
        // The operator must hold as many active projectiles as the phone.
        Assert.Equal(shots.Length, Active(Game.Operator, "Projectile").Length);
        Assert.InRange(Vector3.Distance(shots[0].position, muzzle.position), 19, 20.5f);
        for (int i = 1; i < shots.Length; i++)
            Assert.InRange(Vector3.Distance(shots[i - 1].position, shots[i].position), 4.6f, 5.4f);
        Assert.All(shots, s => Assert.InRange(Vector3.Angle(s.forward, muzzle.forward), 0, 1.5f));
        // After 18 more frames the recoil is back at 0. All shots are gone from both worlds within
        // about 3.1 s of the first, which is 0.05 + 0.95 + 0.3 + 1.8.
        Game.Run(0.3f);
        Assert.Equal(0, muzzle.parent.localPosition.z, 4);
        Game.Run(1.8f);
        Assert.Empty(Active(phone, "Projectile"));
        Assert.Empty(Active(Game.Operator, "Projectile"));
    }

    [Fact]
    public void ADaydreamClickAimedAtTheGroundLeavesAnImpactThere()
    {
        var phone = SeatedPhone();
        var muzzle = Player(phone).GetComponentInChildren<NetworkProjectileEmitterPoint>().transform;
        // After the aim command for phone1 and 12 frames, the click is held through
        // GvrControllerInput for exactly one frame, then released.
        Program.Run(new[] { "phone1", "aim", "60", "0" });
        Game.Run(0.2f);
        phone.In(() => GvrControllerInput.ClickButton = true);
        Game.Run(1f / 60);
        phone.In(() => GvrControllerInput.ClickButton = false);
        Game.Run(0.5f);
        // Single requires exactly one impact on the phone. It must lie within 0.2 of y 0 and 0.6
        // to 1.2 along x from the muzzle, with no projectile left.
        var impact = Active(phone, "Impact").Single().transform.position;
        Assert.InRange(impact.y, -0.2f, 0.2f);
        Assert.InRange(impact.x - muzzle.position.x, 0.6f, 1.2f);
        Assert.Empty(Active(phone, "Projectile"));
        Assert.Single(Active(Game.Operator, "Impact"));
    }

    // Chick and Lamb: a click fires the character's burst; another within its fire rate is refused.
    [Theory]
    [InlineData(1, 3, 0.1f, 2f, 0.6f)]
    [InlineData(2, 5, 0f, 6f, 0.8f)]
    public void EachCharacterFiresItsBurstWithItsIntervalSpreadAndFireRate(int cycles, int burst, float interval, float spread, float rate)
    {
        // Started(1) gives the Chick and Started(2) the Lamb, as in the comment above.
        Started(cycles);
        var muzzle = Player(Game.Operator).GetComponentInChildren<NetworkProjectileEmitterPoint>().transform;
        Game.Operator.Press(KeyCode.Mouse0);
        Game.Run(0.5f);
        var fired = Active(Game.Operator, "Projectile");
        var shots = fired.Select(s => s.transform).OrderBy(s => Vector3.Distance(s.position, muzzle.position)).ToArray();
        Assert.Equal(burst, shots.Length);
        // Shots in a burst leave interval seconds apart, so their distances differ by 20 ×
        // interval ± 0.4. With 0.1 that is 1.6 to 2.4 m; with 0, all shots leave together.
        for (int i = 1; i < burst; i++)
            Assert.InRange(Vector3.Distance(shots[i].position, muzzle.position) - Vector3.Distance(shots[i - 1].position, muzzle.position), 20 * interval - 0.4f, 20 * interval + 0.4f);
        var angles = shots.Select(s => Vector3.Angle(s.forward, muzzle.forward)).ToArray();
        Assert.All(angles, a => Assert.InRange(a, 0, spread * 1.5f));
        // At least one angle must exceed 0.1°, so a burst fired with no spread fails.
        Assert.Contains(angles, a => a > 0.1f);
        // The second click at 0.5 s falls inside the rate (0.6 or 0.8) and adds nothing. The third
        // lands at rate + 0.1 s, for example 0.7 s for the Chick, and fires.
        Game.Operator.Press(KeyCode.Mouse0);
        Game.Run(rate - 0.4f);
        Assert.Empty(Active(Game.Operator, "Projectile").Except(fired));
        Game.Operator.Press(KeyCode.Mouse0);
        Game.Run(0.05f);
        Assert.NotEmpty(Active(Game.Operator, "Projectile").Except(fired));
    }

    [Fact]
    public void TheRobotsGunAimsAtTheNearestMutantAndFiresByItself()
    {
        // Three cycles give the character whose gun is a PlayerAI. The two mutants sit about 5.14
        // m and 8.57 m from the gun.
        Started(3);
        var gun = Game.Operator.Find<PlayerAI>().transform;
        var near = Spawn("Mutant_Large_Factory", gun.position + new Vector3(3, -1.2f, 4)).transform;
        Spawn("Mutant_Large_Factory", gun.position + new Vector3(-6, -1.2f, -6));
        Game.Run(0.5f);
        // After 30 frames the gun must point within 1° of the nearer mutant's position raised 1 m
        // and moved 1 m along its forward. It must then fire within 5 s with no input.
        Assert.InRange(Vector3.Angle(gun.forward, near.position + Vector3.up + near.forward - gun.position), 0, 1);
        Assert.True(Game.RunUntil(() => Active(Game.Operator, "Projectile").Length > 0, 5));
    }

    [Fact]
    public void AMutantWalksAPathOfTheCurrentGroupFromItsShakingBush()
    {
        Ready(Game.Start());
        Game.Operator.Find<PathManager>().pathGroup = 3;
        var mutant = Spawn("Mutant_Large").transform;
        // The mutant's path is found as the one whose first point is where the spawn put it, at
        // the origin, and it must belong to the group just set.
        var path = Game.Operator.FindAll<Path>().Single(p => p.pathPoints[0].position == mutant.position);
        Assert.Equal(3, path.pathGroup);
        Game.Run(0.1f);
        Assert.True(path.bushStart.GetComponent<AudioSource>().isPlaying);
        var next = path.pathPoints[1].position;
        var before = Vector3.Distance(mutant.position, next);
        // After 120 frames the mutant is more than 2 m closer to point 1 and faces it within 10°.
        // The end bush must still be silent.
        Game.Run(2);
        Assert.True(Vector3.Distance(mutant.position, next) < before - 2);
        Assert.InRange(Vector3.Angle(mutant.forward, next - mutant.position), 0, 10);
        Assert.False(path.bushEnd.GetComponent<AudioSource>().isPlaying);
    }

    // Mutant_Large returns to its path's start; Mutant_Mid goes back to its pool.
    [Theory]
    [InlineData("Mutant_Large", true)]
    [InlineData("Mutant_Mid", false)]
    public void AtItsPathsEndAMutantShakesTheBushThenTurnsBackOrLeaves(string name, bool returns)
    {
        Ready(Game.Start());
        var mutant = Spawn(name);
        var path = Game.Operator.FindAll<Path>().Single(p => p.pathPoints[0].position == mutant.transform.position);
        var end = path.pathPoints[2].position;
        // When the end bush starts, the Large is still active and the Mid is already gone. 180
        // frames later the Large must be more than 1.5 m from the end point.
        Assert.True(Game.RunUntil(() => path.bushEnd.GetComponent<AudioSource>().isPlaying, 20));
        Assert.Equal(returns, mutant.activeSelf);
        Game.Run(3);
        Assert.Equal(returns, mutant.activeSelf && Vector3.Distance(mutant.transform.position, end) > 1.5f);
    }

    // A factory mutant (it does not snap to its path's start) back from the pool after its path's end walks a path again.
    [Fact]
    public void AFactoryMutantBackFromThePoolAfterItsPathsEndWalksAgain()
    {
        Ready(Game.Start());
        var pool = Game.Operator.In(() => SmartPool.GetPoolByName("Mutant_Large_Factory"));
        // This spot is not a path start.
        var at = new Vector3(6, 0, -9);
        var first = Spawn("Mutant_Large_Factory", at);
        var output = Game.Output(() =>
        {
            Assert.True(Game.RunUntil(() => !first.activeSelf, 20));
            var again = first;
            // The loop count is read once, so it spawns as many mutants as the pool holds and
            // drains it. The last one out must be first itself, returned to the pool when it went
            // inactive.
            for (int i = pool.InStock; i > 0; i--)
                again = Spawn("Mutant_Large_Factory", at);
            Assert.Same(first, again);
            Game.Run(1);
            // Within 60 frames it must have moved 0.5 to 3 m from the spawn point, and no
            // exception may have been printed meanwhile.
            Assert.InRange(Vector3.Distance(first.transform.position, at), 0.5f, 3);
        });
        Assert.DoesNotContain("exception:", output);
    }

    [Fact]
    public void AMiniMutantWalksStraightOnInTheHeadingItWasGiven()
    {
        Ready(Game.Start());
        var mini = Spawn("Mutant_Mini", new Vector3(0, 0, 5)).transform;
        var heading = mini.forward;
        // The mini spawns with the identity rotation, yet its heading must be 1° to 150° off
        // forward, so it has been given its own direction.
        Assert.InRange(Vector3.Angle(heading, Vector3.forward), 1, 150);
        Game.Run(1);
        var walked = mini.position - new Vector3(0, 0, 5);
        Assert.InRange(walked.magnitude, 1, 2.5f);
        Assert.InRange(Vector3.Angle(walked, heading), 0, 1);
    }

    [Fact]
    public void APlayerControlledMutantWalksTurnsAndJumpsWithTheKeysAndStandsOnTheGround()
    {
        Ready(Game.Start());
        var mutant = Spawn("Mutant_Large");
        var control = mutant.GetComponent<NetworkCharacterControllerBase>();
        var animator = mutant.GetComponent<Animator>();
        var body = mutant.transform;
        control.playerControlled = true;
        // Lifted 2 m, the mutant must be back at y 0 and grounded within 30 frames.
        body.position += Vector3.up * 2;
        Game.Run(0.5f);
        Assert.Equal(0, body.position.y, 3);
        Assert.True(control.IsGrounded);
        var start = body.position;
        Game.Operator.Hold(KeyCode.UpArrow);
        Game.Run(1);
        Game.Operator.Release(KeyCode.UpArrow);
        // A second of UpArrow must carry it more than 1 m along its forward, with LocomotionSpeed
        // between 0.8 and 1.6.
        Assert.True(Vector3.Dot(body.position - start, body.forward) > 1);
        Assert.InRange(animator.GetFloat("LocomotionSpeed"), 0.8f, 1.6f);
        var heading = body.forward;
        Game.Operator.Hold(KeyCode.RightArrow);
        Game.Run(0.5f);
        Game.Operator.Release(KeyCode.RightArrow);
        Assert.InRange(Vector3.Angle(heading, body.forward), 45, 180);
        // Euler(0, 90, 0) turns the old heading to its right. A positive dot product means
        // RightArrow turned it right, by 45° to 180°, with LocomotionSpeed near 0 while it turns.
        Assert.True(Vector3.Dot(body.forward, Quaternion.Euler(0, 90, 0) * heading) > 0);
        Assert.InRange(animator.GetFloat("LocomotionSpeed"), 0, 0.05f);
        // Space must set Jump and the jump sound and lift it above 0.3 m within 36 frames. After
        // 120 more frames it is back at y 0.
        Game.Operator.Press(KeyCode.Space);
        Game.Run(0.6f);
        Assert.True(animator.GetBool("Jump"));
        Assert.True(control.jumpAudio.isPlaying);
        Assert.True(body.position.y > 0.3f);
        Game.Run(2);
        Assert.Equal(0, body.position.y, 3);
    }

    [Fact]
    public void APathOfOnePointIsLoggedAndItsMutantStaysThere()
    {
        Ready(Game.Start());
        Game.Operator.Find<PathManager>().pathGroup = 4;
        foreach (var path in Game.Operator.FindAll<Path>().Where(p => p.pathGroup == 4))
            path.pathPoints.RemoveRange(1, 2);
        var at = Vector3.zero;
        GameObject mutant = null;
        var output = Game.Output(() =>
        {
            mutant = Spawn("Mutant_Large");
            at = mutant.transform.position;
            Game.Run(2);
        });
        // The pattern accepts the error for Path12, Path13 or Path14.
        Assert.Matches(@"operator: error: Path \[Path1[234]\] has only one point!", output);
        Assert.DoesNotContain("exception:", output);
        Assert.True(mutant.activeSelf);
        Assert.InRange(Vector3.Distance(at, mutant.transform.position), 0, 1);
    }

    [Fact]
    public void AThrowerStopsToThrowTwiceAtAPlayerInRangeThenWalksOn()
    {
        var (thrower, throws, spawned, watch) = FirstThrow();
        var chocolate = Active(Game.Operator, "Chocolate").Single().transform;
        // The chocolate must head within 5° of the operator's player, and the first throw must
        // come at least 2.5 s after the spawn.
        Assert.InRange(Vector3.Angle(chocolate.forward, Player(Game.Operator).transform.position - thrower.position), 0, 5);
        Assert.True(throws[0].time - spawned >= 2.5f);
        // Once the first throw is past, watch no longer moves the player, but it stays where it
        // was last put. The run ends 3.5 s after a second throw, or at 10 s.
        Game.RunUntil(() => { watch(); return throws.Count == 2 && Time.time > throws[1].time + 3.5f; }, 10);
        Assert.Equal(2, throws.Count);
        // The throws are 1.95 to 2.05 s apart and from the same spot within 0.3 m. The thrower
        // then ends more than 1 m from that spot.
        Assert.InRange(throws[1].time - throws[0].time, 1.95f, 2.05f);
        Assert.InRange(Vector3.Distance(throws[0].at, throws[1].at), 0, 0.3f);
        Assert.True(Vector3.Distance(throws[1].at, thrower.position) > 1);
    }

    [Fact]
    public void AThrowerWhosePlayerLeavesItsRangeGivesUpAndWalksOn()
    {
        var (thrower, throws, _, watch) = FirstThrow();
        // The player is put 10 m behind the thrower. For 150 frames no second throw may come, and
        // the thrower must walk off.
        Player(Game.Operator).transform.position = thrower.position - thrower.forward * 10;
        Game.RunUntil(() => { watch(); return false; }, 2.5f);
        Assert.Single(throws);
        Assert.True(Vector3.Distance(throws[0].at, thrower.position) > 1);
    }

    [Fact]
    public void AShotMutantDiesWithAnEffectDropsItsEggAndMinisAndScoresOnTheDisplays()
    {
        var phone = SeatedPhone();
        var mutant = Spawn("Mutant_Large");
        Game.Run(0.5f);
        // The phone aims at its own copy of the operator's mutant, 0.6 m ahead of it and 1 m up.
        // The operator's original must go inactive within 90 frames.
        var copy = phone.FindAll<MutantCollision>().Single(m => m.name == "Mutant_Large").transform;
        Aim(phone, copy.position + copy.forward * 0.6f + Vector3.up);
        phone.Press(KeyCode.Mouse0);
        Assert.True(Game.RunUntil(() => !mutant.activeSelf, 1.5f));
        Game.Run(0.1f);
        foreach (var world in World.All)
        {
            Assert.Single(Active(world, "MutantDeath"));
            // Every world shows one death effect, exactly one egg of either colour, and one to
            // three minis.
            Assert.Single(Active(world, "Egg_Blue").Concat(Active(world, "Egg_Gold")));
            Assert.InRange(Active(world, "Mutant_Mini").Length, 1, 3);
        }
        // In Server mode Players[0] is the phone's player, the only one.
        var score = Ready(Game.Operator).Players[0].playerScoreData;
        Assert.Equal((100, 1, 1), (score.totalScore, score.mutantsKilled_LargeCarrier, score.eggsSaved));
        Game.Run(2);
        foreach (var world in World.All)
        {
            // Named also finds inactive objects, so the displays are checked however they are
            // shown.
            Assert.Equal("000100", world.Named("Score1").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("X 00001", world.Named("LargeCarriers1").GetComponent<UnityEngine.UI.Text>().text);
        }
    }

    [Fact]
    public void EachMutantTypeScoresItsOwnPointsAndEggsForItsKiller()
    {
        var game = Ready(Game.Start());
        var score = game.Players[0].playerScoreData;
        foreach (var (name, points, eggs) in new[] { ("Mutant_Large_Factory", 100, 1), ("Mutant_Large_Thrower", 125, 0), ("Mutant_Mid", 75, 1), ("Mutant_Mini", 150, 0) })
        {
            var (total, saved) = (score.totalScore, score.eggsSaved);
            var mutant = Spawn(name, new Vector3(0, 0, 5)).GetComponent<MutantCollision>();
            // Explode is called with Players[0]'s owner id, so each kill scores for that player.
            Game.Operator.In(() => mutant.Explode(game.Players[0].photonOwnerID));
            Game.Run(0.1f);
            Assert.Equal((total + points, saved + eggs), (score.totalScore, score.eggsSaved));
        }
        // The four kill counters each end at 1, so no two mutant types share a counter.
        Assert.Equal((1, 1, 1, 1), (score.mutantsKilled_LargeCarrier, score.mutantsKilled_LargeThrower, score.mutantsKilled_MediumCarrier, score.mutantsKilled_Crawler));
    }

    // A mini goes by itself after 2 to 5 s (unscored, with its effect); a mutant over 35 m from the player is dropped.
    [Fact]
    public void MinisDespawnByThemselvesAndMutantsFarFromThePlayerAreDropped()
    {
        var game = Ready(Game.Start());
        var mini = Spawn("Mutant_Mini", new Vector3(0, 0, 5));
        var far = Spawn("Mutant_Large_Factory", new Vector3(45, 0, 0));
        var near = Spawn("Mutant_Large_Factory", new Vector3(5, 0, 5));
        Game.Run(1.1f);
        // After 66 frames the mutant at x 45 is gone while the near one and the mini remain, and
        // no death effect has appeared.
        Assert.Equal((false, true, true), (far.activeSelf, near.activeSelf, mini.activeSelf));
        Assert.Empty(Active(Game.Operator, "MutantDeath"));
        Assert.True(Game.RunUntil(() => !mini.activeSelf, 4));
        Game.Run(0.1f);
        Assert.Single(Active(Game.Operator, "MutantDeath"));
        // The mini's own end brings one death effect, but the score stays 0.
        Assert.Equal(0, game.Players[0].playerScoreData.totalScore);
    }

    [Fact]
    public void FiveHitsLightABarrelWhoseBlastSetsOffTheOtherAndKillsNearbyMutantsForTheShooter()
    {
        var game = Started();
        // Barrels are sorted by z, highest first. The aimed barrel must, with its blast, set off
        // the second one.
        var barrels = Game.Operator.FindAll<Bomb_Barrel>().OrderByDescending(b => b.transform.position.z).ToArray();
        Aim(Game.Operator, barrels[0].transform.position);
        // Four hits, 18 frames apart, plus 36 frames, leave the wick unlit while the barrel's
        // sound plays. The fifth hit lights it within 60 frames.
        for (int i = 0; i < 4; i++)
        {
            Game.Operator.Press(KeyCode.Mouse0);
            Game.Run(0.3f);
        }
        Game.Run(0.6f);
        Assert.False(barrels[0].Wick.activeSelf);
        Assert.True(barrels[0].GetComponent<AudioSource>().isPlaying);
        Game.Operator.Press(KeyCode.Mouse0);
        Assert.True(Game.RunUntil(() => barrels[0].Wick.activeSelf, 1));
        var near = Spawn("Mutant_Mid");
        var far = Spawn("Mutant_Large_Factory", new Vector3(-10, 0, 10));
        // barrels[0] == null uses Unity's overloaded equality, which is true once the barrel
        // object is destroyed.
        Assert.True(Game.RunUntil(() => barrels[0] == null, 1.1f));
        Assert.True(barrels[1].Wick.activeSelf);
        Game.Run(0.1f);
        // The Mid at the origin dies, scoring 75 and one MediumCarrier kill for Players[0]. The
        // factory mutant at (-10, 0, 10) survives.
        Assert.Equal((false, true), (near.activeSelf, far.activeSelf));
        Assert.Equal((75, 1), (game.Players[0].playerScoreData.totalScore, game.Players[0].playerScoreData.mutantsKilled_MediumCarrier));
        Assert.True(Game.RunUntil(() => barrels[1] == null, 1.1f));
        Assert.Equal(2, Active(Game.Operator, "BarrelExplosion").Length);
    }

    [Fact]
    public void TheBossLaserTurnsDropsEggsAndShootsThemIntoFactoryMutantsWhileLandedEggsPop()
    {
        Ready(Game.Start(phones: 1));
        var laser = Game.Operator.Find<StoryManager>().laserController;
        // The laser is enabled by hand. The run keeps its largest turn away from its parent's
        // forward until a factory mutant appears, within 15 s.
        laser.enabled = true;
        float turned = 0;
        Assert.True(Game.RunUntil(() =>
        {
            turned = Mathf.Max(turned, Vector3.Angle(laser.transform.forward, laser.transform.parent.forward));
            return Active(Game.Operator, "Mutant_Large_Factory").Length > 0;
        }, 15));
        Assert.InRange(turned, 5, 90);
        var beam = Game.Operator.Objects.Single(o => o.name == "BeamLine(Clone)").GetComponent<LineRenderer>();
        var mutant = Active(Game.Operator, "Mutant_Large_Factory").Single().transform.position;
        // Single requires exactly one beam, and its far end must be within 2 m of that mutant.
        Assert.InRange(Vector3.Distance(beam.GetPosition(1), mutant), 0, 2);
        Assert.True(Active(Game.Operator, "FactoryEgg").Length > 3);
        // An egg that lands on the factory floor pops there.
        Assert.True(Game.RunUntil(() => Active(Game.Operator, "EggPop").Any(p => Mathf.Abs(p.transform.position.y - 0.3f) < 0.01f), 5));
        // Every active pop must lie between x 6 and x 20.
        Assert.All(Active(Game.Operator, "EggPop"), p => Assert.InRange(p.transform.position.x, 6, 20));
        // An egg back from the pool starts unlanded on every device, so no pop shows where eggs spawn.
        Game.Run(3);
        // Three seconds later, no pop in any world may be higher than 0.5.
        Assert.All(World.All.SelectMany(w => Active(w, "EggPop")), p => Assert.InRange(p.transform.position.y, 0, 0.5f));
    }

    [Fact]
    public void AMalfunctioningLaserFiresWildlyThenTakesItsFinalShotAndCrashesDown()
    {
        Ready(Game.Start(phones: 1));
        var laser = Game.Operator.Find<StoryManager>().laserController;
        // BeamStarts is added to the operator laser's object, so RpcStartBeam messages sent there
        // are counted.
        var starts = Game.Operator.In(() => laser.gameObject.AddComponent<BeamStarts>());
        Game.Phone(1).Find<StoryManager>().laserController.enabled = true;
        Game.Run(0.5f);
        Game.Operator.In(laser.StartMalfunction);
        Game.Run(0.5f);
        // Only the master starts the malfunction's beams: the phone's laser sends none while the operator's is off.
        Assert.Equal(0, starts.count);
        // With the operator's laser enabled, 30 frames later the malfunction flag, sparks and
        // explosion are on, one beam exists, and the pitch has left 0.
        laser.enabled = true;
        Game.Run(0.5f);
        Assert.True(laser.malfunction && laser.sparks.activeSelf && laser.explosion.activeSelf);
        Assert.Single(Game.Operator.Objects, o => o.name == "BeamLine(Clone)");
        Assert.NotEqual(0, laser.transform.localEulerAngles.x, 1);
        // After 276 more frames the malfunction and explosion are over. AimBozo must then pitch
        // the laser to a local x of 299 to 302.
        Game.Run(4.6f);
        Assert.False(laser.malfunction || laser.explosion.activeSelf);
        Game.Operator.In(laser.AimBozo);
        Game.Run(1);
        Assert.InRange(laser.transform.localEulerAngles.x, 299, 302);
        Game.Operator.In(laser.FinalShot);
        Game.Run(2.5f);
        Assert.Single(Game.Operator.Objects, o => o.name == "BeamLine(Clone)");
        // Within 6 frames FallToGround removes the beam. The crash audio comes within 3 s, with
        // the laser between y -1 and 1.
        Game.Operator.In(laser.FallToGround);
        Game.Run(0.1f);
        Assert.DoesNotContain(Game.Operator.Objects, o => o.name == "BeamLine(Clone)");
        Assert.True(Game.RunUntil(() => laser.crashAudio.activeSelf, 3));
        Assert.InRange(laser.transform.position.y, -1, 1);
    }

    [Fact]
    public void TheVictoryScreenShowsTheLocalScoreWithParticlesAndAPointerThenResetsAfterAMinute()
    {
        var game = Ready(Game.Start());
        // A Crawler kill alone gives the 150 that ScoreFinal shows as 000150.
        Game.Operator.In(() => game.RegisterKill(MutantCollision.MutantType.Crawler, game.Players[0].photonOwnerID));
        Game.Operator.In(() => Game.Operator.Find<StoryManager>().victoryScene.SetActive(true));
        Game.Run(2.5f);
        Assert.Equal("000150", Game.Operator.Named("ScoreFinal").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Contains(Game.Operator.Objects, o => o.name == "VictoryParticles(Clone)");
        Assert.Single(Game.Operator.Objects, o => o.name == "GvrPointer(Clone)" && o.transform.parent.name == "VictoryScene");
        // The operator stays connected at 59.9 s after the victory scene opens, and is
        // disconnected by 60.1 s, which brackets one minute.
        Game.Run(57.4f);
        Assert.True(Game.Operator.In(() => PhotonNetwork.connected));
        Game.Run(0.2f);
        Assert.False(Game.Operator.In(() => PhotonNetwork.connected));
    }

    // A click on the victory screen's reset button, or Backspace on the operator: disconnect, reload, connect again.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AResetDisconnectsReloadsTheGameAndConnectsAgain(bool click)
    {
        var game = Ready(Game.Start());
        var story = Game.Operator.Find<StoryManager>();
        if (click)
            Game.Operator.In(() =>
            {
                story.victoryScene.SetActive(true);
                GameObject.Find("VictoryScene").SendMessage("OnClickResetGame");
            });
        else
            Game.Operator.Press(KeyCode.Backspace);
        Game.Run(0.1f);
        Assert.False(Game.Operator.In(() => PhotonNetwork.connected));
        Game.Run(1);
        // Destroyed objects compare equal to null under Unity's equality, so the old GameManager
        // and StoryManager are gone. The scene is found again, with its victory scene off.
        Assert.True(game == null && story == null);
        Assert.False(Game.Operator.Find<StoryManager>().victoryScene.activeSelf);
        // The reloaded game registers its single player again, in the room named Scenes.RoomName.
        Assert.Single(Ready(Game.Operator).Players);
        Assert.Equal(Scenes.RoomName, Game.Operator.In(() => PhotonNetwork.room.Name));
    }

    static World SeatedPhone()
    {
        // Server mode gives the phone's player as Players[0]. It counts as seated once its
        // controller has a parent, within 20 s.
        Game.Start(NetworkManager.NetworkMode.Server, phones: 1);
        var phone = Game.Phone(1);
        var game = Ready(phone);
        Assert.True(Game.RunUntil(() => game.Players[0].networkPlayerController.transform.parent != null, 20));
        Game.Run(0.1f);
        return phone;
    }

    // The operator in Host mode, its own player cycled to a character and configured as the game starts.
    static GameManager Started(int cycles = 0)
    {
        Game.Start();
        var game = Ready(Game.Operator);
        // Each Alpha1 press cycles player 1 once, 6 frames apart so each press is handled on its
        // own.
        for (int i = 0; i < cycles; i++)
        {
            Game.Operator.Press(KeyCode.Alpha1);
            Game.Run(0.1f);
        }
        // The game must reach InGame within 20 s, so the character is in use when the test starts.
        Assert.True(Game.RunUntil(() => game.gameManagerState == GameManager.GameManagerState.InGame, 20));
        Game.Run(0.1f);
        return game;
    }

    // A thrower on its path, the operator's player kept beside it until its first throw, a phone's
    // player far off. The returned watch, called each frame, records throws (the "Throw" trigger,
    // whose animation event throws).
    static (Transform thrower, List<(float time, Vector3 at)> throws, float spawned, System.Action watch) FirstThrow()
    {
        Ready(Game.Start(phones: 1));
        var player = Player(Game.Operator).transform;
        var thrower = Spawn("Mutant_Large_Thrower").GetComponent<NetworkCharacterControllerAIPathThrower>();
        var animator = thrower.GetComponent<Animator>();
        var throws = new List<(float time, Vector3 at)>();
        float spawned = Time.time;
        // ResetTrigger clears Throw after it is read, so a trigger still set on the next frame is
        // not recorded twice.
        System.Action watch = () =>
        {
            if (animator.GetBool("Throw"))
            {
                throws.Add((Time.time, thrower.transform.position));
                animator.ResetTrigger("Throw");
            }
            // Until the first throw, the operator's player is kept 1.5 m to the thrower's right
            // each frame.
            if (throws.Count == 0)
                player.position = thrower.transform.position + thrower.transform.right * 1.5f;
        };
        Assert.True(Game.RunUntil(() => { watch(); return throws.Count == 1; }, 20));
        Game.Run(0.1f);
        return (thrower.transform, throws, spawned, watch);
    }

    // Counts the start-beam messages that reach the laser.
    class BeamStarts : MonoBehaviour
    {
        /// <summary>
        /// The count is public so the test can read it after the steps.
        /// </summary>
        public int count;

        [PunRPC]
        void RpcStartBeam()
        {
            count++;
        }
    }

    /// <summary>
    /// Waits up to 20 s for a GameManager holding at least one player, then returns it.
    /// </summary>
    static GameManager Ready(World world)
    {
        Assert.True(Game.RunUntil(() => world.Find<GameManager>() != null && world.Find<GameManager>().Players.Count > 0, 20));
        return world.Find<GameManager>();
    }

    static NetworkPlayerController Player(World world)
    {
        // isMine is read inside world.In, so the answer is for that world's network view.
        return world.FindAll<NetworkPlayerController>().Single(p => world.In(() => p.photonView.isMine));
    }

    // Points the world's Daydream controller so that its player's gun looks at the target.
    static void Aim(World world, Vector3 target)
    {
        var gun = Player(world).GetComponentInChildren<DayDreamRotation>();
        // When the gun has a parent, the parent's yaw and rotationYFix are taken off the target
        // yaw. The controller orientation then lands the gun on the target. Three frames let the
        // new orientation apply.
        var look = Quaternion.LookRotation(target - gun.transform.position).eulerAngles;
        if (gun.parent != null)
            look.y -= gun.parent.eulerAngles.y + gun.rotationYFix;
        world.In(() => GvrControllerInput.Orientation = Quaternion.Euler(look));
        Game.Run(0.05f);
    }

    static GameObject Spawn(string name, Vector3 at = default)
    {
        // The default position is the origin, with the identity rotation and group 0.
        return Game.Operator.In(() => PhotonNetwork.Instantiate(name, at, Quaternion.identity, 0));
    }

    static GameObject[] Active(World world, string name)
    {
        // activeInHierarchy leaves out objects under inactive parents as well as inactive pooled
        // objects.
        return world.Objects.Where(o => o.name == name && o.activeInHierarchy).ToArray();
    }
}
