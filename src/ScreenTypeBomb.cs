/*
 * Runs an editor screen where the player types characters into the cells of a bomb shape and
 * paints them from a fixed palette, while a 3D sprite of the same bomb shows the result. The
 * TypeBomb built in the constructor owns the grid arrays and the sprite. This screen holds three
 * cursors (charset cell, edit cell, palette index) and routes mouse, keyboard, pad and text input
 * to them. It writes cells through TypeChar and mirrors the edit cursor with SetCursorPos.
 * DrawScreen redraws the charset grid, palette, edit box, sprite and labels on each call, and
 * leaving the screen hands the bomb to the target screen's battle controller.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class ScreenTypeBomb : TextScreen {
    /// <summary>
    /// Layout origins in screen character units. The edit grid steps 2 per column and 1 per row
    /// downward, the charset grid 2 per column and 2 per row downward, and the palette 2 per entry.
    /// </summary>
    public float editLeft=42f;
    public float editTop=22f;
    public float charsetLeft=79f;
    public float charsetTop=24f;
    public float colorsLeft=43f;
    public float colorsTop=1f;
    public float previewLeft=2f;
    public float previewTop=28f;
    /// <summary>
    /// The charset grid is filled column by column with codes 33 to 126, so the cell at (x,y) holds
    /// 33+x*charsetRows+y. With 8 by 12 there are 96 cells for 94 codes, so cells (7,10) and (7,11)
    /// stay empty and the cursor moves are kept off them.
    /// </summary>
    public int charsetCols=8;
    public int charsetRows=12;
    /// <summary>
    /// Filled in the constructor with 15 entries. cursorColorX indexes it, and the selected entry
    /// also tints both blinking cursors.
    /// </summary>
    public List<Color> indexedColors = new List<Color>();
    
    public TypeBomb typeBomb;
    /// <summary>
    /// Charset cursor cell. charUnderCursor follows it only when FindCharUnderCursor runs.
    /// </summary>
    public int cursorCharsetX;
    public int cursorCharsetY;
    /// <summary>
    /// Edit cursor as column and row of the bomb grid. Each change is passed on with
    /// typeBomb.SetCursorPos so the 3D cursor follows.
    /// </summary>
    public int cursorEditX;
    public int cursorEditY;
    public int cursorColorX;
    /// <summary>
    /// The character FirePressScreen types. It is refreshed from the charset cursor in DrawScreen
    /// and ClickScreen.
    /// </summary>
    public char charUnderCursor = '.';
    
    /// <summary>
    /// Must not exceed the bomb pattern size, since drawing and cursor moves index editPattern and
    /// the grid arrays with these. The constructor's pattern is 16 by 16.
    /// </summary>
    public int editCols=16;
    public int editRows=16;
    
    /// <summary>
    /// Charset cell under the mouse, or -1,-1 outside the charset area. It is only used to draw
    /// that cell in magenta.
    /// </summary>
    public int cursorCharsetOverX = -1;
    public int cursorCharsetOverY = -1;
    
    public ScreenTypeBomb():base(22){
        backEffect = new BackEffect(3,"-:-:-:*+g&@W");
        
        // Both buttons return to the screen stored in Globals.typeBombFrom. The Insert button also
        // detonates.
        buttons.Add(new Button(1,"btnBack",65f,29f,   0,5,3,3,4,PushBack,
            Key.Escape, 16,true, "Esc#202020;(#808080;B#202020;)"));
        
        buttons.Add(new Button(1,"btnDeployBomb",46f,29f,   0,5,3,3,4,PushDetonate,
            Key.Insert, 8,true, "Ins#202020;(#808080;Y#202020;)"));
        
        indexedColors.Add(Globals.HEX2Color("0000ff"));
        indexedColors.Add(Globals.HEX2Color("000080"));
        indexedColors.Add(Globals.HEX2Color("00ffff"));
        indexedColors.Add(Globals.HEX2Color("006060"));
        indexedColors.Add(Globals.HEX2Color("00ff00"));
        indexedColors.Add(Globals.HEX2Color("006000"));
        indexedColors.Add(Globals.HEX2Color("ffff00"));
        indexedColors.Add(Globals.HEX2Color("606000"));
        indexedColors.Add(Globals.HEX2Color("ff0000"));
        indexedColors.Add(Globals.HEX2Color("600000"));
        indexedColors.Add(Globals.HEX2Color("ff00ff"));
        indexedColors.Add(Globals.HEX2Color("600060"));
        indexedColors.Add(Globals.HEX2Color("AAAAAA"));
        indexedColors.Add(Globals.HEX2Color("404040"));
        indexedColors.Add(Globals.HEX2Color("101010"));
        
        // Each pattern character sets a block height (see TypeBomb), and spaces give no block and
        // become locked cells. For example, '1' in the top row gives height 2 and '4' in the
        // bottom row gives height 5.
        typeBomb = new TypeBomb(new string[] {
            "      111       ",
            "      3333      ",
            "     555555     ",
            "    77777777    ",
            "   9999999999   ",
            "  AAAAAAAAAAAA  ",
            " AAAAAAAAAAAAAA ",
            "AAAAAAAAAAAAAAAA",
            "AABBAAAAAABBAAAA",
            "AACCAAAAAACCAAAA",
            "AADDAAAAAADDAAAA",
            "AAEEAAAAAAEEAAAA",
            "AAEEAAAAAAEEAAAA",
            "AAEEAAAAAAEEAAAA",
            "AAEEAAAAAAEEAAAA",
            "      4444      "});
    }
    
    
    public void PushBack(Button btn){
        // A negative typeBombFrom means there is no screen to return to, so the button does
        // nothing.
        if(Globals.typeBombFrom>=0){
            Globals.ChangeToScreen(Globals.typeBombFrom);
        }
    }
    
    public void PushDetonate(Button btn){
        if(Globals.typeBombFrom>=0){
            Globals.ChangeToScreen(Globals.typeBombFrom);
            // The detonate call is made only after the switch, and goes to whatever
            // Globals.curScreen is at that point.
            Globals.curScreen.battleController.DetonateTypeBomb();
        }
    }
    
    public override void LightmapScreen(float t,float dt){
        
        
    }
    
    public override void OnLNGChangeScreen(){
        
        
    }
    
    /// <summary>
    /// Draws in passes separated by Globals.RenderNextLayer: background and sprites, then the
    /// charset grid and its cursor, the palette and its cursor, the edit box, the 3D bomb, and
    /// finally text, labels, frames and buttons.
    /// </summary>
    public override void DrawScreen(float t,float dt){
        //draw background effect
        DrawBackEffect(t,dt);
        Globals.RenderNextLayer(true,false);
        DrawSprites(t,dt);
        Globals.RenderNextLayer(true,false);
        
        //clear text background rectangle to solid hide background
        Globals.RenderClearRect(
            editLeft-5f,
            editTop+3,
            editCols*2+9,
            editRows+6);
        
        // ch walks the codes in the column-major order described at charsetCols. It only advances
        // for drawn cells, and the ch<127 test leaves the cells past code 126 blank.
        int ch = 33;
        Color gridColor = Globals.COLOR_CREY_1*0.13f;
        Color gridColor2 = Globals.COLOR_CREY_6;
        
        // Corner piece above and left of the first cell. The loop draws all other separators.
        Globals.RenderChr(43,charsetLeft-1,charsetTop+1,-1f,gridColor,false,true);
        
        for (int x=0;x<charsetCols;x++){
            for (int y=0;y<charsetRows;y++){
                if(ch<127){
                    // Only the first column draws a left border and only the first row a top
                    // border, while every cell draws its own right border and bottom edge, so no
                    // separator is drawn twice.
                    if(x==0){
                        Globals.RenderString("|+",
                            charsetLeft+x*2-1,
                            charsetTop-y*2,
                            -1f,gridColor,false,true,false,true);
                    }
                    if(y==0){
                        Globals.RenderString(
                            "-+",
                            charsetLeft+x*2,
                            charsetTop-y*2+1,
                            -1f,gridColor,false,true,false,false);
                    }
                    Globals.RenderChr(124,
                        charsetLeft+x*2+1,
                        charsetTop-y*2,
                        -1f,gridColor,false,true);
                    Globals.RenderString(
                        "-+",
                        charsetLeft+x*2,
                        charsetTop-y*2-1,
                        -1f,gridColor,false,true);
                    
                    // The selected cell is drawn in the brightest grey, the hovered cell in
                    // magenta, and all others in gridColor2.
                    if(x==cursorCharsetX && y==cursorCharsetY){
                        Globals.RenderChr(ch,
                            charsetLeft+x*2,
                            charsetTop-y*2,
                            -1f,
                            Globals.COLOR_CREY_F,
                            true,true);
                    }else{
                        Globals.RenderChr(ch,
                            charsetLeft+x*2,
                            charsetTop-y*2,
                            -1f,
                            (x==cursorCharsetOverX && y==cursorCharsetOverY)?Color.magenta:gridColor2,
                            true,true);
                    }
                    ch++;
                }
            }
        }
        
        // Refreshed on each draw so that a charset cursor moved by arrows, pad or typing is
        // reflected before the next FirePressScreen.
        FindCharUnderCursor();
        
        Globals.RenderNextLayer(true,true);
        DrawCursor(
            charsetLeft+cursorCharsetX*2,
            charsetTop-cursorCharsetY*2,
            0f,
            t);
        
        Globals.RenderNextLayer(false,true);
        
        // Palette entries are placed two columns apart, matching the index math in ClickScreen.
        for (int x=0;x<indexedColors.Count;x++){
            Globals.RenderChr(127,
                colorsLeft+x*2,
                colorsTop,
                -1f,
                indexedColors[x],false,true);
        }
        
        DrawCursor(
            colorsLeft+cursorColorX*2,
            colorsTop,
            0f,
            t);
        
        
        //draw edit textbox
        
        Globals.RenderFrame('|','-','+',
            editLeft-3,
            editTop+2f,
            -1f,
            editCols*2+5,
            editRows+4,
            Color.magenta*0.1f,
            false,
            t
        );
        
        gridColor=Color.magenta*0.05f;
        
        // Editable cells ('.' in editPattern) show their typed code in their own color at 70%
        // brightness. Locked cells are filled with faint '#'.
        for (int x=0;x<editCols;x++){
            for (int y=0;y<editRows;y++){
                if(typeBomb.editPattern[y][x]=='.'){
                    Globals.RenderChr((int)typeBomb.codes[y,x],
                        editLeft+x*2,
                        editTop-y,
                        -1f,
                        typeBomb.colors[y,x]*0.7f,false,true);
                }else{
                    Globals.RenderChr('#',
                        editLeft+x*2,
                        editTop-y,
                        0.1f,
                        gridColor,false,true);
                    
                    // A locked cell also fills the half-column to its right when it is the last
                    // column or that neighbour is locked, and likewise on its left. This lets runs
                    // of locked cells join into one block while editable cells keep their gap. The
                    // x==editCols-1 and x==0 tests come first, so the neighbour lookups never go
                    // outside the row.
                    if(x==editCols-1 || typeBomb.editPattern[y][x+1]!='.'){
                        Globals.RenderChr('#',
                            editLeft+x*2+1,
                            editTop-y,
                            0.1f,
                            gridColor,false,true);
                    }
                    
                    if(x==0 || typeBomb.editPattern[y][x-1]!='.'){
                        Globals.RenderChr('#',
                            editLeft+x*2-1,
                            editTop-y,
                            0.1f,
                            gridColor,false,true);
                    }
                    
                }
            }
        }
        // A '#' border around the grid: one cell left and right of each row here, then full-width
        // rows above and below.
        for(int y=0;y<editRows;y++){
            Globals.RenderChr('#',
                editLeft-2,
                editTop-y,
                0.1f,gridColor,false,true);
            
            Globals.RenderChr('#',
                editLeft+editCols*2,
                editTop-y,
                0.1f,gridColor,false,true);
        }
        
        Globals.RenderChr('#',editLeft-2,editTop+1,0.1f,gridColor,editCols*2+3,false,true);
        Globals.RenderChr('#',editLeft-2,editTop-editRows,0.1f,gridColor,editCols*2+3,false,true);
        
        // Bracket cursor around the edit cell, using the same x*2 and -y steps as the grid.
        DrawSmallCursor(
            editLeft+cursorEditX*2,
            editTop-cursorEditY,
            0f,
            t);
        
        //load blocks to 3d sprite
        Globals.RenderNextLayer(true,false);
        typeBomb.sprt3d.Update(t,dt);
        
        //render bomb sprites in sprite render layer
        Globals.RenderNextLayer(true,false);
        typeBomb.sprt3d.Update(t,dt,0f,0f,0f,0f,0f,0f,null,1);
        
        //render text over bomb
        Globals.RenderNextLayer(false,true);
        
        
        // Each label row is laid out by advancing stX by the printed length, so a localized string
        // of any length pushes the following parts to the right.
        float stX = editLeft-2;
        string label = Globals.S("lblCursor");
        Globals.RenderString(label,
            stX,editTop+3,-1f,Globals.COLOR_CREY_A,true);
        stX+=label.Length;
        
        Globals.RenderChr(':',
            stX,editTop+3,-1f,Globals.COLOR_CREY_1,true);
        
        stX+=2;
        
        label = Globals.S("lblArrows");
        Globals.RenderString(label,
            stX,editTop+3,-1,Color.green*0.35f,true);
        
        stX+=label.Length;
        
        Globals.RenderChr('/',
            stX++,editTop+3,-1,Globals.COLOR_CREY_1,true);
        
        Globals.RenderString("DPad",
            stX,editTop+3,-1,Globals.COLOR_CREY_5,true);
        
        stX+=4;
        
        
        stX = colorsLeft-0f;
        label = Globals.S("lblColor");
        Globals.RenderString(label,
            stX,colorsTop+2,-1f,Globals.COLOR_CREY_A,true);
        stX+=label.Length;
        
        Globals.RenderChr(':',
            stX,colorsTop+2,-1f,Globals.COLOR_CREY_1,true);
        
        stX+=2;
        
        Globals.RenderString("PgUp",
            stX,colorsTop+2,0.05f,Color.green*0.35f,true);
        stX+=4;
        
        Globals.RenderChr('|',stX++,colorsTop+2,0.05f,Globals.COLOR_CREY_1*0.5f,true);
        
        Globals.RenderString("PgDn",
            stX,colorsTop+2,0.05f,Color.green*0.35f,true);
        stX+=5;
        
        Globals.RenderChr('/',
            stX,colorsTop+2,0.05f,Globals.COLOR_CREY_1,true);
        
        stX+=2;
        
        Globals.RenderString("LB",
            stX,colorsTop+2,0.05f,Globals.COLOR_CREY_5,true);
        stX+=2;
        
        Globals.RenderChr('|',stX++,colorsTop+2,0.05f,Globals.COLOR_CREY_1*0.5f,true);
        
        Globals.RenderString("RB",
            stX,colorsTop+2,0.05f,Globals.COLOR_CREY_5,true);
        
        stX = charsetLeft-1;
        
        label = Globals.S("lblHintCharType1");
        Globals.RenderString(label,
            stX,charsetTop+3,-1f,Globals.COLOR_CREY_A,true);
        stX+=label.Length;
        
        Globals.RenderChr(':',
            stX,charsetTop+3,-1f,Globals.COLOR_CREY_1,true);
        
        stX = charsetLeft-1;
        
        label = Globals.S("lblHintCharType2");
        Globals.RenderString(label,
            stX,charsetTop+2,-1f,Color.green*0.35f,true);
        stX+=label.Length;
        
        Globals.RenderString("=>",
            stX,charsetTop+2,-1f,Globals.COLOR_CREY_1,true);
        stX+=2;
        Globals.RenderChr('A',
            stX,charsetTop+2,0.05f,Globals.COLOR_CREY_8,true);
        
        label = Globals.S("lblTypeBomb");
        Globals.RenderString(label,
            2,28,-1f,Globals.COLOR_CREY_F,true);
        
        stX=2;
        label = Globals.S("skillTitleLevel");
        Globals.RenderString(label,
            stX,26,-1f,ScreenConsole.colorThingProp,true);
        stX+=label.Length;
        
        Globals.RenderChr(':',
            stX,26,-1f,Globals.COLOR_CREY_1,true);
        
        stX+=2;
        
        Globals.RenderString("5",
            stX,26,-1f,ScreenConsole.colorThingPropValue,true);
        
        label = Globals.S("lblTypeBombLevel");
        
        Globals.RenderStringCR(label, 19, 28, -1f, Cartridge.lineColorE, 19,true);
        
        
        
        
        stX=2;
        label = Globals.S("propPower");
        Globals.RenderString(label,
            stX,24,-1f,ScreenConsole.colorThingProp,true);
        stX+=label.Length;
        
        Globals.RenderChr(':',
            stX,24,-1f,Globals.COLOR_CREY_1,true);
        
        stX+=2;
        
        Globals.RenderString("0",
            stX++,24,-1f,ScreenConsole.colorThingPropValue,true);
        
        Globals.RenderChr('-',
            stX++,24,-1,Globals.COLOR_CREY_1,true);
        
        // The power range is shown as 0 to twice the number of block cells. With the constructor's
        // pattern that is 189 cells, so 0-378.
        Globals.RenderString((typeBomb.charsCount*2).ToString(),
            stX,24,-1f,ScreenConsole.colorThingPropValue,true);
        
        
        
        label = Globals.S("lblTypeBombDesc");
        
        Globals.RenderStringCR(label, 2, 5, -1f, Cartridge.lineColorE, 36,true);
        
        
        Globals.RenderNextLayer(true,false);
        //draw labels
        DrawLabels(t,dt);
        
        Globals.RenderNextLayer(true,false);
        //draw frames
        DrawFrames(t,dt);
        
        //draw buttons
        DrawButtons(t,dt);
    }
    
    /// <summary>
    /// Blinks on a one-second cycle in six steps. (int)(t*6)%6 gives 0 and 5 at 10% brightness, 1
    /// and 4 at 40%, and 2 and 3 at full. For example, t=1.4 gives 8%6=2, so full color. The color
    /// is the selected palette entry, so the cursor previews the paint.
    /// </summary>
    public void DrawSmallCursor(float x,float y, float z, float t){
        Color c = indexedColors[cursorColorX];
        switch((int)(t*6)%6){
            case 0:
            case 5:
            c*=0.1f;
            break;
            case 1:
            case 4:
            c*=0.4f;
            break;
        }
        Globals.RenderChr('[',x-1,y,z,c,false,true);
        Globals.RenderChr(']',x+1,y,z,c,false,true);
        
    }
    
    /// <summary>
    /// Same blink and color as DrawSmallCursor, but draws a three-by-three box of '+', '-' and '|'
    /// centred on the cell.
    /// </summary>
    public void DrawCursor(float x,float y, float z, float t){
        
        Color c = indexedColors[cursorColorX];
        switch((int)(t*6)%6){
            case 0:
            case 5:
            c*=0.1f;
            break;
            case 1:
            case 4:
            c*=0.4f;
            break;
        }
        Globals.RenderString("+-+",x-1,y+1,z,c,true);
        Globals.RenderChr('|',x-1,y,z,c,true);
        Globals.RenderChr('|',x+1,y,z,c,true);
        Globals.RenderString("+-+",x-1,y-1,z,c,true);
    }
    
    /// <summary>
    /// Counts codes from 33 in column-major order until it reaches the charset cursor, which gives
    /// 33+cursorCharsetX*charsetRows+cursorCharsetY. For (1,2) that is 33+12+2=47. If the cursor is
    /// outside the grid, charUnderCursor keeps its previous value.
    /// </summary>
    public void FindCharUnderCursor(){
        bool exit = false;
        int ch = 33;
        for (int x=0;x<charsetCols;x++){
            for (int y=0;y<charsetRows;y++){
                if(x==cursorCharsetX && y==cursorCharsetY){
                    charUnderCursor = (char)ch;
                    exit = true;
                    break;
                }
                ch++;
            }
            if(exit){
                break;
            }
        }
    }
    
    /// <summary>
    /// Tests three areas in turn (edit grid, charset, palette) and stops at the first that maps the
    /// point to a valid cell. A click outside all of them changes nothing.
    /// </summary>
    public override void ClickScreen(float x,float y){
        int locX=-1;
        int locY=-1;
        
        if(
            x>=editLeft-0.5f
            && y<=editTop+1.5f
            && x<=editLeft+editCols*2-0.5f
            && y>=editTop-editRows-0.5f
        ){
            // Inverts the drawing steps: two units per column, and one per row counting downward.
            // For x=editLeft+4, locX=round(3.5*0.5)=round(1.75)=2. For y=editTop-2.5,
            // locY=round(3.2)=3.
            locX = Mathf.RoundToInt( (x-editLeft-0.5f)*0.5f);
            locY = Mathf.RoundToInt( (editTop-y+0.7f));
            
            // This range check keeps rounding at the area edges from producing an index outside
            // the grid.
            if(locX>=0 && locY>=0 && locX<editCols && locY<editRows){
                cursorEditX=locX;
                cursorEditY=locY;
                typeBomb.SetCursorPos(cursorEditX,cursorEditY);
                return;
            }
        }
        
        if(
            x>=charsetLeft-0.5f
            && y<=charsetTop+1.5f
            && x<=charsetLeft+charsetCols*2-0.5f
            && y>=charsetTop-charsetRows*2-0.5f
        ){
            // Charset rows are two units tall. For y=charsetTop-4,
            // locY=round(3.5*0.5+0.5)=round(2.25)=2.
            locX = Mathf.RoundToInt( (x-charsetLeft-0.5f)*0.5f);
            locY = Mathf.RoundToInt( (charsetTop-y-0.5f)*0.5f+0.5f);
            
            if(locX>=0 && locY>=0 && locX<charsetCols && locY<charsetRows){
                // Clicks on the empty cells past code 126 are ignored. For example, (7,10) gives
                // 33+7*12+10=127.
                if(33+locX*charsetRows+locY>=127){
                    return;
                }
                cursorCharsetX=locX;
                cursorCharsetY=locY;
                FindCharUnderCursor();
                // A charset click both selects the character and types it into the edit cell at
                // once.
                FirePressScreen();
                return;
            }
        }
        
        if(
            x>=colorsLeft-0.5f
            && y<=colorsTop+1.5f
            && x<=colorsLeft+indexedColors.Count*2-0.5f
            && y>=colorsTop-1.5f
        ){
            // Palette slots are two units wide, and only x matters inside the area.
            locX = Mathf.RoundToInt( (x-colorsLeft-0.5f)*0.5f);
            
            if(locX>=0 && locX<indexedColors.Count){
                cursorColorX=locX;
                return;
            }
        }
    }
    
    public override void MouseMoveScreen(float x,float y){
        cursorCharsetOverX = -1;
        cursorCharsetOverY = -1;
        if(
            x>=charsetLeft-0.5f
            && y<=charsetTop+1.5f
            && x<=charsetLeft+charsetCols*2-0.5f
            && y>=charsetTop-charsetRows*2-0.5f
        ){
            // Uses the same formulas as ClickScreen without a range check. Values off the grid
            // simply never match a drawn cell in DrawScreen.
            cursorCharsetOverX = Mathf.RoundToInt( (x-charsetLeft-0.5f)*0.5f);
            cursorCharsetOverY = Mathf.RoundToInt( (charsetTop-y-0.5f)*0.5f+0.5f);
        }
    }
    
    public override void MouseUpScreen(float x,float y){
        
    }
    
    public override void ClickRightScreen(float x,float y,bool down){
        
    }
    
    /// <summary>
    /// Polls the current key state rather than an event, so each key acts whenever this runs while
    /// it is down. PageUp moves to the next palette entry and PageDown to the previous one. Home
    /// and End jump the edit cursor to the first or last column of its row, which may be a locked
    /// cell.
    /// </summary>
    public override void KeyPressScreen(){
        if (Keyboard.current[Key.PageUp].isPressed){
            PageNextPressScreen();
        }
        
        if (Keyboard.current[Key.PageDown].isPressed){
            PagePrevPressScreen();
        }
        
        if (Keyboard.current[Key.Home].isPressed){
            cursorEditX=0;
            typeBomb.SetCursorPos(cursorEditX,cursorEditY);
        }
        
        if (Keyboard.current[Key.End].isPressed){
            cursorEditX=editCols-1;
            typeBomb.SetCursorPos(cursorEditX,cursorEditY);
        }
    }
    
    /// <summary>
    /// Types the selected character in the selected color only into an editable cell, then steps
    /// right, stopping at the last column. On a locked cell nothing happens and the cursor stays
    /// put. Stepping right can land on a locked cell, and the next type there is then refused.
    /// </summary>
    public override void FirePressScreen(){
        // This goes through TypeChar, so the grid arrays and the 3D block are both changed.
        if(typeBomb.editPattern[cursorEditY][cursorEditX]=='.'){
            typeBomb.TypeChar(cursorEditX,cursorEditY,charUnderCursor,
                indexedColors[cursorColorX]);
            if(cursorEditX<editCols-1){
                cursorEditX++;
            }
            typeBomb.SetCursorPos(cursorEditX,cursorEditY);
        }
    }
    
    /// <summary>
    /// Returns the edit cursor to column 0 of the current row.
    /// </summary>
    public override void EscPressScreen(){
        cursorEditX=0;
        typeBomb.SetCursorPos(cursorEditX,cursorEditY);
    }
    
    public override void PageNextPressScreen(){
        // Clamped at both ends rather than wrapping: from 14, next stays at 14, and from 0,
        // previous stays at 0.
        if(++cursorColorX>=indexedColors.Count){
            cursorColorX=indexedColors.Count-1;
        }
    }
    
    public override void PagePrevPressScreen(){
        if(--cursorColorX<0){
            cursorColorX=0;
        }
    }
    
    public override void EastPressScreen(){
        
    }
    
    public override void NorthPressScreen(){
        
    }
    
    public override void CtrlPressScreen(Key key){
        
    }
    
    /// <summary>
    /// Direction codes as handled here are 0 up (row-1), 1 down, 2 left and 3 right. Holding
    /// LeftCtrl moves the charset cursor instead of the edit cursor.
    /// </summary>
    public override void ArrowPressScreen(int dir){
        if(Keyboard.current[Key.LeftCtrl].isPressed){
            switch(dir){
                case 0:
                if(--cursorCharsetY<0){
                    cursorCharsetY=0;
                }
                break;
                case 1:
                // A move is undone if it leaves the grid or lands on an empty cell past code 126.
                // For example, moving right from (6,10) gives 33+7*12+10=127, so the cursor stays
                // in column 6.
                if(++cursorCharsetY>=charsetRows || 33+cursorCharsetX*charsetRows+cursorCharsetY>=127){
                    cursorCharsetY--;
                }
                break;
                case 2:
                if(--cursorCharsetX<0){
                    cursorCharsetX=0;
                }
                break;
                case 3:
                if(++cursorCharsetX>=charsetCols || 33+cursorCharsetX*charsetRows+cursorCharsetY>=127){
                    cursorCharsetX--;
                }
                break;
            }
            // Returns before SetCursorPos because the edit cursor did not move.
            return;
        }
        
        // Edit cursor moves are clamped to the grid but may stop on locked cells, where typing is
        // refused by the '.' checks.
        switch(dir){
            case 0:
            if(--cursorEditY<0){
                cursorEditY=0;
            }
            break;
            case 1:
            if(++cursorEditY>=editRows){
                cursorEditY=editRows-1;
            }
            break;
            case 2:
            if(--cursorEditX<0){
                cursorEditX=0;
            }
            break;
            case 3:
            if(++cursorEditX>=editCols){
                cursorEditX=editCols-1;
            }
            break;
        }
        typeBomb.SetCursorPos(cursorEditX,cursorEditY);
    }
    
    /// <summary>
    /// The pad stick drives only the charset cursor, with the same clamping and empty-cell rule as
    /// the Ctrl-arrow path.
    /// </summary>
    public override void ArrowStickPressScreen(int dir){
        switch(dir){
            case 0:
            if(--cursorCharsetY<0){
                cursorCharsetY=0;
            }
            break;
            case 1:
            if(++cursorCharsetY>=charsetRows || 33+cursorCharsetX*charsetRows+cursorCharsetY>=127){
                cursorCharsetY--;
            }
            break;
            case 2:
            if(--cursorCharsetX<0){
                cursorCharsetX=0;
            }
            break;
            case 3:
            if(++cursorCharsetX>=charsetCols || 33+cursorCharsetX*charsetRows+cursorCharsetY>=127){
                cursorCharsetX--;
            }
            break;
        }
    }
    
    /// <summary>
    /// Ignores input arriving within 0.1 of embargoTime. Otherwise it finds the charset cell
    /// holding the typed code, moves the charset cursor there, and types it as FirePressScreen
    /// does. The charset cursor moves even if the edit cell is locked. Space and codes above 126
    /// have no cell, so they change nothing.
    /// </summary>
    public override void onCharacterInputScreen(char ch){
        if((Globals.frameStartTime-embargoTime)<0.1f){
            return;
        }
        
        if(ch>=' '){
            int c=33;
            bool exit=false;
            for (int x=0;x<charsetCols;x++){
                for (int y=0;y<charsetRows;y++){
                    if(c<127){
                        if(c==ch){
                            cursorCharsetX=x;
                            cursorCharsetY=y;
                            if(typeBomb.editPattern[cursorEditY][cursorEditX]=='.'){
                                typeBomb.TypeChar(cursorEditX,cursorEditY,ch,
                                    indexedColors[cursorColorX]);
                                
                                if(cursorEditX<editCols-1){
                                    cursorEditX++;
                                }
                                typeBomb.SetCursorPos(cursorEditX,cursorEditY);
                            }
                            exit = true;
                            break;
                        }
                        c++;
                    }
                }
                if(exit){
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Hides the 3D cursor and, if the destination screen has a battle controller, gives it this
    /// screen's TypeBomb instance so the edits made here are the ones it holds.
    /// </summary>
    public override void OnLeaveScreen(int toScreenID){
        typeBomb.sprt3d.cursorGOS.Hide();
        if (Globals.screens[toScreenID].battleController!=null){
            Globals.screens[toScreenID].battleController.typeBomb = typeBomb;
        }
    }
    
    /// <summary>
    /// Places the edit cursor on the first editable cell, scanning columns left to right and each
    /// column top to bottom. For the constructor's pattern that is column 0, row 7. If no cell is
    /// editable, the cursor keeps its previous place.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID){
        bool exit = false;
        for (int x=0;x<editCols;x++){
            for (int y=0;y<editRows;y++){
                if(typeBomb.editPattern[y][x]=='.'){
                    cursorEditX=x;
                    cursorEditY=y;
                    exit = true;
                    break;
                }
            }
            if(exit){
                break;
            }
        }
        typeBomb.sprt3d.cursorGOS.Show();
        typeBomb.SetCursorPos(cursorEditX,cursorEditY);
    }
}
