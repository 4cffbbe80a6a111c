/*
 * Collects a frame's characters into a grid of cells, each holding up to CELL_DEPTH characters,
 * and decides by layer number and depth which ones are drawn. Each frame, Clear resets the grid,
 * and callers raise curLayer and set layerIsStackable and layerHasLight between groups of PutChr,
 * PutString or PutRichString calls. Draw then walks the cells row by row and hands every stored
 * character to GlobalPoolSprt as a normal or wide sprite. A cell written by a newer layer drops
 * what older layers left there.
 */
using System;
using UnityEngine;

// Символ в буфере
public struct UnoChr
{
    /// <summary>
    /// A code of 0 marks an empty entry, which Draw and MultChrColor skip; x and y are the caller's
    /// cell coordinates, passed on to SetPosition.
    /// </summary>
    public int code;
    public float x, y, z;
    public Color color;
    public bool wide;
    public UnoChr(int code_, float x_, float y_, float z_, Color color_, bool wide_)
    {
        code = code_;
        x = x_;
        y = y_;
        z = z_;
        color = color_;
        wide = wide_;
    }
}
// Зет-буфер
public class ZBuffer
{
    // Размер в клетках; клетки идут с (0,0) до (cols-3, rows-3), чтобы избежать краевых эффектов
    public int cols, rows;
    // Символы и их зет-координаты
    public UnoChr[,,] chrBuffer;
    /// <summary>
    /// z of the last character placed in each cell, or 1E+06 when the cell is empty.
    /// </summary>
    public float[,] zBuffer;
    /// <summary>
    /// Layer number that last wrote each cell.
    /// </summary>
    public int[,] lBuffer;
    //Число символов для каждой клетки
    public int[,] cntBuffer;
    public int curLayer;
    // Стековый слой не учитывает зет и кладется снизу
    public bool layerIsStackable;
    public bool layerHasLight;
    public float[,] layerLightR, layerLightG, layerLightB;
    public GlobalPoolSprt chrRenderer;
    /// <summary>
    /// Scale from caller coordinates to cells, used by every coordinate-to-cell conversion.
    /// </summary>
    public float FACTOR = 1f;
    public int CELL_DEPTH = 40;

    /// <summary>
    /// Scales the light added to or multiplied into lighted characters in PutChr.
    /// </summary>
    public float colorFactor = 1.0f;

