using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class RtfSpriteExporter
{       
    public static void SaveCSasRTF(CS cs, int frame = 0)
    {
        string dir = Path.Combine(GetBuildFolder(), "Screenshots");
        Directory.CreateDirectory(dir);
       
        string ts = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_fff");
        string fileName = "text_" + ts + ".rtf";
        string path = Path.Combine(dir, fileName);
        SaveAsciiSpriteToRtf(Slice2D<int>(cs.codes, frame), Slice2D<Color>(cs.colors, frame), path);
    }

	public static void SaveAsciiSpriteToRtf(
            int[,] codes,
            Color[,] colors,
            string filePath,
            string fontName = "Consolas",
            int fontSizePt = 12)
    {
        if (codes == null || colors == null)
            throw new System.ArgumentNullException("codes/colors");

        int height = codes.GetLength(0);
        int width = codes.GetLength(1);

        if (colors.GetLength(0) != height || colors.GetLength(1) != width)
            throw new System.ArgumentException("Размеры codes и colors должны совпадать.");

        var colorIndex = new Dictionary<Color32, int>(new Color32Comparer());
        var palette = new List<Color32>();

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The cast to Color32 rounds each channel to a byte, so nearby float colors share
                // one palette entry. Alpha is part of the key, even though only red, green and
                // blue reach the color table.
                Color32 c = (Color32)colors[y, x];
                if (!colorIndex.ContainsKey(c))
                {
                    palette.Add(c);
                    // Indices start at 1 because the color table opens with an empty entry, which
                    // RTF treats as color 0, the default.
                    colorIndex[c] = palette.Count; // индекс с 1
                }
            }
        }

        var sb = new StringBuilder(Mathf.Max(1024, width * height * 6));

        sb.Append("{\\rtf1\\ansi\\deff0");
        sb.Append("{\\fonttbl{\\f0\\fmodern\\fcharset0 ");
        AppendEscapedRtfText(sb, fontName);
        sb.Append(";}}");

        sb.Append("{\\colortbl ;");
        for (int i = 0; i < palette.Count; i++)
        {
            var col = palette[i];
            sb.Append("\\red").Append((int)col.r)
              .Append("\\green").Append((int)col.g)
              .Append("\\blue").Append((int)col.b)
              .Append(';');
        }
        sb.Append('}');

        // RTF sizes are in half-points, so 12 pt becomes \fs24; the floor of 1 keeps zero or
        // negative sizes valid.
        int fsHalfPoints = Mathf.Max(1, fontSizePt * 2);
        sb.Append("\\f0\\fs").Append(fsHalfPoints).Append(' ');

        int curColorIdx = 0;

        for (int y = 0; y < height; y++)
        {
            // Palette indices are at least 1, so resetting to 0 forces a \cf at the start of every
            // row. For a row of red, red, blue this writes \cf1, two characters, \cf2, then one
            // character.
            curColorIdx = 0;
            for (int x = 0; x < width; x++)
            {
                Color32 c = (Color32)colors[y, x];
                int idx = colorIndex[c];
                if (idx != curColorIdx)
                {
                    sb.Append("\\cf").Append(idx).Append(' ');
                    curColorIdx = idx;
                }

                int cp = codes[y, x];
                AppendCodePoint(sb, cp);
            }

            // Rows are separated by \line, with no break after the last row.
            if (y < height - 1)
                sb.Append("\\line\n");
        }

        sb.Append('}');

        File.WriteAllText(filePath, sb.ToString(), new System.Text.UTF8Encoding(false));
    }
    
    private static void AppendEscapedRtfText(StringBuilder sb, string text)
    {
        if (string.IsNullOrEmpty(text)) return;

        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            switch (ch)
            {
                case '\\': sb.Append("\\\\"); break;
                case '{':  sb.Append("\\{");  break;
                case '}':  sb.Append("\\}");  break;
                default:
                    if (ch >= 0x20 && ch <= 0x7E)
                    {
                        sb.Append(ch);
                    }
                    else
                    {
                        sb.Append("\\u").Append((short)ch).Append('?');
                    }
                    break;
            }
        }
    }

    // Кодпоинт → RTF escape
    private static void AppendCodePoint(StringBuilder sb, int codePoint)
    {
        // Команды/символы ASCII
        if (codePoint >= 0x20 && codePoint <= 0x7E)
        { 
            char c = (char)codePoint;
            if (c == '\\' || c == '{' || c == '}')
            {
                sb.Append('\\').Append(c);
            }
            else
            {
                sb.Append(c);
            }
            return;
        }

        // Табуляция → \t
        if (codePoint == 9) { sb.Append('\\').Append('t'); return; }

        // BMP: \uN?  где N — знаковый 16-битный
        if (codePoint <= 0xFFFF)
        {
            short s = unchecked((short)codePoint);
            sb.Append("\\u").Append(s).Append('?');
            return;
        }

        // Суррогатные пары вне BMP: пишем два \u с surrogate-кодами
        int u = codePoint - 0x10000;
        if (u >= 0 && u <= 0xFFFFF)
        {
            char high = (char)((u >> 10) + 0xD800);
            char low  = (char)((u & 0x3FF) + 0xDC00);
            sb.Append("\\u").Append((short)high).Append('?');
            sb.Append("\\u").Append((short)low).Append('?');
        }
        else
        {
            // на всякий
            sb.Append('?');
        }
    }

    private sealed class Color32Comparer : IEqualityComparer<Color32>
    {
        public bool Equals(Color32 a, Color32 b)
        {
            return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        }

        public int GetHashCode(Color32 c)
        {
            // Packs the four bytes into one int, so equal colors always hash alike.
            return (c.r) | (c.g << 8) | (c.b << 16) | (c.a << 24);
        }
    }
    
    static string GetBuildFolder()
    {
        string dataPath = Application.dataPath;
        string dir = Path.GetDirectoryName(dataPath);
        if (string.IsNullOrEmpty(dir)) dir = dataPath;
        return Path.GetFullPath(dir);
    }

    /// <summary>
    /// Copies plane index0 of a 3D array into a new 2D array, throwing when index0 is outside
    /// 0..n0-1.
    /// </summary>
    public static T[,] Slice2D<T>(T[,,] source, int index0)
    {
        int n0 = source.GetLength(0);
        int n1 = source.GetLength(1);
        int n2 = source.GetLength(2);

        if (index0 < 0 || index0 >= n0)
            throw new System.ArgumentOutOfRangeException("index0");

        var result = new T[n1, n2];
        for (int i = 0; i < n1; i++)
        {
            for (int j = 0; j < n2; j++)
            {
                result[i, j] = source[index0, i, j];
            }
        }
        return result;
    }
}
