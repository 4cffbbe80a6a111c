/*
 * Runs the skill-upgrade screen, where the player picks a hero and a skill and spends that hero's
 * upgrade points on it. The constructor registers a back button and seven upgrade buttons, rolls
 * fixed brightness factors for the border, and loads sprites and colours. Each frame DrawScreen
 * draws the border, the hero column, the selected hero's stats, the skill table, the selected
 * skill's description and the remaining points. While drawing, it also enables only the upgrade
 * button on the selected row. Clicks, arrow, WASD, Q/E and page keys move curHeroID and curPropID,
 * and Enter, fire or an upgrade button sends curPropID to PushUpgrade. OnEnterScreen places the
 * hero sprites six rows apart, and ClickScreen and the left pad use that same spacing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenSkillUp:TextScreen
{
    public Sprite skillUpSprite;
    public Sprite leftPadSprite;
    public Sprite upgradeArrowSprite;

    public Sprite leftArrow;
    public Sprite rightArrow;
    
    public Color mainColor;
    public Color titleColor;
    public Color noColor;
    public Color frameColor;

    public int curHeroID = 0;
    public int curPropID = 0;
    
    public float healTime;
    public float upgradeTime;

    /// <summary>
    /// Brightness factors between 0.6 and 1.4, rolled once so the border keeps the same shimmer on
    /// every frame. randomF1 and randomF2 are indexed by column (96 entries), and randomF3 and
    /// randomF4 by row (30 entries).
    /// </summary>
    public List<float> randomF1 = new List<float>(), randomF2 = new List<float>(), randomF3 = new List<float>(), randomF4 = new List<float>();
    
    public List<Button> upgradeButtons = new List<Button>();
    /// <summary>
    /// Set by PushUpgrade to the hero and skill that were last upgraded. -1 means nothing has been
    /// upgraded since the screen was entered.
    /// </summary>
    public int justUpgradedHeroID = -1;
    public int justUpgradedPropID = -1;

    public ScreenSkillUp() : base(17)
    {
        backEffect = new BackEffect(2, "-:-:-:*+g&@W");
        
        // The back button returns to screen 16 through PushBack.
        buttons.Add(new Button(1, "btnBack", 93, 28, -1, 5, 3, 1, 4, PushBack, Key.Escape, 16, true, "Esc#202020;(#808080;B#202020;)"));
        
        // The upgrade buttons step down two rows at a time from y 24, one per skill row. Keys 1 to
        // 7 map to Push0 to Push6, and each of those forwards its own index to PushUpgrade.
        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 24, -1, 5, 3, 2, 4, Push0, Key.Digit1, 32, true, ""));

        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 22, -1, 5, 3, 2, 4, Push1, Key.Digit2, 32, true, ""));

        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 20, -1, 5, 3, 2, 4, Push2, Key.Digit3, 32, true, ""));

        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 18, -1, 5, 3, 2, 4, Push3, Key.Digit4, 32, true, ""));
        
        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 16, -1, 5, 3, 2, 4, Push4, Key.Digit5, 32, true, ""));

        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 14, -1, 5, 3, 2, 4, Push5, Key.Digit6, 32, true, ""));

        upgradeButtons.Add(new Button(0, "btnUpgrade", 62, 12, -1, 5, 3, 2, 4, Push6, Key.Digit7, 32, true, ""));
        
        // The upgrade buttons also join the base buttons list, so they get drawn and clicked. They
        // start disabled, and draw_skill_params re-enables the selected one on each frame.
        for (int i = 0; i < upgradeButtons.Count; i++)
        {
            buttons.Add(upgradeButtons[i]);
            upgradeButtons[i].enabled = false;
        }
        
        for (int x = 0; x < 96; x++)
        {
            randomF1.Add(Globals.Range(0.6f, 1.4f));
            randomF2.Add(Globals.Range(0.6f, 1.4f));
        }

        for (int y = 0; y < 30; y++)
        {
            randomF3.Add(Globals.Range(0.6f, 1.4f));
            randomF4.Add(Globals.Range(0.6f, 1.4f));
        }

        skillUpSprite = new Sprite(Globals.cSprites.cs["SkillUp"], 74, 25, 0, true);
        leftPadSprite = new Sprite(Globals.cSprites.cs["LeftPad"], 2, 27, 2, true);
        upgradeArrowSprite = new Sprite(Globals.cSprites.cs["UpgradeUpArrow"], 0,0,1,true);
        leftArrow = new Sprite(Globals.cSprites.cs["LeftCursor2"], 0, 0, -3.5f, true);
        rightArrow = new Sprite(Globals.cSprites.cs["RightCursor2"], 0, 0, -3.5f, true);
        
        mainColor=Globals.HEX2Color("5200FF");
        titleColor = Globals.HEX2Color("FF6600");
        noColor=Globals.HEX2Color("FF1100");
        frameColor=Globals.HEX2Color("540054");
    }

    public void PushBack(Button btn)
    {
        Globals.ChangeToScreen(16);
    }

    /// <summary>
    /// Raises the hero's level, refills HP to the current maxHP and grants one upgrade point.
    /// Unlike PushUpgrade, it has no time gate.
    /// </summary>
    public void PushHeroUpgrade(Button btn)
    {
        Globals.heroSubList[curHeroID].level++;
        Globals.heroSubList[curHeroID].curHP = Globals.heroSubList[curHeroID].maxHP;
        Globals.heroSubList[curHeroID].upgradePoints++;
        Globals.sounds.Play("upgrade", false);

    }
    
    public void Push0(Button btn)
    {
        PushUpgrade(0);
    }	
    public void Push1(Button btn)
    {
        PushUpgrade(1);
    }
    public void Push2(Button btn)
    {
        PushUpgrade(2);
    }
    public void Push3(Button btn)
    {
        PushUpgrade(3);
    }
    public void Push4(Button btn)
    {
        PushUpgrade(4);
    }
    public void Push5(Button btn)
    {
        PushUpgrade(5);
    }
    public void Push6(Button btn)
    {
        PushUpgrade(6);
    }
    public void Push7(Button btn)
    {
        PushUpgrade(7);
    }

    /// <summary>
    /// Spends one upgrade point of the selected hero on skill id. Input handlers test isPressed,
    /// which is true on every frame a key is held, so the 0.2 s gate caps holding Enter to one
    /// upgrade per 0.2 s. For example, with upgradeTime at 10.0, a call at 10.15 returns and one at
    /// 10.25 goes through.
    /// </summary>
    public void PushUpgrade(int id)
    {
        if (Globals.frameStartTime-upgradeTime<0.2f) return;
        if (Globals.heroSubList[curHeroID].upgradePoints<=0) return;
        // The timestamp is stored only after the point check passes, so a press with no points
        // left does not restart the gate.
        upgradeTime=Globals.frameStartTime;
        
        Globals.heroSubList[curHeroID].skills.levels[id]++;

        // Max HP is recalculated on the Globals.heroList entry at the same index. Current HP is
        // refilled only when the new level actually changed the maximum.
        int oldMaxHP = Globals.heroList[curHeroID].maxHP;
        Globals.heroList[curHeroID].CalcMaxHP();
        if(Globals.heroList[curHeroID].maxHP!=oldMaxHP)
            Globals.heroList[curHeroID].curHP=Globals.heroList[curHeroID].maxHP;

        // A skill in the hero's focusedSkills list gains two levels for the single point spent.
        if(Globals.heroSubList[curHeroID].focusedSkills.IndexOf(id)>=0)
        {
            Globals.heroSubList[curHeroID].skills.levels[id]++;//twice, if focused
        }

        Globals.heroSubList[curHeroID].upgradePoints--;
        justUpgradedHeroID = curHeroID;
        justUpgradedPropID = curPropID;
        Globals.sounds.Play("upgrade", false);

    }

    public override void LightmapScreen(float t, float dt)
    {
    }
    
    public override void OnLNGChangeScreen()
    {
    }

    /// <summary>
    /// Draws back to front, and each RenderNextLayer call closes one group. The groups are the back
    /// effect and sprites, the 96x30 border with the divider at column 13, the title, the pad, then
    /// text, labels, frames and buttons.
    /// </summary>
    public override void DrawScreen(float t, float dt)
    {
        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true, false);
        DrawSprites(t, dt);
        Globals.RenderNextLayer(true,true);

        
        Globals.RenderChr('/', 1, 29, 0, mainColor*0.1f, false, true, false);
        Globals.RenderChr('/', 2, 29, 0, mainColor, false, true, false);
        Globals.RenderChr('\\', 3, 29, 0, mainColor*0.3f, false, true, false);
        
        Globals.RenderChr('\\', 1, 0, 0, mainColor*0.1f, false, true, false);
        Globals.RenderChr('\\', 2, 0, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('/', 3, 0, 0, mainColor, false, true, false);

        Globals.RenderChr('/', 92, 29, 0, mainColor, false, true, false);
        Globals.RenderChr('\\', 93, 29, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('\\', 94, 29, 0, mainColor*0.1f, false, true, false);
        
        Globals.RenderChr('\\', 92, 0, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('/', 93, 0, 0, mainColor, false, true, false);
        Globals.RenderChr('/', 94, 0, 0, mainColor*0.1f, false, true, false);

        // The inner loops stop short of the corner glyphs drawn by hand around them, so no cell is
        // drawn twice.
        for (int x = 4; x < 92; x++)
        {
            Globals.RenderChr('-', x, 29, 0, mainColor*0.1f*randomF2[x], false, true, false);
            Globals.RenderChr('^', x, 0, 0, mainColor*0.1f*randomF2[x], false, true, false);
        }

        Globals.RenderChr('/', 0, 28, 0, mainColor*0.1f, false, true, false);
        Globals.RenderChr('/', 1, 28, 0, mainColor, false, true, false);
        Globals.RenderChr('+', 2, 28, 0, mainColor, false, true, false);
        Globals.RenderChr('=', 3, 28, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('+', 4, 28, 0, mainColor, false, true, false);

        Globals.RenderChr('+', 91, 28, 0, mainColor, false, true, false);
        Globals.RenderChr('=', 92, 28, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('+', 93, 28, 0, mainColor, false, true, false);
        Globals.RenderChr('\\', 94, 28, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('\\', 95, 28, 0, mainColor*0.1f, false, true, false);
        
        Globals.RenderChr('\\', 0, 1, 0, mainColor*0.1f, false, true, false);
        Globals.RenderChr('\\', 1, 1, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('+', 2, 1, 0, mainColor, false, true, false);
        Globals.RenderChr('=', 3, 1, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('+', 4, 1, 0, mainColor, false, true, false);

        Globals.RenderChr('+', 91, 1, 0, mainColor, false, true, false);
        Globals.RenderChr('=', 92, 1, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('+', 93, 1, 0, mainColor, false, true, false);
        Globals.RenderChr('/', 94, 1, 0, mainColor, false, true, false);
        Globals.RenderChr('/', 95, 1, 0, mainColor*0.1f, false, true, false);
        
        for (int x = 5; x < 91; x++)
        {
            Globals.RenderChr('=', x, 28, 0, mainColor*0.3f*randomF1[x], false, true, false);
            Globals.RenderChr('=', x, 1, 0, mainColor*0.3f*randomF1[x], false, true, false);
        }

        for (int y = 2; y < 28; y++)
        {
            Globals.RenderChr('|',   1, y, 0, mainColor*0.3f*randomF3[y], false, true, false);
            Globals.RenderChr('|', 94, y, 0, mainColor*0.3f*randomF3[y], false, true, false);
        }

        for (int y = 4; y < 26; y++)
        {
            Globals.RenderChr('|',   0, y, 0, mainColor*0.1f*randomF4[y], false, true, false);
            Globals.RenderChr('|', 95, y, 0, mainColor*0.1f*randomF4[y], false, true, false);
        }
        
        Globals.RenderChr(':', 0, 26, 0, mainColor*0.1f, false, true, false);
        Globals.RenderChr(':', 95, 26, 0, mainColor*0.1f, false, true, false);
        
        Globals.RenderChr(':', 0, 3, 0, mainColor*0.1f, false, true, false);
        Globals.RenderChr(':', 95, 3, 0, mainColor*0.1f, false, true, false);
        
        Globals.RenderChr('/', 0, 27, 0, mainColor, false, true, false);
        Globals.RenderChr('\\', 95, 27, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('\\', 0, 2, 0, mainColor*0.3f, false, true, false);
        Globals.RenderChr('/', 95, 2, 0, mainColor, false, true, false);

        // Column 13 divides the hero list from the detail area. ClickScreen uses the same column
        // to tell hero clicks from skill clicks.
        for (int y = 2; y < 28; y++)
        {
            Globals.RenderChr('|',   13, y, 0, mainColor*0.3f, false, true, false);
        }
        Globals.RenderNextLayer(true, true);
        

        // s starts as the title, but draw_skill_params captures s and overwrites it. The title
        // therefore has to be drawn before the skill loop runs.
        string s=Globals.S("locnameSkills");

        // Draws one skill row: the name (in focus colour if boosted), the right-aligned level,
        // and, on the selected row, the Enter/A hint beside its button. Indexing
        // upgradeButtons[id] needs at least Skills.SKILLS_COUNT buttons.
        void draw_skill_params(float x1,float y1,int id)
        {
            Globals.RenderString(Globals.S("sn"+(id+1)), x1, y1, -1, Globals.heroSubList[curHeroID].focusedSkills.IndexOf(id)<0 ? Globals.COLOR_CREY_8 : Skills.focusColor);
            s = Globals.heroSubList[curHeroID].skills.levels[id].ToString();
            // Right-aligns the level so its last digit sits at x1+12. For example, with x1 = 44,
            // the text "12" starts at 55.
            Globals.RenderString(s, x1+13-s.Length, y1, -1, Globals.reses.valueColorHave);
            // Button state is decided here on each frame, so it follows curPropID and the point
            // count without separate bookkeeping.
            upgradeButtons[id].enabled = id==curPropID&&Globals.heroSubList[curHeroID].upgradePoints>0;
            if(upgradeButtons[id].enabled)
            {
                float x2 = upgradeButtons[id].x+1;
                float y2=upgradeButtons[id].y+ 1 ;
                Globals.RenderString("Enter", x2, y2, -1, Color.green*0.35f);
                Globals.RenderChr('/', x2+5, y2, -1, Globals.COLOR_CREY_1, true, true, false);
                Globals.RenderString("A", x2+6, y2, -1, Globals.COLOR_CREY_5);
            }
        }

        // Centres the title on column 48, half of the 96-column width. For a 6-character title,
        // the text starts at 45, '[' sits at 44 and ']' at 51.
        Globals.RenderChr('[', (int)(48 - 0.5f * s.Length) - 1, 28, -4, titleColor*0.15f, false, true, false);
        Globals.RenderString(s, (int)(48 - 0.5f * s.Length), 28, -4, titleColor);
        Globals.RenderChr(']', (int)(48 - 0.5f * s.Length) + s.Length, 28, -4, titleColor*0.15f, false, true, false);
        Globals.RenderNextLayer(true, true);

        skillUpSprite.Draw(t);
        
        // Pad rows step by 6 per hero, matching the idle sprites placed at 26 - i*6 in
        // OnEnterScreen.
        leftPadSprite.y = 27 - curHeroID * 6;
        leftPadSprite.Draw(t);
        Globals.RenderNextLayer(true, true);
        
        for(int x=0;x<Globals.heroSubList.Count;x++)
        {
            s = Globals.S(Globals.heroSubList[x].nameResID);
            // Each hero name is centred on column 7 and drawn one sprite-height below the sprite's
            // y.
            Globals.RenderString(s, 7-s.Length/2, Globals.heroSubList[x].idleSprite.y-Globals.heroSubList[x].idleSprite.cs.rows, -1,
                Globals.COLOR_CREY_5);
            Globals.heroSubList[x].idleSprite.Draw(t);
        }

        s = Globals.S(Globals.heroSubList[curHeroID].nameResID);
        Globals.RenderString(s, 23 - s.Length / 2, 27, -1, Globals.COLOR_CREY_A);


        Globals.RenderString("HP", 15, 25, -1, Globals.COLOR_CREY_3);
        Globals.RenderChr(':', 17, 25, -1, Globals.COLOR_CREY_1, true, true, false);
        Globals.DrawHP(19, 25, -1, Globals.heroSubList[curHeroID].curHP, Globals.heroSubList[curHeroID].maxHP, true);
        s = Globals.S("skillTitleLevel");
        Globals.RenderString(s, 15, 24, -1, Globals.COLOR_CREY_3);
        Globals.RenderChr(':', 15 + s.Length, 24, -1, Globals.COLOR_CREY_1, true, true, false);
        Globals.RenderString(Globals.heroSubList[curHeroID].level.ToString(), 17+s.Length, 24, -1, Globals.COLOR_CREY_7);
        
        s = Globals.S("skillTitleExp");
        Globals.RenderString(s, 15, 23, -1, Globals.COLOR_CREY_3);
        Globals.RenderChr(':', 15 + s.Length, 23, -1, Globals.COLOR_CREY_1, true, true, false);
        string ss1 = Globals.heroSubList[curHeroID].exp.ToString();
        // Experience turns colorHP1 once it reaches GetNextExp.
        Globals.RenderString(ss1, 17 + s.Length, 23, -1,
            Globals.heroSubList[curHeroID].exp >= Globals.heroSubList[curHeroID].GetNextExp() ? Globals.colorHP1 : Globals.COLOR_CREY_7);
        Globals.RenderChr('/', 17 + s.Length + ss1.Length, 23, -1, Globals.COLOR_CREY_1, true, true, false);
        Globals.RenderString(Globals.heroSubList[curHeroID].GetNextExp().ToString(), 18+s.Length+ss1.Length, 23, -1, Globals.COLOR_CREY_5);
        
        Globals.RenderString(Globals.S("lblUniqueAbility"), 15, 17, -1, mainColor*1.2f);
        Globals.RenderStringCR(Globals.S(Globals.heroSubList[curHeroID].uniqueAbilityRes), 16, 16, -1, Globals.COLOR_CREY_3, 22);
        Globals.RenderString(Globals.S("snBoostSkills"), 15, 13, -1, mainColor*1.2f);
        for (int i = 0; i < Globals.heroSubList[curHeroID].focusedSkills.Count; i++)
        {
            s = Globals.S("sn" + (Globals.heroSubList[curHeroID].focusedSkills[i] + 1));
            Globals.RenderString(s, 16, 12 - i, -1, Globals.COLOR_CREY_3);
        }

        Globals.RenderFrame('|', '=', '+', 39, 26, 0, 23, 17, frameColor*0.4f, false, t);

        float d1 = 0;
        s = Globals.S("skillTitleName");
        // Headers longer than 9 characters are shifted left so they end by column 53. A
        // 12-character header gets d1 = -3 and starts at 41.
        if (s.Length > 9)
            d1 = 9 - s.Length;
        Globals.RenderString(s, 44 + d1, 25, -1, mainColor*1.2f);
        for (int i = 0; i < s.Length; i++)
            Globals.RenderChr('-', 44 + i + d1, 24, -1, mainColor*0.3f, false, true, false);
        
        s = Globals.S("skillTitleLevel");
        Globals.RenderString(s, 57 - 0.5f * s.Length, 25, -1, mainColor*1.2f);
        for (int i = 0; i < s.Length; i++)
            Globals.RenderChr('-', 57 + i - 0.5f * s.Length, 24, -1, mainColor*0.3f, false, true, false);
        
        // Skill rows sit at y 23, 21, 19 and so on. The cursor arrows at columns 40 and 58 use the
        // same 23 - 2*curPropID formula.
        for(int i=0;i<Skills.SKILLS_COUNT;i++)
            draw_skill_params(44, 23-i*2, i);
        leftArrow.x=40;
        leftArrow.y = 23-curPropID*2;
        leftArrow.Draw(t);
        rightArrow.x=58;
        rightArrow.y = 23-curPropID*2;
        rightArrow.Draw(t);
        
        // Separator on row 8 across columns 14 to 73. At i = 38 (column 52) it draws '+', where
        // the vertical line at column 52 joins it.
        for (int i=0;i<60; i++)
        {
            if(i==38)
                Globals.RenderChr('+', 14+i, 8, 0, mainColor*0.1f, false, true, false);
            else
                Globals.RenderChr('=', 14+i, 8, 0, mainColor*0.1f, false, true, false);
        }

        for (int i=0;i<7; i++)
            Globals.RenderChr('|', 52, 7-i, 0, mainColor*0.1f, false, true, false);
        
        s = Globals.S("sn"+(curPropID+1));
        Globals.RenderString(s, 15, 7, -1, mainColor*1.2f);
        for (int i = 0; i < s.Length; i++)
            Globals.RenderString("-", 15 + i, 6, 0.01f, mainColor*0.3f, false, true, false, false);
        
        Globals.RenderChr('+', 15, 5, -1, frameColor, false, true, false);


        Globals.RenderStringCR(Globals.S("snDes"+(curPropID+1)), 17, 5, -1, Globals.COLOR_CREY_5, 36);

        // The boost note starts one column after the skill name, which s still holds from the line
        // that drew it.
        if (Globals.heroSubList[curHeroID].focusedSkills.IndexOf(curPropID)>=0)
        {
            ss1 = Globals.S("snBoostDesc");
            Globals.RenderString(ss1, 16+s.Length, 7, -1, Skills.focusColor*0.23f);
        }

        // The big digits show the points left, with the label centred under them on column 63.
        Globals.bigDigits.Draw(Globals.heroSubList[curHeroID].upgradePoints, 63, 7, -5, 3, t);
        s = Globals.S("snUpgradePoints");
        Globals.RenderString(s, 63-0.5f*s.Length, 2, -1, mainColor*1.2f);
        
        
        Globals.RenderNextLayer(true, false);
        DrawLabels(t, dt);
        Globals.RenderNextLayer( true, false);
        DrawFrames(t, dt);
        DrawButtons(t, dt);
    }
    /// <summary>
    /// For a click in the hero column, (28 - y) / 6 is truncated to a hero index; y = 20 gives 8/6
    /// → hero 1. For a click in the table, (24.5 - y) / 2 gives the skill row; y = 21 gives 1.75 →
    /// skill 1. Both results are clamped to the valid range.
    /// </summary>
    public override void ClickScreen(float x, float y)
    {
        if (x <= 13)
        {
            int n = (int) ((28 - y) / 6);
            if (n < 0)
                n = 0;
            if (n > Globals.heroSubList.Count-1)
                n = Globals.heroSubList.Count-1;
            curHeroID = n;
            Globals.sounds.Play("counter", false);
        }

        if (x > 13 && x < 51)
        {
            int n = (int) ((24.5f - y) / 2);
            if (n < 0)
                n = 0;
            if (n > Skills.SKILLS_COUNT-1)
                n = Skills.SKILLS_COUNT-1;
            curPropID = n;
            Globals.sounds.Play("counter", false);
        }
    }
    public override void MouseMoveScreen(float x, float y)
    {
    }
    public override void ClickRightScreen(float x, float y, bool down)
    {
    }

    /// <summary>
    /// WASD moves the selection only when no button cursor is active. Q/E and PageUp/PageDown
    /// always change hero. Because isPressed repeats on every held frame, Enter depends on
    /// PushUpgrade's time gate.
    /// </summary>
    public override void KeyPressScreen()
    {
        if(!hasButtonsCursor)
        {
            if (Keyboard.current[Key.W].isPressed) ArrowPressScreen(0);
            if (Keyboard.current[Key.A].isPressed) ArrowPressScreen(2);
            if (Keyboard.current[Key.S].isPressed) ArrowPressScreen(1);
            if (Keyboard.current[Key.D].isPressed) ArrowPressScreen(3);
        }
        if (Keyboard.current[Key.Enter].isPressed)
        {
            PushUpgrade(curPropID);
        }
        
        if (Keyboard.current[Key.PageUp].isPressed||Keyboard.current[Key.Q].isPressed)
            ArrowPressScreen(2);
        if (Keyboard.current[Key.PageDown].isPressed||Keyboard.current[Key.E].isPressed)
            ArrowPressScreen(3);
    }
    
    public override void FirePressScreen()
    {
        PushUpgrade(curPropID);
    }
    
    public override void EscPressScreen()
    {
    }
    
    public override void PageNextPressScreen()
    {
        ArrowPressScreen(3);
    }
    public override void PagePrevPressScreen()
    {
        ArrowPressScreen(2);
    }
    public override void EastPressScreen()
    {
    }
    public override void NorthPressScreen()
    {
    }
    public override void CtrlPressScreen(Key key)
    {
    }

    /// <summary>
    /// Direction 0 selects the previous skill, 1 the next skill, 2 the previous hero and 3 the next
    /// hero. Selection stops at the ends of each range, but the counter sound still plays.
    /// </summary>
    public override void ArrowPressScreen(int dir)
    {
        switch (dir)
        {
            case 3:
                if(curHeroID<Globals.heroSubList.Count-1)
                    curHeroID++;

                Globals.sounds.Play("counter", false);
                break;
            case 2:
                if(curHeroID>0)
                    curHeroID--;
                Globals.sounds.Play("counter", false);
                break;
            case 0:
                if(curPropID>0)
                    curPropID--;
                Globals.sounds.Play("counter", false);
                break;
            case 1:
                if(curPropID<Skills.SKILLS_COUNT-1)
                    curPropID++;
                Globals.sounds.Play("counter", false);
                break;
        }
    }
    
    public override void onCharacterInputScreen(char ch)
    {
    }
    public override void OnLeaveScreen(int toScreenID)
    {
    }

    /// <summary>
    /// Sets healTime two seconds after entry and clears the last-upgrade markers. It also lays out
    /// each hero's idle sprite, centred on column 7 at y 26 - i*6, which the pad and the click math
    /// in ClickScreen rely on.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID)
    {
        healTime = Globals.frameStartTime + 2;

        for (int i = 0; i < Globals.heroSubList.Count; i++)
        {
            Globals.heroSubList[i].idleSprite.x = 7 - 0.5f * Globals.heroSubList[i].idleSprite.cs.cols;
            Globals.heroSubList[i].idleSprite.y = 26 - i * 6;
            Globals.heroSubList[i].idleSprite.z = -5;
            
        }
        
        justUpgradedHeroID = -1;
        justUpgradedPropID = -1;
    }
}


/// <summary>
/// Holds a position, a velocity and a time value, which the constructor copies field for field.
/// </summary>
public class OneLeaf
{
    public float x, y, vx, vy, time;
	public OneLeaf(float x1,float y1,float vx1, float vy1, float t)
    {
        x=x1;y=y1;vx=vx1;vy=vy1;time=t;
	}
}
