using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Battles as a player plays them: the tutorial from a new game and the sea from the world map.
/// The host runs at 10 frames a second, so a battle's game time passes in few frames.
/// </summary>
public static class BattlePlay
{
    public static BattleController Bc { get { return Globals.curScreen.battleController; } }
    public static ScreenSea Sea { get { return (ScreenSea)Globals.screens[Globals.SCREEN_BATTLESEA]; } }
    public static Hero Misha { get { return Globals.heroList[0]; } }
    public static Hero Yana { get { return Globals.heroList[1]; } }

    /// <summary>Texts looked for on every frame the helpers below play, and those seen.</summary>
    public static List<string> watch = new List<string>(), seen = new List<string>();

    /// <summary>Run after each of those frames when set.</summary>
    public static System.Action onFrame;

    public static void Frame(GameHost host)
    {
        host.Frame();
        if (onFrame != null) onFrame();
        foreach (string s in watch) if (!seen.Contains(s) && MapPlay.Shows(host, s)) seen.Add(s);
    }

    public static GameHost Title()
    {
        GameHost host = TestGame.ToTitle();
        host.fps = 10f;
        return host;
    }

    /// <summary>New game to the map; the tutorial ends as its last step ends it (its own test plays it).</summary>
    public static GameHost ToMap()
    {
        GameHost host = MapPlay.ToMapAfterTutorial();
        host.fps = 10f;
        return host;
    }

    /// <summary>From the map: the start bonus (a blaster), then the sea's Fight; the first hint is closed.</summary>
    public static GameHost ToSea()
    {
        GameHost host = ToMap();
        MapPlay.StartBonusAndFirstFight(host);
        Assert.True(PlayerTurn(host), "no turn at the sea's start:\n" + host.ScreenText());
        return host;
    }

    /// <summary>
    /// Waits (game time) for the player's turn; hints and dialogs that pause the battle are
    /// closed with Enter as they come. False when the battle screen is left or time runs out.
    /// </summary>
    public static bool PlayerTurn(GameHost host, float seconds = 40f)
    {
        int screen = Globals.curScreenID;
        float idle = 0f;
        for (int i = 0; i < (int)(seconds * host.fps); i++)
        {
            BattleController bc = Globals.curScreen.battleController;
            if (Globals.curScreenID != screen || bc == null) return false;
            if (bc.turnMode == 0 && bc.selHero != null && bc.order.Count > 0 && bc.order[0].type == 0) return true;
            idle = bc.turnMode == 2 ? idle + 1f / host.fps : 0f;
            if (idle >= 0.6f)
            {
                host.Press(Key.Enter);
                idle = 0f;
            }
            Frame(host);
        }
        return false;
    }

    /// <summary>Until the battle's turn (hero or boss) is over and the next one starts.</summary>
    public static void TurnPlays(GameHost host)
    {
        BattleController bc = Bc;
        int screen = Globals.curScreenID;
        for (int i = 0; i < 10 * host.fps && bc.turnMode == 0 && Globals.curScreenID == screen; i++) Frame(host);
        for (int i = 0; i < 10 * host.fps && bc.turnMode != 0 && Globals.curScreenID == screen; i++) Frame(host);
    }

    public static void SetBossesHP(int hp)
    {
        foreach (Boss b in Bc.bosses) b.curHP = hp;
    }

    /// <summary>
    /// Blaster shots (1, Enter on the first boss) at bosses left with 1 HP, turn after turn,
    /// until the condition holds or the battle ends.
    /// </summary>
    public static void ShootUntil(GameHost host, System.Func<bool> done, float seconds = 200f)
    {
        float end = Time.time + seconds;
        while (!done() && Time.time < end && PlayerTurn(host))
        {
            SetBossesHP(1);
            host.Press(Key.Digit1);
            host.Press(Key.Enter);
            TurnPlays(host);
        }
    }

    public static string Text(GameHost host) { return host.ScreenText(); }

