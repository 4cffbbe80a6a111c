/*
 * Lets the player choose an owned schematic by category and print it, drawing the list, an info
 * panel and an animated printer. A print starts in AddAllSandToPrinter, which checks resources and
 * the clone lock, spends the resources and schedules StartPrint 1.5 s later. StartPrint adds a
 * blank sprite, and DrawScreen then copies one cell from the source sprite every 0.05 s. When the
 * copy ends, the finished sprite glides to a track slot and CreateThing adds the object.
 * DrawScreen also recounts categories (ccnt) and schematics (scnt) and picks selectedSch each
 * frame, and the click, arrow and page handlers read those values from the last drawn frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenPrint:TextScreen{

	public Sprite trackSprite1;
	public Sprite trackSprite2;
	public Sprite trackSprite3;
	public Sprite trackSprite4;
	public Sprite trackSprite5;
	public Sprite pipeSprite;
	public Sprite bodySprite;
	public Sprite trackSprite;
	public Sprite trackUpSprite;
	public Sprite upThnigSprite;
	public Sprite backBtnSprite;
	public List<Sprite> printerSprites=new List<Sprite>();
	public Sprite pinSprite;
	public Sprite backSprite1;
	public Sprite backSprite2;
	public Sprite backSprite3;
	public Sprite backSprite4;
	public Sprite backSprite5;
	public Sprite backSprite6;
	public Sprite backSprite7;
	public Sprite leftArrow;
	public Sprite rightArrow;
	
	public Sandbox sand1;
	public float sandTime=0;
	/// <summary>
	/// DrawScreen increments this every 0.15 s, and its parity picks which column the sandbox loses
	/// a grain from.
	/// </summary>
	public int sandMode=-3;
	

	/// <summary>
	/// The sprite being printed; AddAllSandToPrinter replaces it with the selected schematic's main
	/// sprite, and its cols and rows bound the cell-copy loop in DrawScreen.
	/// </summary>
	public CS printerOriginCS;
	/// <summary>
	/// True only while cells are being copied, from StartPrint until the last cell.
	/// </summary>
	public bool printingFlag=false;
	/// <summary>
	/// True from the start of AddAllSandToPrinter until the print finishes; it blocks a second
	/// print and keeps selectedSch fixed.
	/// </summary>
	public bool printingAllFlag=false;
	public float printingTime=0;
	public float printingDX=0;
	public float printingDY=0;
	/// <summary>
	/// Index into printedSprites of the sprite being printed; -1 before the first print, and
	/// StartPrint increments it.
	/// </summary>
	public int printingID=-1;
	/// <summary>
	/// Stays 0 for the first five prints, then becomes printingID-4, so track slots are counted
	/// from here and older sprites shift right.
	/// </summary>
	public int printingStartID=0;
	/// <summary>
	/// Copy cursor; DrawScreen decrements the column first and wraps to the previous row.
	/// </summary>
	public int printingCol=0;
	public int printingRow=0;
	public List<Sprite> printedSprites=new List<Sprite>();
	public bool printedMoveFlag=false;
	public Vector3 printedFrom;
	public Vector3 printedTo;
	public float printedMoveTime=0;

	/// <summary>
	/// Pin position at the last copied cell, used as the start of the pin's glide back to (9,3).
	/// </summary>
	public float printPinFromX;
	public int printPinFromY;
	
	public Color frameColor;
	public Color frameHideColor;
	public Color categoryColor;
	public Color categoryCurColor;
	public Color categoryHideColor;
	public Color pointColor;
	public Color pointHideColor;
	public Color nameColor;
	public Color labelColor;
	public Color printableColor;
	

	
	
	/// <summary>
	/// Category key, not a list index: the per-category lists are read at key-1, so keys are
	/// treated as 1..count in enumeration order.
	/// </summary>
	public int curCategory=3;
	/// <summary>
	/// Number of categories, recounted in DrawScreen and used as the upper bound by PushPageDown
	/// and ClickScreen.
	/// </summary>
	public int ccnt=0;
	public List<bool> categoryEnables=new List<bool>();
	public List<int> categoryPrintableCount=new List<int>();

	public int curSchematicID=0;
	public Schematic selectedSch;
	/// <summary>
	/// Schematics in the current category, counted while drawing; it bounds arrow and click
	/// selection.
	/// </summary>
	public int scnt=0;

	/// <summary>
	/// Sprites of objects printed during this visit; PushBack flashes them and OnEnterScreen clears
	/// the list.
	/// </summary>
	public List<Sprite> blinkSpriteList=new List<Sprite>();

	public Button backButton;
	public Button printButton;

	/// <summary>
	/// Set when a clone-locked print is refused; DrawSchematicInfo blinks the lock label for one
	/// second and then clears it.
	/// </summary>
	public bool cloneLockFlag=false;
	public float cloneLockTime=0;
	
	public ScreenPrint():base(13){

		backEffect=new BackEffect(3,"-:-:-:*+g&@W");

		// Esc and Enter are bound to the buttons, and both are disabled while a print runs.
		backButton=new Button(1,"btnBack",95f,13f,-1,5, 3,1, 4,new CallbackPuchButton(PushBack),Key.Escape,0,true,@"Esc#202020;(#808080;X#202020;)",false,true);
		printButton=new Button(1,"btnPrint",25f,16.5f,-1,5, 3,1, 4,new CallbackPuchButton(PushPrint),Key.Enter,0,true,@"Enter#202020;(#808080;A#202020;)",false,true);
		buttons.Add(backButton);
		buttons.Add(printButton);

		trackSprite1=new Sprite(Globals.cSprites.cs["Track1"],85f,4f,0,true);
		trackSprite2=new Sprite(Globals.cSprites.cs["Track1"],73f,4f,0,true);
		trackSprite3=new Sprite(Globals.cSprites.cs["Track1"],61f,4f,0,true);
		trackSprite4=new Sprite(Globals.cSprites.cs["Track1"],49f,4f,0,true);
		trackSprite5=new Sprite(Globals.cSprites.cs["Track1"],37f,4f,0,true);

		pipeSprite=new Sprite(Globals.cSprites.cs["PrinterPipe1"],0f,17f,-0.1f,true);

		bodySprite=new Sprite(Globals.cSprites.cs["PrinterBody1"],2f,15f,-0.1f,true);

		trackSprite=new Sprite(Globals.cSprites.cs["PrinterTrack1"],4f,4f,-0.05f,true);

		trackUpSprite=new Sprite(Globals.cSprites.cs["PrinterTrackUp1"],7f,12f,-0.05f,true);
		trackUpSprite.freezeFrame=0;
		// PosPrintPin moves this rect's x so that it follows the up-thing sprite.
		trackUpSprite.SetBlindRect(11,1,5,2);

		upThnigSprite=new Sprite(Globals.cSprites.cs["PrinterUpThing1"],16f,11f,-1.07f,true);

		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin1"],0f,0f,-0.07f,true));
		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin2"],0f,0f,-0.07f,true));
		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin3"],0f,0f,-0.07f,true));
		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin4"],0f,0f,-0.07f,true));
		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin5"],0f,0f,-0.07f,true));
		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin6"],0f,0f,-0.07f,true));
		printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin7"],0f,0f,-0.07f,true));
		// All pin frames start hidden; PosPrintPin(9,3) shows frame 3 at the home position, the
		// same point the pin returns to after each print.
		foreach(Sprite sprite in printerSprites){
			sprite.Hide();
		}
		PosPrintPin(9,3);




		printerOriginCS=Globals.cSprites.cs["ShortBlaster"];
		string str=
		"########\n"+
		"##555###\n"+
		"#333####\n"+
		"#333####\n"+
		"##555###\n"+
		"###777##\n"+
		"####999#\n"+
		"########";
		sand1=new Sandbox(8,8,0,18,-1f,false,1,0.25f,  str,false);
		// The printer sandbox's pose is reset each frame from the pipe sprite in DrawScreen.
		sand1.SetAnchor(16,11,2);


		sandMode=0;

		frameColor=Globals.HEX2Color("18184e");
		frameHideColor=Globals.HEX2Color("04040c");

		categoryColor=Globals.HEX2Color("004e4e");
		categoryCurColor=Globals.HEX2Color("7a5100");
		categoryHideColor=Globals.HEX2Color("181818");

		pointColor=Globals.HEX2Color("ff5e00");
		pointHideColor=Globals.HEX2Color("bb0000");
		nameColor=Globals.HEX2Color("666666");

		labelColor=Globals.HEX2Color("4646e1");

		printableColor=Globals.HEX2Color("007700");

		leftArrow=new Sprite(Globals.cSprites.cs["LeftCursor2"],0,0,-3.5f,true);
		rightArrow=new Sprite(Globals.cSprites.cs["RightCursor2"],0,0,-3.5f,true);
	}

	/// <summary>
	/// Switches to screen 12 first, then flashes each newly printed sprite five times: once now and
	/// at 0.2, 0.4, 0.6 and 0.8 s.
	/// </summary>
	public void PushBack(Button btn){
		Globals.ChangeToScreen(12);

		for(int i=0;i<blinkSpriteList.Count;i++){
			blinkSpriteList[i].SetBlink(Color.white,0.1f);
			Globals.CreateDelayCall(blinkSpriteList[i],"SetBlink",0.2f,new object[]{Color.white,0.1f});
			Globals.CreateDelayCall(blinkSpriteList[i],"SetBlink",0.4f,new object[]{Color.white,0.1f});
			Globals.CreateDelayCall(blinkSpriteList[i],"SetBlink",0.6f,new object[]{Color.white,0.1f});
			Globals.CreateDelayCall(blinkSpriteList[i],"SetBlink",0.8f,new object[]{Color.white,0.1f});
		}
	}

	public void PushPrint(Button btn){
		AddAllSandToPrinter();
	}

	public void PushPageUp(Button btn){
		// Searches downward for the nearest enabled category. If none is found, curCategory stays
		// as it is, but the selection still resets and the sound plays. Example: current 4 with
		// only category 1 enabled checks indexes 2, 1 and 0, then selects 1.
		if(curCategory>1){
			for(int i=curCategory-1;i>0;i--){
				if(categoryEnables[i-1]){
					curCategory=i;
					break;
				}
			}
			curSchematicID=0;
			Globals.sounds.Play("counter",false);
		}
	}
	public void PushPageDown(Button btn){
		// Mirror of PushPageUp, searching upward to ccnt for the next enabled category.
		if(curCategory<ccnt){
			for(int i=curCategory+1;i<=ccnt;i++){
				if(categoryEnables[i-1]){
					curCategory=i;
					break;
				}
			}
			curSchematicID=0;
			Globals.sounds.Play("counter",false);
		}
	}

	/// <summary>
	/// h picks one of the pin frames (0..6). An out-of-range h leaves the previous pin hidden and
	/// returns without moving anything.
	/// </summary>
	public void PosPrintPin(float x,int h){
		if(pinSprite!=null){
			pinSprite.Hide();
		}
		int t=h;
		if(t<0||t>=printerSprites.Count){
			return;
		}
		pinSprite=printerSprites[t];
		pinSprite.Show();
		// The +10 offset cancels the -10 that callers subtract from the sprite x, so the pin lands
		// at the printed column.
		pinSprite.x=x+10;
		pinSprite.y=10;
		upThnigSprite.x=pinSprite.x-1;
		// Keeps the track's blind rect under the up-thing, in coordinates relative to the track
		// sprite, rounded to whole cells.
		trackUpSprite.blindRect.x=Mathf.RoundToInt(upThnigSprite.x-trackUpSprite.x);
	}

	public void AddSandToPrinter(){
		// Adds three grains, one per k with 2+k as the second argument, each with a random code
		// and colour from six fixed choices.
		for(int k=0;k<3;k++){
			switch(Globals.Range(0,6)){
				case 0:
					sand1.AddSand(1,2+k,Globals.frameStartTime,79,Globals.HEX2Color("0088ff")); break;
				case 1:
					sand1.AddSand(1,2+k,Globals.frameStartTime,40,Globals.HEX2Color("FF3300")); break;
				case 2:
					sand1.AddSand(1,2+k,Globals.frameStartTime,41,Globals.HEX2Color("FF3300")); break;
				case 3:
					sand1.AddSand(1,2+k,Globals.frameStartTime,58,Globals.HEX2Color("ff8800")); break;
				case 4:
					sand1.AddSand(1,2+k,Globals.frameStartTime,61,Globals.HEX2Color("666666")); break;
				case 5:
					sand1.AddSand(1,2+k,Globals.frameStartTime,47,Globals.HEX2Color("333333")); break;
			}
		}
	}

	public void AddResSetSandToPrinter(Dictionary<int,int> resSet){
			List<int> indexList=new List<int>(resSet.Keys);
			for(int k=0;k<3;k++){
				int id=Globals.Range(0,indexList.Count);
				int id2=Globals.Range(0,3);
			}
	}

	public void AddAllSandToPrinter(){
		// A print is silently ignored while one is running, with nothing selected, or when the
		// resources don't cover the schematic's set.
		if(printingAllFlag||selectedSch==null||(selectedSch!=null&&!Globals.reses.ContainSet(selectedSch.resSet))){
			return;
		}

		// A clone-locked schematic can't be printed while a copy exists. Meshes (5) and pets (6)
		// are matched in petsMeshesSubList by type 3 or 2 and heroType, other things in thingList
		// by type and subtype. A match returns before any resources are spent.
		if(selectedSch.cloneLock){
			if(selectedSch.category==5){
				for(int i=0;i<Globals.petsMeshesSubList.Count;i++){
					if(Globals.petsMeshesSubList[i].type==3 && Globals.petsMeshesSubList[i].subType==selectedSch.heroType){
						cloneLockFlag=true;
						cloneLockTime=Globals.frameStartTime;
						return;
					}
				}
			}else if(selectedSch.category==6){
				for(int i=0;i<Globals.petsMeshesSubList.Count;i++){
					if(Globals.petsMeshesSubList[i].type==2 && Globals.petsMeshesSubList[i].subType==selectedSch.heroType){
						cloneLockFlag=true;
						cloneLockTime=Globals.frameStartTime;
						return;
					}
				}
			}else{
				for(int i=0;i<Globals.thingList.Count;i++){
					if(Globals.thingList[i].type==selectedSch.type && Globals.thingList[i].subtype==selectedSch.subtype){
						cloneLockFlag=true;
						cloneLockTime=Globals.frameStartTime;
						return;
					}
				}
			}
		}

		backButton.enabled=false;
		printButton.enabled=false;

		printingAllFlag=true;

		printerOriginCS=selectedSch.internalThing.mainSprite.cs;
		// The sand amount grows with the sprite's area: h=round(sqrt(cols*rows)), clamped to
		// 4..13. Example: a 10x6 sprite gives sqrt(60)≈7.75, so 8 calls spaced 0.15 s apart.
		int h=Mathf.RoundToInt(Mathf.Sqrt(printerOriginCS.cols*printerOriginCS.rows));

		if(h<4){
			h=4;
		}
		if(h>13){
			h=13;
		}

		for(int k=0;k<h;k++){
			Globals.CreateDelayCall(this,"AddResSetSandToPrinter",0.15f*k,new object[]{selectedSch.resSet});
		}
		// Resources are spent now, not when the print finishes, and the counts are refreshed
		// without changing the category. selectedSch stays fixed because printingAllFlag is
		// already set.
		Globals.reses.SubSet(selectedSch.resSet);
		RecalcCategories(false);

		Globals.CreateDelayCall(this,"StartPrint",1.5f,new object[]{});
	}

	public void StartPrint(){

		printingFlag=true;
		printingTime=Globals.frameStartTime;
		// cols is integral, so cols/2 truncates; for example 9 columns gives x=14.
		printingDX=18-printerOriginCS.cols/2;
		printingDY=2+printerOriginCS.rows;
		printingID++;
		printingCol=printerOriginCS.cols-1;
		printingRow=printerOriginCS.rows-1;
		// From the sixth print on, every earlier sprite moves 12 right, one track-slot width, to
		// make room for the newest slot.
		if(printingID>4){
			printingStartID=printingID-4;
			foreach(Sprite sprite in printedSprites){
				sprite.x+=12;
			}
		}


		// Blank sprite of the same size; DrawScreen fills it cell by cell from printerOriginCS.
		CS cs=new CS(printerOriginCS.cols,printerOriginCS.rows,1);

		Sprite sprite1=new Sprite(cs,printingDX,printingDY,-0.07f,true);

		// Copies the periodic motion parameters of the PrinterPin1 sprite, with the pivot set from
		// the sprite size.
		sprite1.periodicT.periodicAngleFlag=true;
		sprite1.periodicT.rax=Globals.cSprites.cs["PrinterPin1"].periodicT.rax;
		sprite1.periodicT.aax=Globals.cSprites.cs["PrinterPin1"].periodicT.aax;
		sprite1.periodicT.pax=Globals.cSprites.cs["PrinterPin1"].periodicT.pax;
		sprite1.periodicT.ray=Globals.cSprites.cs["PrinterPin1"].periodicT.ray;
		sprite1.periodicT.aay=Globals.cSprites.cs["PrinterPin1"].periodicT.aay;
		sprite1.periodicT.pay=Globals.cSprites.cs["PrinterPin1"].periodicT.pay;
		sprite1.periodicT.raz=Globals.cSprites.cs["PrinterPin1"].periodicT.raz;
		sprite1.periodicT.aaz=Globals.cSprites.cs["PrinterPin1"].periodicT.aaz;
		sprite1.periodicT.paz=Globals.cSprites.cs["PrinterPin1"].periodicT.paz;
		sprite1.periodicT.cx=printerOriginCS.cols/2f;
		sprite1.periodicT.cy=printerOriginCS.rows+2;
		sprite1.periodicT.cz=2;
		sprite1.fadeColor=Color.red;
		sprite1.appearing=true;
		sprite1.appearTime=Globals.frameStartTime;
		sprite1.appearVel=1;
		// Every cell starts hidden with a far-off appear time; DrawScreen overwrites a cell's
		// entry, relative to appearTime, when it copies that cell.
		sprite1.appearTimeMatrix=new float[cs.rows,cs.cols];
		sprite1.appearVisible=new bool[cs.rows,cs.cols];
		for(int j=0;j<cs.rows;j++){
			for(int i=0;i<cs.cols;i++){
				sprite1.appearTimeMatrix[j,i]=Globals.frameStartTime+10;
				sprite1.appearVisible[j,i]=false;
			}
		}
		printedSprites.Add(sprite1);
		// Swaps which track sprite is frozen while printing; the finish step in DrawScreen swaps
		// them back.
		trackSprite.freezeFrame=0;
		trackUpSprite.freezeFrame=-1;

		Globals.sounds.Play("print_line",false);
	}

	public void CreateThing(){
		AutoSave.MarkDirty();
		// New meshes and pets also go into petsMeshesSubList, the list the clone lock checks. Each
		// created sprite is queued to flash when leaving via PushBack.
		if(selectedSch.category==5){//MESH
			Globals.heroList.Add((Hero)HeroMesh.Create(selectedSch.heroType,Globals.screens[12],null,null));
			Globals.petsMeshesSubList.Add(Globals.heroList[Globals.heroList.Count-1]);
			blinkSpriteList.Add(Globals.heroList[Globals.heroList.Count-1].iconSprite);
		}else if(selectedSch.category==6){//PET
			// Pets are created with heroList[0], cast to HeroCharacter, as an argument.
			Globals.heroList.Add((Hero)HeroPet.Create(selectedSch.heroType,Globals.screens[12],null,null,(HeroCharacter)Globals.heroList[0]));
			Globals.petsMeshesSubList.Add(Globals.heroList[Globals.heroList.Count-1]);
			blinkSpriteList.Add(Globals.heroList[Globals.heroList.Count-1].iconSprite);
		}else{
			Globals.thingList.Add(Thing.CreateThing(selectedSch.type,selectedSch.subtype));
			blinkSpriteList.Add(Globals.thingList[Globals.thingList.Count-1].mainSprite);
		}
	}

	/// <summary>
	/// For each category key in order, appends one enabled flag and one count. A category is
	/// enabled if any owned schematic belongs to it, and the count is how many of those the current
	/// resources can pay for. With calcCategory, the first enabled key becomes current, falling
	/// back to 1. The schematic selection is always reset.
	/// </summary>
	public void RecalcCategories(bool calcCategory=true){
		if(calcCategory){
			curCategory=0;
		}
		categoryEnables.Clear();
		categoryPrintableCount.Clear();
		foreach(int i in Schematic.categoryNamesRes.Keys){
			categoryEnables.Add(false);
			int cnt=0;
			bool flagI=false;
			for(int j=0;j<Globals.schematicsHave.Count;j++){
				// flagI makes the enable and first-selection step run once per category, even with
				// several schematics in it.
				if(!flagI&&Globals.schematicsHave[j].category==i){
				 	categoryEnables[categoryEnables.Count-1]=true;
				 	if(calcCategory && curCategory==0){
						 curCategory=i;
					}
				 	flagI=true;
				 }
				 if(Globals.schematicsHave[j].category==i){
					if(Globals.reses.ContainSet(Globals.schematicsHave[j].resSet)){//has
						cnt++;
					}
				 }
			}
			categoryPrintableCount.Add(cnt);
		}
		if(calcCategory && curCategory==0){
			curCategory=1;
		}
		curSchematicID=0;
	}

	public void DrawSchematicInfo(Schematic sch,float t){
		Sprite bigThing=sch.iconSprite;
		float textY=29-1;
		
		// Centres the icon on x=82 at the top row; the text below starts under it, at rows+1
		// lower.
		bigThing.x=82-Mathf.Floor(bigThing.cs.cols*0.5f);
		bigThing.y=textY;
		bigThing.Draw(t);
		textY-=bigThing.cs.rows+1;

		PopUpPropPanel propPanel=sch.internalThing.popUpPropPanel;
		if(propPanel!=null){
			// The property panel and the description draw the same divider at the same row.
			Globals.RenderString("------------------------",69,textY+1,0,frameHideColor,false,true,false);
			propPanel.left=68;
			propPanel.top=textY+3;

			propPanel.Draw(t);
		}

		string descStr=sch.internalThing.descStrRes;
		if(descStr!=""){
			Globals.RenderString("------------------------",69,textY+1,0,frameHideColor,false,true,false);
			Globals.RenderStringCR(Globals.S(descStr),70,textY,-0.1f,labelColor,24,true,true,false);
		}

		if(sch.cloneLock){
			if(cloneLockFlag){
				float dt=t-cloneLockTime;
				if(dt>=1){
					cloneLockFlag=false;
				}
				// floor(dt*10) alternates every 0.1 s, so the label blinks for one second and then
				// shows steadily.
				if(Mathf.FloorToInt(dt*10)%2==0){
					Globals.RenderString(Globals.S("lblCloneLock"),70,14,-0.1f,pointHideColor,true,true,false);
				}
			}else{
				Globals.RenderString(Globals.S("lblCloneLock"),70,14,-0.1f,pointHideColor,true,true,false);
			}
		}
	}
	
	public override void DrawScreen(float t,float dt){
		DrawBackEffect(t,dt);

		Globals.RenderNextLayer(true,false);

		DrawSprites(t,dt);

		Globals.RenderNextLayer(true,false);

		
		trackSprite1.Draw(t);
		trackSprite2.Draw(t);
		trackSprite3.Draw(t);
		trackSprite4.Draw(t);
		trackSprite5.Draw(t);

		Globals.RenderNextLayer(true,false);

		bodySprite.Draw(t);
		trackSprite.Draw(t);
		trackUpSprite.Draw(t);
		pipeSprite.Draw(t);
		upThnigSprite.Draw(t);
		if(pinSprite!=null){
			pinSprite.Draw(t);
		}
		// Every 0.15 s removes one grain, alternating between two columns by the parity of
		// sandMode.
		if(t>=sandTime){
			sandTime=t+0.15f;
			sandMode++;
			sand1.DeleteOneSand(6,(sandMode%2==0)?4:5);
		}
		sand1.SetRotation(pipeSprite.ax10,pipeSprite.ay10,pipeSprite.az10);
		sand1.Draw(t);

		Globals.RenderString("/==========================+=========================\\",41,29,0.1f,frameColor,false,true,false);

		// Side borders for rows 28 down to 14. The left border has a gap at the current tab's
		// three rows (curCategory*2-2 to *2), and the x=68 divider has a gap at the selected row,
		// where the '>' connector is drawn.
		for(int i=0;i<15;i++){
			if(i!=curCategory*2 && i!=curCategory*2-1 && i!=curCategory*2-2){
				Globals.RenderString("|",41,28-i,0.1f,frameColor,false,true,false);
				Globals.RenderString("H",42,28-i,0.1f,frameHideColor,false,true,false);
			}
			Globals.RenderString("H",93,28-i,0.1f,frameHideColor,false,true,false);
			if(i!=curSchematicID*2){
				Globals.RenderString("|",68,28-i,0.1f,frameColor,false,true,false);
			}
			Globals.RenderString("|",94,28-i,0.1f,frameColor,false,true,false);
		}

		string label=Globals.S("lblSchematics");
		// Character codes are ASCII pieces ('\', '=', '/', '+', ''', '-') that frame the localized
		// title across rows 13 to 11; the top line puts '+' where it meets the x=68 divider.
		Globals.RenderChr(92,41,13,0.1f,frameColor,false,true,false);
		for(int i=0;i<label.Length+4;i++){
			Globals.RenderChr(61,42+i,13,0.1f,frameColor,false,true,false);
		}
		Globals.RenderChr(47,46+label.Length,13,0.1f,frameColor,false,true,false);
		for(int i=47+label.Length;i<94;i++){
			Globals.RenderChr((i==68)?43:61,i,13,0.1f,frameColor,false,true,false);
		}
		Globals.RenderChr(47,94,13,0.1f,frameColor,false,true,false);

		Globals.RenderChr(92,42,12,0.1f,frameColor,false,true,false);
		Globals.RenderString(label,44,12,-0.1f,labelColor,true,true,false);
		Globals.RenderChr(47,45+label.Length,12,0.1f,frameColor,false,true,false);


		Globals.RenderChr(39,43,11,0.1f,frameColor,false,true,false);
		for(int i=0;i<label.Length;i++){
			Globals.RenderChr(45,44+i,11,0.1f,frameColor,false,true,false);
		}
		Globals.RenderChr(39,44+label.Length,11,0.1f,frameColor,false,true,false);

		float tY=27;
		ccnt=0;
		// Tabs stack down from y=27 in steps of 2. The tab just below the current one gets the
		// closing edge, and the printable count blinks between 3x and 1x brightness every 0.5 s.
		foreach(int i in Schematic.categoryNamesRes.Keys){
			if(i==curCategory){
				Globals.RenderString(".=============/",27,tY+1,-0.1f,frameColor,false,true,false);
				Globals.RenderChr(60,26,tY,-0.1f,frameColor,false,true,false);
				Globals.RenderString(Globals.S(Schematic.categoryNamesRes[i]),28,tY,-0.1f,categoryCurColor,true,true,false);
			}else{
				if(i-1==curCategory){
					Globals.RenderString("'=============\\",27,tY+1,-0.1f,frameColor,false,true,false);
				}else{
					Globals.RenderString(".------------",28,tY+1,-0.1f,frameColor*0.5f,false,true,false);
				}
				Globals.RenderChr(124,28,tY,-0.1f,frameColor*0.5f,false,true,false);
				Globals.RenderString(Globals.S(Schematic.categoryNamesRes[i]),29,tY,-0.1f,categoryEnables[i-1]?categoryColor:categoryHideColor,true,true,false);
				if(categoryPrintableCount[i-1]>0){
					int n=categoryPrintableCount[i-1];
					Globals.RenderString(""+n,26,tY,-0.1f,printableColor*(((int)(t*2)%2==0)?3:1),true,true,false);
					Globals.RenderChr(58,27,tY,-0.1f,printableColor*0.13f,true,true,false);
				}
			}

			tY-=2;
			ccnt++;
		}
		// The line under the last tab closes the open tab if the current category is the last one.
		if(ccnt==curCategory){
			Globals.RenderString("'=============\\",27,tY+1,-0.1f,frameColor,false,true,false);
		}else{
			Globals.RenderString("------------",29,tY+1,-0.1f,frameColor*0.5f,false,true,false);
		}

		Globals.RenderNextLayer(true,false);

		// Cleared each frame and set again below to the highlighted schematic, so it is null if
		// the category has no entries; during a print it keeps the schematic being printed.
		if(!printingAllFlag){
			selectedSch=null;
		}

		int schX=0;
		float schY=0;
		scnt=0;
		for(int i=0;i<Globals.schematicsHave.Count;i++){
			if(Globals.schematicsHave[i].category==curCategory){
				// Affordable entries blink green and the others are grey; the selected row is
				// brightened 1.6x.
				Color schColor=Globals.reses.ContainSet(Globals.schematicsHave[i].resSet)?(printableColor*(((int)(t*2)%2==0)?3:1)):nameColor;
				if(schX==curSchematicID){
					schColor*=1.6f;
				}
				label=Globals.S(Globals.schematicsHave[i].nameRes);
				Globals.RenderString(label,45,28-schY,-0.1f,schColor,true,true,false);
				if(schX==curSchematicID){
					leftArrow.x=42;
					leftArrow.y=28-schY;
					leftArrow.Draw(t);
					rightArrow.x=leftArrow.x+label.Length+3;
					rightArrow.y=28-schY;
					rightArrow.Draw(t);

					DrawSchematicInfo(Globals.schematicsHave[i],t);

					// Draws dashes from the right arrow to the divider and '>' at x=68, linking
					// the row to the info panel.
					for(int j=Mathf.RoundToInt(rightArrow.x)+3;j<68;j++){
						Globals.RenderChr(45,j,rightArrow.y,0,frameColor,false,true,false);
					}
					Globals.RenderChr(62,68,rightArrow.y,0,frameColor,false,true,false);
					if(!printingAllFlag){
						selectedSch=Globals.schematicsHave[i];
					}
				}else{
					// Unselected rows get a '+' marker if affordable, else '-'.
					if(Globals.reses.ContainSet(Globals.schematicsHave[i].resSet)){
						Globals.RenderChr(0x2B,43,28-schY,-0.1f,pointColor,false,true,false);
					}else{
						Globals.RenderChr(0x2D,43,28-schY,-0.1f,pointHideColor,false,true,false);
					}
				}

				schY+=2;
				schX++;
				scnt++;
			}
		}

		Globals.RenderNextLayer(true,false);

		if(printingFlag){
			// One cell per 0.05 s; an 8x8 sprite takes about 64 ticks, roughly 3.2 s.
			if(t>=printingTime){
				bool doneFlag=false;
				Sprite sprite1=printedSprites[printingID];

				printingTime=t+0.05f;
				printingCol--;
				if(printingCol<0){
					printingCol=printerOriginCS.cols-1;
					printingRow--;
					if(printingRow<0){
						doneFlag=true;
						printingFlag=false;
						printingAllFlag=false;

						// On finishing, the partly built sprite is replaced with one using the
						// full source CS at the same position. The 1 s glide is aimed at the track
						// slot for printingID-printingStartID, 12 units per slot left of 90.5.
						printedSprites[printingID]=new Sprite(printerOriginCS,sprite1.x,sprite1.y,sprite1.z,true);
						trackSprite.freezeFrame=-1;
						trackUpSprite.freezeFrame=0;

						printedMoveFlag=true;
						printedFrom=new Vector3(sprite1.x,sprite1.y,sprite1.z);
						printedTo=new Vector3(90.5f-0.5f*printerOriginCS.cols-12*(printingID-printingStartID),7+Mathf.Floor(0.5f*printerOriginCS.rows),0);
						printedMoveTime=t;

						CreateThing();

						Globals.sounds.Stop("print_line");
						Globals.sounds.Play("print_end",false);
						backButton.enabled=true;
						printButton.enabled=true;
					}else{
						// Restarts the line sound at each row change.
						Globals.sounds.Stop("print_line");
						Globals.sounds.Play("print_line",false);
					}
				}
				if(!doneFlag){
					// Pin x follows the column, and the pin frame index is rows-row-1, so the
					// first row copied uses frame 0. Indexes of 7 or more hide the pin.
					PosPrintPin(sprite1.x-10+printingCol,Mathf.RoundToInt(printerOriginCS.rows-printingRow-1));
					printPinFromX=sprite1.x-10+printingCol;
					printPinFromY=Mathf.RoundToInt(printerOriginCS.rows-printingRow-1);
					sprite1.cs.codes[0,printingRow,printingCol]=printerOriginCS.codes[0,printingRow,printingCol];
					sprite1.cs.pattern[printingRow,printingCol]=printerOriginCS.pattern[printingRow,printingCol];
					sprite1.cs.colors[0,printingRow,printingCol]=printerOriginCS.colors[0,printingRow,printingCol];
					sprite1.cs.heights[0,printingRow,printingCol]=printerOriginCS.heights[0,printingRow,printingCol];
					sprite1.appearTimeMatrix[printingRow,printingCol]=t-sprite1.appearTime;
				}
			}
		}

		if(printedMoveFlag){
			float moveT=t-printedMoveTime;
			// After the 1 s glide, track segment k (1-based) starts animating once the slot offset
			// reaches k-1. Until then the sprite and the pin are eased from their start positions
			// to their targets.
			if(moveT>1){
				printedMoveFlag=false;
				if(printingID-printingStartID==0){
					trackSprite1.freezeFrame=0;
				}
				if(printingID-printingStartID>=1){
					trackSprite2.freezeFrame=0;
				}
				if(printingID-printingStartID>=2){
					trackSprite3.freezeFrame=0;
				}
				if(printingID-printingStartID>=3){
					trackSprite4.freezeFrame=0;
				}
				if(printingID-printingStartID>=4){
					trackSprite5.freezeFrame=0;
				}

			}else{
				moveT=Globals.easingQuad(moveT);
				printedSprites[printingID].x=printedFrom.x*(1-moveT)+printedTo.x*moveT;
				printedSprites[printingID].y=printedFrom.y*(1-moveT)+printedTo.y*moveT;
				printedSprites[printingID].z=printedFrom.z*(1-moveT)+printedTo.z*moveT;
				// The pin glides from its last print position back to home (9,3).
				PosPrintPin(printPinFromX*(1-moveT)+(9*moveT),Mathf.RoundToInt((1-moveT)*printPinFromY+moveT*3));
			}
		}

		for(int i=0;i<printedSprites.Count;i++){
			printedSprites[i].Draw(t);
		}

		Globals.RenderNextLayer(false,false);

		if(selectedSch!=null){
			Globals.reses.ContainSet(selectedSch.resSet);
		}

		Globals.RenderNextLayer(true,false);

		DrawLabels(t,dt);

		Globals.RenderNextLayer(true,false);

		DrawFrames(t,dt);
		DrawButtons(t,dt);
	}

	public override void ClickScreen(float x,float y){
		if(x>=27 && x<41 && y<=28.5f && y>=13.5f){
			// Tabs are 2 units tall starting at y=28.5; for example y=26 gives floor(1.25)+1,
			// which is category 2. Disabled categories ignore the click.
			int j=Mathf.FloorToInt((28.5f-y)*0.5f)+1;
			if(j>0 && j<=ccnt){
				if(categoryEnables[j-1]){
					curCategory=j;
					curSchematicID=0;
					Globals.sounds.Play("counter",false);
				}
			}
		}
		if(x>=42 && x<69 && y<=29.5f && y>=13.5f){
			// List rows are 2 units apart from y=29.5; for example y=26 gives floor(1.75), which
			// is entry 1, the second row. The bounds come from scnt of the last frame.
			int j=Mathf.FloorToInt((29.5f-y)*0.5f);
			if(j>=0 && j<scnt){
				curSchematicID=j;
				Globals.sounds.Play("counter",false);
			}
		}
	}
	public override void MouseMoveScreen(float x,float y){
	}
	public override void ClickRightScreen(float x,float y,bool down){
	}
	public override void FirePressScreen(){
		// The beep plays even when AddAllSandToPrinter refuses the print.
		PushPrint(null);
		Globals.sounds.Play("beep4",false);
	}
	public override void EscPressScreen(){
		// Esc is ignored while a print runs, because the back button is disabled until it ends.
		if(!backButton.enabled){
			return;
		}
		PushBack(null);
		Globals.sounds.Play("beep4",false);
	}
	public override void PageNextPressScreen(){
		PushPageDown(null);
	}
	public override void PagePrevPressScreen(){
		PushPageUp(null);
	}
	public override void KeyPressScreen(){
		// Reads the held state of the keys directly, so both keys pressed together apply both
		// moves.
		if(Keyboard.current[Key.PageUp].isPressed){
			PushPageUp(null);
		}
		if(Keyboard.current[Key.PageDown].isPressed){
			PushPageDown(null);
		}
	}
	public override void EastPressScreen(){
	}
	public override void NorthPressScreen(){
	}
	public override void CtrlPressScreen(Key key){
	}
	public override void ArrowPressScreen(int dir){
		// Only directions 0 (previous entry) and 1 (next entry) are handled, clamped to 0..scnt-1.
		switch(dir){
			case 0:
				if(curSchematicID>0){
					curSchematicID--;
					Globals.sounds.Play("counter",false);
				}
				break;
			case 1:
				if(curSchematicID<scnt-1){
					curSchematicID++;
					Globals.sounds.Play("counter",false);
				}
				break;
		}
	}
	public override void onCharacterInputScreen(char ch){
	}
	public override void OnLeaveScreen(int toScreenID){
	}
	public override void OnEnterScreen(int fromScreenID){
		// Each visit starts with empty track slots and an empty flash list, and RecalcCategories
		// selects the first enabled category.
		printingID=-1;
		printingStartID=0;
		printedSprites.Clear();
		blinkSpriteList.Clear();
		RecalcCategories();
	}
}
