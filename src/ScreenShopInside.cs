/*
 * Runs an in-game shop screen in four modes (Swap, Schematic, Gear, Mech), chosen by curShopType,
 * which must be set before OnEnterScreen runs. OnEnterScreen picks the slot layout (curSlotRects)
 * and buy-button state for that mode. Mouse clicks, WASD keys and the page keys move curSlotID
 * across that layout. DrawScreen paints an ASCII border, the slot frames, the current mode's items
 * and a highlight frame around curSlotID. Only Swap mode acts in PushBuy: it trades two owned
 * things of one kind for a cartridge, once per slot, and keeps the per-slot counts from SetUpSwap
 * in sync with Globals.thingList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenShopInside : TextScreen {

    public const int shpInjectors = 0;
    public const int shpShields = 1;
    public const int shpWeapons = 2;
    public const int shpMeshes = 3;

    /// <summary>
    /// Index into curSlotRects, and in Swap mode also into shopCartridges, changeSprtList,
    /// changeCntList and the "__cartridge_shop_N" flags. OnEnterScreen resets it to 0, and the
    /// arrow and click handlers keep it inside curSlotRects.
    /// </summary>
    public int curSlotID;
    public ShopTypes curShopType;

    /// <summary>
    /// Per-column and per-row brightness factors for the border, rolled once in the constructor so
    /// the pattern stays the same from frame to frame. randomF1 and randomF2 have 96 entries, one
    /// per column; randomF3 and randomF4 have 30, one per row.
    /// </summary>
    public List<float> randomF1 = new List<float>();
    public List<float> randomF2 = new List<float>();
    public List<float> randomF3 = new List<float>();
    public List<float> randomF4 = new List<float>();

    public Color mainColor;
    public Color frameColor;
    public Color frameHideColor;
    public Color noColor;
    public Sprite mainSprite;
    public string mainNameRes;

    /// <summary>
    /// Points at one of slotRects6, slotRects3 or slotRects2, never a copy. ArrowPressScreen
    /// compares it by reference to slotRects6 to decide whether up and down moves are allowed.
    /// </summary>
    public List<Vector4> curSlotRects;

    /// <summary>
    /// Each Vector4 is (left x, top y, width, height) and y grows upward, so a slot covers x..x+z
    /// and y-w..y, as ClickScreen tests.
    /// </summary>
    public List<Vector4> slotRects6 = new List<Vector4>();
    public List<Vector4> slotRects3 = new List<Vector4>();
    public List<Vector4> slotRects2 = new List<Vector4>();


    public List<Cartridge> shopCartridges = new List<Cartridge>();
    public List<Schematic> shopSchematics = new List<Schematic>();
    public List<Thing> shopThings = new List<Thing>();
    public List<HeroMesh> shopMeches = new List<HeroMesh>();
    /// <summary>
    /// Description resource keys, in the same index order as the shp constants above.
    /// </summary>
    public List<string> shopDescList = new List<string>();
    /// <summary>
    /// While set, the sprite in slot curSlotID shakes; the draw loops clear it once one second has
    /// passed since selectedTime.
    /// </summary>
    public bool selectedFlag;
    public float selectedTime;

    public bool buyEffectFlag;
    public float buyEffectTime;

    /// <summary>
    /// The same Button object as the "btnBuy" entry in buttons, kept so OnEnterScreen can move and
    /// enable it and DrawScreen can read its state.
    /// </summary>
    public Button buyButton;

    /// <summary>
    /// One icon per Swap slot, reused by DrawScreen as both halves of that slot's "two items" row,
    /// and blinked red by PushBuy when a trade is refused.
    /// </summary>
    public List<Sprite> changeSprtList = new List<Sprite>();
    /// <summary>
    /// How many matching things the player owns for each Swap slot; SetUpSwap fills it.
    /// </summary>
    public List<int> changeCntList = new List<int>();

    public ScreenShopInside() : base(15) {

        backEffect = new BackEffect(2, "-:-:-:*+g&@W");
        flyCaption = new FlyCaption(3.0f, 3.0f, 3, new Color[] { Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900") });

        buttons.Add(new Button(1, "btnBack", 2 + 1, 3 + 1, -1, 5, 3, 2, 4, new CallbackPuchButton(PushBack), Key.Escape, 16, true, "Esc#202020;(#808080;B#202020;)", false, true));
        buttons.Add(new Button(1, "btnBuy", 47 + 1, 3 + 1, -1, 5, 3, 2, 4, new CallbackPuchButton(PushBuy), Key.Enter, 32, true, "Enter#202020;(#808080;A#202020;)", false, true));
        // The buy button was added last, so it is the final element of buttons.
        buyButton = buttons[buttons.Count - 1];

        // Columns 4..91 of the top and bottom border read randomF1 and randomF2, so these need at
        // least 92 entries.
        for (int n = 0; n < 96; n++) {
            randomF1.Add(Globals.Range(0.6f, 1.4f));
            randomF2.Add(Globals.Range(0.6f, 1.4f));
        }

        // Rows 2..27 of the side borders read randomF3 and randomF4, so these need at least 28
        // entries.
        for (int n = 0; n < 30; n++) {
            randomF3.Add(Globals.Range(0.6f, 1.4f));
            randomF4.Add(Globals.Range(0.6f, 1.4f));
        }

        mainColor = Color.blue;
        frameColor = Globals.COLOR_CREY_C;
        frameHideColor = Globals.HEX2Color("0c0024") * 0.5f;
        noColor = Globals.HEX2Color("FF0000");

        shopDescList.Add("locdes2Injectors");
        shopDescList.Add("locdes2Shields");
        shopDescList.Add("locdes2Weapons");
        shopDescList.Add("locdes2Mesh");

        // Two rows of three, indexed row-major (index = row * 3 + column), which is why up and
        // down move by 3. Lefts are 22, 45 and 68 with width 24, so neighbours share a border
        // column; tops are 26 and 15.
        for (int i = 0; i < 2; i++) {
            for (int j = 0; j < 3; j++) {
                slotRects6.Add(new Vector4((int)(22 + j * 23), (int)(26 - i * 11), 24, 11));
            }
        }

        // Two wide slots with lefts 22 and 56 and width 35, sharing the border column at 56.
        for (int i = 0; i < 2; i++) {
            slotRects2.Add(new Vector4(22 +  i * 34, (int)(26), 35, 15));
        }

        // Three tall slots in one row, with lefts 22, 45 and 68.
        for (int i = 0; i < 3; i++) {
            slotRects3.Add(new Vector4(22 + i * 23, (int)(27), 24, 17));
        }

        curSlotRects = slotRects6;

        shopCartridges.Add(new Cartridge(0));
        shopCartridges.Add(new Cartridge(1));
        shopCartridges.Add(new Cartridge(2));

        // PushBuy and DrawScreen index miniDialogFlags by these keys without checking, so all
        // three must exist before the screen is used. A true value marks that slot's trade as
        // done.
        Globals.miniDialogFlags["__cartridge_shop_0"] = false;
        Globals.miniDialogFlags["__cartridge_shop_1"] = false;
        Globals.miniDialogFlags["__cartridge_shop_2"] = false;
        Globals.visitResetFlags.Add("__cartridge_shop_0");
        Globals.visitResetFlags.Add("__cartridge_shop_1");
        Globals.visitResetFlags.Add("__cartridge_shop_2");

        // Icon order matches the SetUpSwap categories: slot 0 counts type 1/subtype 1, slot 1
        // counts type 1/subtype 2, slot 2 counts type 3/subtype 1.
        changeSprtList.Add(new Sprite(Globals.cSprites.cs["ShortBlaster"], 0, 0, -1, true));
        changeSprtList.Add(new Sprite(Globals.cSprites.cs["LineBlaster"], 0, 0, -1, true));
        changeSprtList.Add(new Sprite(Globals.cSprites.cs["TonikInject"], 0, 0, -1, true));

        changeCntList.Add(0);
        changeCntList.Add(0);
        changeCntList.Add(0);

        shopSchematics.Add(new Schematic(1, 1, 3, Globals.cSprites.cs["VintageBlaster"], null, "thngBlasterVintage", -1, false));
        shopSchematics.Add(new Schematic(1, 1, 4, Globals.cSprites.cs["CyberBlaster"], null, "thngBlasterCyber", -1, false));
        shopSchematics.Add(new Schematic(1, 1, 5, Globals.cSprites.cs["AssaultBlaster"], null, "thngBlasterAssault", -1, false));
        shopSchematics.Add(new Schematic(2, 2, 4, Globals.cSprites.cs["CassetteGrenade"], null, "thngGrenadeClaster", -1, false));
        shopSchematics.Add(new Schematic(3, 3, 2, Globals.cSprites.cs["SteroidInjector"], null, "thngInjectorSteroid", -1, false));
        shopSchematics.Add(new Schematic(3, 3, 4, Globals.cSprites.cs["RevivalInjector"], null, "thngInjectorRevival", -1, false));

        shopThings.Add(ThingBlaster.Create(3));
        shopThings.Add(ThingBlaster.Create(5));
        shopThings.Add(ThingGrenade.Create(4));
        shopThings.Add(ThingGrenade.Create(1));
        shopThings.Add(ThingInjector.Create(2));
        shopThings.Add(ThingInjector.Create(4));


        shopMeches.Add(HeroMesh.Create(5, this));
        shopMeches.Add(HeroMesh.Create(2, this));

    }

    /// <summary>
    /// Counts owned things per Swap slot by scanning Globals.thingList. It starts from zero on
    /// every call, so calling it again after items change gives fresh counts, not doubled ones.
    /// </summary>
    public void SetUpSwap() {
        changeCntList[0] = 0;
        changeCntList[1] = 0;
        changeCntList[2] = 0;

        for(int n = 0; n < Globals.thingList.Count; n++) {
            if(Globals.thingList[n].type == 1 && Globals.thingList[n].subtype == 1) { changeCntList[0]++; }
            if (Globals.thingList[n].type == 1 && Globals.thingList[n].subtype == 2) { changeCntList[1]++; }
            if (Globals.thingList[n].type == 3 && Globals.thingList[n].subtype == 1) { changeCntList[2]++; }
        }
    }

    /// <summary>
    /// Returns to screen 14.
    /// </summary>
    public void PushBack(Button btn) {
        Globals.ChangeToScreen(14);
    }

    /// <summary>
    /// Only Swap mode is handled. The trade needs at least two matching items and an unset flag for
    /// the slot; otherwise the slot icon blinks red and a refusal sound plays.
    /// </summary>
    public void PushBuy(Button btn) {

        if(curShopType == ShopTypes.Swap) {
            if(changeCntList[curSlotID] >= 2 && !Globals.miniDialogFlags["__cartridge_shop_" + curSlotID.ToString()]) {
                int cc = 0;

                // Removes the first two items in list order that match the slot's type and
                // subtype.
                for (int n = 0; n < Globals.thingList.Count; n++) {
                    if((curSlotID == 0 && Globals.thingList[n].type == 1 && Globals.thingList[n].subtype == 1) || (curSlotID == 1 && Globals.thingList[n].type == 1 && Globals.thingList[n].subtype == 2) || 
                        (curSlotID == 2 && Globals.thingList[n].type == 3 && Globals.thingList[n].subtype == 1) ) {
                        Thing thing = Globals.thingList[n];
                        Hero hero = thing.ownerHero;
                        // The post-decrement n-- makes the loop look at index n again, where the
                        // next item has shifted after RemoveAt, so consecutive matches are not
                        // skipped.
                        Globals.thingList.RemoveAt(n--);
                        // The item is also removed from its owning hero's list so it does not
                        // remain equipped.
                        if(hero != null) { hero.things.Remove(thing); }
                        // Counts are refreshed after each removal, so changeCntList already
                        // reflects the loss when the caption and icons are drawn.
                        SetUpSwap();
                        cc++;
                        if(cc >= 2) { break; }
                    }
                }

                // The cartridge granted has the same index as the slot, matching shopCartridges in
                // the constructor.
                if(curSlotID == 0) { Globals.cartridgeList.Add(new Cartridge(0)); }
                if (curSlotID == 1) { Globals.cartridgeList.Add(new Cartridge(1)); }
                if (curSlotID == 2) { Globals.cartridgeList.Add(new Cartridge(2)); }

                // Setting the flag blocks a second trade in this slot and makes DrawScreen show
                // the blocked text in place of the cartridge properties.
                Globals.miniDialogFlags["__cartridge_shop_" + curSlotID.ToString()] = true;
                AutoSave.MarkDirty();

                string ss = "+ " + Globals.S("sn4");
                // Centres the caption on the slot's middle. For example, slot 1 of slotRects3 (x
                // 45, width 24) with a 10-character caption gives x = 45 + 12 - 5 = 52 and y = 27
                // - 17 / 2 = 18.5.
                flyCaption.Add(ss, curSlotRects[curSlotID].x + 0.5f * curSlotRects[curSlotID].z - 0.5f * ss.Length, curSlotRects[curSlotID].y - 0.5f * curSlotRects[curSlotID].w, -5, -1);
                Globals.sounds.Play("buy", false);
                return;
            } else {
                changeSprtList[curSlotID].SetBlink(Globals.HEX2Color("ff2200"));
                Globals.sounds.Play("no_thing1", false);
            }
        }
    }

    public override void LightmapScreen(float t, float dt) {

    }

    public override void OnLNGChangeScreen() {

    }

    /// <summary>
    /// Draws in layers: back effect, sprites, border, title, dim slot frames, mode content,
    /// highlight frame, fly captions, labels, frames and buttons. Each RenderNextLayer call places
    /// later drawing above earlier drawing.
    /// </summary>
    public override void DrawScreen(float t, float dt) {
        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true, false);
        DrawSprites(t, dt);
        Globals.RenderNextLayer(true, false);

        // The border fills a 96 by 30 character grid, columns 0..95 and rows 0..29. Corners use
        // brightness factors 0.1, 0.3 and 1 on mainColor to fade toward the edges.
        Globals.RenderChr('/', 1, 29, 0, mainColor * 0.1f);
        Globals.RenderChr('/', 2, 29, 0, mainColor);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 3, 29, 0, mainColor * 0.3f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 1, 0, 0, mainColor * 0.1f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 2, 0, 0, mainColor * 0.3f);
        Globals.RenderChr('/', 3, 0, 0, mainColor);
        Globals.RenderChr('/', 92, 29, 0, mainColor);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 93, 29, 0, mainColor * 0.3f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 94, 29, 0, mainColor * 0.1f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 92, 0, 0, mainColor * 0.3f);
        Globals.RenderChr('/', 93, 0, 0, mainColor);
        Globals.RenderChr('/', 94, 0, 0, mainColor * 0.1f);

        // Top and bottom edges, dimmed to 0.1 and jittered per column by randomF2.
        for (int i = 4; i < 92; i++) {
            Globals.RenderChr('-', i, 29, 0, mainColor * 0.1f * randomF2[i]);
            Globals.RenderChr('^', i, 0, 0, mainColor * 0.1f * randomF2[i]);
        }

        Globals.RenderChr('/', 0, 28, 0, mainColor * 0.1f);
        Globals.RenderChr('/', 1, 28, 0, mainColor);
        Globals.RenderChr('+', 2, 28, 0, mainColor);
        Globals.RenderChr('=', 3, 28, 0, mainColor * 0.3f);
        Globals.RenderChr('+', 4, 28, 0, mainColor);
        Globals.RenderChr('+', 91, 28, 0, mainColor);
        Globals.RenderChr('=', 92, 28, 0, mainColor * 0.3f);
        Globals.RenderChr('+', 93, 28, 0, mainColor);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 94, 28, 0, mainColor * 0.3f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 95, 28, 0, mainColor * 0.1f);

        Globals.RenderChr(Globals.CHAR_BACKSLASH, 0, 1, 0, mainColor * 0.1f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 1, 1, 0, mainColor * 0.3f);
        Globals.RenderChr('+', 2, 1, 0, mainColor);
        Globals.RenderChr('=', 3, 1, 0, mainColor * 0.3f);
        Globals.RenderChr('+', 4, 1, 0, mainColor);
        Globals.RenderChr('+', 91, 1, 0, mainColor);
        Globals.RenderChr('=', 92, 1, 0, mainColor * 0.3f);
        Globals.RenderChr('+', 93, 1, 0, mainColor);
        Globals.RenderChr('/', 94, 1, 0, mainColor);
        Globals.RenderChr('/', 95, 1, 0, mainColor * 0.1f);

        for (int i = 5; i < 91; i++) {
            Globals.RenderChr('=', i, 28, 0, mainColor * 0.3f * randomF1[i]);
            Globals.RenderChr('=', i, 1, 0, mainColor * 0.3f * randomF1[i]);
        }

        // Inner side edges at columns 1 and 94, jittered per row by randomF3; the outer edges at
        // columns 0 and 95 are shorter, running rows 4..25.
        for (int i = 2; i < 28; i++) {
            Globals.RenderChr('|', 1, i, 0, mainColor * 0.3f * randomF3[i]);
            Globals.RenderChr('|', 94, i, 0, mainColor * 0.3f * randomF3[i]);
        }

        for (int i = 4; i < 26; i++) {
            Globals.RenderChr('|', 0, i, 0, mainColor * 0.1f * randomF4[i]);
            Globals.RenderChr('|', 95, i, 0, mainColor * 0.1f * randomF4[i]);
        }


        Globals.RenderChr(':', 0, 26, 0, mainColor * 0.1f);
        Globals.RenderChr(':', 95, 26, 0, mainColor * 0.1f);

        Globals.RenderChr(':', 0, 3, 0, mainColor * 0.1f);
        Globals.RenderChr(':', 95, 3, 0, mainColor * 0.1f);

        Globals.RenderChr('/', 0, 27, 0, mainColor);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 95, 27, 0, mainColor * 0.3f);
        Globals.RenderChr(Globals.CHAR_BACKSLASH, 0, 2, 0, mainColor * 0.3f);
        Globals.RenderChr('/', 95, 2, 0, mainColor);

        Globals.RenderNextLayer(true, false);

        

        // Screen title sits in row 28 between square brackets, with the brackets at 8 - 1 and 8 +
        // length.
        string ss = Globals.S("locnameShops");
        Globals.RenderChr(Globals.CHAR_SQUARE_OPEN, 7, 28, -4, mainColor * 0.15f);
        Globals.RenderString(ss, 8, 28, -4, mainColor);
        Globals.RenderChr(Globals.CHAR_SQUARE_CLOSE, 8 + ss.Length, 28, -4, mainColor * 0.15f);

        // mainSprite is moved to a fixed spot for this draw and then put back, so a position set
        // on it elsewhere is kept.
        float oldX = mainSprite.x;
        float oldY = mainSprite.y;
        mainSprite.x = 12 - 0.5f * mainSprite.cs.cols;
        mainSprite.y = 26;
        mainSprite.Draw(t);

        // Centres the name under the sprite: x + cols / 2 - length / 2, one row below the sprite's
        // bottom (y - rows - 1).
        ss = Globals.S(mainNameRes);
        Globals.RenderString(ss, (int)(mainSprite.x + mainSprite.cs.cols * 0.5f - ss.Length * 0.5f), (int)mainSprite.y - mainSprite.cs.rows - 1, -4, mainColor);
        mainSprite.x = oldX;
        mainSprite.y = oldY;

        // Every slot first gets a dim frame; the current slot gets a brighter frame later, on a
        // higher layer.
        for (int i = 0; i < curSlotRects.Count; i++) {
            Globals.RenderFrame('I', '*', '#',
                curSlotRects[i].x, curSlotRects[i].y, 0, (int)curSlotRects[i].z, (int)curSlotRects[i].w, frameHideColor);
        }
        Globals.RenderNextLayer(true, false);

        // Stays true unless Swap mode finds the current slot untradeable, which switches the final
        // highlight to the red noColor.
        bool frameFlag = true;
        int cnt2 = 0;

        if(curShopType == ShopTypes.Swap) {

            for (int i = 0; i < curSlotRects.Count; i++) {
                if (i >= shopCartridges.Count) { break; }

                // The cartridge is centred horizontally and drawn one row below the slot top.
                shopCartridges[i].Draw(
                    (int)(curSlotRects[i].x + 0.5f * curSlotRects[i].z),
                    (int)Mathf.Floor(curSlotRects[i].y - 1),
                    -2, t, 3);

                // pos is a text cursor that ee and ef move right along a row; the code moves it
                // down by lowering yy.
                float left = curSlotRects[i].x + 1;
                au pos;
                pos.xx = left;
                pos.yy = curSlotRects[i].y - 5;
                if (!Globals.miniDialogFlags["__cartridge_shop_" + i.ToString()]) {
                    if (shopCartridges[i].category == 0) {
                        ee(Globals.S("propBlock"), true, ref pos);
                        ef(shopCartridges[i].block, "%", ref pos);
                        pos.yy -= 2;

                        pos.xx = left;
                        ee(Globals.S("crtPropAction"), true, ref pos);
                        pos.yy -= 1;

                        pos.xx = left;

                        // Picks the action name and wrapped description from the cartridge type;
                        // types 0..3 have text. The description wraps at width 23.
                        switch (shopCartridges[i].type) {
                            case 0: ss = Globals.S("crtPowerShieldAct");
                                Globals.RenderString(ss, pos.xx + 4, pos.yy, -3, ScreenPreBattle.colorThingPropValue);
                                cnt2 = Globals.RenderStringCR(Globals.S("crtPowerShieldDesc"), pos.xx + 2, pos.yy - 2, -3, Globals.COLOR_CREY_5, 23);
                                break;
                            case 1: ss = Globals.S("crtInductorAct");
                                Globals.RenderString(ss, pos.xx + 4, pos.yy, -3, ScreenPreBattle.colorThingPropValue);
                                cnt2 = Globals.RenderStringCR(Globals.S("crtInductorDesc"), pos.xx + 2, pos.yy - 2, -3, Globals.COLOR_CREY_5, 23);
                                break;
                            case 2: ss = Globals.S("crtEnergyShieldAct");
                                Globals.RenderString(ss, pos.xx + 4, pos.yy, -3, ScreenPreBattle.colorThingPropValue);
                                cnt2 = Globals.RenderStringCR(Globals.S("crtEnergyShieldDesc"), pos.xx + 2, pos.yy - 2, -3, Globals.COLOR_CREY_5, 23);
                                break;
                            case 3: ss = Globals.S("crtChaosShieldAct");
                                Globals.RenderString(ss, pos.xx + 4, pos.yy, -3, ScreenPreBattle.colorThingPropValue);
                                cnt2 = Globals.RenderStringCR(Globals.S("crtChaosShieldDesc"), pos.xx + 2, pos.yy - 2, -3, Globals.COLOR_CREY_5, 23);
                                break;
                        }

                        // Moves below the wrapped description by the value RenderStringCR
                        // returned, plus 4 rows.
                        pos.yy -= cnt2 + 4;

                        pos.xx = left + 2;
                        ee(Globals.S("lblPING"), false, ref pos);
                        ef(shopCartridges[i].ping, "", ref pos);
                    }
                } else {
                    Globals.RenderStringCR(Globals.S("changeLblBlocked"), pos.xx + 2, pos.yy - 7, -3, Globals.COLOR_CREY_2, 20);
                }

                // The "two items" row sits two rows under the slot's bottom edge (y - w - 2) and
                // is centred on the slot with a plus sign between two icons.
                float xx = (int)(curSlotRects[i].x + 0.5f * curSlotRects[i].z);
                float yy = curSlotRects[i].y - curSlotRects[i].w - 2;
               
                changeSprtList[i].x = xx - changeSprtList[i].cs.cols - 1;
                changeSprtList[i].y = yy;
                // The left icon gets 1 only while none are owned and it is not blinking, and -1
                // otherwise. The right icon below does the same while fewer than two are owned, so
                // each icon stands for one of the two required items.
                changeSprtList[i].Draw(t, null, changeCntList[i] == 0 && changeSprtList[i].blinkTime <= 0 ? 1 : -1);

                Globals.RenderChr(Globals.CHAR_PLUS, xx, yy - (int)(0.5f * changeSprtList[i].cs.rows), -2, Globals.COLOR_CREY_B);

                changeSprtList[i].x = xx + 2;
                changeSprtList[i].y = yy;
                changeSprtList[i].Draw(t, null, changeCntList[i] < 2 && changeSprtList[i].blinkTime <= 0 ? 1 : -1);

                ss = Globals.S("changeLbl");
                Globals.RenderString(ss, (int)(xx - 0.5f * ss.Length), yy + 2, -1, mainColor * 1.5f);

            }

            // The highlight turns red when the current slot cannot trade: fewer than two items, or
            // already traded.
            if(changeCntList[curSlotID] < 2 || Globals.miniDialogFlags["__cartridge_shop_" + curSlotID.ToString()]) {
                frameFlag = false;
            }
            

        }

        if(curShopType == ShopTypes.Schematic) {

            for (int i = 0; i < curSlotRects.Count; i++) {
                if (i >= shopSchematics.Count) { break; }

                // The sprite is centred horizontally in the slot; its y is the slot top minus dy
                // plus half the sprite height, rounded down.
                float dy = 2.5f;
                Sprite spr = shopSchematics[i].iconSprite;
                spr.x = (int)(curSlotRects[i].x + 0.5f * curSlotRects[i].z - 0.5f * spr.cs.cols);
                spr.y = Mathf.Floor(curSlotRects[i].y - dy + 0.5f * spr.cs.rows);
                // Offsets are cleared each frame, so a sprite that shook earlier returns to rest
                // once another slot is selected.
                spr.ax = 0;
                spr.ay = 0;

                if (selectedFlag && i == curSlotID) {
                    float ff = t - selectedTime;
                    if (ff >= 1) {
                        ff = 1;
                        selectedFlag = false;
                    }
                    // A decaying shake. ff runs from 0 to 1 over one second and the factor (1 -
                    // ff) brings the offset to zero at the end. At ff = 0.1, ax = 25 × sin(0.5π) ×
                    // 0.9 = 22.5 and ay = 25 × sin(0.7π) × 0.9 ≈ 18.2.
                    spr.ax = 25 * Mathf.Sin(ff * Mathf.PI * 5) * (1 - ff);
                    spr.ay = 25 * Mathf.Sin(ff * Mathf.PI * 7) * (1 - ff);
                }

                spr.Draw(t, null, 0.8f);

                PopUpPropPanel tmpPopUp = shopSchematics[i].internalThing.popUpPropPanel;
                if (tmpPopUp != null) {
                    tmpPopUp.left = curSlotRects[i].x + 1;
                    // The panel top sits 4 rows above the slot bottom plus one row per property,
                    // so a longer property list stays inside the slot. The title is drawn at top -
                    // 2.
                    tmpPopUp.top = curSlotRects[i].y - curSlotRects[i].w + tmpPopUp.propValues.Count + 4;
                    tmpPopUp.Draw(t, true);
                    Globals.RenderString(Globals.S(tmpPopUp.titleRes), curSlotRects[i].x + 2, tmpPopUp.top - 2, -5, mainColor);
                }

            }

            // A disabled buy button gets a reason under it: the demo text when I_AM_DEMO is set,
            // otherwise the other message.
            if(!buyButton.enabled) {
                if(Globals.I_AM_DEMO) {
                    ss =  Globals.S("shopDemoClosed");
                } else {
                    ss = Globals.S("lblNoResBag");
                }
                Globals.RenderString(ss, buyButton.x - 0.5f * ss.Length, buyButton.y - 1, -1, mainColor * 1.5f);
            }
            

        }

        if(curShopType == ShopTypes.Gear) {

            for (int i = 0; i < curSlotRects.Count; i++) {
                if (i >= shopThings.Count) { break; }

                // Same layout and shake as the schematic branch, using each thing's main sprite
                // drawn without the extra argument.
                float dy = 2.5f;
                Sprite spr = shopThings[i].mainSprite;
                spr.x = (int)(curSlotRects[i].x + 0.5f * curSlotRects[i].z - 0.5f * spr.cs.cols);
                spr.y = Mathf.Floor(curSlotRects[i].y - dy + 0.5f * spr.cs.rows);
                spr.ax = 0;
                spr.ay = 0;

                if (selectedFlag && i == curSlotID) {
                    float ff = t - selectedTime;
                    if (ff >= 1) {
                        ff = 1;
                        selectedFlag = false;
                    }
                    spr.ax = 25 * Mathf.Sin(ff * Mathf.PI * 5) * (1 - ff);
                    spr.ay = 25 * Mathf.Sin(ff * Mathf.PI * 7) * (1 - ff);
                }

                spr.Draw(t);


                PopUpPropPanel tmpPopUp = shopThings[i].popUpPropPanel;
                if (tmpPopUp != null) {
                    tmpPopUp.left = curSlotRects[i].x + 1;
                    tmpPopUp.top = curSlotRects[i].y - curSlotRects[i].w + tmpPopUp.propValues.Count + 4;
                    tmpPopUp.Draw(t, true);
                    Globals.RenderString(Globals.S(tmpPopUp.titleRes), curSlotRects[i].x + 2, tmpPopUp.top - 2, -5, mainColor);
                }

            }

            if (!buyButton.enabled) {
                if (Globals.I_AM_DEMO) {
                    ss = Globals.S("shopDemoClosed");
                } else {
                    ss = Globals.S("lblNoResBag");
                }
                Globals.RenderString(ss, buyButton.x - 0.5f * ss.Length, buyButton.y - 1, -1, mainColor * 1.5f);
            }

        }

        if (curShopType == ShopTypes.Mech) {

            for (int i = 0; i < curSlotRects.Count; i++) {
                if (i >= shopMeches.Count) { break; }

                // Mech icons sit 5.5 rows under the slot top, lower than the 2.5 used for the
                // six-slot grid, because the two-slot boxes are 15 rows tall.
                float dy = 5.5f;
                Sprite spr = shopMeches[i].iconSprite;
                spr.x = (int)(curSlotRects[i].x + 0.5f * curSlotRects[i].z - 0.5f * spr.cs.cols);
                spr.y = Mathf.Floor(curSlotRects[i].y - dy + 0.5f * spr.cs.rows);
                spr.ax = 0;
                spr.ay = 0;

                if (selectedFlag && i == curSlotID) {
                    float ff = t - selectedTime;
                    if (ff >= 1) {
                        ff = 1;
                        selectedFlag = false;
                    }
                    spr.ax = 25 * Mathf.Sin(ff * Mathf.PI * 5) * (1 - ff);
                    spr.ay = 25 * Mathf.Sin(ff * Mathf.PI * 7) * (1 - ff);
                }

                spr.Draw(t);

                float xx = curSlotRects[i].x + 0.5f * curSlotRects[i].z;
                float yy = Mathf.Floor(curSlotRects[i].y - curSlotRects[i].w + 4);
                // Names and skills are chosen by slot index: slot 0 gets one pair of strings and
                // every other slot gets the second pair.
                if (i == 0) {
                    ss = Globals.S("thngPetSparrow");
                    Globals.RenderString(ss, (int)(xx - 0.5f * ss.Length), yy, -1, Globals.COLOR_CREY_8);
                    ss = Globals.S("skillSaveMaster");
                    Globals.RenderString(ss, (int)(xx - 0.5f * ss.Length), yy - 1, -1, Globals.COLOR_CREY_5);
                } else {
                    ss = Globals.S("thngMechChatteringHead");
                    Globals.RenderString(ss, (int)(xx - 0.5f * ss.Length), yy, -1, Globals.COLOR_CREY_8);
                    ss = Globals.S("skillChatter");
                    Globals.RenderString(ss, (int)(xx - 0.5f * ss.Length), yy - 1, -1, Globals.COLOR_CREY_5);
                }

            }

            if (!buyButton.enabled) {
                if (Globals.I_AM_DEMO) {
                    ss = Globals.S("shopDemoClosed");
                } else {
                    ss = Globals.S("lblNoResBag");
                }
                Globals.RenderString(ss, buyButton.x - 0.5f * ss.Length, buyButton.y - 1, -1, mainColor * 1.5f);
            }

            // A wrapped note, 40 columns wide, starting at column 30, row 6.
            ss = Globals.S("shopRepear");
            Globals.RenderStringCR(ss, 30, 6, -1, mainColor * 1.5f, 40);
        }

        // Draws the current slot's highlight. Its colour comes from frameFlag, and it uses the
        // frame's time-dependent form with t.
        if (shopSchematics.Count > 0) {
            if (frameFlag) {
                Globals.RenderFrame(
                    '|',
                    '=',
                    '+',
                    curSlotRects[curSlotID].x, curSlotRects[curSlotID].y, 0,
                    (int)curSlotRects[curSlotID].z, (int)curSlotRects[curSlotID].w,
                    frameColor, false, t);
            } else {
                Globals.RenderFrame(
                    '|',
                    '=',
                    '+',
                    curSlotRects[curSlotID].x, curSlotRects[curSlotID].y, 0,
                    (int)curSlotRects[curSlotID].z, (int)curSlotRects[curSlotID].w,
                    noColor * 0.5f, false, t);
            }
        }

        // Fly captions go on their own layer above the slot content, so purchase text is not
        // hidden by frames.
        Globals.RenderNextLayer(false, false);
        flyCaption.Draw(t, dt, false);
        Globals.RenderNextLayer(true, false);

        DrawLabels(t, dt);
        Globals.RenderNextLayer(true, false);

        DrawFrames(t, dt);

        DrawButtons(t, dt);
    }


    /// <summary>
    /// Text cursor passed by ref to ee and ef, so each call continues where the previous one ended.
    /// </summary>
    struct au {
        public float xx;
        public float yy;
    }

    /// <summary>
    /// Draws an optional asterisk, a label and a colon, leaving the cursor two columns past the
    /// colon. For example, "Block" with a star at xx 23 puts the star at 23, the label at 25 and
    /// the colon at 30, and leaves xx at 32.
    /// </summary>
    static void ee(string ss, bool drawStar, ref au pos) {
        if (drawStar) {
            Globals.RenderChr(Globals.CHAR_ASTERISK, pos.xx, pos.yy, -3, ScreenPreBattle.colorThingName * 0.5f);
            pos.xx += 2;
        }
        Globals.RenderString(ss, pos.xx, pos.yy, -3, ScreenPreBattle.colorThingProp);
        pos.xx += ss.Length;
        Globals.RenderChr(':', pos.xx, pos.yy, -3, Globals.COLOR_CREY_1);
        pos.xx += 2;
    }

    /// <summary>
    /// Draws an integer value and then an optional suffix. The cursor moves by the digit count from
    /// GetDigitsCount and then by the suffix length; an empty suffix draws nothing.
    /// </summary>
    static void ef(int val, string ss, ref au pos) {
        Globals.RenderString(val.ToString(), pos.xx, pos.yy, -3, ScreenPreBattle.colorThingPropValue);
        pos.xx += Globals.GetDigitsCount(val);
        if (ss != "") {
            Globals.RenderString(ss, pos.xx, pos.yy, -3, Globals.COLOR_CREY_1);
            pos.xx += ss.Length;
        }
    }




    /// <summary>
    /// Selects the first slot whose box contains the point and starts its shake. Because
    /// neighbouring boxes share a border column, a click on that column picks the lower index; for
    /// example, x = 45 in the six-grid lies in both slot 0 (22..46) and slot 1 (45..69) and selects
    /// slot 0. A click outside every slot changes nothing.
    /// </summary>
    public override void ClickScreen(float x, float y) {
        for (int i = 0; i < curSlotRects.Count; i++) {
            if (x >= curSlotRects[i].x && x <= curSlotRects[i].x + curSlotRects[i].z &&
                y <= curSlotRects[i].y && y >= curSlotRects[i].y - curSlotRects[i].w) {
                curSlotID = i;
                selectedFlag = true;
                selectedTime = Globals.frameStartTime;
                break;
            }
        }
    }

    public override void MouseMoveScreen(float x, float y) {

    }

    public override void ClickRightScreen(float x, float y, bool down) {

    }

    /// <summary>
    /// W, S, A and D map to directions 0 (up), 1 (down), 2 (left) and 3 (right). Each key is tested
    /// on its own, so several held keys all apply in one call.
    /// </summary>
    public override void KeyPressScreen() {
        if (Keyboard.current[Key.W].isPressed) { ArrowPressScreen(0); }
        if (Keyboard.current[Key.S].isPressed) { ArrowPressScreen(1); }
        if (Keyboard.current[Key.A].isPressed) { ArrowPressScreen(2); }
        if (Keyboard.current[Key.D].isPressed) { ArrowPressScreen(3); }
    }

    public override void FirePressScreen() {

    }

    public override void EscPressScreen() {

    }

    /// <summary>
    /// Page keys step one slot right or left, like D and A.
    /// </summary>
    public override void PageNextPressScreen() {
        ArrowPressScreen(3);
    }

    public override void PagePrevPressScreen() {
        ArrowPressScreen(2);
    }

    public override void EastPressScreen() {

    }

    public override void NorthPressScreen() {

    }

    public override void CtrlPressScreen(Key key) {

    }

    /// <summary>
    /// Left and right step through slot indices in order, so right from slot 2 of the six-grid goes
    /// to slot 3 on the next row. Sound and shake happen even when the index is already at a limit.
    /// </summary>
    public override void ArrowPressScreen(int dir) {
        switch (dir) {
            case 3:
                if (curSlotID < curSlotRects.Count - 1) {
                    curSlotID++;
                }
                break;
            case 2:
                if (curSlotID > 0) {
                    curSlotID--;
                }
                break;
            // Up moves one row by subtracting 3, only on the six-grid, clamped at 0. From 4 it
            // goes to 1; from 1 it would be -2 and becomes 0.
            case 0:
                if (curSlotRects == slotRects6) {
                    curSlotID -= 3;
                    if (curSlotID < 0) { curSlotID = 0; }
                }
                break;
            // Down adds 3 and clamps to the last slot: from 2 it goes to 5, and from 4 it would be
            // 7 and becomes 5.
            case 1:
                if (curSlotRects == slotRects6) {
                    curSlotID += 3;
                    if (curSlotID >= curSlotRects.Count) {
                        curSlotID = curSlotRects.Count - 1;
                    }
                }
                break;
        }
        selectedFlag = true;
        selectedTime = Globals.frameStartTime;
        Globals.sounds.Play("counter", false);
    }

    public override void onCharacterInputScreen(char ch) {

    }

    public override void OnLeaveScreen(int toScreenID) {

    }

    /// <summary>
    /// Sets the layout, button position and button state for curShopType. Unknown shop types leave
    /// the previous layout in place.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID) {
        // Reset first, because the new layout may have fewer slots than the previous one; for
        // example, slot 5 of the six-grid does not exist in the two-slot Mech layout.
        curSlotID = 0;
        switch (curShopType) {
            // Swap recounts owned items here, so the icons and the PushBuy checks start from the
            // current inventory.
            case ShopTypes.Swap:
                curSlotRects = slotRects3;
                buyButton.SetPos(48, 4);
                SetUpSwap();
                buyButton.enabled = true;
                break;
            case ShopTypes.Schematic:
                curSlotRects = slotRects6;
                buyButton.SetPos(48, 4);
                // Buying is disabled when either I_AM_DEMO or I_AM_EA is set.
                buyButton.enabled = !Globals.I_AM_DEMO && !Globals.I_AM_EA;
                break;
            case ShopTypes.Gear:
                curSlotRects = slotRects6;
                buyButton.SetPos(48, 4);
                buyButton.enabled = !Globals.I_AM_DEMO && !Globals.I_AM_EA;
                break;
            case ShopTypes.Mech:
                // The two-slot layout is taller, so the buy button moves to row 11.
                curSlotRects = slotRects2;
                buyButton.SetPos(48, 11);
                buyButton.enabled = !Globals.I_AM_DEMO && !Globals.I_AM_EA;
                break;
        }

    }
}