    /// <summary>How far the save file has a location completed (the save is written by a thread).</summary>
    public static int SavedCompleted(int loc)
    {
        string path = System.IO.Path.Combine(Application.persistentDataPath, "save_slot_0.json");
        int completed = -1;
        for (int i = 0; i < 40 && completed != 100; i++)
        {
            if (System.IO.File.Exists(path))
            {
                using (var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(path)))
                    completed = doc.RootElement.GetProperty("locationCompleted")[loc].GetInt32();
            }
            if (completed != 100) System.Threading.Thread.Sleep(50);
        }
        return completed;
    }
}

// The tutorial (30) from a new game.
public class TutorialTests
{
    [Fact]
    public void ANewGameOpensTheTutorialWhoseStepsTeachTheThingsAndEndOnTheMap() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.Title();
        host.Press(Key.P);
        TestGame.WaitForScreen(host, 30);
        BattleController bc = BattlePlay.Bc;
        Assert.True(bc.battleStartedFlag);
        Assert.False(Globals.tutorialLocationComplete);
        // The boss talks, then the first hint asks for the plasma grenade the tutorial lends.
        MapPlay.WaitFor(host, "Who dares to enter my");
        MapPlay.WaitFor(host, "Select the plasma grenade");
        Assert.Equal(BattleTutorialMode.SelectItem, bc.tutorialMode);
        Thing grenade = Globals.thingList.Find(t => t.type == Thing.thngGrenade);
        Assert.NotNull(grenade);

        // Only what the step teaches: skip, the action keys and the blaster are refused.
        int ping = BattlePlay.Misha.currentPing;
        host.Press(Key.K);
        host.Press(Key.Digit1);
        host.Press(Key.Escape);
        host.Wait(0.5f);
        Assert.Equal(ping, BattlePlay.Misha.currentPing);
        Assert.Equal(BattleTutorialMode.SelectItem, bc.tutorialMode);
        // The blaster, lent for a later step, sits right of the grenade on the panel.
        Thing blaster = Globals.thingList.Find(t => t.type == Thing.thngBlaster);
        Assert.Equal(Globals.thingList.IndexOf(grenade) + 1, Globals.thingList.IndexOf(blaster));
        host.Press(Key.RightArrow);
        host.Press(Key.Enter);
        Assert.Empty(BattlePlay.Misha.things);
        host.Press(Key.LeftArrow);

        // Enter at each step: equip, choose, confirm the target, round after round, until the
        // beard gives up and the location is complete.
        List<string> seen = new List<string>();
        string[] texts = { "Now choose the group of hairs", "Select the blaster", "Shoot the hair", "Select the plasma grenade again",
            "Throw it at the target shown", "Attack the beard", "Attack once more", "Enough! I retreat" };
        bool wrongTarget = false;
        for (int i = 0; i < 200 * host.fps && Globals.curScreenID == 30; i++)
        {
            if (i % 10 == 0) host.Press(Key.Enter);
            else host.Frame();
            foreach (string s in texts) if (!seen.Contains(s) && MapPlay.Shows(host, s)) seen.Add(s);

            // The grenade must go to the target shown: another boss is refused, and so is a skip.
            if (!wrongTarget && seen.Contains("Throw it at the target shown") && bc.turnMode == 0
                && bc.tutorialMode == BattleTutorialMode.SelectAction && !bc.tutBlockInput)
            {
                wrongTarget = true;
                ping = BattlePlay.Misha.currentPing;
                host.Press(Key.K);
                host.Press(Key.Digit1);
                Assert.Same(bc.bosses[bc.tutShouldBossID], bc.selBoss);
                host.Press(Key.RightArrow);
                Assert.NotSame(bc.bosses[bc.tutShouldBossID], bc.selBoss);
                host.Press(Key.Enter);
                host.Wait(0.5f);
                Assert.Equal(0, bc.turnMode);
                Assert.Equal(ping, BattlePlay.Misha.currentPing);
                host.Press(Key.LeftArrow);
                Assert.Same(bc.bosses[bc.tutShouldBossID], bc.selBoss);
            }
        }
        Assert.True(wrongTarget);
        Assert.Equal(texts, seen.ToArray());
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);

        // The hairs are gone, the beard left; the lent things are given back and the hero healed.
        Assert.True(Globals.tutorialLocationComplete);
        Assert.True(Globals.tutorialLocShown);
        Assert.DoesNotContain(grenade, Globals.thingList);
        Assert.Empty(BattlePlay.Misha.things);
        Assert.Equal(BattlePlay.Misha.maxHP, BattlePlay.Misha.curHP);
        Assert.True(MapPlay.Planet.tutHintFlag);
        // Saving is open now: the map's save writes the file.
        AutoSave.ForceSave();
        host.Wait(1f);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "save_slot_0.json")));
        Assert.Equal(0, host.errors);
    });
}

