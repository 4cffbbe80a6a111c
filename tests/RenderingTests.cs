using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The text renderer (Globals.Render*, Draw*) writing into the game's z-buffer, and the delayed
// calls (Globals.CreateDelayCall) run by the frames of the host. Each test boots the game, then
// draws as a screen's Draw does within a frame: a cleared z-buffer, Render..., and reads the cells
// the host prints. World cell (x, y) is printed at row 29 - y, column x.
public class RenderingTests
{
    static readonly Color Grey2 = new Color(0.2f, 0.2f, 0.2f);

    // ---------------------------------------------------------------- helpers

    /// <summary>A new frame's z-buffer and light map, as GameMain.Update prepares them.</summary>
    static void NewFrame()
    {
        Array.Clear(Globals.lightR, 0, Globals.lightR.Length);
        Array.Clear(Globals.lightG, 0, Globals.lightG.Length);
        Array.Clear(Globals.lightB, 0, Globals.lightB.Length);
        Globals.zBuffer.Clear();
    }

    /// <summary>The n printed characters from world cell (x, y) to the right.</summary>
    static string Cells(GameHost host, int x, int y, int n)
    {
        return host.ScreenText().Split('\n')[29 - y].Substring(x, n);
    }

    /// <summary>Every glyph the z-buffer holds for world cell (x, y), in the order written.</summary>
    static List<UnoChr> Glyphs(int x, int y)
    {
        ZBuffer zb = Globals.zBuffer;
        List<UnoChr> res = new List<UnoChr>();
        for (int k = 0; k < zb.cntBuffer[y + 1, x + 1]; k++) res.Add(zb.chrBuffer[y + 1, x + 1, k]);
        return res;
    }

    /// <summary>The glyph shown in world cell (x, y): the nearest, of equal depth the last written.</summary>
    static UnoChr Shown(int x, int y)
    {
        UnoChr top = default;
        float z = float.MaxValue;
        foreach (UnoChr ch in Glyphs(x, y))
            if (ch.code != 0 && ch.z <= z) { z = ch.z; top = ch; }
        return top;
    }

    // ---------------------------------------------------------------- layers and depth

