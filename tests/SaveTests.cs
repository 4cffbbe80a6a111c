using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Saving, loading and the settings, joined to the game's start: a game saved on the world map or
// inside a battle, quit, started again and resumed with Continue; New game; the options across a
// restart; the once-per-visit and once-per-completion flags.
//
// A save and the settings outlive the process that wrote them, so those tests run the game twice,
// each run in a process of its own (Isolated.Run), both on one data folder: a fixed folder named
// after the test under the temp folder, emptied by the first run.
public class SaveTests
{
    static string Dir(string test)
    {
        return Path.Combine(Path.GetTempPath(), "game-save-tests", test);
    }

    static string SaveFile(string test)
    {
        return Path.Combine(Dir(test), "save_slot_0.json");
    }

    /// <summary>A first launch on an emptied data folder, to the title menu.</summary>
    static GameHost FirstLaunch(string test)
    {
        if (Directory.Exists(Dir(test))) Directory.Delete(Dir(test), true);
        return TestGame.ToTitle(Dir(test));
    }

    /// <summary>
    /// Play on the title, the tutorial battle, the world map. The tutorial is played (Enter does
    /// what each of its hints asks) or, where another test has played it, ended as its last step
    /// ends it (as MapPlay.ToMapAfterTutorial does).
    /// </summary>
    static void PlayToMap(GameHost host, bool playTutorial = false)
    {
        host.Press(Key.P);
        TestGame.WaitForScreen(host, 30);
        host.Wait(1f);
        if (playTutorial)
        {
            for (int i = 0; i < 90 && Globals.curScreenID == 30; i++)
            {
                host.Press(Key.Enter);
                host.Wait(1f);
            }
        }
        else
        {
            Globals.curScreen.battleController.LocationComplete(true);
            Globals.tutorialLocShown = true;
        }
        TestGame.WaitForScreen(host, 24);
        host.Wait(2.5f);
    }

    /// <summary>
    /// As MapPlay.ToMapAfterSea, on the test's data folder: the start bonus, the sea battle won
    /// without playing it (Yana joins in its first wave), and the sea bonus, a shield cartridge.
    /// </summary>
    static GameHost ToMapAfterSeaWithItsBonus(string test, bool playTutorial = false)
    {
        GameHost host = FirstLaunch(test);
        PlayToMap(host, playTutorial);
        MapPlay.StartBonusAndFirstFight(host);
        Globals.main.CreateHeroesAndThingsForDemo();
        MapPlay.WinBattle(host);
        host.Press(Key.Enter);
        host.Wait(0.5f);
        MapPlay.TravelTo(host, "locnameStart");
        MapPlay.Open(host);
        TestGame.ClickText(host, "Take the shield cartridge");
        host.Wait(3f);
        host.Press(Key.Escape);
        host.Wait(1f);
        return host;
    }