// The sea (19) from the world map: won, lost, Yana joining, level-ups and loot.
public class SeaBattleTests
{
    [Fact]
    public void TheSeaIsWonWithTheBlasterAndItsLocationOpensTheNeighbours() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        int sea = MapPlay.Loc("locnameSea");
        List<int> closed = new List<int>(System.Array.FindAll(Globals.mapEditor.locations[sea].connectID, n => Globals.mapEditor.locations[n].state == 0));
        Assert.NotEmpty(closed);
        Assert.Contains("Sea (0%)", BattlePlay.Text(host));

        // Wave after wave, every boss left with 1 HP before the shot: the hints and dialogs of the
        // battle come on the way and are closed with Enter. An autosave comes while the won
        // battle is still on screen.
        bool saved = false;
        BattlePlay.onFrame = () =>
        {
            if (!saved && Globals.miniDialogFlags["SEA_COMPLETE"]) { AutoSave.ForceSave(); saved = true; }
        };
        BattlePlay.ShootUntil(host, () => Globals.curScreenID != Globals.SCREEN_BATTLESEA);
        Assert.True(saved);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);

        Assert.True(Globals.miniDialogFlags["SEA_COMPLETE"]);
        Assert.Equal(2, Globals.demoGameState);
        Assert.Equal(100, Globals.mapEditor.locations[sea].completed);
        foreach (int n in closed) Assert.True(Globals.mapEditor.locations[n].state > 0);
        // The battle is over: no boss left, the timeline at its end.
        Assert.Empty(BattlePlay.Sea.bosses);
        // The next autosave keeps the won location.
        host.Wait(6f);
        Assert.Equal(100, BattlePlay.SavedCompleted(sea));
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void YanaJoinsAfterTheFirstWaveWithHerDialogAndTheLootPrintsABlaster() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        Assert.Single(Globals.heroSubList);
        int things = Globals.thingList.Count;
        Schematic blaster = Globals.schematicsOrder[Schematic.schBlasters][0];
        Assert.Equal("thngBlasterShort", blaster.nameRes);

        // The first bubble falls; once its print hint is closed, Yana flies in and talks before
        // the battle goes on.
        BattlePlay.ShootUntil(host, () => !BattlePlay.Bc.tutorialFirstBoss);
        host.Press(Key.Enter);
        MapPlay.WaitFor(host, "Need a hand with these bubbles?");
        Assert.Equal(1, Globals.demoGameState);
        Assert.Contains(BattlePlay.Yana, Globals.heroSubList);
        Assert.Single(BattlePlay.Sea.heroes.FindAll(h => h == BattlePlay.Yana));
        Assert.Single(BattlePlay.Bc.order.FindAll(o => o.hero == BattlePlay.Yana));
        Assert.Equal(Thing.thngBlaster, BattlePlay.Yana.things[0].type);
        Assert.True(BattlePlay.PlayerTurn(host));

        // The bubbles' glyph dust flies into the blaster schematic (10 a bubble of its 30); the
        // third fills it and the printer gives a short blaster.
        Assert.Equal(10, blaster.resCurCount);
        BattlePlay.watch.Add("+Short blaster");
        BattlePlay.ShootUntil(host, () => Globals.thingList.Count > things + 1);
        Assert.Equal(things + 2, Globals.thingList.Count);
        Thing printed = Globals.thingList[Globals.thingList.Count - 1];
        Assert.Equal(Thing.thngBlaster, printed.type);
        Assert.Null(printed.ownerHero);
        Assert.Equal(0, blaster.resCurCount);
        Assert.Contains("+Short blaster", BattlePlay.seen);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void ALostSeaSendsTheHealedPartyBackToTheMapAndStartsAfreshWithoutASecondYana() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattlePlay.ShootUntil(host, () => Globals.heroSubList.Count > 1);
        Assert.True(BattlePlay.PlayerTurn(host));
        Assert.Equal(2, BattlePlay.Sea.heroes.Count);

        // Both heroes at 1 HP, skipping turn after turn: the bubbles' hits end the party.
        foreach (Hero h in BattlePlay.Sea.heroes) h.curHP = 1;
        for (int i = 0; i < 60 && BattlePlay.PlayerTurn(host); i++)
        {
            host.Press(Key.K);
            BattlePlay.TurnPlays(host);
        }
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        int sea = MapPlay.Loc("locnameSea");
        Assert.False(Globals.miniDialogFlags["SEA_COMPLETE"]);
        Assert.True(Globals.mapEditor.locations[sea].completed < 100);
        foreach (Hero h in Globals.heroSubList) Assert.Equal(h.maxHP, h.curHP);

        // The next fight starts the battle anew, with the party as it is now.
        host.Wait(2f);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLESEA);
        Assert.True(BattlePlay.PlayerTurn(host));
        Assert.Equal(0, BattlePlay.Bc.curCompletePercent);
        Assert.Single(BattlePlay.Bc.bosses);
        BattlePlay.ShootUntil(host, () => BattlePlay.Bc.battleProg.curID > 22);
        Assert.True(BattlePlay.PlayerTurn(host));
        Assert.Equal(2, BattlePlay.Sea.heroes.Count);
        Assert.Single(BattlePlay.Bc.order.FindAll(o => o.hero == BattlePlay.Yana));
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void AKillGivesTheBossHPAsExperienceAndALevelUpGivesAnUpgradePoint() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        Hero misha = BattlePlay.Misha;
        Assert.Equal(1, misha.level);
        Assert.Equal(0, misha.exp);
        // The first bubble, killed by Misha: its full HP as experience, whatever HP it had left.
        int bubbleHP = BattlePlay.Bc.bosses[0].maxHP;
        BattlePlay.ShootUntil(host, () => !BattlePlay.Bc.tutorialFirstBoss);
        Assert.Equal(bubbleHP, misha.exp);
        Assert.Equal(1, misha.level);

        // One point short of the next level, the next hit levels up.
        misha.exp = misha.GetNextExp() - 1;
        int points = misha.upgradePoints;
        BattlePlay.watch.Add("Level up!");
        BattlePlay.ShootUntil(host, () => misha.level > 1);
        Assert.Equal(2, misha.level);
        Assert.Equal(points + 1, misha.upgradePoints);
        Assert.Contains("Level up!", BattlePlay.seen);
        Assert.Equal(0, host.errors);
    });
}

