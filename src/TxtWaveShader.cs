/*
 * Moves 2D points with two summed sine and cosine waves whose strength and frequency depend on the
 * row, so rows near y=0 move a lot and rows near H barely move. The constructor fixes the height,
 * tuning values and two normalized directions, and GerstnerLitePoint then moves one point at time
 * t.
 */
using UnityEngine;
using Unity.Mathematics;

public class TxtWaveShader
{
    Vector2 waveDir1;
    Vector2 waveDir2; 
    
    // 预先把两条固定方向也写进来
    Vector2 d0;              // direction #1
    Vector2 d1;              // direction #2
    float[] nRow;            // 1-((v+0.5)/H)^gamma
    int H;

    // --- 参数（按你 shader 的默认值） ---
    float baseAmpNear = 2.9f;
    float baseAmpFar  = 0.05f;
    float baseFreq    = 1.4f;
    float speed       = 1.2f;
    float gamma       = 1.6f;

    public TxtWaveShader(Vector2 wDir1, Vector2 wDir2, int height,
        float baseAmpNear_ = 2.9f, float baseAmpFar_ = 0.05f, float baseFreq_ = 1.4f, float speed_ = 1.2f, float gamma_ = 1.6f)        // 高度决定多少行
    {
        waveDir1 = wDir1;
        waveDir2 = wDir2;
        H = height;
        
        baseAmpNear = baseAmpNear_;
        baseAmpFar  = baseAmpFar_;
        baseFreq    = baseFreq_;
        speed       = speed_;
        gamma       = gamma_;
        
        d0  = new Vector2(1, 1).normalized;
        d1  = new Vector2(0.86f, 0.5f).normalized;
        // Per-row influence table for rows 0 to H-1, built with the same formula GerstnerLitePoint
        // uses.
        nRow = new float[H];
        for (int v = 0; v < H; v++)
            nRow[v] = 1f - Mathf.Pow((v + 0.5f) / H, gamma);
    }

    /// <summary>
    /// 传入原 UV，返回偏移后的 point
    /// </summary>
    public Vector2 GerstnerLitePoint(Vector2 uv, float t)
    {
        // The row is checked after y is truncated to int, and a row outside [0,H) returns the
        // marker (-1,-1).
        if ((int)uv.y < 0 || (int)uv.y >= H)          // 越界
            return new Vector2(-1, -1);

        // With H=10 and gamma=1.6, y=0 gives about 0.992, so amp is about 2.88, while y=9.5 gives
        // 0.
        float influence = 1f - Mathf.Pow((uv.y + 0.5f) / H, gamma);
        
        float amp  = Lerp(baseAmpFar, baseAmpNear, influence);
        // Farther rows get the higher frequency, since the scale goes from 1.8 at influence 0 to
        // 0.8 at 1.
        float w2 = Lerp(1.8f, 0.8f, influence);

        float f1 = baseFreq * 1f * w2;
        float f2 = baseFreq * 1.6f * w2;

        float dx = 0f, dy = 0f;
        
        float p0 = Vector2.Dot(uv, d0) * f1 - speed * t;
        math.sincos(p0, out float s0, out float c0);
        // The first wave carries three quarters of amp and the second one quarter. Each uses
        // cosine for x and sine for y, with y scaled by 0.4 here and 1.4 below.
        float L0 = amp * 0.75f;                       // cfg0
        dx += L0 * c0 * d0.x * 1f;
        dy += L0 * s0 * d0.y * 0.4f;
        
        float p1 = Vector2.Dot(uv, d1) * f2 - speed * t;
        math.sincos(p1, out float s1, out float c1);
        float L1 = amp * 0.25f;                       // cfg1
        dx += L1 * c1 * d1.x * 1f;
        dy += L1 * s1 * d1.y * 1.4f;
        
        return new Vector2(uv.x + dx, uv.y + dy);
    }

    static float Lerp(float a, float b, float t) => a + (b - a) * t;
}
