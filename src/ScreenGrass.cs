/*
 * Runs one scripted battle screen: a copter and two heroes behind boxes fight a grass boss drawn
 * as swaying chains of characters. StartAllScenario queues calls by method name through
 * Globals.CreateDelayCall, and those calls change HP, start sounds and set paired flag/time
 * fields. DrawScreen reads those pairs every frame to play recoil, sway and beam animations, and
 * it clears each flag once its fixed duration has passed. Hero beams apply their damage inside
 * DrawScreen, 0.6 s after the shot starts, and do it only once per shot. Drawing happens in a
 * fixed order of layers separated by Globals.RenderNextLayer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;


// Экран атаки Трава
public class ScreenGrass : TextScreen {
		public Sprite copterSprite;
		public Sprite boxSprite1;
		public Sprite boxSprite2;
		public Sprite heroSprite1;
		public Sprite heroSprite2;
		public Sprite bossCursorSprite;
		/// <summary>
		/// Base point of the grass. Chain i starts at x + (i % 13) * 2 + i / 13 and y - (i / 13) *
		/// 6, so the chains form three rows of 13.
		/// </summary>
		public float x, y;
		/// <summary>
		/// StartGrassAttack overwrites period2 with an absolute end time. DrawGrass adds dt * f * 4
		/// to floatParam1 on each frame, which shifts the wave phase of the chains while they are
		/// bent.
		/// </summary>
		public float period1, period2, floatParam1;
		/// <summary>
		/// One inner list per chain, with one Vector4 per chain element. The parts are: x is the
		/// wobble amplitude, y the wobble frequency, z the phase, and w the segment length.
		/// </summary>
		public List<List<Vector4>> v4 = new List<List<Vector4>>();
		public Color color;
		/// <summary>
		/// Set by StartGrassAttack. DrawGrass clears it once t reaches period2.
		/// </summary>
		public bool flag;
		/// <summary>
		/// Element j of every chain draws title[j], so the string needs at least as many characters
		/// as each chain has elements (16).
		/// </summary>
		public string title;
		public int titleLen;
		public bool isCopterShot;
		public bool isCopterMakeShot;
		public bool isHero1Shot;
		public bool isHero2Shot;
		/// <summary>
		/// The MakeShot flags mark that a beam's hit has already been applied, so the damage, the
		/// fire burst and the ammo decrement run once per shot and not once per frame.
		/// </summary>
		public bool isHero1MakeShot;
		public bool isHero2MakeShot;
		public float copterTime;
		public float heroTime1, heroTime2;
		public bool copterDamageFlag;
		public float copterDamageTime;
		public bool heroDamageFlag1;
		public float heroDamageTime1;
		public bool heroDamageFlag2;
		public float heroDamageTime2;
		public bool smallGrassDamageFlag;
		public float smallGrassDamageTime;
		public bool bigGrassDamageFlag;
		public float bigGrassDamageTime;
		/// <summary>
		/// Current and maximum HP of the grass, both passed to Globals.DrawHP. Nothing in this
		/// class stops hp from going below zero when damage is subtracted.
		/// </summary>
		public int hp = 1150; public int HP = 1150;
		public int copterHP = 190; public int copterMaxHP = 190;
		public int copterAttackAmount = 230;
		public int heroHP1 = 90; public int heroMaxHP1 = 90;
		public int heroAttackAmount1 = 25;
		public int heroHP2 = 80; public int heroMaxHP2 = 80;
		public int heroAttackAmount2 = 20;
		public int grassAttackCopterAmount = 30;
		public int grassAttackHeroAmount1 = 15;
		public int grassAttackHeroAmount2 = 7;
		/// <summary>
		/// Only ammoCopter1 gates an action, in StartFireJet. The hero counts are decremented and
		/// displayed here.
		/// </summary>
		public int ammoCopter1 = 3;
		public int ammoHero1 = 7;
		public int ammoHero2 = 11;
		public int heroRegenAmount1 = 5;

		/// <summary>
		/// The base receives 10, and PushMenu stores the same value in Globals.menuFrom.
		/// </summary>
		public ScreenGrass() : base(10) {
				// бегущая строка
				flyCaption = new FlyCaption(3.0f, 3.0f, 3, new Color[] {Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00")}, false);
				// меню
				buttons.Add(new Button(1, "btnMenu", 
						82.0f, 28.0f, 0.0f, 5, 3, 2, 4, PushMenu, Key.Escape, 0, true, "Esc"));
				// Each button binds one callback to one key and shows that key's name as its
				// label.
				buttons.Add(new Button(1, "btnRetreat", 
						2.0f, 28.0f, 0.0f, 5, 3, 2, 4, PushRetreat, Key.R, 0, true, "R"));
				buttons.Add(new Button(1, "btnInventory", 
						2.0f, 24.0f, 0.0f, 5, 3, 2, 4, PushInventory, Key.I, 0, true, "I"));
				// фоновый эффект
				backEffect = new BackEffect(3, "-:-:-:*+g&@W");
				backEffect.color = Globals.HEX2Color("120810");
				// спрайт вертолёта
				copterSprite = new Sprite(Globals.cSprites.cs["Copter1"], 8.0f, 19.0f, 0.0f, true);
				// спрайты ящиков
				boxSprite1 = new Sprite(Globals.cSprites.cs["Box2"], 8.0f, 4.0f, 0.0f, true);
				boxSprite2 = new Sprite(Globals.cSprites.cs["Box2"], 28.0f, 4.0f, 0.0f, true);
				// спрайты героев
				heroSprite1 = new Sprite(Globals.cSprites.cs["HeroGunIdle1"], 11.0f, 7.0f, 0.0f, true);
				heroSprite2 = new Sprite(Globals.cSprites.cs["HeroGunIdle2"], 31.0f, 7.0f, 0.0f, true);
				// спрайты курсоров
				boxSprite1.rotated = true;
				boxSprite2.rotated = true;
				heroSprite1.rotated = true;
				heroSprite2.rotated = true;
				// Placed one cell left of the "Boss" label that DrawScreen draws at (22, 27).
				bossCursorSprite = new Sprite(Globals.cSprites.cs["LeftCursor1"], 19.0f, 27.0f, -3.0f, true);
				// трава
				color = Globals.HEX2Color("0077c7");
				period1 = 5.0f;
				period2 = 2.0f;
				flag = false;
				x = 58.0f;
				y = 11.0f;
				floatParam1 = 0.0f;
				// 48 - 9 = 39 chains. Integer division i / 13 then gives rows 0, 1 and 2.
				for(int i = 0; i < 48 - 9; i++) {
						// цепочка точек
						v4.Add(new List<Vector4>());
						for(int j = 0; j < 16; j++) {
								// The amplitude range grows with j. Element 0 draws from 0.1–0.5
								// and element 15 from 0.85–1.25, so the tips wobble more than the
								// roots. The phase covers about one full turn, and w = 1 gives
								// unit segments.
								v4[i].Add(new Vector4(Globals.Range(0.1f + 0.05f * j, 0.5f + 0.05f * j),
										Globals.Range(0.4f, 1.0f),
										Globals.Range(0.0f, 6.29f),
										1.0f));
						}
				}
				title = "0123456789abcdef";
				titleLen = title.Length;
				// реактивка
				fireJet = new FireJet();
				// Passes fireJet.startPoint with offset (13, 4) to the copter sprite. The copter's
				// HP bar, fuel text and damage numbers below are all placed relative to that
				// point.
				copterSprite.SetTracePosition(13, 4, fireJet.startPoint);
				// огонь
				fire = new Fire(96, 30, 0.0f, 29.0f, 5.0f, false, 1);
				fire.burnCount = 8.0f;
				fire.perlinScale = 0.1f;
				fire.speed = 10.0f;
				fire.fadeSpeed = 5.0f;
				fire.perlinStickness = 40.0f;
				fire.SetColors(new Color[] {
						Globals.ColorByHEX("181818"),
						Globals.ColorByHEX("2e0097") * 0.5f,
						Globals.ColorByHEX("8f0051") * 0.3f,
						Globals.ColorByHEX("f10d0b") * 0.4f,
						Globals.ColorByHEX("ff6e00") * 0.5f,
						Globals.ColorByHEX("ffd401") });
				// Must follow the creation of both fire and fireJet.
				fireJet.LinkFire(fire);
		}

		// старт всех актов игровой схемы
		public void StartAllScenario() {
				// старт пожарной реактивки
				Globals.CreateDelayCall(this, "StartFireJet", 1.0f);
				// ответная атака травы
				Globals.CreateDelayCall(this, "StartGrassAttack", 9.0f);
				// обновление баллона реактивки
				Globals.CreateDelayCall(this, "StartFireJet", 12.0f);
				// новые атаки травы
				Globals.CreateDelayCall(this, "StartGrassAttack", 20.0f);
				// Together with the calls around it, the jet fires at 1, 12 and 26 s. That uses up
				// all three units of ammoCopter1, so "Refueling required!" appears from 26 s on.
				Globals.CreateDelayCall(this, "StartGrassAttack", 23.0f);
				// старт пожарной установки, исчерпание боезапаса вертолёта
				Globals.CreateDelayCall(this, "StartFireJet", 26.0f);
				// старт атаки травы
				Globals.CreateDelayCall(this, "StartGrassAttack", 34.0f);
				// удвоенная огневая мощь обороны
				Globals.CreateDelayCall(this, "StartHeroShot1", 36.0f);
				Globals.CreateDelayCall(this, "StartHeroShot2", 36.7f);
				// Hero 2 is queued 0.7 s and 1.7 s after hero 1. A beam lasts 1.4 s, so the second
				// call comes at tt = 0.4 of the first beam. It resets heroTime2 and
				// isHero2MakeShot, which cuts that beam short and starts a new one with its own
				// hit.
				Globals.CreateDelayCall(this, "StartHeroShot2", 37.7f);
				// новая атака травы
				Globals.CreateDelayCall(this, "StartGrassAttack", 40.0f);
		}

		// Запуск огненной реактивки
		public void StartFireJet() {
				// Without fuel, the jet, the damage and the ammo decrement are skipped. The hero
				// shots and the regeneration below are still queued.
				if(ammoCopter1 > 0) {
						fireJet.Start(fireJet.startPoint.x, fireJet.startPoint.y,
						-10.0f, 13.0f, 58.0f, 5.0f, 2.0f, 1.0f / 60.0f, 10, 57.0f, 2.0f);
						isCopterShot = true;
						isCopterMakeShot = false;
						copterTime = Globals.frameStartTime;
						// After three successful calls this reaches 0, and later calls fail the
						// check above.
						ammoCopter1--;
						// Вызов повреждения травы большим уроном
						Globals.CreateDelayCall(this, "DamageGrassBig", 1.5f);
						// звук струи
						Globals.sounds.Play("fire");
				}
				// запуск выстрелов героев
				Globals.CreateDelayCall(this, "StartHeroShot1", 4.0f);		
				// Each jet call queues hero 1 at +4 s and hero 2 twice, at +4.7 s and +5.7 s, then
				// a regeneration at +7 s.
				Globals.CreateDelayCall(this, "StartHeroShot2", 4.7f);		
				Globals.CreateDelayCall(this, "StartHeroShot2", 5.7f);		
				// регенерация жизни героя 1
				Globals.CreateDelayCall(this, "RegenHero1", 7.0f);
		}

		// Запуск стрельбы героя1
		public void StartHeroShot1() {
	 			// Switches to the shooting pose. The beam itself waits 0.6 s from heroTime1 inside
	 			// DrawScreen.
	 			heroSprite1.ChangeCS(Globals.cSprites.cs["HeroGunShot1"]);
				isHero1Shot = true;
				isHero1MakeShot = false;
				heroTime1 = Globals.frameStartTime;
		}

		// Запуск стрельбы героя2
		public void StartHeroShot2() {
	 			heroSprite2.ChangeCS(Globals.cSprites.cs["HeroGunShot2"]);
				isHero2Shot = true;
				isHero2MakeShot = false;
				heroTime2 = Globals.frameStartTime;
		}

		// Повреждение травы большим уроном
		public void DamageGrassBig() {
				// Starts the 2.5 s heavy sway in DrawGrass, measured from bigGrassDamageTime.
				bigGrassDamageFlag = true;
				bigGrassDamageTime = Globals.frameStartTime;
				flyCaption.Add("-" + copterAttackAmount.ToString(),
						89.0f, 3.0f, -3.0f, -1.0f, -1.0f, 0);
				// 230 per jet hit. Three hits remove 690 of the 1150.
				hp -= copterAttackAmount;
				// звук разлетания травы
				Globals.sounds.Play("grass_damaged");
		}

		// Запуск атаки травы
		public void StartGrassAttack() {
				flag = true;
				// The sway runs until period2, 2 s from now. In DrawGrass, f is 0 at the start,
				// reaches 1 when √2 s remain, and returns to 0 at the end.
				period2 = Globals.frameStartTime + 2.0f;
 				// нанести урон вертолёту и двум героям
				Globals.CreateDelayCall(this, "DamageCopter", 0.30f);
				Globals.CreateDelayCall(this, "DamageHero1", 0.50f);
				// The hits land in the order hero 2 (0.25 s), copter (0.30 s), hero 1 (0.50 s).
				Globals.CreateDelayCall(this, "DamageHero2", 0.25f);
   			// вызов регенерации жизни оборонного орудия
				Globals.CreateDelayCall(this, "RegenHero1", 2.0f);
				// звук шипения травы
				Globals.sounds.Play("grass_attack");
		}

		// нанести урон вертолёту
		public void DamageCopter() {
				// The blink lasts 0.3 s. copterDamageFlag starts the 2 s shake in DrawScreen.
				copterSprite.SetBlink(Color.white, 0.30f);
				copterDamageFlag = true;
				copterDamageTime = Globals.frameStartTime;
				// Drawn 11 cells left of the jet start point.
				flyCaption.Add("-" + grassAttackCopterAmount.ToString(),
						fireJet.startPoint.x - 11.0f, fireJet.startPoint.y, -3.0f, -1.0f, -1.0f, 0);
				copterHP -= grassAttackCopterAmount;
		}

		// нанести урон герою 1
		public void DamageHero1() {
				heroSprite1.SetBlink(Color.white, 0.3f);
				boxSprite1.SetBlink(Color.white, 0.3f);
				heroDamageFlag1 = true;
				heroDamageTime1 = Globals.frameStartTime;
				// The caption sits beside box 1, where the HP bar and ammo text are also drawn.
				flyCaption.Add("-" + grassAttackHeroAmount1.ToString(),
						boxSprite1.x + 11.0f, boxSprite1.y - 1.0f, -3.0f, -1.0f, -1.0f, 0);
				heroHP1 -= grassAttackHeroAmount1;
		}

		// нанести урон герою 2
		public void DamageHero2() {
				heroSprite2.SetBlink(Color.white, 0.30f);
				boxSprite2.SetBlink(Color.white, 0.30f);
				heroDamageFlag2 = true;
				heroDamageTime2 = Globals.frameStartTime;
				flyCaption.Add("-" + grassAttackHeroAmount2.ToString(),
						boxSprite2.x + 11.0f, boxSprite2.y - 1.0f, -3.0f, -1.0f, -1.0f, 0);
				heroHP2 -= grassAttackHeroAmount2;
		}

		// регенерация жизни у героя 1, оборонительное орудие
		public void RegenHero1() {
				// Uses last argument 1, where damage captions use 0. The result is not compared
				// with heroMaxHP1.
				flyCaption.Add("+" + heroRegenAmount1.ToString(),
						boxSprite1.x + 11.0f, boxSprite1.y - 1.0f, -3.0f, -1.0f, -1.0f, 1);
				heroHP1 += heroRegenAmount1;
		}

		// нарисовать цепочки точек травы
		public void DrawGrass(float t, float dt) {
    	float a, c, d, e, f, g;
  	  Color col = color;
   	 
    	// f is the bend of all chains, and 0 means at rest. The three blocks below each overwrite
    	// f, so when several are active the later one wins, and heavy damage takes priority.
    	f = 0.0f;
    	if(flag) {
    			// Качание
    			if(t >= period2) {
    					flag = false;
    			} else {
    					// With r = period2 - t, f = sin(π·r²/4). At r = 2 it gives sin(π) = 0, at
    					// r = √2 it gives 1, and at r = 0 it gives 0.
    					f = Mathf.Sin(Mathf.PI * (period2 - t) * (period2 - t) * 0.25f);
    			}
    	}
    	// качание при малом поражении
    	if(smallGrassDamageFlag) {
    			if(t - smallGrassDamageTime > 0.7f) {
    					smallGrassDamageFlag = false;
    			} else {
    					// g runs from 0 to 1 over the 0.7 s light sway.
    					g = (t - smallGrassDamageTime) / 0.7f;
    					f = Mathf.Sin(g * 3.14159f) * (1.0f - g);
    					// Squaring and negating makes the bend point the other way. At g = 0.25:
    					// sin(π/4)·0.75 ≈ 0.53, so f ≈ -1.4·0.28 ≈ -0.39.
    					f *= -f * 1.4f;
    					// Brightens the grass. At g = 0.25 the colour is multiplied by about 1 +
    					// 0.53·4 ≈ 3.1, and it falls back to ×1 at g = 1.
    					col = color * (1.0f + Mathf.Sin(g * 3.14159f) * (1.0f - g) * 4.0f);
    			}
    	}
    	// качание при большом поражении
    	if(bigGrassDamageFlag) {
    			if(t - bigGrassDamageTime > 2.5f) {
    					bigGrassDamageFlag = false;
    			} else {
    					// The heavy sway lasts 2.5 s. Its (1 - g²) envelope fades slowly at first
    					// and then fast.
    					g = (t - bigGrassDamageTime) / 2.5f;
    					f = Mathf.Sin(4.0f * g * g * 3.14159f) * (1.0f - g * g);
    					f += Mathf.Sin(10.0f * Mathf.Sqrt(g) * 3.14159f) * 0.2f * (1.0f - g * g);
    					f *= -f * 0.7f;
    					// Only red is boosted, by up to 3, starting from col. col is either the
    					// base colour or the colour already brightened by the light sway.
    					col = new Color(col.r + Mathf.Sin(g * g * 3.14159f) * (1.0f - g * g) * 3.0f, col.g, col.b);
    			}
    	}
   	// The phase offset advances only while f is not zero.
   	floatParam1 += dt * f * 4.0f;
  
   	// рисуем все цепочки
    	int id;
    	for(int i = 0; i < v4.Count; i++) {
      	// точка начала цепочки
      	c = x + (i % 13) * 2 + i / 13;
        // For example, i = 14 gives c = x + 2 + 1 = 61 and d = y - 6 = 5. The starting angle
        // points upward (π/2) and leans by f times a row-dependent amount.
        d = y - (i / 13) * 6;
      	// начальный угол
      	a = Mathf.PI * 0.5f + 0.2f * Mathf.Sin(0.5f * t + 0.5f * i) * (1.0f - f) + f * Mathf.PI * (0.17f * (3 - i / 13));
      	// опорный номер
      	id = Mathf.FloorToInt(t * 10.0f + i * 777) % 16;
  			// рисуем все элементы цепочки
  			for(int j = 0; j < v4[i].Count; j++) {
	        // The direction builds up along the chain. Each element turns it by its own wobble,
	        // which is damped more for higher i as f grows. The bend term 0.5·easingQuad(f)·j is
	        // divided by the chain count v4.Count, not the element count.
	        a += v4[i][j].x * Mathf.Sin(v4[i][j].y * (t + floatParam1) + v4[i][j].z) * (1.0f - f * (0.5f + i * 0.05f)) + 
						0.5f * Globals.easingQuad(f) * j / v4.Count;
	        e = v4[i][j].w;
	        // Horizontal steps stretch by up to 2.5× at f = 1, while vertical steps keep length e.
	        c = c + (1.0f + 1.5f * f) * e * Mathf.Cos(a);
	        d = d + e * Mathf.Sin(a);
					// id = floor(t·10 + i·777) % 16 picks one element per chain to draw three
					// times brighter. It moves 10 elements per second. Brightness also rises with
					// j, from 1/16 to 1, and with the row: ×0.333, ×0.667 and ×1.0. The whole
					// grass shifts left by 10·f.
					Globals.RenderChr(title[j], c - f * 10.0f, d, 10.0f - 0.1f * j, col * ((float)(j + 1) / (float)v4[i].Count) * (0.333f + (i / 13) / 3.0f) * (j == id ? 3.0f : 1.0f));
  	    }
    	}
		}

		// поднять меню
		public void PushMenu(Button btn) {
				// Records this screen's id, the same 10 passed to the base constructor.
				Globals.menuFrom = 10;
				Debug.Log("Menu!");
		}

		// ретрит
		public void PushRetreat(Button btn) {
				Debug.Log("Retreat!");
		}

		// инвентарь
		public void PushInventory(Button btn) {
				Debug.Log("Inventory!");
		}

		// нарисовать текстовый экран
		public override void DrawScreen(float t, float dt) {
				// tt is reused for each hero's elapsed time and for each beam's time from its 0.6
				// s delay.
				float x1, y1, x2, y2, tt;
				// цвет строки заголовка
				Color col = Color.white;
				// подложка
				DrawBackEffect(t, dt);
				// заходим на следующий слой
				Globals.RenderNextLayer();
				// отобразим все предусмотренные спрайты
				DrawSprites(t, dt);
				// заходим на следующий слой
				Globals.RenderNextLayer();
				// отобразим траву
	 			DrawGrass(t, dt);
				// заходим на следующий слой
				Globals.RenderNextLayer();
				// показываем индикатор жизни
				Globals.DrawHP(86.0f, 2.0f, -3.0f, hp, HP);
    		// заходим на следующий слой
    		Globals.RenderNextLayer();
    		// если поражен вертолёт
    		if(copterDamageFlag) {
    				// The copter drifts up to 6 cells left at 1 s and back, while bobbing ±3
    				// vertically. At 2 s both offsets are zero again, which is when the flag
    				// clears.
    				copterSprite.y = copterSprite.crY + 3.0f * Mathf.Sin(Mathf.PI * (t - copterDamageTime) * 1.5f);
    				copterSprite.x = copterSprite.crX - 6 * Mathf.Sin(Mathf.PI * (t - copterDamageTime) * 0.5f);
    				if(t - copterDamageTime > 2.0f) {
    						copterDamageFlag = false;
    				}
    		}
    		// если поражен герой 1
    		if(heroDamageFlag1) {
    				tt = t - heroDamageTime1;
    				// Tilt decays by (1 - tt²), so it reaches 0 at tt = 1, when the flag clears.
    				// The box uses the same values so it moves with the hero.
    				heroSprite1.ax = 30.0f * Mathf.Sin(Mathf.PI * tt * 4.0f) * (1.0f - tt * tt);
    				heroSprite1.az = 12.0f * Mathf.Sin(Mathf.PI * tt * 2.0f) * (1.0f - tt * tt);
    				boxSprite1.ax = 30.0f * Mathf.Sin(Mathf.PI * tt * 4.0f) * (1.0f - tt * tt);
    				boxSprite1.az = 12.0f * Mathf.Sin(Mathf.PI * tt * 2.0f) * (1.0f - tt * tt);
    				if(tt > 1.0f) {
    						heroDamageFlag1 = false;
    				}
    		}
    		// если поражен герой 2
    		if(heroDamageFlag2) {
    				tt = t - heroDamageTime2;
    				heroSprite2.ax = 30.0f * Mathf.Sin(Mathf.PI * tt * 4.0f) * (1.0f - tt * tt);
    				heroSprite2.az = 12.0f * Mathf.Sin(Mathf.PI * tt * 2.0f) * (1.0f - tt * tt);
    				boxSprite2.ax = 30.0f * Mathf.Sin(Mathf.PI * tt * 4.0f) * (1.0f - tt * tt);
    				boxSprite2.az = 12.0f * Mathf.Sin(Mathf.PI * tt * 2.0f) * (1.0f - tt * tt);
    				if(tt > 1.0f) {
    						heroDamageFlag2 = false;
    				}
    		}
  	  // рисуем спрайт вертолёта
  	  copterSprite.Draw(t, null);
    	// рисуем спрайт ящиков
    	boxSprite1.Draw(t, null);
    	boxSprite2.Draw(t, null);
    	// заходим на следующий слой
    	Globals.RenderNextLayer(false);
    	// рисуем спрайты героев
    	heroSprite1.Draw(t, null);
    	heroSprite2.Draw(t, null);
    	// рисуем луч героя 1
			if(isHero1Shot) {
					// The beam runs from the gun tip to a fixed point (73, 14) on the grass.
					x1 = heroSprite1.x + 8.0f; y1 = heroSprite1.y - 1.0f;
  				x2 = 73.0f; y2 = 14.0f;
					// tt stays negative for 0.6 s after the shot. Then the beam shows white for
					// 0.1 s, magenta until 0.2, dim grey until 0.4, and dim grey with an extra
					// mode argument until 0.8.
					tt = t - heroTime1 - 0.6f;
					if(tt >= 0.0f) {
							if(tt <= 0.1f) {
									// белый огонь
				      	if(!isHero1MakeShot) {
				      		// This runs before isHero1MakeShot is set further down the same frame.
				      		// As a result, only the first visible frame gets the variant with the
				      		// fire arguments.
				      		Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
				      			Color.white, 0, 0, fire, 0.2f, 0.5f, 0.0f); 
				       	} else {
				        	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
				        		Color.white);         
				      	}
							} else if(tt <= 0.2f) {
		            // луч с огнём
				      	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
				      			Color.magenta * 0.6f); 
							} else if(tt <= 0.4f) {
		            // луч с огнём
				      	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
				      			Color.grey * 0.05f); 
							} else if(tt <= 0.8f) {
		            // луч с огнём
				      	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
				      			Color.grey * 0.05f, 1); 
							}
					}
					// The once-per-shot hit adds 48 fire dots within ±6 by ±4 cells of the target,
					// starts the light sway, removes 25 hp and uses one ammo.
					if(tt >= 0.0f && !isHero1MakeShot) {
							isHero1MakeShot = true;
							// проявление огня
							for(int i = 0; i < 48; i++) {
									fire.dots.Add(new Vector2(x2 + Globals.Range(-6.0f, 6.0f), y2 + Globals.Range(-4.0f, 4.0f)));
									fire.dotValues.Add(1.0f);
							}
							// качание при малом поражении
							smallGrassDamageFlag = true;
							smallGrassDamageTime = t;
							// коллбек по удару
							flyCaption.Add("-" + heroAttackAmount1.ToString(),
								89.0f, 3.0f, -3.0f, -1.0f, -1.0f, 0);
							hp -= heroAttackAmount1;
							ammoHero1--;
							// звук плазмы
							Globals.sounds.Play("shot_plazma");
					}
					// конец луча
					if(tt > 0.8f) {
							// The beam lasts 1.4 s in total from heroTime1.
							isHero1Shot = false;
					}
			}
    	// рисуем луч героя 2
			if(isHero2Shot) {
        x1 = heroSprite2.x + 8.0f; y1 = heroSprite2.y - 1.0f;
    		// Works like hero 1, with target (68, 10) and 20 damage per hit.
    		x2 = 68.0f; y2 = 10.0f;
				tt = t - heroTime2 - 0.6f;
				if(tt >= 0.0f) {
						if(tt <= 0.1f) {
								// белый огонь
			      	if(!isHero2MakeShot) {
			      		Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
			      			Color.white, 0, 0, fire, 0.2f, 0.5f, 0.0f); 
			       	} else {
			        	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
			        		Color.white);         
			      	}
						} else if(tt <= 0.2f) {
		          // луч с огнём
			      	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
			      			Color.magenta * 0.6f); 
						} else if(tt <= 0.4f) {
		          // луч с огнём
			      	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
			      		 	Color.grey * 0.05f); 
						} else if(tt <= 0.8f) {
		          // луч с огнём
			      	Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAZ",
			      		 	Color.grey * 0.05f, 1); 
						}
				}
				if(tt >= 0.0f && !isHero2MakeShot) {
						isHero2MakeShot = true;
						// проявление огня
						for(int i = 0; i < 48; i++) {
								fire.dots.Add(new Vector2(x2 + Globals.Range(-6.0f, 6.0f), y2 + Globals.Range(-4.0f, 4.0f)));
								fire.dotValues.Add(1.0f);
						}
						// качание при малом поражении
						smallGrassDamageFlag = true;
						smallGrassDamageTime = t;
						// коллбек по удару
						flyCaption.Add("-" + heroAttackAmount2.ToString(),
								89.0f, 3.0f, -3.0f, -1.0f, -1.0f, 0);
						hp -= heroAttackAmount2;
						ammoHero2--;
						// звук плазмы
						Globals.sounds.Play("shot_plazma");
				}
				// конец луча
				if(tt > 0.8f) {
						isHero2Shot = false;
				}
			}
    	// заходим на следующий слой
    	Globals.RenderNextLayer(false);
    	// рисуем огонь
    	fire.Draw(t, dt);
    	// заходим на следующий слой
    	Globals.RenderNextLayer(false);
    	// рисуем поток огненной реактивки
   	 	fireJet.Draw(t, dt);
  		// показываем индикатор жизни вертолёта
  		Globals.DrawHP(fireJet.startPoint.x - 13.0f, fireJet.startPoint.y - 2.0f, -3.0f, 
  				copterHP, copterMaxHP);
  	  // показываем индикатор жизни героя 1
  	  Globals.DrawHP(boxSprite1.x + 10.0f, boxSprite1.y - 3.0f, -3.0f, 
  			    heroHP1, heroMaxHP1); 
  	  // показываем индикатор жизни героя 2
  	  Globals.DrawHP(boxSprite2.x + 10.0f, boxSprite2.y - 3.0f, -3.0f, 
  			    heroHP2, heroMaxHP2);
  	  // состояние топлива у вертолёта
			Globals.RenderString("Fuel", fireJet.startPoint.x - 13.0f, fireJet.startPoint.y - 1.0f, -3.0f,
					Globals.HEX2Color("555555"));
			// The colon sits 4 cells after the start of "Fuel" and the value 5 cells after.
			Globals.RenderString(":", fireJet.startPoint.x - 13.0f + 4.0f, fireJet.startPoint.y - 1.0f, -3.0f,
					Globals.HEX2Color("222222"));
			Globals.RenderString(ammoCopter1.ToString(), fireJet.startPoint.x - 13.0f + 5.0f, fireJet.startPoint.y - 1.0f, -3.0f,
					Globals.HEX2Color("997744"));
			// The warning alternates between two colours. RoundToInt(t·1.4) changes parity about
			// every 0.71 s.
			if(ammoCopter1 == 0) {
					if(Mathf.RoundToInt(t * 1.4f) % 2 == 0)
					{
							col = Globals.HEX2Color("991100");
	  			} else {
	  					col = Globals.HEX2Color("181818");
	  			} 
    			Globals.RenderString("Refueling", fireJet.startPoint.x - 3.0f, fireJet.startPoint.y - 2.0f, -3.0f,
						col);
    			Globals.RenderString("required!", fireJet.startPoint.x - 3.0f, fireJet.startPoint.y - 3.0f, -3.0f,
						col);
  	  }
  	  // состояние боезапаса героя 1
			Globals.RenderString("Ammo", boxSprite1.x + 10.0f, boxSprite1.y - 2.0f, -3.0f,
					Globals.HEX2Color("555555"));
			// Uses the same layout as the fuel line, one row higher on box 1.
			Globals.RenderString(":", boxSprite1.x + 10.0f + 4.0f, boxSprite1.y - 2.0f, -3.0f,
					Globals.HEX2Color("222222"));
			Globals.RenderString(ammoHero1.ToString(), boxSprite1.x + 10.0f + 5.0f, boxSprite1.y - 2.0f, -3.0f,
					Globals.HEX2Color("997744"));
  	  // состояние боезапаса героя 2
			Globals.RenderString("Ammo", boxSprite2.x + 10.0f, boxSprite2.y - 2.0f, -3.0f,
					Globals.HEX2Color("555555"));
			Globals.RenderString(":", boxSprite2.x + 10.0f + 4.0f, boxSprite2.y - 2.0f, -3.0f,
					Globals.HEX2Color("222222"));
			Globals.RenderString(ammoHero2.ToString(), boxSprite2.x + 10.0f + 5.0f, boxSprite2.y - 2.0f, -3.0f,
					Globals.HEX2Color("997744"));
    	// эффекты у ящиков
			Globals.RenderString("+REGEN", boxSprite1.x + 10.0f, boxSprite1.y - 1.0f, -3.0f,
					Globals.HEX2Color("225588"));
			Globals.RenderString("+SHLD", boxSprite2.x + 10.0f, boxSprite2.y - 1.0f, -3.0f,
					Globals.HEX2Color("225588"));
			Globals.RenderString("+DOUBLE", boxSprite2.x + 10.0f, boxSprite2.y - 0.0f, -3.0f,
					Globals.HEX2Color("225588"));
    	// рисуем бегущую строку
    	flyCaption.Draw(t, dt);
  		// название локации в углу
			Globals.RenderString("Shrub Swamps", 42.0f, 28.0f, -4.0f, Globals.HEX2Color("ad58e4"), false);
   	  // имена и описания трав
			Globals.RenderString("Boss", 22.0f, 27.0f, -4.0f, Globals.HEX2Color("666666"));
			Globals.RenderString(":", 26.0f, 27.0f, -4.0f, Globals.HEX2Color("222222"));
			Globals.RenderString("Bush Junior", 27.0f, 27.0f, -4.0f, Globals.HEX2Color("666666"));
			Globals.RenderString("Next", 22.0f, 26.0f, -4.0f, Globals.HEX2Color("222222"));
			Globals.RenderString(":", 26.0f, 26.0f, -4.0f, Globals.HEX2Color("080808"));
			Globals.RenderString("Bush Senior (2500HP)", 27.0f, 26.0f, -4.0f, Globals.HEX2Color("222222"));
			Globals.RenderString("Next", 22.0f, 25.0f, -4.0f, Globals.HEX2Color("222222"));
			Globals.RenderString(":", 26.0f, 25.0f, -4.0f, Globals.HEX2Color("080808"));
			Globals.RenderString("???????", 27.0f, 25.0f, -4.0f, Globals.HEX2Color("222222"));
			// курсор босса
			bossCursorSprite.Draw(t, null);
    	// заходим на следующий слой
    	Globals.RenderNextLayer();
    	// отобразим надписи
    	DrawLabels(t, dt);
    	// заходим на следующий слой
    	Globals.RenderNextLayer();
    	// отобразим обрамление
    	DrawFrames(t, dt); 
    	// отобразим кнопки
    	DrawButtons(t, dt);
 		}

  	// вызов действий при уходе экрана
  	public override void OnLeaveScreen(int toScreenID) {
  			// очистить экран от бегущей строки
  			flyCaption.Clear();
 		}

}