// The turn rules every battle rests on, played in the sea: PING order, the actions and their
// costs, hits and misses, and the actions refused.
public class BattleRuleTests
{
    [Fact]
    public void TheLowestPingActsABossWinsATieAndEachActionAddsItsCost() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattleController bc = BattlePlay.Bc;
        HeroCharacter misha = (HeroCharacter)BattlePlay.Misha;
        Boss bubble = bc.bosses[0];
        bubble.curHP = 1000;
        Assert.Same(misha, bc.order[0].hero);
        Assert.Equal(0, misha.currentPing);
        Assert.Equal(50, bubble.currentPing);
        MapPlay.WaitFor(host, "PING:");

        // Aim (2) costs half the blaster's 100: Misha reaches the bubble's 50, and on the tie the
        // bubble acts first (its 110 brings it to 160) before Misha's turn comes back.
        host.Press(Key.Digit2);
        Assert.True(misha.modAim);
        BattlePlay.TurnPlays(host);
        Assert.Equal(50, misha.currentPing);
        Assert.Equal(160, bubble.currentPing);
        Assert.Same(misha, bc.order[0].hero);

        // Aiming again with the same blaster is refused; the turn stays.
        host.Press(Key.Digit2);
        host.Wait(1f);
        Assert.Equal(0, bc.turnMode);
        Assert.Equal(50, misha.currentPing);

