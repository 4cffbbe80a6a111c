/*
 * Renders a 16 by 16 grid maze as text by casting one ray per screen column, and moves a player
 * through it. Each map cell packs three bytes: the low byte is a wall number, where nonzero blocks
 * rays and movement, and the second and third bytes pick textures for the lower and upper screen
 * halves. Update runs Trace to fill the per-column arrays, then Draw to turn them into characters
 * and brightness, then Display to render them, and moves the player last. Angles are in tenths of
 * a degree and are looked up in sintab.
 */
using UnityEngine;

public class RayCast
{
    /// <summary>
    /// fov is in tenths of a degree, so 600 spans 60 degrees over 80 columns, 0.75 degree per
    /// column.
    /// </summary>
    public const int res_X = 80, res_Y = 25, fov = 600, map_size = 16, mouse_speed = 30;
    const float torad = Mathf.PI / 180f;
    public float playerX, playerY, playerVX, playerVY, playerAX, playerAY;
    public float[] sintab = new float[3600];
    public float[] fisheye = new float[res_X];
    public int t = 0, ext = 0;
    public char[] buff = new char[res_X * res_Y];
    public int[] cbuff = new int[res_X * res_Y];
    /// <summary>
    /// Ten characters ordered from dim to bright. Draw clamps brightness to 0..9 before using it as
    /// an index here.
    /// </summary>
    public string grad = " .-,=+*%#@";
    public int[] hmap = new int[res_X];
    public int[] tmap = new int[res_X];
    public int[] typemap = new int[res_X];
    public float[] lmap = new float[res_X];
    /// <summary>
    /// Four 32 by 32 textures at offsets 0, 1024, 2048 and 3072. Entry column + 32*row + 1024*slot
    /// holds a brightness in its low byte and another value above it.
    /// </summary>
    public int[] textures = new int[8 * 1024];
    public int[,] map = new int[16, 16];
    public RayCast()
    {
        //Границы
        for (int i = 0; i < 16; i++)
        {
            map[i, 0] = 1;
            map[i, 15] = 1;
            map[0, i] = 1;
            map[15, i] = 1;
        }
        map[3, 1] = 1;
        map[2, 4] = 1;
        map[7, 7] = 1;
        for (int i = 0; i < 16; i++)
            for (int j = 0; j < 16; j++)
                map[i, j] += 256 * 256 + 2 * 256;
        // Overwrites the whole cell: wall byte 0, second byte 3, third byte 0.
        map[6, 6] = 3 * 256;
        //Начальная позиция
        playerX = 5.0f; playerY = 5.0f;
        //Создание текстур

        for (int t = 0; t < 32; t++)
            for (int l = 0; l < 32; l++)
            {
                // Brick pattern. Rows where l%6 is 0, and columns where t plus a 4-column shift
                // per 6-row band is a multiple of 16, get 4 instead of 12. The Range(0,2)%2 term
                // is then added.
                textures[(t) + (l) * 32] = 12 - 8 * ((l % 6 == 0 || (t + 4 * (l / 6)) % 16 == 0) ? 1 : 0) + Globals.Range(0, 2) % 2 + (4 + 4 * ((l % 6 == 0 || (t + 4 * (l / 6)) % 16 == 0) ? 1 : 0)) * 256;
                // Rows 0 and 31 and columns 0 and 16 get 4 instead of 8. The same rule is used for
                // slots 2 and 3, which differ only in the upper byte.
                textures[(t) + (l) * 32 + 1024] = 8 - 4 * ((l % 31 == 0 || (t + 4 * (l / 31)) % 16 == 0) ? 1 : 0) + Globals.Range(0, 2) % 2 + 1 * 256;
                textures[(t) + (l) * 32 + 2048] = 8 - 4 * ((l % 31 == 0 || (t + 4 * (l / 31)) % 16 == 0) ? 1 : 0) + Globals.Range(0, 2) % 2 + 2 * 256;
                textures[(t) + (l) * 32 + 3072] = 8 - 4 * ((l % 31 == 0 || (t + 4 * (l / 31)) % 16 == 0) ? 1 : 0) + Globals.Range(0, 2) % 2 + 6 * 256;
            }
        //Создание таблиц
        float kotorad = 360f / 3600;
        float tsd;
        for (int i = 0; i < 3600; i++)
        {
            tsd = Mathf.Sin(i * kotorad * torad);
            // An exact zero, e.g. at index 0, becomes 0.0001 so that Trace's divisions by the ray
            // direction never divide by zero.
            if (tsd == 0) tsd = 0.0001f;
            sintab[i] = tsd;
        }
        for (int i = 0; i < res_X; i++)
        {
            // Cosine of each column's angle from the centre. Column 0 is 0.75*(0-40) = -30
            // degrees, which gives about 0.866.
            fisheye[i] = Mathf.Cos(kotorad * (i - res_X / 2) * torad * fov / res_X);
        }
    }
    public void Trace()
    {
        float posx, posy,
              vvx, vvy, xstp, ystp, sha;
        float xstrt = 1, ystrt = 1;
        int mapx, mapy,
             posax, xrt, ystp1;
        for (int res_nX = 0; res_nX < res_X; res_nX++)
        {
            // Heading index for this column. With playerAX 3600, column 0 gives 3600 + 3600 - 300
            // = 6900, which wraps to 3300. The added 3600 keeps the modulo input non-negative
            // while playerAX stays above -3300.
            posax = (int)(3600 + playerAX + (res_nX - 40f) * fov / res_X);
            // An offset of 900 is a 90 degree shift, so vvx is the cosine and vvy the sine of the
            // heading.
            vvx = sintab[(posax + 900) % 3600];
            xrt = vvx > 0 ? 1 : -1;
            vvy = sintab[posax % 3600];
            ystp1 = vvy > 0 ? 1 : -1;
            posx = playerX; posy = playerY;
            mapx = (int)posx;
            mapy = (int)posy;
            sha = 0;
            // Steps along the ray cell by cell, at most 32 times. xstrt and ystrt are the ray
            // lengths to the next vertical and horizontal grid lines. The shorter one is taken and
            // its length is added to the distance sha.
            for (int i = 0; i < 32; i++)
            {
                if (map[mapx, mapy] % (256) > 0) break;
                xstrt = (mapx - posx + ((vvx > 0) ? 1 : 0)) / vvx;
                ystrt = (mapy - posy + ((vvy > 0) ? 1 : 0)) / vvy;
                if (xstrt < ystrt)
                {
                    posy += vvy * xstrt;
                    mapx += xrt;
                    posx = mapx - ((vvx < 0) ? 1 : 0) * xrt;
                    sha += xstrt;
                }
                else
                {
                    posx += vvx * ystrt;
                    mapy += ystp1;
                    posy = mapy - ((vvy < 0) ? 1 : 0) * ystp1;
                    sha += ystrt;
                }
            }
            // Column height falls with distance, e.g. sha 2 at the centre column (fisheye 1) gives
            // 6.
            hmap[res_nX] = (int)(12 / sha / fisheye[res_nX]);
            // The texture column is the fractional part of the hit coordinate along the wall times
            // 32, e.g. posy 3.25 gives 8.
            tmap[res_nX] = xstrt < ystrt ? Mathf.FloorToInt(32 * Mathf.Abs(posy - (int)posy)) : Mathf.FloorToInt(32 * Mathf.Abs(posx - (int)posx));
            // Walls reached on an x step get 1 and on a y step 0.5, then this is scaled by height
            // over 32.
            lmap[res_nX] = xstrt < ystrt ? 1f : 0.5f;
            lmap[res_nX] *= hmap[res_nX] / (32f);
            typemap[res_nX] = map[mapx, mapy] % (256) - 1;
        }
    }
    public void Draw()
    {
        int res_nX2, h0, h1, t, res_nX1, mapx, mapy;
        float scol, vvx, vvy, mpx, mpy, lgh;
        int ext = (int)playerAY;
        int xpl = 0;
        for (int res_nX = 0; res_nX < res_X; res_nX++)
        {
            // Wall span h0..h1 is centred on row 0 and shifted by the vertical look ext. Each side
            // is capped at 12.
            h0 = -((hmap[res_nX] + ext > 12) ? 12 : (int)(hmap[res_nX] + ext));
            h1 = (hmap[res_nX] - ext > 12) ? 12 : (int)(hmap[res_nX] - ext);
            res_nX2 = res_nX;
            xpl = (int)(3600 + playerAX + (res_nX - 40) * fov / res_X);
            vvx = sintab[(xpl + 900) % 3600];
            vvy = sintab[xpl % 3600];
            // Rows -12..11 fill 24 buffer rows. res_nX2 walks down the column in steps of res_X,
            // since buff is row-major.
            for (int res_nY = -12; res_nY < 12; res_nY++)
            {
                if (res_nY >= h0 && res_nY <= h1)
                {
                    t = tmap[res_nX];
                    mapx = map_size + 14 * (res_nY + ext) / Mathf.Max(1, hmap[res_nX]);
                    // Texture address: column + 32*row + 1024*slot, with the slot coming from
                    // typemap.
                    res_nX1 = t + 32 * mapx + 1024 * typemap[res_nX];
                    lgh = textures[res_nX1] % (256);
                    t = textures[res_nX1] / (256);
                    lgh *= lmap[res_nX];
                    lgh = 4;
                }
                else
                {
                    // Distance to the floor or ceiling point this row sees, e.g. row offset 5 at
                    // the centre column gives 12.5/5.1 ≈ 2.45.
                    scol = (12.5f / (Mathf.Abs(res_nY + ext) + 0.1f)) / Mathf.Cos((res_nX - res_X / 2) * torad * (360f / 3600) * fov / res_X);
                    // Adding 1024 before taking %32 keeps the texture coordinate positive.
                    t = (int)(1024d + 32d * (playerX + vvx * scol)) % 32;
                    mapx = (int)(1024d + 32d * (playerY + vvy * scol)) % 32;
                    // The double modulo wraps the map cell into 0..15 even for negative
                    // coordinates.
                    mpx = ((int)((playerX + vvx * scol)) % map_size + map_size) % map_size;
                    mpy = ((int)((playerY + vvy * scol)) % map_size + map_size) % map_size;
                    res_nX1 = t + 32 * mapx;
                    // Rows below the horizon row take the second byte as the texture slot, and
                    // rows above it take the third.
                    if (res_nY > -ext)
                        res_nX1 += 1024 * ((map[(int)mpx, (int)mpy] / 256) % 256);
                    else
                        res_nX1 += 1024 * ((map[(int)mpx, (int)mpy] / (256 * 256)) % 256);
                    lgh = textures[res_nX1] % (256);
                    t = textures[res_nX1] / (256);
                    lgh = lgh * 1f / (0.1f + 1.5f * scol);
                    lgh = 1;
                }
                if (lgh > 9f) lgh = 9f;
                if (lgh < 0) lgh = 0;
                buff[res_nX2] = grad[(int)lgh];
                cbuff[res_nX2] = (int)(255 * lmap[res_nX]);
                res_nX2 += res_X;
            }
        }
    }
    public void Display()
    {
        for (int y = 0; y < res_Y; y++)
            for (int x = 0; x < res_X; x++)
                if (buff[y * res_X + x] > 32)
                {
                    Globals.RenderChr(buff[y * res_X + x], x, y, 0, Color.green * (cbuff[y * res_X + x] / 255f), true);
                }
    }
    public void Update(float t, float dt)
    {
        Trace();
        Draw();
        Display();
        // Each axis is tested alone, one velocity step ahead. A wall reverses that component and
        // halves it, e.g. 0.1 becomes -0.05.
        if (map[(int)(playerX + 1.0f * playerVX), (int)playerY] % (256) > 0) playerVX = -playerVX / 2;
        if (map[(int)playerX, (int)(playerY + 1.0f * playerVY)] % (256) > 0) playerVY = -playerVY / 2;
        playerX += playerVX;
        playerY += playerVY;
        // Velocity shrinks by 10% per Update.
        playerVX *= 0.9f;
        playerVY *= 0.9f;

    }
    public void MoveLeft()
    {
        Move(1, -1);
    }
    public void MoveRight()
    {
        Move(-1, 1);
    }
    public void MoveUp()
    {
        Move(1, 1);
    }
    public void MoveDown()
    {
        Move(-1, -1);
    }
    public void Move(float ddx, float ddy)
    {
        // Uses the sine for x and the cosine for y. The signs passed by MoveUp, MoveDown, MoveLeft
        // and MoveRight add, subtract or flip these components.
        float vvx = 0.02f * sintab[(int)(playerAX) % 3600];
        float vvy = 0.02f * sintab[((int)(playerAX) + 900) % 3600];
        playerVX += ddx * vvx;
        playerVY += ddy * vvy;
        if (map[(int)(playerX + 1.0f * playerVX), (int)playerY] % (256) > 0) playerVX = -playerVX / 2;
        if (map[(int)playerX, (int)(playerY + 1.0f * playerVY)] % (256) > 0) playerVY = -playerVY / 2;
    }
    public void MouseMove(float x, float y)
    {
        // About 16.7 tenths of a degree per column from column 40, e.g. x = 52 gives 200, which
        // becomes 3800 after the shift below.
        playerAX = 500 * (x - res_X / 2) / mouse_speed;
        playerAY = 20 * (y - res_Y / 2f) / mouse_speed;
        if (playerAX < 3600) playerAX += 3600;
    }
}
