/// <summary>
/// Recolors colors from sky lighting toward a water tint. BuildTransform compares the two colors in
/// HSV and yields a hue shift plus saturation and brightness ratios. MapColor applies such a
/// transform to one color. MapCS copies a CS with every cell color mapped, and MapSprite3D refills
/// colorsShaded from colors. Both use strength 1 and luma brightness.
/// </summary>
public static class SkyWaterMapper {
//
// SkyWater.cs — one-glyph color mapper: RGBToHSV → SkyWater transform → HSVToRGB
//
    public static SkyWaterTransform BuildTransform(
        UnityEngine.Color colorSky,
        UnityEngine.Color colorWater,
        float strength = 1.0f,   // 0..1
        bool useLuma = true      // brightness scaling: Luma vs linear V
    ) {
        UnityEngine.Color.RGBToHSV(colorSky, out float hSky, out float sSky, out float vSky);
        UnityEngine.Color.RGBToHSV(colorWater, out float hWat, out float sWat, out float vWat);

        // Shortest signed hue step from sky to water: sky 0.9 and water 0.1 give 0.2, and the
        // reverse gives -0.2.
        float deltaH = ShortHueDelta(hWat, hSky);                 // [-0.5..0.5]
        // A nearly grey or black sky (denominator at most 1e-5) falls back to 1, leaving that
        // channel unscaled.
        float kS     = SafeRatio(sWat, sSky, fallback: 1f);        // saturation scale
        float kV     = useLuma
            ? SafeRatio(Luma(colorWater), Luma(colorSky), fallback: 1f)
            : SafeRatio(vWat, vSky, fallback: 1f);

        // «Мягкость» перехода (опционально): тянем коэффициенты к 1 при strength<1
        deltaH *= UnityEngine.Mathf.Clamp01(strength);
        // Pulls the ratios toward 1 as strength drops; strength 0.5 turns kS 2 into 1.5.
        kS = UnityEngine.Mathf.Lerp(1f, kS, UnityEngine.Mathf.Clamp01(strength));
        kV = UnityEngine.Mathf.Lerp(1f, kV, UnityEngine.Mathf.Clamp01(strength));

        return new SkyWaterTransform { deltaH = deltaH, kS = kS, kV = kV };
    }

    public static UnityEngine.Color MapColor(
        UnityEngine.Color colorIn,
        SkyWaterTransform tr,
        bool preserveAlpha = true
    ) {
        float aIn = colorIn.a;
        UnityEngine.Color.RGBToHSV(colorIn, out float h, out float s, out float v);

        // less saturated colors follow the hue shift more
        float lowSat = 1f - s;
        // The hue shift is scaled from 0.5 for fully saturated colors up to 1 for grey; deltaH 0.2
        // on s=1 moves the hue by 0.1.
        float hNew = Wrap01(h + tr.deltaH * (0.5f + 0.5f * lowSat));
        // Clamping keeps large ratios from pushing saturation or value past 1.
        float sNew = UnityEngine.Mathf.Clamp01(s * tr.kS);
        float vNew = UnityEngine.Mathf.Clamp01(v * tr.kV);

        UnityEngine.Color outC = UnityEngine.Color.HSVToRGB(hNew, sNew, vNew, true);
        if (preserveAlpha) outC.a = aIn;
        return outC;
    }

    public static CS MapCS( // change Color arrays in Char Sprite
        UnityEngine.Color colorSky, UnityEngine.Color colorWater,
        CS csIn
    ) {
        var tr=BuildTransform(colorSky, colorWater);
        var outCS=new CS(csIn.cols, csIn.rows, csIn.frames);
        for (int j=0; j<csIn.frames; ++j) {
            outCS.t[j]=csIn.t[j];
            for (int y=0; y<csIn.rows; ++y) {
                outCS.patternLineFlags[y]=csIn.patternLineFlags[y];
                for (int x=0; x<csIn.cols; ++x) {
                    outCS.codes[j, y, x]=csIn.codes[j, y, x];
                    // The pattern is copied only while j is 0, so it is copied once.
                    if (j==0) outCS.pattern[y, x]=csIn.pattern[y, x];
                    outCS.heights[j, y, x]=csIn.heights[j, y, x];
                    outCS.colors[j, y, x]=MapColor(csIn.colors[j, y, x], tr);
                }
            }
        }
        outCS.lightNoSelf=csIn.lightNoSelf;
        outCS.lightNo=csIn.lightNo;
        outCS.dark=csIn.dark;
        outCS.hasLight=csIn.hasLight;
        outCS.sum_t=csIn.sum_t;
        outCS.nextMultiCSName=csIn.nextMultiCSName;
        outCS.multiDuration=csIn.multiDuration;
        return outCS;
    }

    public static void MapSprite3D(
        UnityEngine.Color colorSky, UnityEngine.Color colorWater,
        Sprite3D sprt3D 
    ) {
        var tr=BuildTransform(colorSky, colorWater);
        // Replaces colorsShaded on each call and leaves colors unchanged.
        sprt3D.colorsShaded=new System.Collections.Generic.List<UnityEngine.Color>();
        for (int i=0; i<sprt3D.colors.Count; ++i) {
            sprt3D.colorsShaded.Add(MapColor(sprt3D.colors[i], tr));
        }
    }

    // ---------------- internals ----------------

    private static float ShortHueDelta(float hTo, float hFrom) {
        float d = hTo - hFrom;
        // Floor-based wrapping also handles negative differences: -0.8 becomes 0.2.
        d = d - UnityEngine.Mathf.Floor(d); // wrap into [0,1)
        if (d > 0.5f) d -= 1f;             // shortest, keep sign
        return d;
    }

    private static float Wrap01(float h) {
        h = h - UnityEngine.Mathf.Floor(h);
        return h;
    }

    private static float SafeRatio(float num, float den, float fallback) {
        const float eps = 1e-5f;
        if (den <= eps) return fallback;
        return num / den;
    }

    private static float Luma(UnityEngine.Color c) {
        // sRGB→linear→Luma(709)
        float R = GammaToLinear(c.r), G = GammaToLinear(c.g), B = GammaToLinear(c.b);
        return 0.2126f * R + 0.7152f * G + 0.0722f * B;
    }

    private static float GammaToLinear(float v) {
        // piecewise sRGB
        if (v <= 0.04045f) return v / 12.92f;
        return UnityEngine.Mathf.Pow((v + 0.055f) / 1.055f, 2.4f);
    }
}