    /// <summary>The next start: the intro asks, Continue, the intro skipped, Play on the title.</summary>
    static GameHost ContinueAndPlay(string test)
    {
        GameHost host = TestGame.Boot(Dir(test));
        TestGame.WaitForScreen(host, 20);
        TestGame.WaitFor(host, "A saved game was found");
        TestGame.ClickText(host, "Continue");
        Assert.True(Globals.SAVE_LOADED);
        host.Wait(0.5f);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, 2);
        TestGame.WaitFor(host, "Play");
        TestGame.ClickText(host, "Play");
        host.Frame();
        return host;
    }

    static SaveGameData ReadSave(string test)
    {
        return JsonUtility.FromJson<SaveGameData>(File.ReadAllText(SaveFile(test)));
    }

    [Fact]
    public void AGameSavedOnTheMapResumesThereWithContinue()
    {
        Isolated.Run(() =>
        {
            GameHost host = ToMapAfterSeaWithItsBonus("map", true);
            Assert.True(Globals.tutorialLocationComplete);
            // The map's menu saves at once (AutoSave.ForceSave), then the title opens.
            host.Press(Key.M);
            TestGame.WaitForScreen(host, 2);
            host.Wait(1f);
            Assert.True(File.Exists(SaveFile("map")));
            TestGame.ClickText(host, "Quit");
            Assert.True(host.Quitting);
        });
        Isolated.Run(() =>
        {
            SaveGameData saved = ReadSave("map");
            Assert.Equal(0, saved.curPlace);
            GameHost host = ContinueAndPlay("map");
            TestGame.WaitForScreen(host, 24);
            host.Wait(2f);

            // At the landing site, where the game was saved, with the sea won.
            ScreenPlanet planet = (ScreenPlanet)Globals.screens[24];
            Assert.Equal(MapPlay.Loc("locnameStart"), planet.cursorZoneID);
            Assert.Contains("Start", host.ScreenText());
            Assert.Equal(100, Globals.mapEditor.locations[MapPlay.Loc("locnameSea")].completed);
            Assert.True(Globals.mapEditor.locations[MapPlay.Loc("locnameShops")].state > 0);
            Assert.True(Globals.miniDialogFlags["SEA_BONUS_GOT"]);
            // Misha and Yana, each with a short blaster in hand; the shield cartridge; the
            // blaster's schematic in the library.
            Assert.Equal(new Hero[] { Globals.heroList[0], Globals.heroList[1] }, Globals.heroSubList);
            Assert.Equal(2, Globals.thingList.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Same(Globals.thingList[i], Globals.heroSubList[i].things[0]);
                Assert.Same(Globals.heroSubList[i], Globals.thingList[i].ownerHero);
                Assert.Equal(1, Globals.thingList[i].type);
                Assert.Equal(1, Globals.thingList[i].subtype);
            }
            Assert.Single(Globals.cartridgeList);
            Assert.Equal(Cartridge.TYPE_SHIELD, Globals.cartridgeList[0].type);
            Assert.Single(Globals.schematics);
            Assert.Equal("thngBlasterShort", Globals.schematics[0].nameRes);
            Assert.Same(Globals.schematics[0], Globals.schematicsHave[0]);
            // Everything a save holds is back as it was: the world saved again gives the same file,
            // but for the battles' turn orders, which the load marks as changed (to be shown).
            foreach (BattleControllerState b in saved.battleControllers) b.orderSaveChanged = true;
            Assert.Equal(JsonUtility.ToJson(saved, false), JsonUtility.ToJson(SaveWorld.BuildSnapshot(), false));
        });
    }

    [Fact]
    public void AGameSavedInsideABattleResumesInThatBattle()
    {
        Isolated.Run(() =>
        {
            GameHost host = FirstLaunch("battle");
            PlayToMap(host);
            // The start bonus, to the sea and into its battle.
            MapPlay.StartBonusAndFirstFight(host);
            host.Wait(4f);
            // The first bubble outlives these shots, whether they hit or miss.
            foreach (Boss b in Globals.curScreen.battleController.bosses) b.curHP = 1000;
            // A few turns: Misha's first action (the blaster) on the first target, and the
            // bubbles' answers. Every turn marks the game for the autosave.
            for (int i = 0; i < 4; i++)
            {
                host.Press(Key.Enter);
                host.Wait(2f);
            }
            host.Wait(AutoSave.autosaveInterval + 1f);
            Assert.Equal(19, ReadSave("battle").curPlace);
            host.Shutdown();
        });
        Isolated.Run(() =>
        {
            SaveGameData saved = ReadSave("battle");
            GameHost host = ContinueAndPlay("battle");
            Assert.Equal(19, Globals.curScreenID);

            BattleController bc = Globals.screens[19].battleController;
            Assert.True(bc.battleStartedFlag);
            BattleControllerState savedBc = saved.battleControllers.Find(s => s.screenID == 19);
            Assert.Equal(savedBc.turnCount, bc.turnCount);
            // The party as it was, Yana too if she had joined, with their hit points and things.
            Assert.Equal(saved.heroes.Count, Globals.heroSubList.Count);
            for (int i = 0; i < saved.heroes.Count; i++)
            {
                Assert.Same(Globals.heroList[saved.heroes[i].heroID], Globals.heroSubList[i]);
                Assert.Equal(saved.heroes[i].curHP, Globals.heroSubList[i].curHP);
                Assert.Equal(saved.heroes[i].thingsID.Count, Globals.heroSubList[i].things.Count);
            }
            Assert.Equal(1, Globals.heroList[0].things[0].type);
            // The bubbles of the sea that were on the screen, with the hit points they had (the
            // battle may then bring its next wave at once, when none was left).
            int k = 0;
            foreach (BossState b in saved.bosses.FindAll(s => s.screenID == 19))
            {
                Boss live = Globals.screens[19].bosses[k++];
                Assert.Equal(b.type, live.type);
                Assert.Equal(b.curHP, live.curHP);
            }
            host.Wait(1f);
            Assert.Contains("Misha", host.ScreenText());
            Assert.Contains("Sea (", host.ScreenText());
        });
    }

    [Fact]
    public void ASaveTakenWithTheConsoleOpenOverABattleResumesInThatBattle()
    {
        Isolated.Run(() =>
        {
            GameHost host = FirstLaunch("console");
            PlayToMap(host);
            MapPlay.StartBonusAndFirstFight(host);
            host.Wait(4f);
            host.Press(Key.Y);
            TestGame.WaitForScreen(host, 21);
            // The save the autosave takes when its interval ends while the console is open.
            AutoSave.ForceSave();
            host.Wait(1f);
            Assert.Equal(19, ReadSave("console").curPlace);
            host.Shutdown();
        });
        Isolated.Run(() =>
        {
            GameHost host = ContinueAndPlay("console");
            Assert.Equal(19, Globals.curScreenID);
            Assert.True(Globals.screens[19].battleController.battleStartedFlag);
            host.Wait(1f);
            Assert.Contains("Misha", host.ScreenText());
        });
    }

    [Fact]
    public void AWonDiceGameAndItsPrizeAreSavedWithoutTheMenu() => Isolated.Run(() =>
    {
        if (Directory.Exists(Dir("dice"))) Directory.Delete(Dir("dice"), true);
        GameHost host = RoadPlay.ToMapAfterSea(Dir("dice"));
        MapPlay.TravelTo(host, "locnameMini1");
        MapPlay.Open(host);
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_MINIGAME);
        // What the sea marked is saved by now; the den has paid nothing yet.
        host.Wait(6f);
        Assert.DoesNotContain(ReadSave("dice").things, t => t.type == 1 && t.subtype == 2);

        // The game ends where it ends itself: a player at 5 cards when the next one is dealt.
        ScreenXyComb game = (ScreenXyComb)Globals.screens[Globals.SCREEN_MINIGAME];
        game.xyComb.players[0].score = 5;
        game.AddNewCard(0);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET, 5f);
        host.Wait(6f);
        SaveGameData saved = ReadSave("dice");
        Assert.Contains(saved.things, t => t.type == 1 && t.subtype == 2);
        Assert.Contains(saved.XyCombs, x => x.stage == 1);
    });

    [Fact]
    public void NewGameStartsAfreshWithTheTutorial()
    {
        Isolated.Run(() =>
        {
            GameHost host = FirstLaunch("new");
            PlayToMap(host);
            // The start bonus, then the sea's Fight, which saves before the battle.
            MapPlay.StartBonusAndFirstFight(host);
            host.Wait(1f);
            Assert.True(File.Exists(SaveFile("new")));
            host.Shutdown();
        });
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot(Dir("new"));
            TestGame.WaitForScreen(host, 20);
            TestGame.WaitFor(host, "A saved game was found");
            TestGame.ClickText(host, "New");
            Assert.False(Globals.SAVE_LOADED);
            host.Wait(0.5f);
            host.Press(Key.Escape);
            TestGame.WaitForScreen(host, 2);
            TestGame.WaitFor(host, "Play");
            TestGame.ClickText(host, "Play");
            // The tutorial battle, not the saved map, with nothing of the saved game.
            TestGame.WaitForScreen(host, 30);
            Assert.False(Globals.tutorialLocationComplete);
            Assert.False(Globals.miniDialogFlags["START_BONUS_GOT"]);
            Assert.Empty(Globals.schematics);
        });
    }

    [Fact]
    public void TheVolumesAndTheColourSchemeSurviveARestart()
    {
        Isolated.Run(() =>
        {
            GameHost host = FirstLaunch("options");
            host.Press(Key.Tab);
            host.Wait(1.5f);
            // Music two steps down, sound one, the next colour scheme.
            host.Press(Key.H);
            host.Press(Key.H);
            host.Press(Key.F);
            host.Press(Key.Y);
            Assert.Equal(1, Globals.curColorScheme);
            host.Shutdown();
        });
        Isolated.Run(() =>
        {
            GameHost host = TestGame.Boot(Dir("options"));
            // Read back at the start, and the volumes set on the music and the sounds played.
            Assert.Equal(8, Globals.optionsLabelsMusicID);
            Assert.Equal(9, Globals.optionsLabelsSoundID);
            Assert.Equal(1, Globals.curColorScheme);
            Assert.Equal(0.8f, Globals.music.volume, 3);
            foreach (AudioSource a in Globals.music.audios.Values) Assert.Equal(0.8f, a.volume, 3);
            Assert.Equal(0.9f, Globals.sounds.volume, 3);
            foreach (AudioSource a in Globals.sounds.audios.Values) Assert.Equal(0.9f, a.volume, 3);
            TestGame.WaitForScreen(host, 20);
            host.Wait(0.5f);
            host.Press(Key.Escape);
            TestGame.WaitForScreen(host, 2);
            TestGame.WaitFor(host, "Play");
            host.Press(Key.Tab);
            host.Wait(1.5f);
            Assert.Contains("80%", host.ScreenText());
            Assert.Contains("90%", host.ScreenText());
        });
    }

    [Fact]
    public void OncePerVisitOffersOpenAgainAtTheNextBattleAndOncePerCompletionOnesAtAWin() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        // A mini dialog's "[[++flag]]" (reset on a completion), read by the game's parser, used up
        // as its action would.
        DialogueParser.Parse(":A:[[++ONCE_A_WIN:false]]#a\n", Globals.miniDialogFlags);
        Globals.miniDialogFlags["ONCE_A_WIN"] = true;

        // The swap shop: Misha's and Yana's short blasters for a power shield, once.
        MapPlay.TravelTo(host, "locnameShops");
        OpenSwapShop(host);
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Single(Globals.cartridgeList);
        MapPlay.WaitFor(host, "Come back after");
        LeaveShop(host);
        // Back again with no battle between: still used up.
        OpenSwapShop(host);
        MapPlay.WaitFor(host, "Come back after");
        LeaveShop(host);

        // The highway's battle: its visit opens the swap again, its win the other flag.
        MapPlay.TravelTo(host, "locnameHighway");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        Assert.False(Globals.miniDialogFlags["__cartridge_shop_0"]);
        Assert.True(Globals.miniDialogFlags["ONCE_A_WIN"]);
        host.Wait(1f);
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLEHIGHWAY);
        host.Wait(1f);
        MapPlay.WinBattle(host);
        Assert.False(Globals.miniDialogFlags["ONCE_A_WIN"]);

        MapPlay.TravelTo(host, "locnameShops");
        OpenSwapShop(host);
        Assert.False(MapPlay.Shows(host, "Come back after"));
    });

    static void OpenSwapShop(GameHost host)
    {
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOP);
        host.Wait(1f);
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOPINSIDE);
        host.Wait(1.5f);
    }

    static void LeaveShop(GameHost host)
    {
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_SHOP);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(1.5f);
    }
}
