using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Ways to the world map (screen 24) and around it, as a player goes.
/// </summary>
public static class MapPlay
{
    public static ScreenPlanet Planet { get { return (ScreenPlanet)Globals.screens[Globals.SCREEN_PLANET]; } }

    public static int Loc(string strRes)
    {
        for (int i = 0; i < Globals.mapEditor.locations.Count; i++)
            if (Globals.mapEditor.locations[i].strRes == strRes) return i;
        return -1;
    }

    /// <summary>
    /// Title Play on a new game opens the tutorial battle (screen 30). The tutorial battle is
    /// another job's; here it ends as its last step (LocComplete) ends it, without playing it, and
    /// the battle's end takes the party to the world map with the map's hints on.
    /// </summary>
    public static GameHost ToMapAfterTutorial()
    {
        GameHost host = TestGame.ToTitle();
        host.Press(Key.P);
        TestGame.WaitForScreen(host, 30);
        host.Wait(1f);
        Globals.curScreen.battleController.LocationComplete(true);
        Globals.tutorialLocShown = true;
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(2.5f);
        return host;
    }

    /// <summary>On the globe: E until the neighbour is highlighted, then Enter moves there.</summary>
    public static void Step(GameHost host, int to)
    {
        for (int i = 0; i < 8 && Planet.overCursorZoneID != to; i++) host.Press(Key.E);
        Assert.True(Planet.overCursorZoneID == to, "E does not reach location " + to + " from " + Planet.cursorZoneID);
        host.Press(Key.Enter);
        host.Wait(1.3f);
        Assert.Equal(to, Planet.cursorZoneID);
    }

    /// <summary>Travels along the roads of unlocked locations, one neighbour at a time.</summary>
    public static void TravelTo(GameHost host, string strRes)
    {
        int to = Loc(strRes);
        Dictionary<int, int> prev = new Dictionary<int, int>();
        Queue<int> q = new Queue<int>();
        prev[Planet.cursorZoneID] = -1;
        q.Enqueue(Planet.cursorZoneID);
        while (q.Count > 0)
        {
            int c = q.Dequeue();
            foreach (int n in Globals.mapEditor.locations[c].connectID)
                if (!prev.ContainsKey(n) && Globals.mapEditor.locations[n].state > 0) { prev[n] = c; q.Enqueue(n); }
        }
        Assert.True(prev.ContainsKey(to), strRes + " cannot be reached");
        List<int> path = new List<int>();
        for (int c = to; c != Planet.cursorZoneID; c = prev[c]) path.Insert(0, c);
        foreach (int s in path) Step(host, s);
    }

    /// <summary>Space opens the location panel (Inn and Shops open their screens at once).</summary>
    public static void Open(GameHost host)
    {
        host.Press(Key.Space);
        host.Wait(2f);
    }