        // Skip (K) costs 100: at 150 Misha is still the lowest and acts again.
        host.Press(Key.K);
        BattlePlay.TurnPlays(host);
        Assert.Equal(150, misha.currentPing);
        Assert.Equal(160, bubble.currentPing);
        Assert.Same(misha, bc.order[0].hero);

        // The shot (1, Enter) costs 100 and uses the aim; the bubble at 160 acts before Misha's 250.
        host.Press(Key.Digit1);
        host.Press(Key.Enter);
        Assert.False(misha.modAim);
        Assert.Equal(14, misha.things[0].curUsesCount);
        BattlePlay.TurnPlays(host);
        Assert.Equal(250, misha.currentPing);
        Assert.Equal(270, bubble.currentPing);
        Assert.Same(misha, bc.order[0].hero);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void EveryShotMissesOrHitsAsCalcDecidesAndASureCritDoublesTheDamage() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattleController bc = BattlePlay.Bc;
        Hero misha = BattlePlay.Misha;
        Boss bubble = bc.bosses[0];
        int dmg = ((ThingBlaster)misha.things[0]).attackDamage;
        BattlePlay.watch.Add("Miss");
        for (int i = 0; i < 4; i++)
        {
            Assert.True(BattlePlay.PlayerTurn(host));
            bubble.curHP = 1000;
            int misses = misha.missCount;
            BattlePlay.seen.Clear();
            host.Press(Key.Digit1);
            host.Press(Key.Enter);
            BattlePlay.TurnPlays(host);
            int lost = 1000 - bubble.curHP;
            if (lost == 0)
            {
                // A miss: nothing taken, the caption says so, and the next miss is half as likely.
                Assert.Equal(misses + 1, misha.missCount);
                Assert.Contains("Miss", BattlePlay.seen);
            }
            else
            {
                Assert.Equal(0, misha.missCount);
                Assert.InRange(lost, 1, 2 * dmg);
            }
        }

        // A boss with a huge vulnerability, shot by a hero whose misses made the next hit sure:
        // the crit takes twice the blaster's damage.
        Assert.True(BattlePlay.PlayerTurn(host));
        bubble.curHP = 1000;
        bubble.vulnFactor = 100000;
        misha.missCount = 40;
        BattlePlay.watch.Add("Critical!");
        host.Press(Key.Digit1);
        host.Press(Key.Enter);
        BattlePlay.TurnPlays(host);
        Assert.Equal(1000 - 2 * dmg, bubble.curHP);
        Assert.Contains("Critical!", BattlePlay.seen);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void AnActionThatCannotBeTakenIsRefusedAndTheTurnStaysWithTheHero() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattleController bc = BattlePlay.Bc;
        Hero misha = BattlePlay.Misha;
        Thing blaster = misha.things[0];
        Boss bubble = bc.bosses[0];
        bubble.curHP = 1000;

        // A blaster with no shots left.
        blaster.curUsesCount = 0;
        host.Frame();
        host.Press(Key.Digit1);
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.Equal(0, bc.turnMode);
        Assert.Equal(0, misha.currentPing);
        Assert.Equal(0, blaster.curUsesCount);
        Assert.Equal(1000, bubble.curHP);

        // The sacrifice shot (3) with no more health than it costs.
        int price = Calc.CalcSacriShotPrice(misha);
        misha.curHP = price;
        host.Frame();
        host.Press(Key.Digit3);
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.Equal(0, bc.turnMode);
        Assert.Equal(price, misha.curHP);
        Assert.Equal(1000, bubble.curHP);

        // With the health for it, the sacrifice shot pays its price and never misses.
        misha.curHP = misha.maxHP;
        host.Frame();
        host.Press(Key.Digit3);
        host.Press(Key.Enter);
        Assert.Equal(misha.maxHP - price, misha.curHP);
        BattlePlay.TurnPlays(host);
        Assert.Equal(1000 + Calc.CalcSacriShotDamage(bc, misha), bubble.curHP);
        Assert.Equal(misha.sacriPingCost, misha.currentPing);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void AGrenadeHitsItsTargetAndAnInjectorHealsBothTakenFromTheInventoryPanel() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattleController bc = BattlePlay.Bc;
        Hero misha = BattlePlay.Misha;
        Boss bubble = bc.bosses[0];
        bubble.curHP = 1000;
        // A plasma grenade and a tonic injector, as the map's data centre and printer give them.
        Thing grenade = Thing.CreateThing(Thing.thngGrenade, ThingGrenade.thngGrenadePlasma);
        Thing injector = Thing.CreateThing(Thing.thngInjector, ThingInjector.thngInjectorTonic);
        Globals.thingList.Add(grenade);
        Globals.thingList.Add(injector);

