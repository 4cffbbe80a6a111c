/*
 * Runs a screen for choosing among four shops that sit across a night scene, keeping one shared
 * selected index in selectedShopID. Paging keys move that index one step at a time, and a mouse
 * click sets it directly. OpenCurrentShop then hands the chosen shop's color, type, sprite and
 * name resource to screen 15 and switches to that screen. DrawScreen renders each frame as stacked
 * layers: the background, wavy rows of characters, the 3D moon and trees, the shop sprites, snow,
 * text, heroes with their pets, and a fly that rides a moving light. OnEnterScreen rebuilds the
 * hero list and resets the selection before drawing starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenShop : TextScreen
{
    /// <summary>
    /// Each flake stores its position in x and y and its velocity per second in z and w. A flake is
    /// added every 0.1 seconds and removed once it falls below y = -1.
    /// </summary>
    public List<Vec4> snowArray = new List<Vec4>();
    /// <summary>
    /// Time after which the next snowflake may spawn.
    /// </summary>
    public float snowTime = 0f;
    public Sprite3D moon3d = null;
    public Sprite3D treeBig3d = null;
    public Sprite3D treeTall3d = null;
    public Sprite3D stvolBig3d = null;
    public Sprite3D stvolTall3d = null;
    public Sprite3D treeBackA3d = null;
    public Sprite3D stvolBackA3d = null;
    public Sprite3D treeBackB3d = null;
    public Sprite3D stvolBackB3d = null;
    public Sprite leftArrow = null;
    public Sprite rightArrow = null;
    public Sprite flySprite = null;
    public Color titleColor;
    public Color namesColor;
    /// <summary>
    /// shopPosList, shopSpriteList and shopNameResList are parallel lists indexed by shop ID 0 to
    /// 3. They must keep the same length and order, because code indexes one list by another list's
    /// count or by selectedShopID.
    /// </summary>
    public List<Vector2> shopPosList = new List<Vector2>();
    public List<Sprite> shopSpriteList = new List<Sprite>();
    public List<string> shopNameResList = new List<string>();
    /// <summary>
    /// selectedFlag and selectedTime drive a one-second wobble of the newly selected sprite in
    /// DrawScreen.
    /// </summary>
    public int selectedShopID = 0;
    public bool selectedFlag = false;
    public float selectedTime = 0f;
    public Sprite selectedSprite;
    /// <summary>
    /// Holds heroes and their pets in draw order, rebuilt on every OnEnterScreen.
    /// </summary>
    public List<Hero> heroPetList = new List<Hero>();
    public bool opened = false;
    public float demoTime = 0f;
    /// <summary>
    /// 14 is the same value PushInventory passes as fromWhatScreenID, so the inventory screen knows
    /// to return here.
    /// </summary>
    public ScreenShop() : base(14)
    {
        backEffect = new BackEffect(2, "-:-:-:*+g&@W");

        // Escape runs PushBack and Tab runs PushInventory.
        buttons.Add(new Button(1, "btnBack", 94f, 28f, -1, 5, 3, 1, 4, PushBack, Key.Escape, 16, true, "Esc#202020;(#808080;B#202020;)", false, true));
        buttons.Add(new Button(1, "btnInventory", 94f, 3f, 0, 5, 3, 1, 4, PushInventory, Key.Tab, 8, true, "Tab#202020;(#808080;Y#202020;)", false, true));

        shopPosList.Add(new Vector2(5, 12));
        shopPosList.Add(new Vector2(27, 20));
        shopPosList.Add(new Vector2(53, 18));
        shopPosList.Add(new Vector2(78, 14));
        shopSpriteList.Add(new Sprite(Globals.cSprites.cs["ShopInjector"], shopPosList[0].x, shopPosList[0].y));
        shopSpriteList.Add(new Sprite(Globals.cSprites.cs["ShopShield"], shopPosList[1].x, shopPosList[1].y));
        shopSpriteList.Add(new Sprite(Globals.cSprites.cs["ShopWeapon"], shopPosList[2].x, shopPosList[2].y));
        shopSpriteList.Add(new Sprite(Globals.cSprites.cs["ShopMesh"], shopPosList[3].x, shopPosList[3].y));
        shopNameResList.Add("locshopInjectors");
        shopNameResList.Add("locshopShields");
        shopNameResList.Add("locshopWeapons");
        shopNameResList.Add("locshopMesh");
        // Every shop sprite gets the same rotated flag.
        for (int i = 0; i < shopSpriteList.Count; i++)
        {
            shopSpriteList[i].rotated = true;
        }
        moon3d = new Sprite3D(9, 20, 10);
        moon3d.dRotVector = new Vector3(-12f, -40f, 0f);
        moon3d.rotFlag = true;
        moon3d.lightFlag = true;
        moon3d.lightVector = new Vector3(10, 5, -3);
        moon3d.GenerateSphere(300, 4, 4, 4, "-=.:'Mon*", Globals.HEX2Color("21addd"));
        moon3d.MakeLevelChange(3, -0.8f);
        // Each background tree is a pair made of a treeBack sprite and a stvol sprite at the same
        // x and a lower y. Each pair shares its dRotVector and periodic angle settings, so the two
        // parts move with identical parameters.
        treeBackA3d = new Sprite3D(47, 29, 10);
        treeBackA3d.rotFlag = true;
        treeBackA3d.dRotVector = new Vector3(0, -26f, 0);
        treeBackA3d.usePeriodic = true;
        treeBackA3d.periodicT.cx = 0f;
        treeBackA3d.periodicT.cy = 15f;
        treeBackA3d.periodicT.cz = 0f;
        treeBackA3d.periodicT.SetPeriodicAngleX(4f, 3);
        treeBackA3d.periodicT.SetPeriodicAngleZ(4f, 2);
        treeBackA3d.lightVector = new Vector3(-5, -5, 0);
        treeBackA3d.lightMode = 1;
        treeBackA3d.havePointLight = true;
        treeBackA3d.pointColor = new Color(1f / 16f, 1f / 32f, 0f / 32f);
        treeBackA3d.minColorK = 0.6f;
        treeBackA3d.GenerateTree(16, 0.5f, 5, "!+=&#&+!", "*", Globals.HEX2Color("0427bd"), new int[] { 4, 7, 10, 13, 16 }, 5, 7, 3, false, new float[] { 1, 1, 0.4f, 0.7f, 2 }, 2, 1.6f);
        stvolBackA3d = new Sprite3D(47, 13, 10);
        stvolBackA3d.rotFlag = true;
        stvolBackA3d.dRotVector = new Vector3(0, -26f, 0);
        stvolBackA3d.usePeriodic = true;
        stvolBackA3d.periodicT.cx = 0f;
        stvolBackA3d.periodicT.cy = 2f;
        stvolBackA3d.periodicT.cz = 0f;
        stvolBackA3d.periodicT.SetPeriodicAngleX(4f, 3);
        stvolBackA3d.periodicT.SetPeriodicAngleZ(4f, 2);
        stvolBackA3d.lightVector = new Vector3(-5, -5, 0);
        stvolBackA3d.lightMode = 1;
        stvolBackA3d.GenerateTree(3, 1.5f, 2, "|:iI", "", Globals.HEX2Color("bd2704"), new int[] { 3 }, 3, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1 }, 2, 1.3f);
        treeBackB3d = new Sprite3D(73, 29, 10);
        treeBackB3d.rotFlag = true;
        treeBackB3d.dRotVector = new Vector3(0, -26f, 0);
        treeBackB3d.usePeriodic = true;
        treeBackB3d.periodicT.cx = 0f;
        treeBackB3d.periodicT.cy = 15f;
        treeBackB3d.periodicT.cz = 0f;
        treeBackB3d.periodicT.SetPeriodicAngleX(4f, 3);
        treeBackB3d.periodicT.SetPeriodicAngleZ(4f, 2);
        treeBackB3d.lightVector = new Vector3(-5, -5, 0);
        treeBackB3d.lightMode = 1;
        treeBackB3d.havePointLight = true;
        treeBackB3d.pointColor = new Color(2f / 16f, 1f / 16f, 0f / 32f);
        treeBackB3d.minColorK = 0.6f;
        treeBackB3d.GenerateTree(18, 0.5f, 6, "!+=&#&+!", "*", Globals.HEX2Color("0d1436"), new int[] { 4, 7, 10, 13, 16, 18 }, 5, 7, 3, false, new float[] { 1, 1, 0.4f, 0.7f, 2 }, 2, 1.6f);
        stvolBackB3d = new Sprite3D(73, 11, 10);
        stvolBackB3d.rotFlag = true;
        stvolBackB3d.dRotVector = new Vector3(0, -26f, 0);
        stvolBackB3d.usePeriodic = true;
        stvolBackB3d.periodicT.cx = 0f;
        stvolBackB3d.periodicT.cy = 2f;
        stvolBackB3d.periodicT.cz = 0f;
        stvolBackB3d.periodicT.SetPeriodicAngleX(4f, 3);
        stvolBackB3d.periodicT.SetPeriodicAngleZ(4f, 2);
        stvolBackB3d.lightVector = new Vector3(-5, -5, 0);
        stvolBackB3d.lightMode = 1;
        stvolBackB3d.GenerateTree(3, 1.5f, 2, "|:iI", "", Globals.HEX2Color("402520"), new int[] { 3 }, 3, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1 }, 2, 1.3f);
        titleColor = Globals.HEX2Color("0427bd");
        namesColor = Globals.HEX2Color("21addd");
        leftArrow = new Sprite(Globals.cSprites.cs["LeftCursor2"], 0, 0, -3.5f);
        rightArrow = new Sprite(Globals.cSprites.cs["RightCursor2"], 0, 0, -3.5f);
        flySprite = new Sprite(Globals.cSprites.cs["Fly1"], 0, 0, 0);
    }
    public void PushBack(Button btn)
    {
        Globals.ChangeToScreen(24);
    }
    public void PushInventory(Button btn)
    {
        (Globals.screens[12] as ScreenInventory).fromWhatScreenID = 14;
        Globals.ChangeToScreen(12);
    }
    public void PushQuest(Button btn)
    {
        Debug.Log("Quest!");
    }
    public void OpenCurrentShop()
    {
        // Only IDs 0 to 3 occur here, because paging stops at both ends and clicks assign list
        // indices. Each case sets the color and shop type for one shop.
        switch(selectedShopID)
        {
            case 0:
                (Globals.screens[15] as ScreenShopInside).mainColor = Globals.HEX2Color("5200FF");
                (Globals.screens[15] as ScreenShopInside).curShopType = ShopTypes.Swap;
                break;
            case 1:
                (Globals.screens[15] as ScreenShopInside).mainColor = Globals.HEX2Color("EEFF00");
                (Globals.screens[15] as ScreenShopInside).curShopType = ShopTypes.Schematic;
                break;
            case 2:
                (Globals.screens[15] as ScreenShopInside).mainColor = Globals.HEX2Color("FF6A05");
                (Globals.screens[15] as ScreenShopInside).curShopType = ShopTypes.Gear;
                break;
            case 3:
                (Globals.screens[15] as ScreenShopInside).mainColor = Globals.HEX2Color("00FFFF");
                (Globals.screens[15] as ScreenShopInside).curShopType = ShopTypes.Mech;
                break;
        }
        (Globals.screens[15] as ScreenShopInside).mainSprite = selectedSprite;
        (Globals.screens[15] as ScreenShopInside).mainNameRes = shopNameResList[selectedShopID];
        Globals.ChangeToScreen(15);
        Globals.sounds.Play("beep4", false);
    }
    public override void LightmapScreen(float t, float dt)
    {
        
    }
    public override void OnLNGChangeScreen()
    {
        
    }
    public override void DrawScreen(float t, float dt)
    {
        // Each RenderNextLayer call starts a new layer, so the drawing order below is the order in
        // which layers stack.
        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true);
        DrawSprites(t, dt);
        Globals.RenderNextLayer(true);
        string timeowStr = "+f=i-b.e:r";
        float px, py, dx;
        int count = 0;
        // The light sweeps x from -15 up to 111 every 12.6 seconds and then jumps back; for
        // example t = 5 gives 50 - 15 = 35. Its y swings between 9 and 13. The fly sprite is drawn
        // at this same point later.
        float lpx = (float)((t * 10) % 126) - 15f;
        float lpy = 11 + 2 * Mathf.Sin(t * 1.5f);
        Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, lpx, lpy, 9, 0, 0, 0, new Color(0.6f, 0.3f, 0.0f), false, 1.7f);
        // Three bands with 3, 4 and 5 rows make 12 rows of 96 columns each. count rises once per
        // row, so the rows step down from y 9 to -2 before the sine waves are added. Each
        // character is taken from the 10-character string by a hash of i, l and j, mod 10.
        for (int l = 0; l < 3; l++)
        {
            for (int i = 0; i < 3 + l; i++)
            {
                for (int j = 0; j < 96; j++)
                {
                    px = j;
                    py = 9f - count + Mathf.Sin((0.5f - l * 0.1f + i * 0.005f) * j + 0.1f * i + l) * (0.5f + l * 0.3f);
                    Color baseColor = new Color(0.0078f, 0.039f, 0.05f);
                    // Later bands are brighter: the factor is 0.15 for l=0, 0.2625 for l=1 and 0.6
                    // for l=2. Wherever the moving sine wave goes above 0.8, the color is
                    // multiplied by 4, which makes highlights travel along the rows.
                    baseColor *= (1f + l * l * 0.75f) * 0.15f;
                    if (Mathf.Sin((0.5f - l * 0.1f + i * 0.005f) * j + 0.1f * i + l + t * (1f + i * 0.3f)) > 0.8f)
                        baseColor *= 4f;
                    Globals.RenderChr((int)timeowStr[(i * l * 777 + j * 7 + i * 77) % 10], px, py, 40, baseColor);
                }

                count++;
            }
            Globals.RenderNextLayer(true);
            // After each band, the light level is set to 0.7 for the first band and 0 for the
            // others.
            Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, l == 0 ? 0.7f : 0f);
        }
        Globals.RenderNextLayer(true);
        moon3d.Update(t, dt);
        stvolBackA3d.Update(t, dt);
        treeBackA3d.Update(t, dt);
        stvolBackB3d.Update(t, dt);
        treeBackB3d.Update(t, dt);
        Globals.RenderNextLayer(true);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 0.2f);
        for (int i = 0; i < shopSpriteList.Count; i++)
        {
            // Offsets are reset every frame, so only the selected sprite can wobble.
            shopSpriteList[i].ax = 0f;
            shopSpriteList[i].ay = 0f;
            if (i == selectedShopID && selectedFlag)
            {
                // dx is the number of seconds since the selection changed, clamped to 1, and the
                // flag clears once dx reaches 1. The offsets are 15·sin(3πdx)·(1−dx) and
                // 15·sin(5πdx)·(1−dx), which fade to zero. For example, dx = 0.5 gives ax = -7.5
                // and ay = 7.5.
                dx = t - selectedTime;
                if (dx >= 1f)
                {
                    dx = 1f;
                    selectedFlag = false;
                }
                shopSpriteList[i].ax = 15f * Mathf.Sin(dx * Mathf.PI * 3f) * (1f - dx);
                shopSpriteList[i].ay = 15f * Mathf.Sin(dx * Mathf.PI * 5f) * (1f - dx);
            }
            shopSpriteList[i].Draw(t);
        }
        Globals.RenderNextLayer(true);
        if (t > snowTime)
        {
            // Each new flake starts at a random column from 0 to 96 and at y = 30. Its horizontal
            // speed is between -2 and 3 and its vertical speed is between -0.5 and -3, so it
            // always falls.
            snowTime = t + 0.1f;
            snowArray.Add(new Vec4(Globals.Range(0, 96), 30f, Globals.Range(-2f, 3f), Globals.Range(-0.5f, -3f)));
        }
        for (int i = 0; i < snowArray.Count; i++)
        {
            if (snowArray[i].y < -1f)
                snowArray.RemoveAt(i--);
        }
        for (int i = 0; i < snowArray.Count; i++)
        {
            snowArray[i].x += dt * snowArray[i].z;
            snowArray[i].y += dt * snowArray[i].w;
            // Brightness grows with w squared, so faster flakes look brighter. A w of -3 gives a
            // factor of 2.7, while a w of -0.5 gives only 0.075.
            Globals.RenderChr(43, snowArray[i].x, snowArray[i].y, -1f, new Color(0.05f, 0.075f, 0.1f) * (snowArray[i].w * snowArray[i].w) * 0.3f);
        }
        string tmpStr = Globals.S("locnameShops");
        // Centers the title on column 48 by subtracting half the string length, truncated.
        Globals.RenderString(tmpStr, (int)(48 - tmpStr.Length * 0.5f), 28f, -4f, titleColor);
        tmpStr = Globals.S("locdesShops");
        Globals.RenderStringCR(tmpStr, 19f, 27f, -4f, Globals.COLOR_CREY_4, 20);
        Globals.RenderString("+--", 18f, 28f, -3f, Globals.COLOR_CREY_1, false);
        Globals.RenderString("|", 18f, 27f, -3f, Globals.COLOR_CREY_1, false);
        for (int i = 0; i < shopNameResList.Count; i++)
        {
            tmpStr = Globals.S(shopNameResList[i]);
            // Centers each name under its sprite, one row below the sprite's bottom. For example,
            // a sprite at x 5 that is 10 columns wide with an 8-character name gives x = 5 + 5 - 4
            // = 6.
            px = (int)(shopSpriteList[i].x + shopSpriteList[i].cs.cols * 0.5f - tmpStr.Length * 0.5f);
            py = (shopSpriteList[i].y - shopSpriteList[i].cs.rows - 1f);
            Globals.RenderString(tmpStr, px, py, -4f, namesColor);
            if (i == selectedShopID)
            {
                // The arrows frame the selected name: the left arrow sits 3 columns before it and
                // the right arrow starts just after its last character.
                leftArrow.x = px - 3f;
                leftArrow.y = py;
                leftArrow.Draw(t);
                rightArrow.x = px + tmpStr.Length;
                rightArrow.y = py;
                rightArrow.Draw(t);
            }
        }
        for (int i = 0; i < heroPetList.Count; i++)
        {
            heroPetList[i].idleSprite.Draw(t);
            // crX was computed in OnEnterScreen to center the HP text under its sprite at row 1.
            Globals.DrawHP(heroPetList[i].idleSprite.crX, 1f, -5f, heroPetList[i].curHP, heroPetList[i].maxHP, true, false, false, 0.6f);
        }
        flySprite.x = lpx;
        flySprite.y = lpy;
        flySprite.Draw(t);
        Globals.RenderNextLayer(true);
        DrawLabels(t, dt);
        Globals.RenderNextLayer(true);
        DrawFrames(t, dt);
        DrawButtons(t, dt);
    }
    public override void ClickScreen(float x, float y)
    {
        for (int i = 0; i < shopSpriteList.Count; i++)
        {
            // The hit box covers the sprite's columns and runs from its top row down to two rows
            // below its bottom, so clicking the name label also counts. The first match wins and
            // opens that shop at once.
            if (x >= shopSpriteList[i].x && x <= shopSpriteList[i].x + shopSpriteList[i].cs.cols && y <= shopSpriteList[i].y && y >= shopSpriteList[i].y - shopSpriteList[i].cs.rows - 2f)
            {
                selectedShopID = i;
                selectedSprite = shopSpriteList[selectedShopID];
                OpenCurrentShop();
                return;
            }
        }
    }
    public override void MouseMoveScreen(float x, float y)
    {
        
    }
    public override void ClickRightScreen(float x, float y, bool down)
    {
        
    }
    public override void KeyPressScreen()
    {
        // A pages back, D pages forward, and Enter opens the selected shop.
        if (Keyboard.current[Key.A].isPressed)
            ArrowPressScreen(2);
        if (Keyboard.current[Key.D].isPressed)
            ArrowPressScreen(3);
        if (Keyboard.current[Key.Enter].isPressed)
            OpenCurrentShop();
    }
    public override void FirePressScreen()
    {
        OpenCurrentShop();
    }
    public override void EscPressScreen()
    {
        
    }
    public override void PageNextPressScreen()
    {
        // Selection stops at the last shop without wrapping around. At that edge, no sound plays
        // and no wobble starts.
        if (selectedShopID >= shopSpriteList.Count - 1)
            return;
        selectedShopID++;
        selectedSprite = shopSpriteList[selectedShopID];
        selectedFlag = true;
        // This start time is later compared with the draw time t to run the wobble.
        selectedTime = Globals.frameStartTime;
        Globals.sounds.Play("counter", false);
    }
    public override void PagePrevPressScreen()
    {
        // Stops at the first shop without wrapping around.
        if (selectedShopID <= 0)
            return;
        selectedShopID--;
        selectedSprite = shopSpriteList[selectedShopID];
        selectedFlag = true;
        selectedTime = Globals.frameStartTime;
        Globals.sounds.Play("counter", false);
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
    public override void ArrowPressScreen(int dir)
    {
        // dir 3 moves to the next shop and dir 2 to the previous one; any other direction is
        // ignored.
        switch (dir)
        {
            case 3:
                PageNextPressScreen();
                break;
            case 2:
                PagePrevPressScreen();
                break;
        }
    }
    public override void onCharacterInputScreen(char ch)
    {
        
    }
    public override void OnLeaveScreen(int toScreenID)
    {
        
    }
    public override void OnEnterScreen(int fromScreenID)
    {
        demoTime = Globals.frameStartTime;
        Globals.StartZCUT(15f);
        // The list is rebuilt so that each hero is followed by every entry in petsMeshesSubList
        // that has type 2 and is owned by that hero.
        heroPetList.Clear();
        for (int i = 0; i < Globals.heroSubList.Count; i++)
        {
            heroPetList.Add(Globals.heroSubList[i]);
            for (int j = 0; j < Globals.petsMeshesSubList.Count; j++)
                if (Globals.petsMeshesSubList[j].type == 2 && (Globals.petsMeshesSubList[j] as HeroPet).ownerHero == Globals.heroSubList[i])
                    heroPetList.Add(Globals.petsMeshesSubList[j]);
        }
        for (int i = 0; i < heroPetList.Count; i++)
        {
            // Sprites are spaced 10 columns apart around column 48. Three entries get centers 38,
            // 48 and 58, each shifted left by half the sprite width. Setting y to 2 + rows puts
            // the sprite's bottom at row 2.
            heroPetList[i].idleSprite.x = (int)(48 - (heroPetList.Count - 1) * 5f + i * 10 - 0.5f * heroPetList[i].idleSprite.cs.cols);
            heroPetList[i].idleSprite.y = 2 + heroPetList[i].idleSprite.cs.rows;
            heroPetList[i].idleSprite.z = -5f;
            // crX centers a text width of digits·2+1 under the sprite. For example, a maxHP of 100
            // has 3 digits, which gives a width of 7.
            heroPetList[i].idleSprite.crX = Mathf.Floor(heroPetList[i].idleSprite.x + 0.5f * heroPetList[i].idleSprite.cs.cols - 0.5f * (Globals.GetDigitsCount(heroPetList[i].maxHP) * 2 + 1));
        }
        // Every entry to this screen starts with the first shop selected, and selectedSprite is
        // kept in step with it.
        selectedShopID = 0;
        selectedSprite = shopSpriteList[selectedShopID];
    }
}
