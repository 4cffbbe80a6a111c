using System.Text;
using UnityEngine.InputSystem;
using Xunit;

// The dice-and-card minigame (screen 25), played from the Dice Den (Mini 1) on the world map.
public class XyCombTests
{
    static ScreenXyComb Game { get { return (ScreenXyComb)Globals.screens[Globals.SCREEN_MINIGAME]; } }

    /// <summary>From a new game, past the sea, to the Dice Den's panel, then Visit (Enter).</summary>
    static GameHost ToMiniGame()
    {
        GameHost host = MapPlay.ToMapAfterSea();
        MapPlay.TravelTo(host, "locnameMini1");
        MapPlay.Open(host);
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_MINIGAME);
        // A hint explains the first roll. The hints leave the game's buttons on: Enter closes the
        // hint and rolls.
        MapPlay.WaitFor(host, "Roll the die. Then pick a glyph");
        host.Press(Key.Enter);
        WaitForPlayer(host);
        Assert.Equal(XyCombTurnMode.SelectGlyph, Game.xyComb.turnMode);
        return host;
    }

    /// <summary>Waits (game time) until the player may act: the player's turn, nothing moving.</summary>
    static void WaitForPlayer(GameHost host, float seconds = 30f)
    {
        for (int i = 0; i < (int)(seconds * host.fps); i++)
        {
            XyComb x = Game.xyComb;
            if (x.turn == XyCombTurn.Player && !x.PAUSED) return;
            host.Frame();
        }
        Assert.Fail("the player's turn did not come:\n" + host.ScreenText());
    }

    /// <summary>The glyphs on both players' cards, their scores and reroll meters.</summary>
    static string Board()
    {
        StringBuilder sb = new StringBuilder();
        foreach (XyCombPlayer p in Game.xyComb.players)
        {
            sb.Append(p.score).Append('/').Append(p.rerollCount).Append(':');
            foreach (XyCombCard c in p.cards)
                foreach (bool f in c.glyphFlags) sb.Append(f ? 'x' : '.');
            sb.Append(' ');
        }
        return sb.ToString();
    }

    [Fact]
    public void ARollGivesAGlyphToPickThenTheOpponentPlays() => Isolated.Run(() =>
    {
        GameHost host = ToMiniGame();
        // The roll left a glyph to select.
        MapPlay.WaitFor(host, "Select");
        // Select (Enter) puts the glyph on a card, or into the reroll meter when no card takes it.
        string before = Board();
        host.Press(Key.Enter);
        host.Wait(2f);
        Assert.NotEqual(before, Board());
        // The opponent picks, rolls and picks on its own; then it is the player's turn again.
        bool opponentPlayed = false;
        for (int i = 0; i < 40 * 60 && !(opponentPlayed && Game.xyComb.turn == XyCombTurn.Player && !Game.xyComb.PAUSED); i++)
        {
            if (Game.xyComb.turn == XyCombTurn.Oponent) opponentPlayed = true;
            host.Frame();
        }
        Assert.True(opponentPlayed, "the opponent never played");
        Assert.Equal(XyCombTurn.Player, Game.xyComb.turn);
        MapPlay.WaitFor(host, "Your turn");
        // A card shows each glyph it holds in the middle of that glyph's slot.
        foreach (XyCombPlayer p in Game.xyComb.players)
            foreach (XyCombCard c in p.cards)
                for (int j = 0; j < c.glyphFlags.Length; j++)
                    if (c.glyphFlags[j])
                        Assert.Equal(c.glyphs[j], (char)c.bodySprite.cs.codes[0, XyCombCard.glyphPoses[j].y, XyCombCard.glyphPoses[j].x]);
    });

    [Fact]
    public void EscAsksBeforeLeavingAndLeavingCountsAsALoss() => Isolated.Run(() =>
    {
        GameHost host = ToMiniGame();
        int things = Globals.thingList.Count;
        host.Press(Key.Escape);
        host.Wait(0.5f);
        MapPlay.WaitFor(host, "Leave the game?");
        // Esc again is the window's Cancel: the game goes on.
        host.Press(Key.Escape);
        host.Wait(0.5f);
        Assert.False(Game.gameComplete);
        Assert.False(MapPlay.Shows(host, "Leave the game?"));
        host.Press(Key.Escape);
        host.Wait(0.5f);
        MapPlay.WaitFor(host, "Leave the game?");
        // Enter is OK: a defeat, and three seconds later the map.
        host.Press(Key.Enter);
        MapPlay.WaitFor(host, "You lose!", 2f);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET, 5f);
        host.Wait(1f);
        ScreenPlanet planet = MapPlay.Planet;
        Assert.Equal(0, planet.mini1.wins);
        Assert.Equal(0, planet.mini1.stage);
        Assert.Equal(things, Globals.thingList.Count);
        // A loss does not use up the visit: the den still offers a game.
        MapPlay.WaitFor(host, "A XyComb player waits here");
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_MINIGAME, 2f);
    });

    [Fact]
    public void AWonGamePaysThePrizeOfItsStageAndBlocksTheDenUntilTheNextBattle() => Isolated.Run(() =>
    {
        GameHost host = ToMiniGame();
        ScreenPlanet planet = MapPlay.Planet;
        // Enter closes the second hint and picks.
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.False(Game.modalInfoWindowActivated);
        // The rolls are random; the game is taken to a won end (5 cards to none), as the game
        // ends when a player reaches 5 (AddNewCard). The test above plays a round.
        Game.xyComb.players[0].score = 5;
        Game.StartGameComplete();
        MapPlay.WaitFor(host, "You win!", 2f);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET, 5f);
        // Stage 1 of the den (1 win): a line blaster.
        Assert.Contains(Globals.thingList, t => t.type == 1 && t.subtype == 2);
        Assert.Equal(1, planet.mini1.stage);
        Assert.Equal(0, planet.mini1.wins);
        host.Wait(3f);
        MapPlay.WaitFor(host, "Come back after your next battle");
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);

        // Going into a battle is the next visit: the den plays again. Stage 2 needs 2 wins: the
        // first pays nothing, and still blocks the den.
        host.Press(Key.Escape);
        host.Wait(1f);
        MapPlay.TravelTo(host, "locnameHighway");
        host.Press(Key.Space);
        TestGame.WaitForScreen(host, Globals.SCREEN_HEROSELECT);
        host.Press(Key.Escape);
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET);
        host.Wait(1f);
        MapPlay.TravelTo(host, "locnameMini1");
        MapPlay.Open(host);
        MapPlay.WaitFor(host, "[0/2]");
        int things = Globals.thingList.Count, schematics = Globals.schematicsHave.Count;
        host.Press(Key.Enter);
        TestGame.WaitForScreen(host, Globals.SCREEN_MINIGAME);
        host.Wait(1f);
        Game.xyComb.players[0].score = 5;
        Game.StartGameComplete();
        TestGame.WaitForScreen(host, Globals.SCREEN_PLANET, 5f);
        host.Wait(1f);
        Assert.Equal(1, planet.mini1.wins);
        Assert.Equal(things, Globals.thingList.Count);
        Assert.Equal(schematics, Globals.schematicsHave.Count);
        MapPlay.WaitFor(host, "Come back after your next battle");
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);

        // The later wins through the game's hand-over to the map (what the minigame screen calls
        // 3 s after its result): the second win of stage 2 gives the vintage blaster's schematic,
        // a draw counts for nothing, stage 3 (3 wins) the inductor cartridge, and then the den
        // has given everything.
        planet.ReturnFromMiniGame(true);
        Assert.Contains(Globals.schematicsHave, s => s.nameRes == "thngBlasterVintage");
        Assert.Equal(2, planet.mini1.stage);
        planet.ReturnFromMiniGame(false);
        Assert.Equal(0, planet.mini1.wins);
        planet.ReturnFromMiniGame(true);
        planet.ReturnFromMiniGame(true);
        Assert.Empty(Globals.cartridgeList);
        planet.ReturnFromMiniGame(true);
        Assert.Single(Globals.cartridgeList);
        Assert.Equal(Cartridge.TYPE_BARRIER, Globals.cartridgeList[0].type);
        Assert.True(planet.mini1.complete);
        planet.ReturnFromMiniGame(true);
        Assert.Single(Globals.cartridgeList);
        host.Wait(3f);
        host.Press(Key.Escape);
        host.Wait(1f);
        MapPlay.Open(host);
        MapPlay.WaitFor(host, "You have won every prize here.");
        host.Press(Key.Enter);
        host.Wait(1f);
        Assert.Equal(Globals.SCREEN_PLANET, Globals.curScreenID);
    });
}