        // I opens the panel on the unowned things; Enter gives the grenade to Misha, whose blaster
        // goes back to the panel.
        host.Press(Key.I);
        MapPlay.WaitFor(host, "Inventory");
        host.Press(Key.Enter);
        Assert.Same(grenade, misha.things[0]);
        Assert.Null(Globals.thingList[0].ownerHero);

        // Throw (1), the bubble as target (Enter): the blast always takes the boss it is aimed at.
        host.Press(Key.Digit1);
        host.Press(Key.Enter);
        BattlePlay.TurnPlays(host);
        Assert.Equal(grenade.maxUsesCount - 1, grenade.curUsesCount);
        Assert.True(bubble.curHP < 1000);
        Assert.Equal(grenade.pingCost, misha.currentPing);

        // The injector, on Misha himself (1): health back, one dose used.
        Assert.True(BattlePlay.PlayerTurn(host));
        int ping = misha.currentPing;
        host.Press(Key.I);
        host.Press(Key.RightArrow);
        host.Press(Key.Enter);
        Assert.Same(injector, misha.things[0]);
        misha.curHP = 30;
        host.Press(Key.Digit1);
        BattlePlay.TurnPlays(host);
        Assert.True(misha.curHP > 30);
        Assert.Equal(injector.maxUsesCount - 1, injector.curUsesCount);
        Assert.Equal(ping + injector.pingCost, misha.currentPing);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void ACartridgeFromThePreBattleScreenStrikesEveryBossOrCoversItsHero() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToMap();
        // A power shield, as the start crate gives after the sea; with a cartridge the Fight
        // goes through the cartridge screen, which gives it to Misha.
        Globals.cartridgeList.Add(new Cartridge(Cartridge.crtPowerShield));
        MapPlay.Step(host, MapPlay.Loc("locnameStart"));
        MapPlay.Open(host);
        host.Press(Key.Enter);
        host.Wait(4f);
        host.Press(Key.Escape);
        host.Wait(1f);
        MapPlay.Step(host, MapPlay.Loc("locnameSea"));
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        host.Wait(1f);
        Assert.NotNull(BattlePlay.Misha.cartridge);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLESEA);
        Assert.True(BattlePlay.PlayerTurn(host));
        BattleController bc = BattlePlay.Bc;
        HeroCharacter misha = (HeroCharacter)BattlePlay.Misha;
        Boss bubble = bc.bosses[0];
        bubble.curHP = 1000;

        // The shield's strike (3) takes its ATTACK from every boss, with no miss.
        host.Press(Key.Digit3);
        BattlePlay.TurnPlays(host);
        Assert.Equal(1000 - Calc.CalcShieldAttack(misha, misha.cartridge), bubble.curHP);
        Assert.Equal(misha.cartridge.ping, misha.currentPing);

        // An inductor covers its hero until the order's head passes COV_PING further on.
        Assert.True(BattlePlay.PlayerTurn(host));
        Cartridge inductor = new Cartridge(Cartridge.crtInductor);
        Globals.cartridgeList.Add(inductor);
        misha.AddCartridge(inductor);
        int head = bc.order[0].currentPing;
        host.Press(Key.Digit3);
        Assert.True(misha.modShield);
        Assert.Same(inductor, misha.shieldingCartridge);
        Assert.Equal(head + inductor.coverPing, misha.coverTillPing);
        BattlePlay.TurnPlays(host);
        Assert.True(bc.order[0].currentPing >= misha.coverTillPing);
        Assert.False(misha.modShield);
        Assert.Equal(0, host.errors);
    });
}