    [Fact]
    public void ALaterLayerWipesLowerLayersWhereverItWrites() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderString("AAAAAA", 10, 15, -5f, Color.white);
        Globals.RenderNextLayer(false);
        // Farther away than the A's, yet on top: the new layer empties the cells it writes.
        Globals.RenderString("BB", 12, 15, 5f, Color.white);
        Assert.Equal("AABBAA", Cells(host, 10, 15, 6));
        Assert.Single(Glyphs(12, 15));
    });

    [Fact]
    public void WithinALayerTheNearerGlyphWinsWhateverTheOrder() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderNextLayer(false);
        Globals.RenderChr('f', 10, 15, 2f, Color.white);
        Globals.RenderChr('n', 10, 15, -2f, Color.white);
        Globals.RenderChr('n', 11, 15, -2f, Color.white);
        Globals.RenderChr('f', 11, 15, 2f, Color.white);
        Assert.Equal("nn", Cells(host, 10, 15, 2));
        // The farther glyph drawn last is not kept at all.
        Assert.Single(Glyphs(11, 15));
    });

    [Fact]
    public void ABackLayerKeepsEveryGlyphOfACell() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderNextLayer(true);
        Globals.RenderChr('n', 11, 15, -2f, Color.white);
        Globals.RenderChr('f', 11, 15, 2f, Color.white);
        Assert.Equal(new[] { (int)'n', (int)'f' }, Glyphs(11, 15).ConvertAll(g => g.code));
        Assert.Equal("n", Cells(host, 11, 15, 1));
        // Both go to the glyph pools.
        Globals.zBuffer.Draw();
        Assert.Equal(2, Globals.chrRender.renderCurCount);
    });

    [Fact]
    public void ClosingALayerWithGapFillingEmptiesItsOneAndTwoCellGaps() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderString("############", 10, 15, 0f, Color.white);
        Globals.RenderNextLayer(false);
        Globals.RenderChr('A', 11, 15, 0f, Color.white);
        Globals.RenderChr('B', 13, 15, 0f, Color.white);   // one-cell gap before it
        Globals.RenderChr('C', 16, 15, 0f, Color.white);   // two-cell gap
        Globals.RenderChr('D', 20, 15, 0f, Color.white);   // three-cell gap: kept
        Globals.RenderNextLayer(false, true);
        Assert.Equal("#A B  C###D#", Cells(host, 10, 15, 12));
    });

    // ---------------------------------------------------------------- wide, lit and dark glyphs

    [Fact]
    public void WideCharactersTakeOneCellEachAndComeFromTheSecondFont() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderString("Жук", 10, 15, 0f, Color.white, true);
        Globals.RenderString("ok", 13, 15, 0f, Color.white);
        Assert.Equal("Жукok", Cells(host, 10, 15, 5));
        Assert.True(Shown(10, 15).wide);
        Assert.False(Shown(13, 15).wide);
        Globals.zBuffer.Draw();
        Assert.Equal(3, Globals.chrRender.renderSecondCurCount);
        Assert.Equal(2, Globals.chrRender.renderCurCount);
    });

    [Fact]
    public void LitGlyphsTakeTheLightAndDarkGlyphsAreBlackWithoutIt() => Isolated.Run(() =>
    {
        TestGame.Boot();
        NewFrame();
        // A light of 0.5 at full strength over columns 8..12 of row 15.
        Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, 10f, 15f, 10f, 0f, 0f, 0f,
            new Color(0.5f, 0.5f, 0.5f), false, 1f, 0.5f);
        // Before RenderSetLight the light map acts on nothing.
        Globals.RenderChr('p', 9, 16, 0f, Grey2);
        Assert.Equal(0.2f, Shown(9, 16).color.r, 3);

        Globals.RenderNextLayer(false);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1f);
        Globals.RenderChr('l', 9, 15, 0f, Grey2);                                   // lit: light added
        Globals.RenderChr('L', 10, 15, 0f, new Color(0.8f, 0.8f, 0.8f));            // capped at 1
        Globals.RenderChr('u', 11, 15, 0f, Grey2, false, false, false);             // not lit
        Globals.RenderChr('d', 12, 15, 0f, new Color(0.8f, 0.8f, 0.8f), false, true, true);  // dark: times light
        Globals.RenderChr('D', 40, 15, 0f, new Color(0.8f, 0.8f, 0.8f), false, true, true);  // dark, no light
        Assert.Equal(0.7f, Shown(9, 15).color.r, 3);
        Assert.Equal(1f, Shown(10, 15).color.r, 3);
        Assert.Equal(0.2f, Shown(11, 15).color.r, 3);
        Assert.Equal(0.4f, Shown(12, 15).color.r, 3);
        Assert.Equal(0f, Shown(40, 15).color.r, 3);
    });

    // ---------------------------------------------------------------- wrapped text

    [Fact]
    public void WrappedTextBreaksAtSpacesToItsWidthAndReturnsItsLastRow() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        string s = "the quick brown fox jumps";
        int last = Globals.RenderStringCR(s, 2, 20, 0f, Color.white, 12);
        Assert.Equal(2, last);
        Assert.Equal("the quick    ", Cells(host, 2, 20, 13));
        Assert.Equal("brown fox    ", Cells(host, 2, 19, 13));
        Assert.Equal("jumps        ", Cells(host, 2, 18, 13));
        // The measure callers size their frames with: widest row's last column, last row.
        Assert.Equal((8, 2), Globals.GetCrStringColsRows(s, 12));
        // A word longer than a row is cut.
        Assert.Equal(2, Globals.RenderStringCR("abcdefghijkl", 30, 20, 0f, Color.white, 5));
        Assert.Equal("abcde", Cells(host, 30, 20, 5));
        Assert.Equal("kl   ", Cells(host, 30, 18, 5));
    });

    [Fact]
    public void NewlinesAndColourCodesInWrappedTextTakeNoColumn() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Assert.Equal(2, Globals.RenderStringCR("one\\ntwo &8;three\nfour&ff0000;red", 2, 20, 0f, Color.white, 40));
        Assert.Equal("one ", Cells(host, 2, 20, 4));
        Assert.Equal("two three ", Cells(host, 2, 19, 10));
        Assert.Equal("fourred ", Cells(host, 2, 18, 8));
        Assert.Equal(1f, Shown(2, 19).color.g, 3);
        Assert.Equal(8f / 15f, Shown(6, 19).color.g, 3);
        Assert.Equal(1f, Shown(6, 18).color.r, 3);
        Assert.Equal(0f, Shown(6, 18).color.g, 3);
    });

    // ---------------------------------------------------------------- typed text

    [Fact]
    public void TypedTextAppearsCharacterByCharacterFromItsStart() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        // Wrapped to 11 columns: "hello world" over "again".
        const string s = "hello world again", rows = "hello worldagain";
        int row = 0;
        Func<float, string> typeAt = t =>
        {
            NewFrame();
            row = Globals.RenderTypeStringCR(s, t, 2, 20, 0f, Color.white, Color.red, 11);
            return Cells(host, 2, 20, 11) + Cells(host, 2, 19, 5);
        };
        // Before its start nothing shows.
        Assert.Equal(new string(' ', 16), typeAt(-0.5f));
        Assert.Equal(0, row);
        int prev = 0;
        HashSet<int> steps = new HashSet<int>();
        for (int f = 0; f <= 600; f++)
        {
            string seen = typeAt(f / 60f);
            int n = 0;
            while (n < rows.Length && seen[n] == rows[n]) n++;
            // Only a beginning of the text shows, and it never shrinks.
            Assert.True(seen.Substring(n).Trim() == "", "not a beginning of the text at frame " + f + ": '" + seen + "'");
            Assert.True(n >= prev, "the text shrank at frame " + f);
            // The returned row is the last one shown so far.
            Assert.Equal(n > 11 ? 1 : 0, row);
            steps.Add(n);
            prev = n;
        }
        Assert.Equal(rows.Length, prev);
        Assert.True(steps.Count > 8, "the text did not appear character by character");
    });

    [Fact]
    public void AJustTypedCharacterTurnsFromTheSecondColourToItsOwn() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        Color c1 = new Color(0f, 1f, 0f), c2 = new Color(1f, 0f, 0f);
        float t = 0f;
        // The first frame the last character shows: it is still near the second colour.
        for (; t < 10f; t += 1f / 60f)
        {
            NewFrame();
            Globals.RenderTypeStringCR("abcdef", t, 2, 20, 0f, c1, c2, 20);
            if (Cells(host, 7, 20, 1) == "f") break;
        }
        Assert.True(Shown(7, 20).color.r > 0.5f, "a just-typed character should flash in the second colour");
        NewFrame();
        Globals.RenderTypeStringCR("abcdef", t + 5f, 2, 20, 0f, c1, c2, 20);
        Assert.Equal(0f, Shown(7, 20).color.r, 3);
        Assert.Equal(1f, Shown(7, 20).color.g, 3);
    });

    [Fact]
    public void BracedTypedTextTakesTheThirdColourAndTheBracesNoColumn() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Color c1 = new Color(0f, 1f, 0f), c3 = new Color(0f, 0f, 1f);
        int last = Globals.RenderTypeStringColoredCR("go {north} now", 20f, 2, 20, 0f, c1, Color.white, c3, 40);
        Assert.Equal(0, last);
        Assert.Equal("go north now ", Cells(host, 2, 20, 13));
        Assert.Equal(1f, Shown(2, 20).color.g, 3);     // g
        Assert.Equal(1f, Shown(5, 20).color.b, 3);     // n of north
        Assert.Equal(0f, Shown(5, 20).color.g, 3);
        Assert.Equal(1f, Shown(11, 20).color.g, 3);    // n of now
    });

    // ---------------------------------------------------------------- frames, lines, hit points

    [Fact]
    public void AFrameIsDrawnRoundABoxWhoseSizeIncludesTheBorder() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderFrame('|', '-', '+', 10, 20, 0f, 6, 4, Color.white);
        Assert.Equal("        ", Cells(host, 9, 21, 8));
        Assert.Equal(" +----+ ", Cells(host, 9, 20, 8));
        Assert.Equal(" |    | ", Cells(host, 9, 19, 8));
        Assert.Equal(" |    | ", Cells(host, 9, 18, 8));
        Assert.Equal(" +----+ ", Cells(host, 9, 17, 8));
        Assert.Equal("        ", Cells(host, 9, 16, 8));
    });

    [Fact]
    public void ALineRunsFromEndToEndSpellingItsCharactersAndADashedOneSkipsCells() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.RenderLine(10, 20, 16, 20, 0f, "ab", Color.white);
        Assert.Equal(" abababa ", Cells(host, 9, 20, 9));
        // A diagonal takes one cell per step.
        Globals.RenderLine(10, 15, 13, 12, 0f, "x", Color.white);
        Assert.Equal("x   ", Cells(host, 10, 15, 4));
        Assert.Equal(" x  ", Cells(host, 10, 14, 4));
        Assert.Equal("  x ", Cells(host, 10, 13, 4));
        Assert.Equal("   x", Cells(host, 10, 12, 4));
        // Dashed (gap 1), then shifted by the phase.
        Globals.RenderLine(10, 8, 16, 8, 0f, (int)'=', Color.white, 1, 0);
        Globals.RenderLine(10, 7, 16, 7, 0f, (int)'=', Color.white, 1, 1);
        Assert.Equal("= = = =", Cells(host, 10, 8, 7));
        Assert.Equal(" = = = ", Cells(host, 10, 7, 7));
    });

    [Fact]
    public void HitPointsShowCurrentOverMaximumInAWidthSetByTheMaximum() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        NewFrame();
        Globals.DrawHP(10, 20, 0f, 7, 120);
        Globals.DrawHP(10, 19, 0f, 120, 120);
        Globals.DrawHP(10, 18, 0f, 45, 60);
        // 2 x digits + 1 columns, the slash in the middle, the numbers against it.
        Assert.Equal("7/120 ", Cells(host, 12, 20, 6));
        Assert.Equal("120/120 ", Cells(host, 10, 19, 8));
        Assert.Equal("45/60 ", Cells(host, 10, 18, 6));
        Assert.NotEqual(' ', Cells(host, 10, 20, 1)[0]);
    });

    // ---------------------------------------------------------------- delayed calls

    [Fact]
    public void ADelayedCallRunsByNameWithItsArgumentsOnceItIsDue() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        host.Frames(3);
        float t0 = Globals.frameStartTime;
        DelayRecorder rec = new DelayRecorder();
        Globals.CreateDelayCall(rec, "Note", 0.51f, "hello", 3);
        // Not before it is due...
        while (Globals.frameStartTime + 1f / 60f < t0 + 0.51f - 0.001f)
        {
            host.Frame();
            Assert.Empty(rec.log);
        }
        // ...then in the first frame at or after that time.
        host.Frame();
        Assert.Equal(new[] { "hello3" }, rec.log.ToArray());
        Assert.True(rec.times[0] >= t0 + 0.51f);
        host.Frames(60);
        Assert.Single(rec.log);
    });

    [Fact]
    public void DueCallsRunInTheOrderOfTheirTimes() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        host.Frames(3);
        DelayRecorder rec = new DelayRecorder();
        // All due before the next frame; created out of order, two at the same time.
        Globals.CreateDelayCall(rec, "Note", 0.004f, "C", 0);
        Globals.CreateDelayCall(rec, "Note", 0.001f, "A", 0);
        Globals.CreateDelayCall(rec, "Note", 0.002f, "B", 1);
        Globals.CreateDelayCall(rec, "Note", 0.002f, "B", 2);
        host.Frame();
        Assert.Equal(new[] { "A0", "B1", "B2", "C0" }, rec.log.ToArray());
    });

    [Fact]
    public void ACallMadeByADelayedCallRunsWhenItIsDue() => Isolated.Run(() =>
    {
        GameHost host = TestGame.Boot();
        host.Frames(3);
        DelayRecorder rec = new DelayRecorder();
        Globals.CreateDelayCall(rec, "Chain", 0.1f);
        host.Wait(0.2f);
        // The chained call due at once ran in the same frame; the one due 0.5 s later waits.
        Assert.Equal(new[] { "chain", "now0" }, rec.log.ToArray());
        Assert.Equal(rec.times[0], rec.times[1]);
        host.Wait(0.5f);
        Assert.Equal(new[] { "chain", "now0", "later0" }, rec.log.ToArray());
        Assert.True(rec.times[2] >= rec.times[0] + 0.5f - 0.0001f);
    });
}

/// <summary>The target of the delayed calls in RenderingTests: notes each call and its time.</summary>
public class DelayRecorder
{
    public List<string> log = new List<string>();
    public List<float> times = new List<float>();

    public void Note(string s, int n)
    {
        log.Add(s + n);
        times.Add(Globals.frameStartTime);
    }

    public void Chain()
    {
        log.Add("chain");
        times.Add(Globals.frameStartTime);
        Globals.CreateDelayCall(this, "Note", 0f, "now", 0);
        Globals.CreateDelayCall(this, "Note", 0.5f, "later", 0);
    }
}
