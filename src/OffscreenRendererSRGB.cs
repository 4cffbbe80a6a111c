/*
 * Renders one frame from a temporary copy of the main camera into an offscreen texture, reads it
 * back to the CPU and writes it as a PNG to a Screenshots folder beside the data folder. Every
 * temporary object is destroyed before returning, and the previously active render texture is
 * restored.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public static class OffscreenRendererSRGB
{
    public static void Capture(string fileNamePrefix, int width, int height)
    {
        Camera sourceCam = Camera.main;
        if (!sourceCam)
        {
            Debug.LogError("Camera.main не найдена");
            return;
        }

        // In a linear-color project the target is sRGB, so the stored pixels are gamma-encoded as
        // a PNG viewer expects; in gamma space the values already are gamma-encoded, so no
        // conversion is requested.
        bool srgb = (QualitySettings.activeColorSpace == ColorSpace.Linear);
        var rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32,
            srgb ? RenderTextureReadWrite.sRGB : RenderTextureReadWrite.Linear);
        rt.antiAliasing = 1;
        rt.Create();

        var tempGO = new GameObject("TempCaptureCam");
        var cam = tempGO.AddComponent<Camera>();
        cam.CopyFrom(sourceCam);
        cam.targetTexture = rt;
        cam.enabled = false;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0f, 0f, 0f, 1f);
        PushMyGlobalShaderParams();   
        cam.Render();

        var prev = RenderTexture.active;
        // ReadPixels reads from whichever render texture is active, so rt is made active only for
        // the read.
        RenderTexture.active = rt;

        var tex = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        RenderTexture.active = prev;

        string dir = Path.Combine(GetBuildFolder(), "Screenshots");
        Directory.CreateDirectory(dir);

        // Millisecond precision in the name keeps two captures taken within one second from
        // overwriting each other.
        string ts = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_fff");
        string fileName = fileNamePrefix + "_" + ts + ".png";
        string path = Path.Combine(dir, fileName);

        File.WriteAllBytes(path, tex.EncodeToPNG());
        Debug.Log("Saved screenshot to: " + path);

        UnityEngine.Object.DestroyImmediate(tex);
        rt.Release();
        UnityEngine.Object.DestroyImmediate(rt);
        UnityEngine.Object.DestroyImmediate(tempGO);
    }
    
    static string GetBuildFolder()
    {
        string dataPath = Application.dataPath;
        string dir = Path.GetDirectoryName(dataPath);
        if (string.IsNullOrEmpty(dir)) dir = dataPath;
        return Path.GetFullPath(dir);
    }
    
    /// <summary>
    /// Выставляет глобальные шейдерные параметры перед рендером,
    /// синхронно на текущем потоке.
    /// </summary>
    static void PushMyGlobalShaderParams()
    {
        Globals.main.Update();
    }
}