    /// <summary>
    /// The map hints after the tutorial: to the Start, open it, take the start bonus, back to the
    /// globe, to the Sea, and Space starts the first battle (screen 19).
    /// </summary>
    public static void StartBonusAndFirstFight(GameHost host)
    {
        Step(host, Loc("locnameStart"));
        Open(host);
        host.Press(Key.Enter);
        host.Wait(4f);
        host.Press(Key.Escape);
        host.Wait(1f);
        Step(host, Loc("locnameSea"));
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLESEA);
        host.Wait(1f);
    }

    /// <summary>
    /// A battle won, without playing it (the battle tests play them): the battle's own end,
    /// which completes the location on the map and returns there.
    /// </summary>
    public static void WinBattle(GameHost host)
    {
        Globals.curScreen.battleController.LocationComplete(true);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(2f);
    }

    /// <summary>
    /// The highway fight: the cartridge screen (23) comes first, even with no cartridge to
    /// assign, and its Play starts the battle, which is won.
    /// </summary>
    public static void WinHighway(GameHost host)
    {
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        host.Wait(1f);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLEHIGHWAY);
        host.Wait(1f);
        WinBattle(host);
    }

    /// <summary>
    /// New game to the map with the sea won. In the sea battle Yana joins the party
    /// (GameMain.CreateHeroesAndThingsForDemo, called by the battle's first wave).
    /// </summary>
    public static GameHost ToMapAfterSea()
    {
        GameHost host = ToMapAfterTutorial();
        StartBonusAndFirstFight(host);
        Globals.main.CreateHeroesAndThingsForDemo();
        WinBattle(host);
        // The hint shown once after the first sea win; Enter closes it.
        WaitFor(host, "New locations are open!");
        host.Press(Key.Enter);
        host.Wait(0.5f);
        return host;
    }

    /// <summary>
    /// Whether a row shows the text; a space in the text matches any cell, as the hint windows
    /// draw their patterned background between the words.
    /// </summary>
    public static bool Shows(GameHost host, string text)
    {
        foreach (string row in host.ScreenText().Split('\n'))
            for (int c = 0; c + text.Length <= row.Length; c++)
            {
                int k = 0;
                while (k < text.Length && (text[k] == ' ' || text[k] == row[c + k])) k++;
                if (k == text.Length) return true;
            }
        return false;
    }

    /// <summary>Waits (game time) until the screen shows the text (see Shows).</summary>
    public static void WaitFor(GameHost host, string text, float seconds = 10f)
    {
        for (int i = 0; i < (int)(seconds * host.fps); i++)
        {
            if (Shows(host, text)) return;
            host.Frame();
        }
        Assert.Fail("'" + text + "' did not appear on screen " + Globals.curScreenID + ":\n" + host.ScreenText());
    }
}

