/*
 * Checks the sprite text format through CSprites.LoadFromString: a header gives columns, rows and
 * frames, each "%" starts a frame, and a "$" section adds a localized set.
 */
using Xunit;

// The sprite text format, read by the game's own parser.
public class SpriteParsingTests
{
    [Fact]
    public void LoadsFramesAndLocalVariants()
    {
        var sprites = new CSprites();
        sprites.LoadFromString("+Box 3 2 2\n%\nabc\ndef\n%\nxyz\nuvw\n$ru\n%\nАБВ\nГДЕ\n%\nЖЗИ\nКЛМ\n");
        CS box = sprites.cs["Box"];
        Assert.Equal(3, box.cols);
        Assert.Equal(2, box.rows);
        Assert.Equal(2, box.frames);
        // codes is indexed frame, row, column: frame 0, row 1 ("def"), column 1 gives 'e'.
        Assert.Equal('e', (char)box.codes[0, 1, 1]);
        Assert.Equal('w', (char)box.codes[1, 1, 2]);
        sprites.SwitchLocal("ru");
        Assert.Equal('Д', (char)sprites.csLocal["Box"].codes[0, 1, 1]);
    }

    [Fact]
    public void ADuplicateNameStopsTheLoad()
    {
        var sprites = new CSprites();
        // The second "+A" keeps the first A's 'a', and B, after it, is never read.
        sprites.LoadFromString("+A 1 1 1\n%\na\n+A 1 1 1\n%\nb\n+B 1 1 1\n%\nc\n");
        Assert.Equal('a', (char)sprites.cs["A"].codes[0, 0, 0]);
        Assert.False(sprites.cs.ContainsKey("B"));
    }
}
