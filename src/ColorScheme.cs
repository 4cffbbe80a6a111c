/*
 * Builds colour palettes in three forms. Mode 0 holds two colours, one in r1..b1 and one in
 * r2..b2. Mode 1 holds a list of colours in colors, and mode 2 sets only r1. CreateColorScheme
 * fills one scheme from a preset number, and CreateAll fills a list so that each scheme's index
 * equals its preset number.
 */
using System.Collections.Generic;
using UnityEngine;
public class ColorScheme
{
    //0 simple pallete(mode, r1,g1,b1,r2,g2,b2)
    //1 cube pallete
    //2 color maps
    public int mode;
    /// <summary>
    /// First colour of a mode 0 scheme. Every component is written divided by 255, so it lies
    /// between 0 and 1, e.g. 180/255 ≈ 0.706.
    /// </summary>
    public float r1;
    public float g1;
    public float b1;
    /// <summary>
    /// Second colour of a mode 0 scheme, on the same 0 to 1 scale.
    /// </summary>
    public float r2;
    public float g2;
    public float b2;

    /// <summary>
    /// Palette for mode 1 schemes. It stays null for presets 1, 2, 3 and 7.
    /// </summary>
    public Vector3[] colors;
    /// <summary>
    /// A preset number outside 1 to 7 matches no case and returns a scheme with mode 0, all
    /// components 0 and colors null.
    /// </summary>
    public static ColorScheme CreateColorScheme(int m)
    {
        ColorScheme res = new ColorScheme();
        switch (m)
        {
            case 1:
                res.mode = 0;
                res.r1 = 0f; res.g1 = 180f / 255f; res.b1 = 0f;
                res.r2 = 0f; res.g2 = 255f / 255f; res.b2 = 78f / 255f;
                break;
            case 2:

                res.mode = 0;
                res.r1 = 1f; res.g1 = 19f / 255f; res.b1 = 3f / 255f;
                res.r2 = 1f; res.g2 = 213f / 255f; res.b2 = 59f / 255f;

                break;
            case 3:
                res.mode = 0;
                res.r1 = 1f; res.g1 = 1f; res.b1 = 1f;
                res.r2 = 1f; res.g2 = 1f; res.b2 = 1f;
                break;
            case 4:
                //cube pallete 
                res.mode = 1;
                // Eighteen entries. Each whole vector is divided by 255, so every component ends
                // up between 0 and 1.
                res.colors = new Vector3[] {
                new Vector3(4f,4f,4f)/255f,new Vector3(10f,10f,10f)/255f,new Vector3(30f,30f,30f)/255f,
                new Vector3(0,0,170f)/255f,new Vector3(0,170f,0)/255f,new Vector3(0,170f,170)/255f,//blue,green,bluegreen
                new Vector3(170f, 0f,0)/255f,new Vector3(170,0,170)/255f,new Vector3(170f,85f,0)/255f,//red,darkpink,darkyellow
                new Vector3(170f,170f,170f)/255f,//gray
                new Vector3(85f,85f,85f)/255f,new Vector3(85f,85f,255f)/255f,new Vector3(85f,255f,85f)/255f,new Vector3(85f,255f,255f)/255f,
                new Vector3(255f, 85f,85f)/255f,new Vector3(255,85,255)/255f,new Vector3(255,255,85)/255f,
                new Vector3(255,255,255f)/255f};
                break;
            case 5:
                res.mode = 1;
                res.colors = new Vector3[] {
                new Vector3(255f,255f,255f)/255f,new Vector3(255f,255f,0)/255f,new Vector3(255f,102f,0)/255f,
                new Vector3(221f,0,0)/255f,new Vector3(255,0,153)/255f,new Vector3(51f,0,153f)/255f,
                new Vector3(0f,0,204f)/255f,new Vector3(0,153,255)/255f,new Vector3(0,170,0)/255f,new Vector3(0,102,0)/255f,new Vector3(102, 51,0)/255f,
                new Vector3(153f,102,51f)/255f,new Vector3(187f,187f,187f)/255f,new Vector3(136f,136f,136f)/255f,new Vector3(68f,68f,68f)/255f,

                new Vector3(4f,4f,4f)/255f };
                break;
            case 6://трава)
                res.mode = 1;
                res.colors = new Vector3[] {//trava
                new Vector3(1.5f,5.6f,1.5f)/255f,
                new Vector3(3.45f,12.88f,3.45f)/255f,
                new Vector3(15f,56f,15f)/255f,
                new Vector3(48f,98f,48f)/255f,
                new Vector3(139f,172f,15f)/255f,
                new Vector3(155f,188f,15f)/255f,
                };
                break;
            case 7://map
                // Mode 2 sets only r1. The other components stay 0 and colors stays null.
                res.mode = 2;
                res.r1 = 0.5f;
                break;
        }
        return res;
    }
    public static void CreateAll(List<ColorScheme> csl)
    {
        // Index 0 gets null so that presets 1 to 7 land at indices 1 to 7, e.g. csl[4] is the
        // 18-colour mode 1 palette. This holds only if the list starts empty.
        csl.Add(null);
        csl.Add(ColorScheme.CreateColorScheme(1));
        csl.Add(ColorScheme.CreateColorScheme(2));
        csl.Add(ColorScheme.CreateColorScheme(3));
        csl.Add(ColorScheme.CreateColorScheme(4));
        csl.Add(ColorScheme.CreateColorScheme(5));
        csl.Add(ColorScheme.CreateColorScheme(6));
        csl.Add(ColorScheme.CreateColorScheme(7));
    }
}
