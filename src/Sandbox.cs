/*
 * Simulates falling sand on a rows by cols grid whose cells are empty, sand or brick, and renders
 * each grain as a character through RenderChr. Grains come in through the AddSand family, either
 * directly or from sprites, 3D sprites and hair. Each grain carries up to three codes and colours
 * that serve as animation frames. Draw(t) moves each due grain one row toward gravity, straight or
 * sideways by up to two columns. MoveBlock records the offset and arrival time so that MoveSprite
 * draws the grain sliding into its new cell. Row 0 is the top row, and a cell's world position is
 * (x + c, y - r).
 */
using System;
using System.Collections.Generic;
using AOT;
using UnityEngine;
using static Globals;

public class Sandbox
{
    public const int blockEmpty = 0;
    public const int blockSand = 1;
    public const int blockBrick = 2;
    /// <summary>
    /// codesFramesCount must stay between 1 and 3, because MoveSprite uses the frame number to
    /// index a Vector3Int.
    /// </summary>
    public int rows, cols, codesFramesCount = 1;
    public float codesFramesDur = 0.5f;
    /// <summary>
    /// x, y and z place the top-left cell. cx, cy and cz form the pivot that MoveSprite rotates
    /// around by ax, ay and az when rotated is set.
    /// </summary>
    public float x, y, z, cx, cy, cz, ax, ay, az;
    public bool rotated = false;
    public bool invGravity = false;
    /// <summary>
    /// Number of sand cells, kept in step by AddSandOpt and the delete methods. The random pick
    /// methods rely on it matching the grid.
    /// </summary>
    public int sandCount = 0;
    public float SPEED_V = 0.1f;
    public float SPEED_H = 0.07f;
    public int[,] blocks;
    /// <summary>
    /// Consecutive fall steps per grain. More steps make its falls quicker.
    /// </summary>
    public int[,] blockSteps;
    /// <summary>
    /// Time at which the grain in a cell may fall next.
    /// </summary>
    public float[,] blockTimes;
    /// <summary>
    /// Slide offset back toward the cell the grain came from (x, y), and the time its current fall
    /// began (z).
    /// </summary>
    public Vector3[,] blockDXYT;
    /// <summary>
    /// Depth offset subtracted from z when drawing, set from digit cells of the pattern.
    /// </summary>
    public float[,] heights;
    public Vector3Int[,] codes;
    public Color[,] colors1;
    public Color[,] colors2;
    public Color[,] colors3;
    public bool useWide = false;
    public Sandbox(int r, int c, float xx, float yy, float zz, bool invG = false, int framesCount = 1, float frameDur = 0.5f, string strBlockPattern = "", bool isWide = false)
    {
        string[] lines = null;
        rows = r; cols = c;
        // A pattern string overrides r and c. It gives one row per line and takes the first line's
        // length as the column count, so every line must be at least that long.
        if (strBlockPattern != "")
        {
            lines = strBlockPattern.Split("\n");
            rows = lines.Length;
            cols = lines[0].Length;
        }
        x = xx; y = yy; z = zz;
        codesFramesDur = frameDur;
        codesFramesCount = framesCount;
        cx = xx + cols / 2f; cy = yy - rows / 2f; cz = zz;
        invGravity = invG;
        useWide = isWide;
        blocks = new int[rows, cols];
        blockSteps = new int[rows, cols];
        blockTimes = new float[rows, cols];
        blockDXYT = new Vector3[rows, cols];
        codes = new Vector3Int[rows, cols];
        colors1 = new Color[rows, cols];
        colors2 = new Color[rows, cols];
        colors3 = new Color[rows, cols];
        heights = new float[rows, cols];
        for (int i = 0; i < rows; i++)
            for (int j = 0; j < cols; j++)
            {
                heights[i, j] = 0;
                blockSteps[i, j] = 0;
                if (strBlockPattern == "")
                {
                    blocks[i, j] = blockEmpty;
                }
                else
                {
                    // A digit makes an empty cell with a height of the digit over 2, e.g. '7'
                    // gives 3.5. A space makes an empty cell, and any other character makes a
                    // brick.
                    if (lines[i][j] >= '0' && lines[i][j] <= '9')
                    {
                        blocks[i, j] = blockEmpty;
                        heights[i, j] = Int32.Parse(lines[i].Substring(j, 1), System.Globalization.NumberStyles.HexNumber)/2f;
                    }
                    else
                    {
                        blocks[i, j] = lines[i][j] == ' ' ? blockEmpty : blockBrick;                        
                    }
                }
            }
    }
    public void SetPos(float xx, float yy, float zz)
    {
        x = xx; y = yy; z = zz;
        cx = xx + cols / 2f; cy = yy - rows / 2f; cz = zz;
    }
    public void Clear()
    {
        SPEED_V = 0.1f;
        SPEED_H = 0.07f;
        sandCount = 0;
        // Empties every cell, bricks included, but leaves codes, colours and heights as they were.
        for (int i = 0; i < rows; i++)
            for (int j = 0; j < cols; j++)
            {
                blocks[i, j] = blockEmpty;
                blockSteps[i, j] = 0;
                blockTimes[i, j] = 0.0f;
                blockDXYT[i, j] = new Vector3(0f, 0f, 0.0f);
            }
    }
    public bool DeleteOneSand()
    {
        // Scans from the bottom row up, left to right, and removes the first grain found.
        for (int i = rows - 1; i >= 0; i--)
            for (int j = 0; j < cols; j++)
            {
                if (blocks[i, j] == blockSand)
                {
                    blocks[i, j] = blockEmpty;
                    blockSteps[i, j] = 0;
                    blockTimes[i, j] = 0.0f;
                    blockDXYT[i, j] = new Vector3(0f, 0f, 0.0f);
                    sandCount--;
                    return true;
                }
            }
        return false;
    }
    public bool DeleteOneSand(int r, int c)
    {
        if (blocks[r, c] == blockSand)
        {
            blocks[r, c] = blockEmpty;
            blockSteps[r, c] = 0;
            blockTimes[r, c] = 0.0f;
            blockDXYT[r, c] = new Vector3(0f, 0f, 0.0f);
            sandCount--;
            return true;
        }
        return false;
    }
    public bool DeleteRandomSand()
    {
        if (sandCount <= 0) return false;
        // The index from Range(0, sandCount) selects the grain of that rank in row-major order,
        // e.g. 2 picks the third grain met. If no grain matches, false is returned.
        int r = Range(0, sandCount), p = 0;
        for (int i = 0; i < rows; i++)
            for (int j = 0; j < cols; j++)
            {
                if (blocks[i, j] == blockSand)
                {
                    if (r == p) return DeleteOneSand(i, j);
                    p++;
                }
            }
        return false;
    }
    public (int r, int c) FindRandomSand()
    {
        // (-1, -1) stands for no grain.
        if (sandCount <= 0) return (r: -1, c: -1);
        int r = Range(0, sandCount), p = 0;
        for (int i = 0; i < rows; i++)
            for (int j = 0; j < cols; j++)
            {
                if (blocks[i, j] == blockSand)
                {
                    if (r == p) return (r: i, c: j);
                    p++;
                }
            }
        return (r: -1, c: -1);
    }
    public void AddSandRnd(int r, int c, float t, int code1, Color c1, int code2, Color c2, int code3, Color c3)
    {        
        // Range(0, 3) picks which code/colour pair becomes frame 0. The other pairs follow in
        // cyclic order.
        switch (Range(0, 3))
        {
            case 0: AddSand(r, c, t, code1, c1, code2, c2, code3, c3); break;
            case 1: AddSand(r, c, t, code2, c2, code3, c3, code1, c1); break;
            case 2: AddSand(r, c, t, code3, c3, code1, c1, code2, c2); break;
        }
    }
    public void AddSandRnd(int r, int c, float t, int code1, Color c1, int code2, Color c2)
    {        
        switch (Range(0, 2))
        {
            case 0: AddSand(r, c, t, code1, c1, code2, c2); break;
            case 1: AddSand(r, c, t, code2, c2, code1, c1); break;
        }
    }
    public void AddSand(int r, int c, float t, int code1, Color c1, int code2, Color c2, int code3, Color c3)
    {
        // Cells off the grid or already taken are ignored, so a grain never overwrites sand or
        // brick.
        if (r < 0 || r >= rows || c < 0 || c >= cols || blocks[r, c] != blockEmpty) return;
        AddSandOpt(r, c, t, code1, code2, code3);
        colors1[r, c] = c1;
        colors2[r, c] = c2;
        colors3[r, c] = c3;
    }
    public void AddSand(int r, int c, float t, int code1, Color c1, int code2, Color c2)
    {
        if (r < 0 || r >= rows || c < 0 || c >= cols || blocks[r, c] != blockEmpty) return;
        // The unused frame code is set to 0. Its colour keeps whatever the cell held before.
        AddSandOpt(r, c, t, code1, code2, 0);
        colors1[r, c] = c1;
        colors2[r, c] = c2;
    }
        public void AddSand(int r, int c, float t, int code1, Color c1)
    {
        if (r < 0 || r >= rows || c < 0 || c >= cols || blocks[r, c] != blockEmpty) return;
        AddSandOpt(r, c, t, code1, 0, 0);
        colors1[r, c] = c1;
    }
    public void AddSandOpt(int r, int c, float t, int code1, int code2, int code3)
    {
        blocks[r, c] = blockSand;
        blockSteps[r, c] = 0;
        // blockTimes and blockDXYT.z both equal t, so the grain is due to fall at t and starts
        // with no slide offset.
        blockTimes[r, c] = t;
        blockDXYT[r, c] = new Vector3(0f, 0f, t);
        codes[r, c] = new Vector3Int(code1, code2, code3);
        sandCount++;
    }
    public void AddSprite(Sprite sprt, int r, int c, int f, float t, float randomFactor = 0f, float rowFactor = 0f)
    {
        int x, y;
        for (int i = 0; i < sprt.cs.rows; i++)
            for (int j = 0; j < sprt.cs.cols; j++)
            {
                // Only sprite cells with a code above space become grains.
                if (sprt.cs.codes[f,i,j] > ' ')
                {
                    x = c + (int)Mathf.Round(sprt.charPositions[i, j].x);
                    // Sprite y grows upward while grid rows grow downward, so r counts from the
                    // bottom. With r = 0, a character at y 0 lands in row rows - 1.
                    y = rows - r - (int)Mathf.Round(sprt.charPositions[i, j].y) - 1;
                    if (x >= 0 && y >= 0 && x < cols && y < rows)
                    {
                        // The start time is staggered by Range(0, randomFactor) and by rowFactor
                        // per sprite row i.
                        AddSand(y, x, t + Range(0f, randomFactor) + rowFactor * i, sprt.cs.codes[f, i, j], sprt.cs.colors[f, i, j]);
                    }
                }
            }
    }
    public void AddSprite3D(Sprite3D sprt3D, int r, int c, float t, float aax = 0, float aay = 0, float aaz = 0, float dx = 0, float dy = 0, float dz = 0, float randomFactor = 0f, float rowFactor = 0f, Quaternion? rotation = null)
    {
        int x, y;
        List<OneChar> chrs = new List<OneChar>();
        if (rotation != null)
        {
            // chrs is passed to two Update calls that differ only in the argument 1 or -1.
            // Whatever they add is placed on the grid below.
            sprt3D.Update(t, 0.01f, 0f, 0f, 0f, 0f, 0f, 0f, chrs, 1, false, rotation.Value);
            sprt3D.Update(t, 0.01f, 0f, 0f, 0f, 0f, 0f, 0f, chrs, -1, false, rotation.Value);
        }
        else
        {
            sprt3D.Update(t, 0.01f, aax, aay, aaz, dx, dy, dz, chrs, 1);
            sprt3D.Update(t, 0.01f, aax, aay, aaz, dx, dy, dz, chrs, -1);
        }
        for (int i = 0; i < chrs.Count; i++)
        {
            x = c + (int)Mathf.Round(chrs[i].posCr.x);
            y = rows - r - (int)Mathf.Round(chrs[i].posCr.y) - 1;
            if (x >= 0 && y >= 0 && x < cols && y < rows)
            {
                // Unlike AddSprite, rowFactor here scales the grid row y, so lower rows start
                // later.
                AddSand(y, x, t + Range(0f, randomFactor) + rowFactor * y, chrs[i].code, chrs[i].color);
            }
        }
    }
    public void AddHair(Hair hair, int r, int c, float t, float dt, float randomFactor = 0f, float rowFactor = 0f)
    {
        int x, y;
        List<OneChar> chrs = new List<OneChar>();
        // chrs is handed to hair.Draw, and its contents are placed as in AddSprite3D.
        hair.Draw(t, dt, chrs);
        for (int i = 0; i < chrs.Count; i++)
        {
            x = c + (int)Mathf.Round(chrs[i].posCr.x);
            y = rows - r - (int)Mathf.Round(chrs[i].posCr.y) - 1;
            if (x >= 0 && y >= 0 && x < cols && y < rows)
            {
                AddSand(y, x, t + Range(0f, randomFactor) + rowFactor * y, chrs[i].code, chrs[i].color);
            }
        }
    }
    public void AddSpriteAsBlock(Sprite sprt, int r, int c, int f)
    {
        int x, y;
        for (int i = 0; i < sprt.cs.rows; i++)
            for (int j = 0; j < sprt.cs.cols; j++)
            {
                if (sprt.cs.codes[f, i, j] > ' ')
                {
                    x = c + j;
                    // Uses the grid offsets i and j directly. Sprite row i goes down from row rows
                    // - r - 1, and the cells become brick, not sand.
                    y = rows - r + i - 1;
                    if (x >= 0 && y >= 0 && x < cols && y < rows)
                    {
                        blocks[y, x] = blockBrick;
                    }
                }
            }
    }
    public void AddBlockRect(int x, int y, int w, int h)
    {
        int px, py;
        for (int i = 0; i < h; i++)
            for (int j = 0; j < w; j++)
            {
                px = x + j;
                // y counts from the bottom, and the rectangle runs down from row rows - y - 1,
                // e.g. rows 20, y 5 and h 3 fill rows 14 to 16. Cells off the grid are skipped.
                py = rows - y + i - 1;
                if (px >= 0 && py >= 0 && px < cols && py < rows)
                {
                    blocks[py, px] = blockBrick;
                }
            }
    }
    public void SetRotation(float angleX, float angleY, float angleZ)
    {
        rotated = true;
        ax = angleX; ay = angleY; az = angleZ;
    }
    public void SetAnchor(float anchorX, float anchorY, float anchorZ)
    {
        // Anchor offsets are measured from the top-left cell. y is subtracted because world y
        // falls as the row number rises.
        cx = x + anchorX;
        cy = y - anchorY;
        cz = z + anchorZ;
    }
    public bool IsCellEmpty(float xx, float yy)
    {
        // Converts a world point to a cell by rounding. Points off the grid count as not empty.
        int r = (int)Mathf.Round(y - yy);
        int c = (int)Mathf.Round(xx - x);
        if (r < 0 || r >= rows || c < 0 || c >= cols) return false;
        if (blocks[r, c] == blockEmpty) return true;
        return false;
    }
    public float CalcBlockFallTime(int step, int dy, int dx)
    {
        // Falls get quicker with each consecutive step and slower with sideways moves. Step 0
        // straight down gives 0.1/√0.5 ≈ 0.141, and step 3 with dx 1 gives 0.17/√3.5 ≈ 0.091.
        return (SPEED_V + SPEED_H * Mathf.Abs(dx)) / Mathf.Sqrt(step + 0.5f);
    }
    public void MoveSprite(int r, int c, float t, bool justDraw = false)
    {
        float scale = 1f;
        if (!justDraw)
        {
            // Share of the current fall still left: 1 right after the move and 0 at blockTimes. It
            // is clamped to 0..1 so the slide offset ends at zero.
            scale = (blockTimes[r, c] - t) / (blockTimes[r, c] - blockDXYT[r, c].z);
            if (scale < 0f) scale = 0.0f;
            if (scale > 1f) scale = 1.0f;
        }
        float xx, yy, zz;
        Vector3 v;
        // Frame number from time, e.g. t 1.2 with 0.5 s frames and 2 frames gives 2 % 2 = 0.
        int fn = ((int)(t / codesFramesDur)) % codesFramesCount;
        int code = codes[r, c][fn];
        Color cc = Color.yellow;
        switch(fn)
        {
            case 0: cc = colors1[r, c]; break;
            case 1: cc = colors2[r, c]; break;
            case 2: cc = colors3[r, c]; break;
        }
        xx = x + c; yy = y - r; zz = z - heights[r, c];
        if(rotated)
        {
            v = new Vector3(xx - cx, yy - cy, zz - cz);
            Vector3 rotatedVector = Quaternion.Euler(ax, ay, az) * v;
            xx = rotatedVector.x + cx; yy = rotatedVector.y + cy; zz = rotatedVector.z + cz;
        }
        if (justDraw)
        {
            // The last argument is true when useWide is set or the code is above 128.
            RenderChr(code, xx, yy, zz, cc, useWide || code > 128);
            return;
        }
                    // Draws at the new cell, shifted back toward the old one by the remaining
                    // share. A grain that moved down one row is drawn scale rows higher.
                    RenderChr(code, xx + blockDXYT[r, c].x * scale,
            yy - blockDXYT[r, c].y * scale, zz, cc, useWide || code > 128);
    }
    public void MoveBlock(int r, int c, int dy, int dx, float t)
    {
        // The source cell keeps its codes, colours and times. Once it is marked empty, those
        // values are not read again until it is refilled.
        blocks[r + dy, c + dx] = blocks[r, c];
        blocks[r, c] = blockEmpty;
        codes[r + dy, c + dx] = codes[r, c];
        colors1[r + dy, c + dx] = colors1[r, c];
        colors2[r + dy, c + dx] = colors2[r, c];
        colors3[r + dy, c + dx] = colors3[r, c];
        blockDXYT[r + dy, c + dx].x = -dx;
        blockDXYT[r + dy, c + dx].y = -dy;
        blockDXYT[r + dy, c + dx].z = t;
        // The next fall time uses the step count of the source cell, before it is incremented.
        blockTimes[r + dy, c + dx] = t + CalcBlockFallTime(blockSteps[r,c], dy, dx);
        blockSteps[r + dy, c + dx] = blockSteps[r, c] + 1;
        // Scale is 1 here, so the grain is drawn at its old position in this frame.
        MoveSprite(r + dy, c + dx, t);
    }
    public void Draw(float t)
    {
        int fromX, toX, fromY, toY, dX, d2;
        // Rows are scanned from the gravity side outward: bottom-up normally and top-down with
        // invGravity. A moved grain therefore lands in a row already scanned and moves at most
        // once per Draw. The edge row is skipped so i - dy stays on the grid.
        int fromYY = invGravity ? 1 : rows - 2, dYY = invGravity ? rows : 0, dy = invGravity ? 1 : -1;
        for (int i = fromYY; i != dYY; i += dy)
            for (int j = ((fromX = 1) == 1 ? 2 : cols - 3); j != ((toX = (fromX == 1) ? cols - 2 : 20)); j += (dX = ((toX == cols - 2) ? 1 : -1)))
            {
                if (blocks[i, j] == blockSand)
                {
                    if (blockTimes[i, j] <= t)
                    {
                        // Tries straight down first, then one column to a random side, then the
                        // other side, then two columns each way. The first empty cell wins.
                        d2 = RandomBool() ? 1 : -1;
                        if (blocks[i - dy, j] == blockEmpty) MoveBlock(i, j, -dy, 0, t);
                        else if (blocks[i - dy, j + d2] == blockEmpty) MoveBlock(i, j, -dy, d2, t);
                        else if (blocks[i - dy, j - d2] == blockEmpty) MoveBlock(i, j, -dy, -d2, t);
                        else if (blocks[i - dy, j + d2 * 2] == blockEmpty) MoveBlock(i, j, -dy, d2 * 2, t);
                        else if (blocks[i - dy, j - d2 * 2] == blockEmpty) MoveBlock(i, j, -dy, -d2 * 2, t);
                        else
                        {
                            // A blocked grain loses its step count, so its next fall starts slow,
                            // and it is drawn in place. Its blockTimes is already past, so it is
                            // tested again on every Draw.
                            blockSteps[i, j] = 0;
                            MoveSprite(i, j, t, true);
                        }
                    }
                    else MoveSprite(i, j, t);
                }
            }
    }
    public void PrintToLog()
    {
        // Writes one line per row of block numbers: 0 empty, 1 sand, 2 brick.
        string st = "";
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                st += blocks[i, j];
            }
            st += "\n";
        }
        Debug.Log(st);
    }
}
