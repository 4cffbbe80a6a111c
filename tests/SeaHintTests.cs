using UnityEngine.InputSystem;
using Xunit;

// The sea's print hint (ScreenSea.hintWin3): shown when the battle's first boss falls.
public class SeaHintTests
{
    [Fact]
    public void TheFirstFallenBossShowsThePrintHintAndTheBattleWaitsForItsClose() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattleController bc = BattlePlay.Bc;
        Assert.True(bc.tutorialFirstBoss);

        // The first bubble, left with 1 HP, falls to the blaster shot.
        BattlePlay.SetBossesHP(1);
        host.Press(Key.Digit1);
        host.Press(Key.Enter);
        MapPlay.WaitFor(host, "Defeated enemies fall apart");
        Assert.Empty(bc.bosses);
        Assert.False(bc.tutorialFirstBoss);

        // Nothing goes on while the hint is open: no turn, no next wave, no Yana.
        host.Wait(5f);
        Assert.True(MapPlay.Shows(host, "Defeated enemies fall apart"));
        Assert.Equal(2, bc.turnMode);
        Assert.Single(Globals.heroSubList);
        Assert.False(MapPlay.Shows(host, "Need a hand with these bubbles?"));

        // Enter closes it and the timeline goes on: Yana flies in and talks.
        host.Press(Key.Enter);
        MapPlay.WaitFor(host, "Need a hand with these bubbles?");
        Assert.False(MapPlay.Shows(host, "Defeated enemies fall apart"));
        Assert.Equal(2, Globals.heroSubList.Count);
        Assert.Equal(0, host.errors);
    });
}
