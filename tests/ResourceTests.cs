/*
 * Scans the game's C# sources for literal lookups, S("id") for texts and cs["name"] for sprites,
 * and checks each found name against what the loaders read from Resources. Each test points
 * Resources.root at the repository before building its loader.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Resources/: the names the scripts look up literally resolve in the files the start loads.
public class ResourceTests
{
    static IEnumerable<string> Literals(string pattern)
    {
        string src = Path.Combine(TestGame.RepoRoot(), "src");
        // Only files directly in src are read, not subfolders; group 1 of each match is the name,
        // and Distinct drops repeats.
        return Directory.GetFiles(src, "*.cs")
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), pattern).Select(m => m.Groups[1].Value))
            .Distinct();
    }

    [Fact]
    public void EveryStringIdTheCodeReadsHasEnglishAndRussianText()
    {
        Resources.root = Path.Combine(TestGame.RepoRoot(), "Resources");
        Strings strings = new Strings(new string[] { "Texts/strings" });
        Assert.Equal(new[] { "en", "ru" }, strings.lids);
        // An id is missing when either language's lookup returns text starting "[ERROR".
        var missing = Literals("\\bS\\s*\\(\\s*\"([^\"]+)\"\\s*\\)")
            .Where(id => strings.Get(id, "en").StartsWith("[ERROR") || strings.Get(id, "ru").StartsWith("[ERROR"))
            .ToList();
        Assert.Empty(missing);
    }

    [Fact]
    public void EverySpriteNameTheCodeReadsIsLoaded()
    {
        Resources.root = Path.Combine(TestGame.RepoRoot(), "Resources");
        CSprites sprites = new CSprites();
        sprites.LoadFromRes("sprites");
        // A name is missing when the loaded sprite dictionary has no such key.
        var missing = Literals("cs\\s*\\[\\s*\"([^\"]+)\"\\s*\\]").Where(n => !sprites.cs.ContainsKey(n)).ToList();
        Assert.Empty(missing);
    }
}
