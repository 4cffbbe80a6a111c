/*
 * Keeps two fixed pools of hidden quad GameObjects that draw font characters with one shared
 * material. Per-sprite glyph offsets and colors reach that material through shared global shader
 * vector arrays, not through the meshes. Each quad's vertex color encodes its slot in those
 * arrays, so a mesh never changes after it is built; only the array entries change. GlobalPoolSprt
 * builds one pool with ID 0 and one with ID 1 from the current font pair. Each frame, StartRender
 * rebuilds the free lists, PutChr and PutWideChr take sprites, and CompleteRender hides leftover
 * sprites and uploads the arrays.
 */
using UnityEngine;

// Пул спрайтов
public class PoolSprt
{
    /// <summary>
    /// Static sizes shared by both pools: every per-sprite array is MAX_SPRT_COUNT long, pool 0
    /// builds SPRT_COUNT_FIRST quads, and pool 1 builds SPRT_COUNT_SECOND quads whose global slots
    /// start right after pool 0's.
    /// </summary>
    public static int MAX_SPRT_COUNT, SPRT_COUNT_FIRST, SPRT_COUNT_SECOND;
    public Texture2D texture;
    public int ID;
    public int count;
    public GameObject[] sprtArray;
    public MeshRenderer[] rendererArray;
    public Mesh[] meshArray;
    public MeshFilter[] meshFilterArray;
    public int[] charCode;
    /// <summary>
    /// Maps an 8-bit channel value i to the sRGB-encoded brightness of i/255; filled at the end of
    /// the constructor and read by SetColor.
    /// </summary>
    private readonly float[] fixLut = new float[256];

    /// <summary>
    /// Head of the free list, or -1 when every sprite is taken; nextFreeSprtID[i] holds the free
    /// index that follows i.
    /// </summary>
    public int curFreeSprtID;
    public int[] nextFreeSprtID;
    /// <summary>
    /// Added to a local sprite index to get its slot in the global shader arrays: 0 for pool 0 and
    /// SPRT_COUNT_FIRST for the other pool.
    /// </summary>
    public int firstID;
    /// <summary>
    /// Added to each glyph UV offset in SetCode; the non-zero pool shifts U by 0.5, half the UV
    /// range.
    /// </summary>
    public float uvDY, uvDX;

    public int TEX_CELL_WIDTH, TEX_CELL_HEIGHT, TEX_LETTER_WIDTH, TEX_LETTER_HEIGHT;

