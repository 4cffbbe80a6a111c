/*
 * Draws a framed pop-up with a title and rows of name, value and units. AddProp appends to four
 * parallel lists. Each Draw measures the current texts, sizes the panel, pulls its position back
 * inside the edges, draws the frame and title unless valuesOnly is set, and then draws the rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopUpPropPanel
{
    public string titleRes;
    public float left;
    public float left2;
    public float top;
    public float x;
    public float y;
    public int ww, hh;

    /// <summary>
    /// These are static, so each constructor call resets colours shared by all panels.
    /// </summary>
    public static Color frameColor;
    public static Color titleColor;
    public static Color titleLineColor;
    public static Color propColor;
    public static Color valueColor;
    public static Color unitsColor;
    public static Color sepColor;

    /// <summary>
    /// Name keys go through Globals.S, and values do too when the matching vAsReses entry is true;
    /// units are drawn as given.
    /// </summary>
    public List<string> propResOfNames = new List<string>();
    public List<string> propValues = new List<string>();
    public List<string> propUnits = new List<string>();
    public List<bool> vAsReses = new List<bool>();

    public PopUpPropPanel(string resStr)
    {
        titleRes = resStr;
        titleColor = Globals.HEX2Color("0040B0");
        frameColor = titleColor * .5f;
        titleLineColor = frameColor * .1f;
        propColor = Globals.COLOR_CREY_4;
        valueColor = Globals.HEX2Color("BB6600");
        unitsColor = Globals.COLOR_CREY_1;
        sepColor = Globals.COLOR_CREY_1 * .6f;
        left = 0;
        // A value below -1000 means unset. A panel crossing column 96 is then moved to end at
        // column 94; otherwise it is placed to end just left of left2.
        left2 = -1111;
        top = 0;
    }

    public void AddProp(string propRes, string v, string units = "", bool vAsRes = false)
    {
        propResOfNames.Add(propRes);
        propValues.Add(v);
        propUnits.Add(units);
        vAsReses.Add(vAsRes);
    }

    public void Draw(float t, bool valuesOnly = false)
    {
        int propWidth = 0;
        int valueWidth = 0;
        int unitsWidth = 0;
        for(int i = 0; i <  propResOfNames.Count; i++) {
            int w = Globals.S(propResOfNames[i]).Length;
            if(w > propWidth) {
                propWidth = w;
            }
            if(vAsReses[i]) {
                w = Globals.S(propValues[i]).Length;
            }
            else {
                w = propValues[i].Length;
            }
            if(w > valueWidth) {
                valueWidth = w;
            }
            w = propUnits[i].Length;
            if(w > unitsWidth) {
                unitsWidth = w;
            }
        }
        // Example: widest name 8, value 5, units 2 and title 10 give max(16, 10) + 4 = 20 columns.
        // hh adds 4 rows: top border, title, rule and bottom border.
        ww = Mathf.Max(propWidth + valueWidth + unitsWidth + 1, Globals.S(titleRes).Length) + 4;
        hh = propResOfNames.Count + 4;

        x = left;
        y = top;
        if(x < 0) {
            x = 0;
        }
        // y is the top row, and the panel grows downward from it.
        if (y >= 30) {
            y = 29;
        }
        if(x + ww >= 96) {
            if(left2 < -1000f) {
                x = 96 - ww - 1;
            }
            else {
                x = left2 - ww;
            }
        }
        // Keeps the bottom border at y - hh + 1 at or above row 0.
        if(y - hh < 0) {
            y = hh - 1;
        }

        if (!valuesOnly) {
            // Clears the area, then draws the corners, the top and bottom edges, the side edges
            // with a dim inner line, the title and the rule under it.
            Globals.RenderClearRect(x, y, ww, hh);
            Globals.RenderChr(NwnConst.CHAR_FRAME_1_1, x, y, -5, frameColor, false);     // .
            Globals.RenderChr(NwnConst.CHAR_FRAME_1_1, x + ww - 1, y, -5, frameColor, false);     // .
            Globals.RenderChr(NwnConst.CHAR_FRAME_1_3, x, y - hh + 1, -5, frameColor, false);     // '
            Globals.RenderChr(NwnConst.CHAR_FRAME_1_3, x + ww - 1, y - hh + 1, -5, frameColor, false);     // '
            for (int i = 0; i < ww - 2; i++) {
                Globals.RenderChr(NwnConst.CHAR_FRAME_1_2, x + i + 1, y, -5, frameColor, false);     // *
                Globals.RenderChr(NwnConst.CHAR_FRAME_1_2, x + i + 1, y - hh + 1, -5, frameColor, false);     // *
            }
            for (int i = 0; i < hh - 2; i++) {
                Globals.RenderChr(NwnConst.CHAR_FRAME_2_1, x, y - i - 1, -5, frameColor, false);     // #
                Globals.RenderChr('|', x + 1, y - i - 1, -5, frameColor * .1f, false);
                Globals.RenderChr(NwnConst.CHAR_FRAME_2_1, x + ww - 1, y - i - 1, -5, frameColor, false);     // #
                Globals.RenderChr('|', x + ww - 2, y - i - 1, -5, frameColor * .1f, false);
            }
            Globals.RenderString(Globals.S(titleRes), x + 2, y - 1, 5.1f, titleColor, true);
            for (int i = 0; i < ww - 4; i++) {
                Globals.RenderChr('=', x + i + 2, y - 2, -5, titleLineColor, false);
            }
        }

        // Row i sits at y - 3 - i. Names start at x + 2, the colon follows the widest name, values
        // start one cell after it, and units follow each value's own length.
        for(int i = 0; i < propResOfNames.Count; i++) {
            Globals.RenderString(Globals.S(propResOfNames[i]), x + 2, y - 3 - i, -5.1f, propColor, true);
            Globals.RenderChr(':', x + propWidth + 2, y - i - 3, -5.1f, sepColor);
            if (vAsReses[i]) {
                Globals.RenderString(Globals.S(propValues[i]), x + propWidth + 3, y - 3 - i, -5.1f, valueColor, true);
                Globals.RenderString(propUnits[i], x + propWidth + 3 + Globals.S(propValues[i]).Length, y - 3 - i, -5.1f, unitsColor, true);
            }
            else {
                Globals.RenderString(propValues[i], x + propWidth + 3, y - 3 - i, -5.1f, valueColor, true);
                Globals.RenderString(propUnits[i], x + propWidth + 3 + propValues[i].Length, y - 3 - i, -5.1f, unitsColor, true);
            }
        }
    }
}
