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
    /// Plays the battle by keys until done() holds (at most seconds of game time): each player
    /// turn the key (1: the hero's first action, its blaster; K: skip) and Enter, which fires at the
    /// boss under the target cursor. A bubble or hint types its text out: it is read for 2.5 s,
    /// then Enter. onFrame sees every frame (waves, texts).
    /// </summary>
    public static void PlayUntil(GameHost host, Func<bool> done, float seconds, Key key = Key.Digit1, Action<BattleController> onFrame = null)
    {
        PlayUntil(host, done, seconds, h => key, onFrame);
    }

    /// <summary>As above, the key chosen for the hero whose turn it is.</summary>
    public static void PlayUntil(GameHost host, Func<bool> done, float seconds, Func<Hero, Key> keyFor, Action<BattleController> onFrame = null)
    {
        BattleController bc = Battle;
        int reading = 0;
        for (int i = 0; i < (int)(seconds * host.fps) && !done(); i++)
        {
            if (onFrame != null) onFrame(bc);
            if (PlayerTurn(bc))
            {
                Key key = keyFor(bc.selHero);
                host.Press(key);
                if (key != Key.K) host.Press(Key.Enter);
            }
            if (Globals.narrativeDialogStarted || Globals.curScreen.modalInfoWindowActivated) reading++;
            else reading = 0;
            if (reading == (int)(2.5f * host.fps))
            {
                host.Press(Key.Enter);
                reading = 0;
            }
            host.Frame();
        }
        Assert.True(done(), "not reached in " + seconds + " s, on screen " + Globals.curScreenID + ":\n" + host.ScreenText());
    }

    /// <summary>Plays until the battle is over and the world map is back.</summary>
    public static void PlayToMap(GameHost host, float seconds, Key key = Key.Digit1, Action<BattleController> onFrame = null)
    {
        PlayUntil(host, () => Globals.curScreenID == Globals.SCREEN_PLANET, seconds, key, onFrame);
    }

    /// <summary>
    /// New game to the map with the sea won, as MapPlay.ToMapAfterSea goes (the tutorial and the
    /// sea ended as their own ends end them), the sea's first hint closed as a player closes it, so
    /// that none of its marks stays on. With a data folder, the saves there are kept.
    /// </summary>
    public static GameHost ToMapAfterSea(string dataDir = null)
    {
        GameHost host = TestGame.ToTitle(dataDir);
        host.Press(Key.P);
        TestGame.WaitForScreen(host, 30);
        host.Wait(1f);
        Globals.curScreen.battleController.LocationComplete(true);
        Globals.tutorialLocShown = true;
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(2.5f);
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

    /// <summary>Boots the game up to its intro: every screen, the map and the heroes are built.</summary>
    public static GameHost Loaded()
    {
        GameHost host = TestGame.Boot();
        TestGame.WaitForScreen(host, 20);
        return host;
    }

    /// <summary>
    /// Misha and Yana standing in the forest, and a battle controller of that screen that was
    /// never started: the turns its bosses end go nowhere, so a boss's turn can be played alone.
    /// </summary>
    public static BattleController ForestBench(out ScreenForest forest)
    {
        forest = (ScreenForest)Globals.screens[Globals.SCREEN_BATTLEFOREST];
        List<Hero> heroes = new List<Hero> { Globals.heroList[0], Globals.heroList[1] };
        foreach (Hero h in heroes)
        {
            h.screen = forest;
            h.fire = forest.fire;
            h.flyCaption = forest.flyCaption;
            h.SelectBody(Globals.SCREEN_BATTLEFOREST);
        }
        return new BattleController(forest, heroes, new List<Boss>(), -5, 7);
    }

    public static Boss Create(int type, ScreenForest forest, int tag = 0)
    {
        return Boss.FabricCreate(type, forest, 64, 15, -1, forest.fire, forest.fireJet, forest.flyCaption, tag);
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
        Assert.True(MapPlay.Shows(host, Globals.S("locnameHighway") + " (0%)"));
        // The turn opens on the hero's action list: the blaster with its clip.
        Assert.True(MapPlay.Shows(host, "1 " + Globals.S("thngBlasterShort") + " 15/15"));
        Assert.True(RoadPlay.PlayerTurn(bc));

        List<string> seen = new List<string>();
        // The patrol's dialog, the drone hint, the planes' dialog and the leader's dialog, in order.
        string[] texts = { Globals.S("narrDialog3_1_1"), Globals.S("narrDialog3_1_2"), Globals.S("hintDrone").Substring(0, 20),
            Globals.S("narrDialog4_1_1"), Globals.S("narrDialog7_1_1") };
        RoadPlay.PlayToMap(host, 240f, Key.Digit1, b =>
        {
            RoadPlay.Weaken(b);
            foreach (string s in texts) if (!seen.Contains(s) && MapPlay.Shows(host, s)) seen.Add(s);
        });
        Assert.Equal(texts, seen.ToArray());
        Assert.Equal(100, RoadPlay.Location("locnameHighway").completed);
        Assert.True(RoadPlay.Location("locnameForest").state > 0);
    });

    [Fact]
    public void TheHighwayRetreatKeepsItsProgressAndTheBattleIsLostWhenTheHeroesFall() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameHighway");
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEHIGHWAY);
        BattleController bc = RoadPlay.Battle;
        // The first plane falls; the patrol leader arrives with his dialog.
        RoadPlay.PlayUntil(host, () => bc.bosses.Exists(b => b.type == Boss.bossUshan) && RoadPlay.PlayerTurn(bc), 60f, Key.Digit1, b =>
        {
            foreach (Boss p in b.bosses) if (p.type == Boss.bossSmallPlane) { p.curHP = 1; p.attackDamage = 0; }
        });
        Boss ushan = bc.bosses.Find(b => b.type == Boss.bossUshan);
        Assert.Equal(20, bc.curCompletePercent);

        // Y opens the hero console; its fourth tab retreats (End).
        host.Press(Key.Y);
        TestGame.WaitForScreen(host, Globals.SCREEN_INVENTORY);
        host.Wait(0.5f);
        for (int i = 0; i < 3; i++) host.Press(Key.Tab);
        host.Wait(0.5f);
        MapPlay.WaitFor(host, Globals.S("lblRetreat1"));
        host.Press(Key.End);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(2f);
        // The map keeps how far the battle got; beyond it nothing opens.
        Assert.Equal(20, RoadPlay.Location("locnameHighway").completed);
        Assert.True(MapPlay.Shows(host, "20%"));
        Assert.Equal(0, RoadPlay.Location("locnameForest").state);

        // Back in, the battle goes on where it was left.
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEHIGHWAY);
        Assert.Same(ushan, bc.bosses.Find(b => b.type == Boss.bossUshan));
        Assert.True(MapPlay.Shows(host, Globals.S("locnameHighway") + " (20%)"));

        // Heroes at 1 HP against a boss that never misses: the ones who shoot at it fall.
        foreach (Hero h in bc.heroes) h.curHP = 1;
        ushan.aimPower = 100;
        RoadPlay.PlayToMap(host, 60f);
        host.Wait(1f);
        // The next entry starts again with the first plane: the map says 0%, not the retreat's 20%.
        Assert.Equal(0, RoadPlay.Location("locnameHighway").completed);
        Assert.False(MapPlay.Shows(host, "20%"));
        Assert.Equal(0, RoadPlay.Location("locnameForest").state);
        Assert.True(MapPlay.Planet.IsAllHeroDead());
        // A knocked-out party cannot fight: Space shows why instead.
        host.Press(Key.Space);
        host.Wait(1f);
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);
        MapPlay.WaitFor(host, Globals.S("locNoEnter").Substring(0, 20));
    });

    [Fact]
    public void TheForestOpensAfterTheHighwayIsLostAndThenWonToTheDemosEnd() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameHighway");
        MapPlay.WinHighway(host);
        MapPlay.TravelTo(host, "locnameForest");
        MapPlay.WaitFor(host, Globals.S("lblBattleZone"));
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEFOREST);
        BattleController bc = RoadPlay.Battle;
        Assert.True(MapPlay.Shows(host, Globals.S("locnameForest") + " (0%)"));
        Assert.Equal(3, bc.bosses.FindAll(b => b.type == Boss.bossSmallBug).Count);

        // Lost: heroes at 1 HP against bugs that never miss, the turns skipped (K).
        foreach (Hero h in bc.heroes) h.curHP = 1;
        RoadPlay.PlayToMap(host, 60f, Key.K, RoadPlay.SureAim);
        host.Wait(1f);
        Assert.True(RoadPlay.Location("locnameForest").completed < 100);
        Assert.NotEqual(Globals.DEMO_STATUS_WISHLIST, Globals.demoGameState);
        Assert.False(MapPlay.Shows(host, Globals.S("lblPlayTest2")));
        // The forest gives the party its health back for the next try, which starts anew.
        foreach (Hero h in Globals.heroSubList) Assert.Equal(h.maxHP, h.curHP);
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEFOREST);
        Assert.True(MapPlay.Shows(host, Globals.S("locnameForest") + " (0%)"));
        Assert.Equal(3, bc.bosses.Count);
        Assert.All(bc.heroes, h => Assert.True(h.aliveFlag));

        // Won: the swarms, the shielded bug and the pumpkin with her dialog.
        bool pumpkinTalked = false;
        RoadPlay.PlayToMap(host, 240f, Key.Digit1, b =>
        {
            RoadPlay.Weaken(b);
            pumpkinTalked |= MapPlay.Shows(host, Globals.S("narrDialog6_1_1"));
        });
        Assert.True(pumpkinTalked);
        Assert.Equal(100, RoadPlay.Location("locnameForest").completed);
        Assert.Equal(Globals.DEMO_STATUS_WISHLIST, Globals.demoGameState);
        // The demo's end page types out over the globe.
        host.Wait(4f);
        Assert.True(MapPlay.Shows(host, Globals.S("lblPlayTest2")));
        Assert.True(MapPlay.Shows(host, "Demo Version"));
    });

    [Fact]
    public void TheBugsShieldFallsWhenThePlayerHealsBothHeroes() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.ToMapAfterSea();
        // The tower trades Misha's blaster for an atomic injector.
        MapPlay.TravelTo(host, "locnameCartridge1");
        MapPlay.Open(host);
        host.Press(Key.Enter);
        host.Wait(1f);
        host.Press(Key.Enter);
        host.Wait(3f);
        Hero misha = Globals.heroList[0], yana = Globals.heroList[1];
        Assert.Empty(misha.things);
        host.Press(Key.Escape);
        host.Wait(1f);
        MapPlay.TravelTo(host, "locnameHighway");
        MapPlay.WinHighway(host);
        MapPlay.TravelTo(host, "locnameForest");
        // Play arms the empty-handed Misha with the injector.
        RoadPlay.EnterBattle(host, Globals.SCREEN_BATTLEFOREST);
        BattleController bc = RoadPlay.Battle;
        Assert.Equal(Thing.thngInjector, misha.things[0].type);
        Action<BattleController> harmless = b => { foreach (Boss x in b.bosses) x.attackDamage = 0; };

        // Misha's turn: 2 injects an ally, the target cursor is on Yana, Enter.
        RoadPlay.PlayUntil(host, () => RoadPlay.PlayerTurn(bc) && bc.selHero == misha, 20f, Key.K, harmless);
        string injector = Globals.S("thngInjectorAtomic");
        Assert.True(MapPlay.Shows(host, "1 " + injector) && MapPlay.Shows(host, "2 " + injector + " >"));
        host.Press(Key.Digit2);
        Assert.True(yana.showSelectCursor);
        host.Press(Key.Enter);
        Assert.True(yana.boolHealTaked);
        // Yana's turn: 3 gives her own health to Misha (the sacrifice heal), Enter.
        RoadPlay.PlayUntil(host, () => RoadPlay.PlayerTurn(bc) && bc.selHero == yana, 20f, Key.K, harmless);
        Assert.True(MapPlay.Shows(host, "3 " + Globals.S("actSacriHeal")));
        host.Press(Key.Digit3);
        host.Press(Key.Enter);
        Assert.True(misha.boolHealTaked);

        // The swarm falls to Yana's blaster; the shielded bug comes with the next wave, its ring of
        // shield marks around it.
        RoadPlay.PlayUntil(host, () => bc.bosses.Exists(b => b.type == Boss.bossBug), 60f, h => h == yana ? Key.Digit1 : Key.K, b =>
        {
            harmless(b);
            foreach (Boss x in b.bosses) if (x.type == Boss.bossSmallBug) x.curHP = 1;
        });
        BossBug bug = (BossBug)bc.bosses.Find(b => b.type == Boss.bossBug);
        Assert.Equal(0, bug.tag);
        host.Wait(2.5f);
        Assert.True(host.ScreenText().Split('Y').Length > 30, "no shield ring:\n" + host.ScreenText());
        // Both heroes were healed since the bug last acted (it never has): at its first turn the
        // shield goes down, and the ring with it.
        RoadPlay.PlayUntil(host, () => bug.tag == 1, 30f, Key.K, harmless);
        host.Wait(1.5f);
        Assert.True(host.ScreenText().Split('Y').Length < 10, "the ring is still there:\n" + host.ScreenText());
    });

    // The rules the forest rests on.

    [Fact]
    public void TheBugsShieldDropsOnlyWhenTwoHeroesWereHealedSinceItsLastTurn() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.Loaded();
        BattleController bc = RoadPlay.ForestBench(out ScreenForest forest);
        Hero misha = bc.heroes[0], yana = bc.heroes[1];
        BossBug bug = (BossBug)RoadPlay.Create(Boss.bossBug, forest);
        Boss small = RoadPlay.Create(Boss.bossSmallBug, forest);

        // Shielded, the bug takes 30 % of a hit; a small bug has no shield.
        int hp = bug.curHP;
        bug.TakeDamage(20);
        Assert.Equal(hp - 6, bug.curHP);
        small.TakeDamage(20);
        Assert.Equal(small.maxHP - 20, small.curHP);

        // One healed hero: the shield stays, and the bug goes for the other one. Its turn clears
        // the heal marks.
        misha.TakeHeal(1, null);
        bug.StartTurn(bc);
        Assert.Equal(0, bug.tag);
        Assert.Same(yana, bug.targetHero);
        Assert.False(misha.boolHealTaked);
        // A heal before its last turn does not count with one after it.
        yana.TakeHeal(1, null);
        bug.StartTurn(bc);
        Assert.Equal(0, bug.tag);
        Assert.Same(misha, bug.targetHero);

        // Both healed since its last turn: the shield is down for good, and the bug, which spares
        // healed heroes, has no one to attack.
        misha.TakeHeal(1, null);
        yana.TakeHeal(1, null);
        bug.targetHero = null;
        bug.StartTurn(bc);
        Assert.Equal(1, bug.tag);
        Assert.Null(bug.targetHero);
        hp = bug.curHP;
        bug.TakeDamage(20);
        Assert.Equal(hp - 20, bug.curHP);
        bug.StartTurn(bc);
        Assert.Equal(1, bug.tag);
    });

    [Fact]
    public void TheMapOpensThePlacesInTheGamesOrder() => Isolated.Run(() =>
    {
        GameHost host = RoadPlay.Loaded();
        ScreenPlanet planet = MapPlay.Planet;
        MapEditor map = Globals.mapEditor;
        Func<string> open = () =>
        {
            List<string> l = new List<string>();
            foreach (MapLocation m in map.locations) if (m.state > 0) l.Add(m.strRes.Replace("locname", ""));
            l.Sort();
            return string.Join(",", l);
        };
        // A new map: the landing site and the sea.
        Assert.Equal("Sea,Start", open());
        // A battle that is not won (a retreat keeps its percent) opens nothing.
        MapLocation sea = RoadPlay.Location("locnameSea");
        sea.completed = 60;
        map.locations[MapPlay.Loc("locnameSea")] = sea;
        map.EnableBattleLocation();
        Assert.Equal("Sea,Start", open());
        // The sea won: everything up to the highway.
        planet.MakeCompleteLocation(MapPlay.Loc("locnameSea"));
        Assert.Equal("Buff1,Cartridge1,Highway,Inn,Mini1,Sea,Shops,Start,TXT1,Well1", open());
        // The highway won: the places beyond it, the forest among them.
        planet.MakeCompleteLocation(MapPlay.Loc("locnameHighway"));
        Assert.Equal("Buff1,Buff2,Cartridge1,Cartridge2,Cosmoport,Forest,Highway,Inn,Mini1,Mini2,Sea,Shops,Start,TXT1,TXT2,Well1,Well2", open());
        // The forest won: the battles behind it.
        planet.MakeCompleteLocation(MapPlay.Loc("locnameForest"));
        Assert.Equal(19, map.locations.Count);
        Assert.Equal(19, open().Split(',').Length);
    });
}