    /// <summary>
    /// Picks count, firstID and the UV shift from shaderID (0 or anything else), copies the
    /// matching cell and letter sizes, and refills the matching global char-to-UV map. On first use
    /// it creates the shared material and arrays, then builds count hidden quads chained into a
    /// free list.
    /// </summary>
    public PoolSprt(FontPair fontPair, int shaderID)
    {
        ID = shaderID;

        if (ID == 0)
        {
            count = SPRT_COUNT_FIRST;
            firstID = 0;
            uvDX = 0;
            uvDY = 0;
        } else
        {
            firstID = SPRT_COUNT_FIRST;
            count = SPRT_COUNT_SECOND;
            uvDX = 0.5f;
            uvDY = 0;
        }
        // Текстура со шрифтом
        texture = fontPair.tex;

        int i, shaderIndex;
        int[] triangles;
        Vector3[] newVertices;
        Vector3[] newNormals;
        Vector2[] newUV = null;
        Color[] newColors;
        GameObject go;
        Mesh newMesh;
        MeshFilter filter;
        MeshRenderer mr;
        Color zc;

        float SW, SH;
        if (ID == 0)
        {
            // The map is cleared and refilled from this font, so rebuilding the pools through
            // ResetPools replaces the glyph table.
            Globals.mapCHRtoUV.Clear();
            // Quad size in world units: the character cell size scaled by texture cell over letter
            // size, so that the letter part of the texture fills one cell, plus 10%. Example:
            // CHAR_WIDTH 1, cell 40 and letter 32 give SW = 1.1 × 1 × 40 / 32 = 1.375.
            SW = 1.1f * Globals.CHAR_WIDTH * fontPair.CELL_WIDTH_1 / (float)fontPair.LETTER_WIDTH_1;
            SH = 1.1f * Globals.CHAR_HEIGHT * fontPair.CELL_HEIGHT_1 / (float)fontPair.LETTER_HEIGHT_1;

            TEX_CELL_WIDTH = fontPair.CELL_WIDTH_1;
            TEX_CELL_HEIGHT = fontPair.CELL_HEIGHT_1;
            TEX_LETTER_WIDTH = fontPair.LETTER_WIDTH_1;
            TEX_LETTER_HEIGHT = fontPair.LETTER_HEIGHT_1;

            //Взять из этого шрифта
            foreach (int key in fontPair.mapCHRtoUV_1.Keys) if (!Globals.mapCHRtoUV.ContainsKey(key)) Globals.mapCHRtoUV[key] = fontPair.mapCHRtoUV_1[key];
        }
        else
        {
            Globals.mapCHRtoUV_.Clear();
            SW = 1.1f * Globals.CHAR_WIDTH * fontPair.CELL_WIDTH_2 / (float)fontPair.LETTER_WIDTH_2;
            SH = 1.1f * Globals.CHAR_HEIGHT * fontPair.CELL_HEIGHT_2 / (float)fontPair.LETTER_HEIGHT_2;

            TEX_CELL_WIDTH = fontPair.CELL_WIDTH_2;
            TEX_CELL_HEIGHT = fontPair.CELL_HEIGHT_2;
            TEX_LETTER_WIDTH = fontPair.LETTER_WIDTH_2;
            TEX_LETTER_HEIGHT = fontPair.LETTER_HEIGHT_2;

            //Взять из этого шрифта            
            foreach (int key in fontPair.mapCHRtoUV_2.Keys) if (!Globals.mapCHRtoUV_.ContainsKey(key)) Globals.mapCHRtoUV_[key] = fontPair.mapCHRtoUV_2[key];
        }


        // Arrays get MAX_SPRT_COUNT entries, but only the first count entries are filled by the
        // loop below.
        sprtArray = new GameObject[MAX_SPRT_COUNT];
        rendererArray = new MeshRenderer[MAX_SPRT_COUNT];
        meshArray = new Mesh[MAX_SPRT_COUNT];
        meshFilterArray = new MeshFilter[MAX_SPRT_COUNT];
        charCode = new int[MAX_SPRT_COUNT];

        curFreeSprtID = 0;

        nextFreeSprtID = new int[MAX_SPRT_COUNT];


        // Both pools share the material and arrays, and only the pool built while ShMat is null
        // creates them, using that pool's font texture. Destroy sets ShMat back to null, so the
        // next construction recreates everything.
        if (Globals.ShMat == null)
        {
            Globals.ShMat = new Material(Shader.Find("Unlit/ChrShader"));
            Globals.ShMat.mainTexture = texture;

            // Each array gets one extra element at index MAX_SHADER_GLOBAL_ARRAY, set to zero. The
            // vertex colors below write that same index into the channels a sprite does not use.
            Globals.toShaderShifts1 = new Vector4[Globals.MAX_SHADER_GLOBAL_ARRAY+1];
            Globals.toShaderShifts2 = new Vector4[Globals.MAX_SHADER_GLOBAL_ARRAY + 1];
            Globals.toShaderColors1 = new Vector4[Globals.MAX_SHADER_GLOBAL_ARRAY + 1];
            Globals.toShaderColors2 = new Vector4[Globals.MAX_SHADER_GLOBAL_ARRAY + 1];
            Globals.toShaderColors3 = new Vector4[Globals.MAX_SHADER_GLOBAL_ARRAY + 1];
            Globals.toShaderColors4 = new Vector4[Globals.MAX_SHADER_GLOBAL_ARRAY + 1];

            Globals.toShaderShifts1[Globals.MAX_SHADER_GLOBAL_ARRAY] = new Vector4(0, 0, 0, 0);
            Globals.toShaderShifts2[Globals.MAX_SHADER_GLOBAL_ARRAY] = new Vector4(0, 0, 0, 0);
            Globals.toShaderColors1[Globals.MAX_SHADER_GLOBAL_ARRAY] = new Vector4(0, 0, 0, 0);
            Globals.toShaderColors2[Globals.MAX_SHADER_GLOBAL_ARRAY] = new Vector4(0, 0, 0, 0);
            Globals.toShaderColors3[Globals.MAX_SHADER_GLOBAL_ARRAY] = new Vector4(0, 0, 0, 0);
            Globals.toShaderColors4[Globals.MAX_SHADER_GLOBAL_ARRAY] = new Vector4(0, 0, 0, 0);

            // Property IDs are cached here so that SendToShader can upload the arrays without name
            // lookups.
            Globals.idShifts1 = Shader.PropertyToID("_TestShifts1_1");
            Globals.idShifts2 = Shader.PropertyToID("_TestShifts2_1");
            Globals.idColors1 = Shader.PropertyToID("_TestColors1_1");
            Globals.idColors2 = Shader.PropertyToID("_TestColors2_1");
            Globals.idColors3 = Shader.PropertyToID("_TestColors3_1");
            Globals.idColors4 = Shader.PropertyToID("_TestColors4_1");
        }

        for (i = 0; i < count; i++)
        {
            go = new GameObject();
            // Quads are hidden from the hierarchy and start with their renderer disabled; PutChr
            // enables them.
            go.hideFlags = HideFlags.HideInHierarchy;
            mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = Globals.ShMat;
            filter = go.AddComponent<MeshFilter>();
            newMesh = new Mesh();
            sprtArray[i] = go;

            rendererArray[i] = mr;
            rendererArray[i].enabled = false;

            // Quad centered on the GameObject, SW wide and SH high; SetPosition places the
            // GameObject at the cell center.
            newVertices = new Vector3[] {
                new Vector3(-SW / 2, -SH / 2, 0),
                new Vector3(SW / 2, -SH / 2, 0),
                new Vector3(-SW / 2, SH / 2, 0),
                new Vector3(SW / 2, SH / 2, 0) };
            newMesh.vertices = newVertices;

            // Global slot of this sprite, spread over the four vertex-color channels. The channel
            // for the slot's quarter holds the index within that quarter, and the other three hold
            // MAX_SHADER_GLOBAL_ARRAY. Example with MAX_SHADER_GLOBAL_ARRAY = 100: slot 130 gives
            // (100, 30, 100, 100).
            shaderIndex = i + firstID;
            if (shaderIndex < Globals.MAX_SHADER_GLOBAL_ARRAY)
            {
                zc = new Color((float)shaderIndex, (float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY));
            }
            else if (shaderIndex < Globals.MAX_SHADER_GLOBAL_ARRAY * 2)
            {
                zc = new Color((float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(shaderIndex - Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY));
            }
            else if (shaderIndex < Globals.MAX_SHADER_GLOBAL_ARRAY * 3)
            {
                zc = new Color((float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(shaderIndex - Globals.MAX_SHADER_GLOBAL_ARRAY * 2), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY));
            }
            else
            {
                // Slots of 3×MAX_SHADER_GLOBAL_ARRAY or more go to alpha; SetColor and SetCode
                // ignore slots of 4×MAX_SHADER_GLOBAL_ARRAY or more.
                zc = new Color((float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(Globals.MAX_SHADER_GLOBAL_ARRAY), (float)(shaderIndex - Globals.MAX_SHADER_GLOBAL_ARRAY * 3));
            }


            newColors = new Color[] { zc, zc, zc, zc };
            newMesh.colors = newColors;
            // Two triangles over vertices bottom-left, bottom-right, top-left and top-right, with
            // every normal facing -Z.
            triangles = new int[] { 0, 2, 1, 2, 3, 1 };
            newMesh.triangles = triangles;
            newNormals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
            newMesh.normals = newNormals;
            // UVs cover only one cell at the origin: cell width over 4096 and cell height over
            // 2048. The per-glyph shift comes from the shift arrays written in SetCode.
            newUV = new Vector2[]{ new Vector2 ( 0+0,0+0), new Vector2(TEX_CELL_WIDTH/4096f, 0+0 ),
            new Vector2 (0+0,TEX_CELL_HEIGHT/2048f ),new Vector2(TEX_CELL_WIDTH/4096f,TEX_CELL_HEIGHT/2048f)} ;
            newMesh.uv = newUV;

            filter.mesh = newMesh;
            // Builds the initial free list 0 → 1 → … → count-1 → -1.
            if (i < count - 1) nextFreeSprtID[i] = i + 1; else nextFreeSprtID[i] = -1;

            meshArray[i] = newMesh;
            meshFilterArray[i] = filter;
        }

        // Таблица для быстрого исправления яркости пикселя для малой глубины цвета шейдера
        for (int i0 = 0; i0 < 256; i0++)
        {
            float x = (float)i0 / 255;
            // Standard sRGB encoding: linear below 0.0031308, otherwise 1.055·x^(1/2.4) − 0.055.
            // Example: index 128 gives x ≈ 0.502 and an entry of about 0.74.
            if (x <= 0.0031308f)
            {
                fixLut[i0] = 12.92f * x;
            }
            else
            { fixLut[i0] = 1.055f * Mathf.Pow(x, (float)(1.0 / 2.4)) - 0.055f; }
        }
    }
    // Перестроить свзный список свободных спрайтов (занятые спрайты отмечаются заново
    public void ResetNextFreeArray()
    {
        // Marks every sprite free without touching the renderers. Allocation then restarts at 0 in
        // index order, so the nth character of a frame reuses sprite n, and CompleteRender hides
        // only the sprites past the new count.
        curFreeSprtID = 0;
        for (int i = 0; i < count; i++)
        {
            if (i < count - 1) nextFreeSprtID[i] = i + 1; else nextFreeSprtID[i] = -1;
        }
    }
    // Установить спрайт
    public int PutChr(int code, float x, float y, float z, Color color,bool drk)
    {
        // Unknown codes are logged and rejected before a sprite is taken, so they cost no slot.
        if ((ID == 0 && !Globals.mapCHRtoUV.ContainsKey(code)) || (ID == 1 && !Globals.mapCHRtoUV_.ContainsKey(code)))
        {
            Debug.Log("No Char in Font: '" + (char)code + "' - " + code + ", " + code.ToString("X2"));
            return -1; 
        }
        // -1 means the free list is empty.
        if (curFreeSprtID == -1) return -1;
        // Pops the head of the free list.
        int id = curFreeSprtID;
        curFreeSprtID = nextFreeSprtID[id];
        SetColor(id, color);
        SetCode(id, code);
        SetPosition(id, x, y, z);
        rendererArray[id].enabled = true;
        return id;
    }
    // Освободить спрайт
    public void DeleteChr(int id)
    {
        // Pushes id onto the front of the free list, so the next PutChr reuses this id first.
        rendererArray[id].enabled = false;
        nextFreeSprtID[id] = curFreeSprtID;
        curFreeSprtID = id;
    }
    // Установить цвет спрайта
    public void SetColor(int id, Color c)
    {
        int aid = id + firstID;
        // Slots of four times MAX_SHADER_GLOBAL_ARRAY or more have no array entry, so they are
        // ignored.
        if (aid >= Globals.MAX_SHADER_GLOBAL_ARRAY*4) return;

        // исправление яркости для малой глубины цвета в шейдере
        float rr = fixLut[(int)(Mathf.Clamp01(c.r) * 255 + 0.5f)];
        // Each channel is clamped to 0..1 and rounded to the nearest table index; 0.5 gives index
        // 128.
        float gg = fixLut[(int)(Mathf.Clamp01(c.g) * 255 + 0.5f)];
        float bb = fixLut[(int)(Mathf.Clamp01(c.b) * 255 + 0.5f)];

        // Scheme 0, and any mode other than 0–2, keeps the corrected color unchanged.
        if (Globals.curColorScheme > 0)
        {
            ColorScheme cs = Globals.colorSchemeList[Globals.curColorScheme];

            if (cs.mode == 0)
            {
                // Mode 0 weights the luminance s0 with 0.30/0.59/0.11 to blend from (r1,g1,b1)
                // toward (r2,g2,b2), then scales by 1−(1−s0)². That factor is 0 for black and 1
                // for white. Example: s0 = 0.5 gives 0.75 × the midpoint of the two colors.
                float s0 = 0.30f * rr + 0.59f * gg + 0.11f * bb, ls2;
                ls2 = (1 - (1 - s0) * (1 - s0)) * (cs.r1 * (1 - s0) + cs.r2 * s0);
                rr = ls2;
                ls2 = (1 - (1 - s0) * (1 - s0)) * (cs.g1 * (1 - s0) + cs.g2 * s0);
                gg = ls2;
                ls2 = (1 - (1 - s0) * (1 - s0)) * (cs.b1 * (1 - s0) + cs.b2 * s0);
                bb = ls2;
            } else
            if (cs.mode == 1)
            {
                // Mode 1 snaps to the palette entry with the smallest Globals.rhoV3 value; a tie
                // keeps the earlier entry.
                int ind = 0;
                float l2 = 1E+06f, ld;
                for (int mg = 0; mg < cs.colors.Length; mg++)
                {
                    ld = Globals.rhoV3(cs.colors[mg], rr, gg, bb);
                    if (ld < l2)
                    {
                        l2 = ld;
                        ind = mg;
                    }
                }
                rr = cs.colors[ind].x;
                gg = cs.colors[ind].y;
                bb = cs.colors[ind].z;
            }
            else
            if (cs.mode == 2)
            {
                // Mode 2 moves each channel toward the channel average by the fraction r1: r1 = 0
                // keeps the color and r1 = 1 makes it gray.
                float s0 = (rr + gg + bb) * 0.333333f;
                rr = rr * (1 - cs.r1) + s0 * cs.r1;
                gg = gg * (1 - cs.r1) + s0 * cs.r1;
                bb = bb * (1 - cs.r1) + s0 * cs.r1;
            }
        }

        // The slot's quarter picks the color array, and the index inside it is the slot minus the
        // quarter start. Example with MAX 100: slot 130 writes toShaderColors2[30]. Alpha is
        // always 1.
        if (aid < Globals.MAX_SHADER_GLOBAL_ARRAY)
        {
            Globals.toShaderColors1[aid].x = rr;
            Globals.toShaderColors1[aid].y = gg;
            Globals.toShaderColors1[aid].z = bb;
            Globals.toShaderColors1[aid].w = 1;
        }
        else
        if (aid < Globals.MAX_SHADER_GLOBAL_ARRAY*2)
        {
            Globals.toShaderColors2[aid-Globals.MAX_SHADER_GLOBAL_ARRAY].x = rr;
            Globals.toShaderColors2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY].y = gg;
            Globals.toShaderColors2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY].z = bb;
            Globals.toShaderColors2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY].w = 1;
        }
        else
        if (aid < Globals.MAX_SHADER_GLOBAL_ARRAY*3)
        {
            Globals.toShaderColors3[aid - Globals.MAX_SHADER_GLOBAL_ARRAY*2].x = rr;
            Globals.toShaderColors3[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 2].y = gg;
            Globals.toShaderColors3[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 2].z = bb;
            Globals.toShaderColors3[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 2].w = 1;
        }
        else
        { 
            Globals.toShaderColors4[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 3].x = rr;
            Globals.toShaderColors4[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 3].y = gg;
            Globals.toShaderColors4[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 3].z = bb;
            Globals.toShaderColors4[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 3].w = 1;
        }
    }
    // Установить положение спрайта в координатах
    public void SetPosition(int id, float x, float y, float z)
    {
        // Ignores ids past count. Cell (x, y) maps to its center: x·CHAR_WIDTH + CHAR_WIDTH/2 +
        // WORLD_LEFT, and likewise for y from WORLD_BOTTOM; z passes through unchanged.
        if (id >= count) return;
        sprtArray[id].transform.position = new Vector3(x * Globals.CHAR_WIDTH + Globals.CHAR_WIDTH * 0.5f + Globals.WORLD_LEFT, y*Globals.CHAR_HEIGHT + Globals.CHAR_HEIGHT * 0.5f + Globals.WORLD_BOTTOM, z);
    }
    // Установить код символа в спрайте
    public void SetCode(int id, int code)
    {
        // Pool 0 reads only its own map. The other pool falls back to pool 0's map for codes its
        // own font lacks.
        charCode[id] = code;
        Vector2 v;
        if (ID == 0) { v = Globals.mapCHRtoUV[code]; }
        else
        if (Globals.mapCHRtoUV_.ContainsKey(code)) { v = Globals.mapCHRtoUV_[code]; } else
        { v = Globals.mapCHRtoUV[code]; }
        int aid = id + firstID;
        if (aid >= Globals.MAX_SHADER_GLOBAL_ARRAY*4) return;

        // Shift vectors pack two slots each: the first quarter uses xy of toShaderShifts1, the
        // second zw of the same array, then xy and zw of toShaderShifts2. Example with MAX 100:
        // slot 130 writes toShaderShifts1[30].zw.
        if (aid < Globals.MAX_SHADER_GLOBAL_ARRAY)
        {
            Globals.toShaderShifts1[aid].x = v.x + uvDX;
            Globals.toShaderShifts1[aid].y = v.y + uvDY;
        }
        else
        if (aid < Globals.MAX_SHADER_GLOBAL_ARRAY*2)
        {
            Globals.toShaderShifts1[aid - Globals.MAX_SHADER_GLOBAL_ARRAY].z = v.x + uvDX;
            Globals.toShaderShifts1[aid - Globals.MAX_SHADER_GLOBAL_ARRAY].w = v.y + uvDY;
        }
        else
        if (aid < Globals.MAX_SHADER_GLOBAL_ARRAY*3)
        {
            Globals.toShaderShifts2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY*2].x = v.x + uvDX;
            Globals.toShaderShifts2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY*2].y = v.y + uvDY;
        }
        else
        {
            Globals.toShaderShifts2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 3].z = v.x + uvDX;
            Globals.toShaderShifts2[aid - Globals.MAX_SHADER_GLOBAL_ARRAY * 3].w = v.y + uvDY;
        }       
    }
    // Отослать краски в шейдер
    public void SendToShader()
    {
        // Both pools write into the same global arrays, so either pool's call uploads every slot.
        // Changes from SetColor and SetCode appear only after this runs.
        Shader.SetGlobalVectorArray(Globals.idShifts1, Globals.toShaderShifts1);
        Shader.SetGlobalVectorArray(Globals.idShifts2, Globals.toShaderShifts2);
        Shader.SetGlobalVectorArray(Globals.idColors1, Globals.toShaderColors1);
        Shader.SetGlobalVectorArray(Globals.idColors2, Globals.toShaderColors2);
        Shader.SetGlobalVectorArray(Globals.idColors3, Globals.toShaderColors3);
        Shader.SetGlobalVectorArray(Globals.idColors4, Globals.toShaderColors4);
    }
    // Уничтожить объекты
    public void Destroy()
    {
        //Удаление / Destroy
        for (int i = 0; i < sprtArray.Length; i++)
        {
            // Destroys the sprite objects, components and meshes, and the shared material, then
            // clears Globals.ShMat so the next constructor builds a new material and new arrays.
            Object.Destroy(sprtArray[i]);
        }
        for (int i = 0; i < rendererArray.Length; i++)
        {
            Object.Destroy(rendererArray[i]);
        }
        // Both pools share ShMat, so the first Destroy frees it and the second finds null.
        if (Globals.ShMat != null) { Object.Destroy(Globals.ShMat); Globals.ShMat = null; }
        for (int i = 0; i < meshArray.Length; i++)
        {
            if (meshArray[i] != null) Object.Destroy(meshArray[i]);
        }
        for (int i = 0; i < meshFilterArray.Length; i++)
        {
            if (meshFilterArray[i] != null) Object.Destroy(meshFilterArray[i]);
        }
    }
}
// Строчка, нарисованная в ASCII символах и символах для стен 
public class GlobalPoolSprt
{  
    public PoolSprt poolASCII;
    public PoolSprt poolWIDE;
    /// <summary>
    /// Number of characters the ASCII pool drew last frame and this frame; the Second pair does the
    /// same for the wide pool. CompleteRender uses the difference to hide sprites no longer needed.
    /// </summary>
    public int renderWasCount;
    public int renderCurCount;
    public int renderSecondWasCount;
    public int renderSecondCurCount;
    //ASCII
    public GlobalPoolSprt()
    {
        // Both pools read the same font pair; the one built first creates the shared material with
        // its texture.
        poolASCII = new PoolSprt(Globals.fontPairs[Globals.curFontID], 0);
        poolWIDE = new PoolSprt(Globals.fontPairs[Globals.curFontID], 1);
    }
    // Пересоздать пул
    public void ResetPools()
    {
        // Destroying both pools clears Globals.ShMat, so the new pools create a fresh material
        // with the newly selected font's texture.
        poolASCII.Destroy();
        poolWIDE.Destroy();

        Globals.curFontID = FontPair.GetFontName();
        poolASCII = new PoolSprt(Globals.fontPairs[Globals.curFontID], 0);
        poolWIDE = new PoolSprt(Globals.fontPairs[Globals.curFontID], 1);
    }
    // Начать вывод
    public void StartRender()
    {
        renderCurCount = 0;
        renderSecondCurCount = 0;
        poolASCII.ResetNextFreeArray();
        poolWIDE.ResetNextFreeArray();
    }
    // Завершить вывод
    public void CompleteRender()
    {
        // Sprites from this frame's count up to last frame's count were shown last frame but not
        // this one, so they are hidden and freed. Example: 50 last frame and 42 now disables
        // sprites 42–49.
        if (renderCurCount < renderWasCount) for (int i = renderCurCount; i < renderWasCount; i++) poolASCII.DeleteChr(i % PoolSprt.MAX_SPRT_COUNT);
        if (renderSecondCurCount < renderSecondWasCount) for (int i = renderSecondCurCount; i < renderSecondWasCount; i++) poolWIDE.DeleteChr(i % PoolSprt.MAX_SPRT_COUNT);
        poolASCII.SendToShader();
        poolWIDE.SendToShader();
        renderWasCount = renderCurCount;
        renderSecondWasCount = renderSecondCurCount;
    }
    // Установить символ, ASCII
    public void PutChr(int code, float x, float y, float z, Color color)
    {
        // Stops at MAX_SPRT_COUNT; the count grows only when the pool actually returns a sprite.
        if (renderCurCount >= PoolSprt.MAX_SPRT_COUNT) return;
        bool drk = false;
        int id = poolASCII.PutChr(code, x, y, z, color,drk);
        if (id >= 0) renderCurCount++;
    }
    // Установить символ, WIDE
    public void PutWideChr(int code, float x, float y, float z, Color color)
    {
        if (renderSecondCurCount >= PoolSprt.MAX_SPRT_COUNT) return;
        bool drk = false;
        int id = poolWIDE.PutChr(code, x, y, z, color,drk);
        if (id >= 0) renderSecondCurCount++;
    }
}
