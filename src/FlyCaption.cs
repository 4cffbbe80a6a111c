/*
 * Keeps floating text captions that drift and fade until their duration ends. Add appends one
 * entry to five parallel lists that share an index, taking the start time from
 * Globals.frameStartTime. Draw moves, dims and renders each entry, and removes expired entries
 * from all five lists together.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyCaption
{
    public List<string> capStrings = new List<string>();
    public List<Vec4> capPos = new List<Vec4>();
    public List<Vec3> capParams = new List<Vec3>();
    public List<int> capColorID = new List<int>();
    public List<bool> isWides = new List<bool>();

    public Color[] colors;
    public int shadeLevels;
    public float defaultSpeed;
    public float defaultDur;
    public bool modeAccel;

    public FlyCaption(
        float speed,
        float dur,
        int shadesCount,
        Color[] indexedColors,
        bool modeAcceleration = false
    )
    {
        defaultSpeed = speed;
        defaultDur = dur;
        shadeLevels = shadesCount;
        colors = indexedColors;
        modeAccel = modeAcceleration;
    }

    public void Add(string s, float xx, float yy, float zz = -3f, float v = -1f, float dur = -1f, int colorIndex = 0,
        bool isWide = false)
    {
        capStrings.Add(s);
        // A negative v or dur selects the default speed or duration.
        capPos.Add(new Vec4(xx, yy, zz, v < 0 ? defaultSpeed : v));    //y:disp, w:speed
        capParams.Add(new Vec3(Globals.frameStartTime, v < 0 ? defaultSpeed : v, dur < 0f ? defaultDur : dur));     //y: init speed, z: durartion
        capColorID.Add(colorIndex);
        isWides.Add(isWide);
    }

    public void Clear()
    {
        capStrings.Clear();
        capPos.Clear();
        capParams.Clear();
        capColorID.Clear();
        isWides.Clear();
    }

    public void Draw(float t, float dt, bool isWide = false)
    {
        // After a removal, i steps back so the entry that moved into slot i is not skipped.
        for (int i = 0; i < capPos.Count; i++) {
            if (t - capParams[i].x >= capParams[i].z) {
                capStrings.RemoveAt(i);
                capPos.RemoveAt(i);
                capParams.RemoveAt(i);
                capColorID.RemoveAt(i);
                isWides.RemoveAt(i);
                i -= 1;
            }
            else {
                // Entries are changed in place, so position and speed carry over to the next
                // frame.
                capPos[i].y += dt * capPos[i].w;
                if(modeAccel) {
                    // With modeAccel the speed drops by dt/duration each frame, which adds up to a
                    // total drop of 1 over the caption's life.
                    capPos[i].w -= dt / capParams[i].z;
                }
                float shadeK = 1f;
                float k = 1f;
                // Brightness halves once for each threshold (1/2, 1/4, and so on, up to
                // shadeLevels of them) that the remaining life fraction is below; e.g. 3 levels
                // with 0.2 left gives 0.25.
                for (int j = 0; j < shadeLevels; j++) {
                    k /= 2;
                    if (1f - (t - capParams[i].x) / capParams[i].z < k) {
                        shadeK /= 2;
                    }
                    else {
                        break;
                    }
                }
                Globals.RenderString(capStrings[i], capPos[i].x, capPos[i].y, capPos[i].z,
                    colors[capColorID[i]] * shadeK, 
                    isWide | isWides[i]);
            }
        }
    }
}
