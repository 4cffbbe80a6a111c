using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The hero console (21): from the world map (Y) and from a battle (Y).
public class ConsoleTests
{
    static ScreenConsole Console { get { return (ScreenConsole)Globals.screens[Globals.SCREEN_INVENTORY]; } }

    [Fact]
    public void FromTheMapTheConsoleEquipsReordersThePrintOrderAndShowsSkillsButNeitherRetreatNorMenu() => Isolated.Run(() =>
    {
        GameHost host = MapPlay.ToMapAfterSea();
        Hero misha = BattlePlay.Misha;
        Thing blaster = misha.things[0];
        host.Press(Key.Y);
        TestGame.WaitForScreen(host, Globals.SCREEN_INVENTORY);
        host.Wait(1f);
        string text = host.ScreenText();
        Assert.Contains("Inventory", text);
        Assert.Contains("Skills", text);
        Assert.DoesNotContain("Retreat", text);

        // Enter on Misha's blaster takes it off; Enter again gives it back.
        Assert.Same(blaster, Console.thingUnderCursor);
        host.Press(Key.Enter);
        Assert.Empty(misha.things);
        Assert.Null(blaster.ownerHero);
        host.Press(Key.Enter);
        Assert.Same(blaster, misha.things[0]);

        // Two grenade schematics, as the data centre and the comm give them: on the Print tab the
        // second is moved up (Q) to be printed first, and back down (E).
        Schematic plasma = new Schematic(2, 2, 3, Globals.cSprites.cs["PlasmaGrenades"], null, "thngGrenadePlasma");
        Schematic bada = new Schematic(2, 2, 5, Globals.cSprites.cs["BadaBoom"], null, "thngGrenadeBadaboom");
        Schematic.AddToOrder(plasma);
        Schematic.AddToOrder(bada);
        host.Press(Key.Tab);
        host.Wait(0.5f);
        Assert.Contains("Print order", host.ScreenText());
        host.Press(Key.RightArrow);
        host.Press(Key.DownArrow);
        host.Wait(0.2f);
        host.Press(Key.Q);
        Assert.Equal(new[] { bada, plasma }, Globals.schematicsOrder[Schematic.schGrenades].ToArray());
        Assert.Equal(0, Console.printCursorRow);
        host.Wait(0.2f);
        host.Press(Key.E);
        Assert.Equal(new[] { plasma, bada }, Globals.schematicsOrder[Schematic.schGrenades].ToArray());
        // The head of the column cannot go further up.
        Assert.Equal(1, Console.printCursorRow);
        host.Press(Key.UpArrow);
        host.Wait(0.2f);
        host.Press(Key.Q);
        Assert.Equal(new[] { plasma, bada }, Globals.schematicsOrder[Schematic.schGrenades].ToArray());

        // Skills: the level and the experience to the next one.
        host.Press(Key.Tab);
        host.Wait(0.5f);
        MapPlay.WaitFor(host, "Level: " + misha.level);
        MapPlay.WaitFor(host, "Exp: " + misha.exp + "/" + misha.GetNextExp());
        // Three tabs only; the menu key does nothing here; Esc goes back to the map.
        host.Press(Key.Tab);
        Assert.Equal(ScreenConsole.TAB_INVENTORY, Console.curTabID);
        host.Press(Key.M);
        host.Wait(0.5f);
        Assert.Equal(Globals.SCREEN_INVENTORY, Globals.curScreenID);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        Assert.Equal(0, host.errors);
    });

    [Fact]
    public void InBattleTheConsoleOpensTheMenuAndComesBackAndItsRetreatKeepsTheBattleForTheNextFight() => Isolated.Run(() =>
    {
        GameHost host = BattlePlay.ToSea();
        BattlePlay.ShootUntil(host, () => Globals.heroSubList.Count > 1);
        Assert.True(BattlePlay.PlayerTurn(host));
        BattleController bc = BattlePlay.Bc;
        Hero hero = bc.selHero;
        int ping = hero.currentPing;

        // Y opens the console on the battle, with its Retreat tab; M leads to the title menu,
        // whose Esc (Play) comes back to the console, and the console's Esc to the battle, where
        // the same turn goes on.
        host.Press(Key.Y);
        TestGame.WaitForScreen(host, Globals.SCREEN_INVENTORY);
        host.Wait(0.5f);
        Assert.Contains("Retreat", host.ScreenText());
        host.Press(Key.M);
        TestGame.WaitForScreen(host, Globals.SCREEN_MENU);
        host.Wait(2f);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_INVENTORY);
        host.Wait(0.5f);

        // Taken off in the console, the hero's blaster is missing from the battle's action list:
        // the turn opens on the inventory panel.
        Thing blaster = hero.things[0];
        // Things fill the grid column by column, four to a column.
        int n = Globals.thingList.IndexOf(blaster);
        for (int i = 0; i < n % 4; i++) host.Press(Key.DownArrow);
        for (int i = 0; i < n / 4; i++) host.Press(Key.RightArrow);
        host.Wait(0.2f);
        Assert.Same(blaster, Console.thingUnderCursor);
        host.Press(Key.Enter);
        Assert.Empty(hero.things);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLESEA);
        host.Wait(0.5f);
        Assert.Equal(0, bc.turnMode);
        Assert.Same(hero, bc.selHero);
        Assert.Equal(ping, hero.currentPing);
        Assert.Equal(0, bc.actionCursorID);
        host.Press(Key.Enter);
        Assert.Same(blaster, hero.things[0]);
        Assert.Equal(1, bc.actionCursorID);

        // Tab three times to Retreat, End: back on the map, which shows how far the battle got.
        int percent = bc.curCompletePercent;
        Assert.True(percent > 0);
        int bosses = bc.bosses.Count;
        Boss boss = bc.bosses[0];
        int step = bc.battleProg.curID;
        host.Press(Key.Y);
        TestGame.WaitForScreen(host, Globals.SCREEN_INVENTORY);
        host.Wait(0.5f);
        host.Press(Key.Tab);
        host.Press(Key.Tab);
        host.Press(Key.Tab);
        MapPlay.WaitFor(host, "Retreat from the battle?");
        host.Press(Key.End);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        int sea = MapPlay.Loc("locnameSea");
        Assert.Equal(percent, Globals.mapEditor.locations[sea].completed);
        host.Wait(2f);
        MapPlay.WaitFor(host, "Completed");
        MapPlay.WaitFor(host, percent + "%");

        // The next Fight goes on with the same bosses at the same place of the timeline.
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_BATTLESEA);
        Assert.True(BattlePlay.PlayerTurn(host));
        Assert.Equal(bosses, bc.bosses.Count);
        Assert.Same(boss, bc.bosses[0]);
        Assert.Equal(step, bc.battleProg.curID);
        Assert.Equal(2, BattlePlay.Sea.heroes.Count);
        Assert.Equal(0, host.errors);
    });
}
