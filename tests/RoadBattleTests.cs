using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// The battles on the road beyond the sea, played by keys as a player plays them: the highway
/// (screen 11) and the forest (screen 26), both entered from the world map through the cartridge
/// screen (23).
/// </summary>
public static class RoadPlay
{
    public static BattleController Battle { get { return Globals.curScreen.battleController; } }

    /// <summary>The player's turn is open: a hero of the ready group waits for keys.</summary>
    public static bool PlayerTurn(BattleController bc)
    {
        return bc != null && bc.turnMode == 0 && bc.selHero != null && Globals.curScreenID == bc.screen.ID;
    }

    /// <summary>
    /// Hits and the hit chance are random. The tests take luck out of the outcome by the bosses'
    /// numbers: one hit kills (1 HP) and their own hits do nothing (0 damage).
    /// </summary>
    public static void Weaken(BattleController bc)
    {
        foreach (Boss b in bc.bosses)
        {
            b.curHP = 1;
            b.attackDamage = 0;
        }
    }

    /// <summary>Bosses that never miss (aim power 100).</summary>
    public static void SureAim(BattleController bc)
    {
        foreach (Boss b in bc.bosses) b.aimPower = 100;
    }

    /// <summary>From the globe on a battle location: Space, the cartridge screen (23), Space (Play).</summary>
    public static void EnterBattle(GameHost host, int screen)
    {
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        host.Wait(1f);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, screen);
        host.Wait(1f);
    }

    /// <summary>
    /// Plays the battle by keys until the world map is back: each player turn 1 takes the hero's
    /// first action (the blaster) and Enter fires at the boss under the target cursor; a dialog
    /// or hint is closed with Enter. onFrame sees every frame (waves, texts).
    /// </summary>
    public static void ShootUntilMap(GameHost host, float seconds, Action<BattleController> onFrame = null)
    {
        BattleController bc = Battle;
        int reading = 0;
        for (int i = 0; i < (int)(seconds * host.fps) && Globals.curScreenID != Globals.SCREEN_PLANET; i++)
        {
            if (onFrame != null) onFrame(bc);
            if (PlayerTurn(bc))
            {
                host.Press(Key.Digit1);
                host.Press(Key.Enter);
            }
            // A bubble or hint types its text out: it is read for 2.5 s, then Enter.
            if (Globals.narrativeDialogStarted || Globals.curScreen.modalInfoWindowActivated) reading++;
            else reading = 0;
            if (reading == (int)(2.5f * host.fps))
            {
                host.Press(Key.Enter);
                reading = 0;
            }
            host.Frame();
        }
        Assert.True(Globals.curScreenID == Globals.SCREEN_PLANET, "the battle did not end:\n" + host.ScreenText());
    }

    /// <summary>
    /// New game to the map with the sea won (MapPlay's way), the sea's first hint closed as a
    /// player closes it, so that none of its marks stays on.
    /// </summary>
    public static GameHost ToMapAfterSea()
    {
        GameHost host = MapPlay.ToMapAfterTutorial();
        MapPlay.StartBonusAndFirstFight(host);
        for (int i = 0; i < 300 && !Globals.curScreen.modalInfoWindowActivated; i++) host.Frame();
        host.Press(Key.Enter);
        host.Wait(0.5f);
        Assert.False(Globals.tutorialUnoFlag);
        Globals.main.CreateHeroesAndThingsForDemo();
        MapPlay.WinBattle(host);
        host.Press(Key.Enter);
        host.Wait(0.5f);
        return host;
    }

    public static MapLocation Location(string strRes)
    {
        return Globals.mapEditor.locations[MapPlay.Loc(strRes)];
    }
}

public class RoadBattleTests
{
    [Fact]
    public void TheHighwayIsWonByKeysThroughItsDialogsAndTheDroneHint() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameHighway");
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEHIGHWAY);
        BattleController bc = RoadPlay.Battle;
        Assert.True(MapPlay.Shows(host, "Highway (0%)"));
        Assert.True(MapPlay.Shows(host, "Short blaster 15/15"));
        Assert.True(RoadPlay.PlayerTurn(bc));

        List<string> seen = new List<string>();
        string[] texts = { "Halt! This road is under patrol.", "We are just passing through.", "Planes drop bombs from above.", "Bombs away!" };
        RoadPlay.ShootUntilMap(host, 240f, b =>
        {
            RoadPlay.Weaken(b);
            foreach (string s in texts) if (!seen.Contains(s) && MapPlay.Shows(host, s)) seen.Add(s);
        });
        Assert.Equal(texts, seen.ToArray());
        Assert.Equal(100, RoadPlay.Location("locnameHighway").completed);
        Assert.True(RoadPlay.Location("locnameForest").state > 0);
    });
}
