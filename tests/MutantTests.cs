using System.Linq;
using DorneTix.Networking;
using EllaTo.EasterSquad;
using UnityEngine;
using Xunit;

// Jobs 11 to 16: mutants spawning, walking, throwing, being hit; bomb barrels; the boss laser.
public class MutantTests
{
    [Fact]
    public void TheSpawnerTakesMutantsFromThePoolsUntilTheirStockIsEmpty()
    {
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
}