    public ZBuffer(GlobalPoolSprt r)
    {
        // 96×30 cells scaled by FACTOR, plus 3 cells of margin; FACTOR 1 gives 99 columns and 33
        // rows.
        cols = Mathf.FloorToInt(96f * FACTOR) + 3;
        rows = Mathf.FloorToInt(30f * FACTOR) + 3;
        chrRenderer = r;
        zBuffer = new float[rows, cols];
        lBuffer = new int[rows, cols];
        cntBuffer = new int[rows, cols];
        chrBuffer = new UnoChr[rows, cols, CELL_DEPTH];
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                for (int k = 0; k < CELL_DEPTH; k++)
                {
                    chrBuffer[i, j, k] = new UnoChr(0, 0, 0, 0, Color.white, false);
                }
            }
        }
    }

    // Обнулить буфер
    public void Clear()
    {
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                // Only entry 0's code is reset; the other entries are hidden because cntBuffer is
                // 0.
                zBuffer[i, j] = 1E+06f;
                lBuffer[i, j] = 0;
                cntBuffer[i, j] = 0;
                chrBuffer[i, j, 0].code = 0;
            }
        }
        curLayer = 0;
        layerIsStackable = false;
        layerHasLight = false;
    }

    // Стереть символ
    public void EraseChr(float x, float y)
    {
        // Cell index is floor(x·FACTOR + 1.5) and floor(y·FACTOR + 1.7), so x = 0 lands in column
        // 1 and y = 0 in row 1; positions outside the grid are ignored.
        int intX = Mathf.FloorToInt(x * FACTOR + 1.5f), intY = Mathf.FloorToInt(y * FACTOR + 1.7f);
        if (intX < 0 || intY < 0 || intX >= cols || intY >= rows) return;
        cntBuffer[intY, intX] = 0;
        zBuffer[intY, intX] = 1E+06f;
    }

    // Умножить цвет первого символа в клетке
    public void MultChrColor(float x, float y, float cF)
    {
        int intX = Mathf.FloorToInt(x * FACTOR + 1.5f), intY = Mathf.FloorToInt(y * FACTOR + 1.7f);
        if (intX < 0 || intY < 0 || intX >= cols || intY >= rows) return;
        // Scales only the first non-empty character of the cell, then stops.
        int cnt = cntBuffer[intY, intX];
        for (int i = 0; i < cnt; i++)
            if (chrBuffer[intY, intX, i].code != 0)
            {
                chrBuffer[intY, intX, i].color *= cF;
                return;
            }
    }

    // Записать символ в буфер, согласно зет-координате. isWide - это широкий символ?
    public void PutChr(int code, float x, float y, float z, Color color, bool isWide, bool isLighted, bool isDarkChar)
    {
        int zCol = Mathf.FloorToInt(x * FACTOR + 1.5f);
        int zRow = Mathf.FloorToInt(y * FACTOR + 1.7f);

        // Appends to the cell's stack; a full cell gets its count restored and drops the
        // character. With light, dark characters are multiplied by it and others add it, capped at
        // 1. Example: r 0.5, light 0.3 and colorFactor 1 give 0.15 or 0.8.
        void place(int cc, int rr, int code_)
        {
            int ccc = cntBuffer[rr, cc]++;
            if (ccc >= CELL_DEPTH)
            {
                cntBuffer[rr, cc]--;
                return;
            }
            zBuffer[rr, cc] = z;
            chrBuffer[rr, cc, ccc].x = x;
            chrBuffer[rr, cc, ccc].y = y;
            chrBuffer[rr, cc, ccc].z = z;
            chrBuffer[rr, cc, ccc].code = code_;
            chrBuffer[rr, cc, ccc].wide = isWide;
            if (layerHasLight && isLighted)
            {
                if (isDarkChar)
                {
                    color.r = colorFactor * color.r * Globals.lightR[zRow, zCol];
                    color.g = colorFactor * color.g * Globals.lightG[zRow, zCol];
                    color.b = colorFactor * color.b * Globals.lightB[zRow, zCol];
                }
                else
                {
                    color.r = Mathf.Min(1, color.r + colorFactor * Globals.lightR[zRow, zCol]);
                    color.g = Mathf.Min(1, color.g + colorFactor * Globals.lightG[zRow, zCol]);
                    color.b = Mathf.Min(1, color.b + colorFactor * Globals.lightB[zRow, zCol]);
                }
            }
            chrBuffer[rr, cc, ccc].color = color;

            lBuffer[rr, cc] = curLayer;
        }

        if (zCol < 0 || zRow < 0 || zCol >= this.cols || zRow >= this.rows) return;
        // A cell already written by a later layer rejects characters from earlier layers.
        if (lBuffer[zRow, zCol] > curLayer)
        {
            return;  // Идет неверная последовательность вывода слоев
        }
        // The first write of a newer layer empties the cell, so a cell keeps only its topmost
        // layer.
        if (lBuffer[zRow, zCol] < curLayer)
        {
            cntBuffer[zRow, zCol] = 0;
            zBuffer[zRow, zCol] = 1E+06f;
        }
        // Stackable layers append without a depth test; other layers append only when z is smaller
        // than the cell's last z.
        if (layerIsStackable) { place(zCol, zRow, code); return; }

        if (zBuffer[zRow, zCol] > z)
        {
            place(zCol, zRow, code);
        }
    }
    // Записать строку в буфер, начиная с указанной позиции. isWide_ - это широкие символы?
    public void PutString(string s, float x, float y, float z, Color color, bool isWide, bool isLighted, bool isDark, bool vertical = false)
    {
        // One cell per character; vertical text runs downward, decreasing y.
        if (vertical)
        {
            for (int i = 0; i < s.Length; i++)
            {
                PutChr(s[i], x, y - i, z, color, isWide, isLighted, isDark);
            }
        }
        else
        {
            for (int i = 0; i < s.Length; i++)
            {
                PutChr(s[i], x + i, y, z, color, isWide, isLighted, isDark);
            }
        }
    }

    /// <summary>
    /// "&amp;h;" with one hex digit scales the base color by h/15 (for example, &amp;8; gives
    /// 8/15), and "&amp;rrggbb;" sets a color through Globals.HEX2Color. Both apply to the
    /// characters that follow and take no cell. A '&amp;' that fits neither form, or whose parse
    /// throws, is drawn as a character.
    /// </summary>
    public void PutRichString(string s, float x, float y, float z, Color color, bool isWide, bool isLighted, bool isDark)
    {
        Color locC = color;
        int pos = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '&')
            {
                if (i + 2 < s.Length && s[i + 2] == ';')
                {
                    try
                    {
                        locC = color * int.Parse(s.Substring(i + 1, 1), System.Globalization.NumberStyles.HexNumber) / 15.0f;
                        i += 2;
                        continue;
                    }
                    catch (System.Exception e) { Debug.Log(e); }
                }

                if (i + 7 < s.Length && s[i + 7] == ';')
                {
                    try
                    {
                        locC = Globals.HEX2Color(s.Substring(i + 1, 6));
                        i += 7;
                        continue;
                    }
                    catch (System.Exception e) { Debug.Log(e); }
                }
            }
            PutChr(s[i], x + pos, y, z, locC, isWide, isLighted, isDark);
            pos++;
        }
    }

    // Очистить промежутки в одну-две клетки между клетками указанного слоя
    public void FullFillLayer(int lid)
    {
        // Where two cells of layer lid are separated, horizontally or vertically, by one cell that
        // a lower layer wrote last, that gap cell is emptied by zeroing its count; lBuffer is left
        // unchanged. The loop bounds keep col+2 and row+2 inside the grid.
        for (int row = 0; row < rows - 2; row++)
        {
            for (int col = 0; col < cols - 2; col++)
            {
                Func<int, int, bool> f = (i, j) => { return lBuffer[row + i, col + j] < lid; };
                if (lBuffer[row, col] == lid && f(0, 1) && lBuffer[row, col + 2] == lid)
                {
                    cntBuffer[row, col + 1] = 0;
                }
                if (lBuffer[row, col] == lid && f(1, 0) && lBuffer[row + 2, col] == lid)
                {
                    cntBuffer[row + 1, col] = 0;
                }
            }
        }

        // Second pass for gaps two cells wide; for example lid, older, older, lid along a row
        // empties both middle cells.
        for (int row = 0; row < rows - 3; row++)
        {
            for (int col = 0; col < cols - 3; col++)
            {
                Func<int, int, bool> f = (i, j) => { return lBuffer[row + i, col + j] < lid; };
                if (lBuffer[row, col] == lid && f(0, 1) && f(0, 2) && lBuffer[row, col + 3] == lid)
                {
                    cntBuffer[row, col + 1] = 0;
                    cntBuffer[row, col + 2] = 0;
                }
                if (lBuffer[row, col] == lid && f(1, 0) && f(2, 0) && lBuffer[row + 3, col] == lid)
                {
                    cntBuffer[row + 1, col] = 0;
                    cntBuffer[row + 2, col] = 0;
                }
            }
        }
    }

    // Нарисовать содержимое буфера
    public void Draw()
    {
        // Characters are handed out in order of row, then column, then stack, which sets the
        // sprite index each one gets. Characters beyond the pool limits are dropped by
        // GlobalPoolSprt.
        chrRenderer.StartRender();
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                for (int k = 0; k < cntBuffer[i, j]; k++)
                {
                    if (chrBuffer[i, j, k].code != 0)
                    {
                        if (chrBuffer[i, j, k].wide)
                        {
                            chrRenderer.PutWideChr(chrBuffer[i, j, k].code, chrBuffer[i, j, k].x,
                                chrBuffer[i, j, k].y, chrBuffer[i, j, k].z, chrBuffer[i, j, k].color);
                        }
                        else
                        {
                            chrRenderer.PutChr(chrBuffer[i, j, k].code, chrBuffer[i, j, k].x,
                                chrBuffer[i, j, k].y, chrBuffer[i, j, k].z, chrBuffer[i, j, k].color);
                        }
                    }
                }
            }
        }
        chrRenderer.CompleteRender();
    }
}