// The world map (24): travel, location texts, mini dialogs and their actions, the demo's end.
public class MapTests
{
    [Fact]
    public void ANewGameReachesTheMapWhoseHintsLeadToTheStartBonusAndTheFirstBattle() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterTutorial();
        ScreenPlanet planet = MapPlay.Planet;
        int start = MapPlay.Loc("locnameStart"), sea = MapPlay.Loc("locnameSea");
        // The party lands beside the Sea; the first hint asks for the Start location.
        Assert.Equal(sea, planet.cursorZoneID);
        MapPlay.WaitFor(host, "Select the Start location");
        Assert.True(MapPlay.Shows(host, "A shallow sea full of angry"));
        // Without a weapon the Sea cannot be fought: Space does nothing there.
        host.Press(Key.Space);
        host.Wait(0.5f);
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);

        // E highlights the only unlocked neighbour; Enter turns the globe to it. Its description
        // types out.
        host.Press(Key.E);
        Assert.Equal(start, planet.overCursorZoneID);
        host.Press(Key.Enter);
        host.Frames(3);
        Assert.False(MapPlay.Shows(host, "The landing site. Supplies were"));
        host.Wait(2f);
        Assert.Equal(start, planet.cursorZoneID);
        Assert.True(MapPlay.Shows(host, "The landing site. Supplies were"));

        // Space opens the location: its mini dialog offers the start bonus.
        MapPlay.Open(host);
        Assert.True(MapPlay.Shows(host, "A supply crate with your name on"));
        Assert.True(MapPlay.Shows(host, "Take the blaster"));
        host.Press(Key.Enter);
        host.Wait(4f);
        Hero misha = Globals.heroList[0];
        Assert.True(misha.things.Count == 1 && misha.things[0].type == 1 && misha.things[0].subtype == 1, "the short blaster is not in Misha's hands");
        Assert.Contains(Globals.schematicsHave, s => s.nameRes == "thngBlasterShort");
        Assert.True(MapPlay.Shows(host, "The crate is empty"));
        Assert.False(MapPlay.Shows(host, "Take the blaster"));

        // Esc back to the globe, to the Sea, and Space starts the battle. With no cartridge
        // there is nothing to assign: the cartridge screen (23) is skipped.
        host.Press(Key.Escape);
        host.Wait(1f);
        MapPlay.WaitFor(host, "Select the Sea");
        MapPlay.Step(host, sea);
        MapPlay.WaitFor(host, "Start combat");
        host.Press(Key.Space);
        host.Frames(2);
        Assert.Equal(Globals.SCREEN_BATTLESEA, Globals.curScreenID);
        Assert.False(planet.tutHintFlag);

        // Back from the battle (the console's retreat), the map is free: the Start can be
        // reached again, and no hint is left on the map.
        host.Wait(1f);
        Globals.curScreen.battleController.Retreat();
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(2f);
        Assert.False(MapPlay.Shows(host, "Start combat to begin"));
        MapPlay.Step(host, start);
    });

    [Fact]
    public void TravelFollowsRoadsToUnlockedPlacesWithTheMapKeys() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        ScreenPlanet planet = MapPlay.Planet;
        int sea = MapPlay.Loc("locnameSea");
        Assert.Equal(sea, planet.cursorZoneID);
        Assert.Equal(100, Globals.mapEditor.locations[sea].completed);
        // The won sea opens its neighbours; E/PgUp/right and Q/PgDn/left cycle through them.
        List<int> seen = new List<int>();
        foreach (Key k in new[] { Key.E, Key.E, Key.E })
        {
            host.Press(k);
            seen.Add(planet.overCursorZoneID);
        }
        seen.Sort();
        List<int> neighbours = new List<int>(Globals.mapEditor.locations[sea].connectID);
        neighbours.Sort();
        Assert.Equal(neighbours, seen);
        int e = planet.overCursorZoneID;
        host.Press(Key.Q);
        int q = planet.overCursorZoneID;
        Assert.NotEqual(e, q);
        host.Press(Key.PageUp);
        Assert.Equal(e, planet.overCursorZoneID);
        host.Press(Key.LeftArrow);
        Assert.Equal(q, planet.overCursorZoneID);
        host.Press(Key.RightArrow);
        Assert.Equal(e, planet.overCursorZoneID);
        host.Press(Key.PageDown);
        Assert.Equal(q, planet.overCursorZoneID);

        // Locked places are skipped: beyond the Highway the places stay closed until it is won, and
        // E passes over them.
        MapPlay.TravelTo(host, "locnameHighway");
        Assert.Equal(0, Globals.mapEditor.locations[MapPlay.Loc("locnameCartridge2")].state);
        for (int i = 0; i < 4; i++)
        {
            host.Press(Key.E);
            Assert.True(Globals.mapEditor.locations[planet.overCursorZoneID].state > 0);
        }
        MapPlay.WaitFor(host, "BATTLE ZONE");
    });

    [Fact]
    public void TheTowerTakesABlasterTheCrateGivesTheSeaBonusOnceAndTheCartridgeScreenAssignsIt() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        // The tower trades Misha's blaster away, so Misha goes to the next battle empty-handed.
        MapPlay.TravelTo(host, "locnameCartridge1");
        MapPlay.Open(host);
        host.Press(Key.Enter);
        host.Wait(1f);
        MapPlay.WaitFor(host, "Give a blaster");
        host.Press(Key.Enter);
        host.Wait(3f);
        Hero misha = Globals.heroList[0], yana = Globals.heroList[1];
        Assert.Empty(misha.things);
        Assert.Contains(Globals.thingList, t => t.type == 3 && t.subtype == 3 && t.ownerHero == null);
        Assert.Contains(Globals.schematicsHave, s => s.nameRes == "thngInjectorAtomic");
        MapPlay.WaitFor(host, "nothing more to");
        host.Press(Key.Escape);
        host.Wait(1f);

        // Back at the Start, the won sea brings the shield cartridge; the mouse takes it.
        MapPlay.TravelTo(host, "locnameStart");
        MapPlay.Open(host);
        Assert.True(MapPlay.Shows(host, "The courier kept his word"));
        TestGame.ClickText(host, "Take the shield cartridge");
        host.Wait(3f);
        Assert.Single(Globals.cartridgeList);
        Assert.Equal(Cartridge.TYPE_SHIELD, Globals.cartridgeList[0].type);
        MapPlay.WaitFor(host, "Nothing is left in the crate");
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Single(Globals.cartridgeList);
        host.Press(Key.Escape);
        host.Wait(1f);

        // The highway fight opens the cartridge screen: the first hero without one gets it.
        MapPlay.TravelTo(host, "locnameHighway");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        host.Wait(1f);
        MapPlay.WaitFor(host, "Assign cartridges to heroes");
        Assert.Same(misha, Globals.cartridgeList[0].ownerHero);
        // Enter on Misha's cartridge takes it off; on Yana's tab Enter gives it to her.
        host.Press(Key.Enter);
        Assert.Null(misha.cartridge);
        host.Press(Key.E);
        host.Press(Key.Enter);
        Assert.Same(Globals.cartridgeList[0], yana.cartridge);
        Assert.Null(misha.cartridge);
        // Play arms the empty-handed hero with what is free (the atomic injector) and starts the
        // battle; Yana keeps her blaster.
        host.Press(Key.Space);
        host.Frames(2);
        Assert.Equal(Globals.SCREEN_BATTLEHIGHWAY, Globals.curScreenID);
        Assert.True(misha.things.Count == 1 && misha.things[0].type == 3, "Misha is not armed with the injector");
        Assert.True(yana.things.Count == 1 && yana.things[0].type == 1, "Yana lost her blaster");
    });

    [Fact]
    public void WellBuffAndDataCentreEachGiveOnce() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        // Wounds as a battle leaves them.
        foreach (Hero h in Globals.heroSubList) h.curHP = 10;
        MapPlay.TravelTo(host, "locnameWell1");
        MapPlay.Open(host);
        MapPlay.WaitFor(host, "Drink the water");
        host.Press(Key.Enter);
        // Every hero of the squad heals by the same 50 or 100 (up to full health), shown above them.
        int heal = Globals.heroSubList[0].curHP - 10;
        Assert.True(heal == 50 || heal == 100, "healed by " + heal);
        foreach (Hero h in Globals.heroSubList) Assert.Equal(Mathf.Min(10 + heal, h.maxHP), h.curHP);
        MapPlay.WaitFor(host, "+" + heal, 2f);
        host.Wait(3f);
        MapPlay.WaitFor(host, "The well is dry now");
        Assert.False(MapPlay.Shows(host, "Drink the water") || MapPlay.Shows(host, "Wash the wounds"));
        host.Press(Key.Escape);
        host.Wait(1f);

        // Training: the second course (S then Enter) lowers PING by 15 %.
        MapPlay.TravelTo(host, "locnameBuff1");
        MapPlay.Open(host);
        MapPlay.WaitFor(host, "Reflex course");
        host.Press(Key.S);
        host.Press(Key.Enter);
        host.Wait(4f);
        Assert.True(Globals.BUFF_ping);
        Assert.Equal(0.15f, Globals.BUFF_ping_value);
        Assert.False(Globals.BUFF_accuracy || Globals.BUFF_exp);
        Assert.False(MapPlay.Shows(host, "Reflex course") || MapPlay.Shows(host, "Shooting course"));
        // A click on the globe, right of the panel, returns to it.
        host.Click(70, 15);
        host.Wait(1f);
        Assert.True(MapPlay.Planet.ON_MAP);

        // Data centre 1: the plasma grenade and its schematic, once.
        MapPlay.TravelTo(host, "locnameTXT1");
        MapPlay.Open(host);
        int things = Globals.thingList.Count, schematics = Globals.schematicsHave.Count;
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.Equal(things + 1, Globals.thingList.Count);
        Assert.Equal(2, Globals.thingList[things].type);
        Assert.Equal(schematics + 1, Globals.schematicsHave.Count);
        Assert.Equal("thngGrenadePlasma", Globals.schematicsHave[schematics].nameRes);
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Equal(things + 1, Globals.thingList.Count);
    });

    [Fact]
    public void BeyondTheHighwayTheCommRefusesAWrongPasswordAndDataCentreTwoGivesTheTypeBomb() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameHighway");
        MapPlay.WinHighway(host);

        MapPlay.TravelTo(host, "locnameCartridge2");
        MapPlay.Open(host);
        MapPlay.WaitFor(host, "asks for a password");
        Assert.False(MapPlay.Shows(host, "Download"));
        // A wrong password is refused and the terminal asks again.
        host.Press(Key.Enter);
        host.Wait(1f);
        MapPlay.WaitFor(host, "LASTHOPE");
        host.Press(Key.Enter);
        host.Wait(1f);
        MapPlay.WaitFor(host, "ACCESS DENIED");
        Assert.False(Globals.miniDialogFlags["COMM_PASSWORD"]);
        Assert.False(MapPlay.Shows(host, "Download"));
        // The planet's name opens the archive: two schematics, one each.
        host.Press(Key.Enter);
        host.Wait(1f);
        host.Press(Key.S);
        host.Press(Key.Enter);
        host.Wait(1f);
        MapPlay.WaitFor(host, "Access granted");
        host.Press(Key.Enter);
        host.Wait(3f);
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.Contains(Globals.schematicsHave, s => s.nameRes == "thngInjectorTonic");
        Assert.Contains(Globals.schematicsHave, s => s.nameRes == "thngGrenadeBadaboom");
        MapPlay.WaitFor(host, "The archive is empty");
        host.Press(Key.Escape);
        host.Wait(1f);

        MapPlay.TravelTo(host, "locnameTXT2");
        MapPlay.Open(host);
        Assert.False(Globals.typeBombActivated);
        host.Press(Key.Enter);
        host.Wait(3f);
        Assert.True(Globals.typeBombActivated);
        Assert.True(Globals.miniDialogFlags["DATA_CENTER2_DOWNLOADED"]);
    });

    [Fact]
    public void TheSwapShopTradesTwoIdenticalItemsForACartridgeTheOtherShopsAreClosedAndTheTowerWantsABlaster() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameShops");
        // The shop street opens at once (no location panel).
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOP);
        host.Wait(1f);
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOPINSIDE);
        host.Wait(1f);
        // The second slot wants two line blasters: none owned, refused.
        host.Press(Key.D);
        host.Press(Key.Enter);
        host.Wait(0.5f);
        Assert.Empty(Globals.cartridgeList);
        // The first wants two short blasters: Misha's and Yana's go, a power shield comes.
        host.Press(Key.A);
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Single(Globals.cartridgeList);
        Assert.Equal(Cartridge.TYPE_SHIELD, Globals.cartridgeList[0].type);
        Assert.DoesNotContain(Globals.thingList, t => t.type == 1 && t.subtype == 1);
        Assert.Empty(Globals.heroList[0].things);
        Assert.Empty(Globals.heroList[1].things);
        // Once per visit.
        host.Press(Key.Enter);
        host.Wait(0.5f);
        Assert.Single(Globals.cartridgeList);

        // The schematic shop shows its goods, but is closed in the demo.
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOP);
        host.Press(Key.D);
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOPINSIDE);
        host.Wait(1f);
        MapPlay.WaitFor(host, "Closed in the demo");
        Assert.False(MapPlay.Shows(host, "Buy"));
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOP);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);

        // With no blaster left, the tower's trader refuses, and the trade stays on offer.
        host.Press(Key.Escape);
        host.Wait(1f);
        MapPlay.TravelTo(host, "locnameCartridge1");
        MapPlay.Open(host);
        host.Press(Key.Enter);
        host.Wait(1f);
        MapPlay.WaitFor(host, "Give a blaster");
        host.Press(Key.Enter);
        MapPlay.WaitFor(host, "blaster to trade", 2f);
        Assert.False(Globals.miniDialogFlags["TOWER_GOT"]);
        Assert.DoesNotContain(Globals.schematicsHave, s => s.nameRes == "thngInjectorAtomic");
        host.Wait(3f);
        MapPlay.WaitFor(host, "Give a blaster");
    });

    [Fact]
    public void TheInnLeadsToTheTrainerWhereUpgradePointsAreSpent() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameInn");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_INN);
        host.Wait(1f);
        // No resource bag: no room (C does nothing), as the check-in box says within its frame.
        string row = System.Array.Find(host.ScreenText().Split('\n'), r => r.Contains(Globals.S("innAllBooked")));
        Assert.Equal('|', row[33]);
        host.Press(Key.C);
        host.Wait(0.5f);
        Assert.False(((ScreenInn)Globals.screens[Globals.SCREEN_INN]).innWorkFlag);
        host.Press(Key.V);
        TestGame.WaitForScreen(host, 17);
        host.Wait(1f);
        Hero misha = Globals.heroSubList[0];
        // Without points Enter changes nothing.
        int power = misha.skills.levels[0];
        host.Press(Key.Enter);
        Assert.Equal(power, misha.skills.levels[0]);
        // Experience as a battle gives it: three levels, three points.
        Calc.AddExp(misha, 1000);
        Assert.Equal(3, misha.upgradePoints);
        // Power is a key skill of Misha's: one point raises it by 2, and his health with it.
        int maxHP = misha.maxHP;
        host.Press(Key.Enter);
        host.Wait(0.5f);
        Assert.Equal(power + 2, misha.skills.levels[0]);
        Assert.True(misha.maxHP > maxHP && misha.curHP == misha.maxHP, "max HP did not grow with Power");
        Assert.Equal(2, misha.upgradePoints);
        // Grenades (two rows down) is not a key skill: +1.
        int grenade = misha.skills.levels[2];
        host.Press(Key.S);
        host.Press(Key.S);
        host.Press(Key.Enter);
        host.Wait(0.5f);
        Assert.Equal(grenade + 1, misha.skills.levels[2]);
        Assert.Equal(1, misha.upgradePoints);
        MapPlay.WaitFor(host, "Upgrade points");
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_INN);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
    });

    [Fact]
    public void WinningTheForestEndsTheDemoWithItsPage() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameHighway");
        MapPlay.WinHighway(host);
        MapPlay.TravelTo(host, "locnameForest");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLEFOREST);
        host.Wait(1f);
        // The forest battle won (see WinBattle): back on the map, the demo is over.
        Globals.curScreen.battleController.LocationComplete(true);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Frames(2);
        Assert.Equal(Globals.DEMO_STATUS_WISHLIST, Globals.demoGameState);
        Assert.False(MapPlay.Shows(host, "The end of the demo."));
        host.Wait(4f);
        Assert.True(MapPlay.Shows(host, "Play test is over"));
        Assert.True(MapPlay.Shows(host, "The end of the demo."));
        Assert.True(MapPlay.Shows(host, "Demo Version"));
        foreach (string b in new[] { "Feedback", "Wishlist", "News", "Quit" }) MapPlay.WaitFor(host, b, 1f);
        // The map is stopped: its keys move nothing.
        int at = MapPlay.Planet.cursorZoneID;
        host.Press(Key.Q);
        host.Press(Key.Enter);
        host.Wait(1.5f);
        Assert.Equal(at, MapPlay.Planet.cursorZoneID);
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);
        // The page's buttons take the key cursor: Enter pressed the highlighted one, the feedback
        // form; the mouse presses the others.
        Assert.Single(Application.openedURLs);
        Assert.Contains("docs.google.com/forms", Application.openedURLs[0]);
        MapPlay.WaitFor(host, "Wishlist");
        TestGame.ClickText(host, "Wishlist");
        host.Wait(0.5f);
        Assert.Equal(2, Application.openedURLs.Count);
        Assert.Contains("store.steampowered.com", Application.openedURLs[1]);
        MapPlay.WaitFor(host, "Quit");
        TestGame.ClickText(host, "Quit");
        host.Wait(0.5f);
        Assert.True(host.Quitting);
    });
}
