/*
 * Runs a larger bubble boss that attacks by throwing a separate bubble sphere at a hero. Setup,
 * rise-in, damage, death and mode changes follow the same flag-and-start-time pattern as
 * BossBubble, with stats under "bossBubbleJack". StartTurn never heals and always attacks the
 * living hero with the most HP. Attack only starts a 2 s timeline. DrawAttack grows the bullet at
 * the boss for the first second, flies it to the hero in the next, then deals the damage and ends
 * the attack.
 */
using UnityEngine;

public class BossBubbleJack : Boss {
public float distanceToHero;
/// <summary>
/// The projectile sphere. DrawAttack sets its position and scale each frame.
/// </summary>
public Sprite3D bulletBubble3d;
/// <summary>
/// Appear resets this to -5 before each rise.
/// </summary>
public float appearY = -4f;
//------------------------------------------------------------
//                  Constructor
//------------------------------------------------------------
public BossBubbleJack(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0) : base(scr, 0, 7) { 
  x = xx; y = yy; z = zz;
  tag = tg;
  string bossName = "bossBubbleJack";
  SetHP(ItemDatabase.GetInt(bossName, "HP"));
  attackDamage = ItemDatabase.GetInt(bossName, "DMG");
  attackDamage2 = ItemDatabase.GetInt(bossName, "DMG_2");
  stepsToDamage2 = ItemDatabase.GetInt(bossName, "STEPS_2");
  vulnFactor = ItemDatabase.GetInt(bossName, "VULN_F");
  healHP = ItemDatabase.GetInt(bossName, "HEAL");
  ping = ItemDatabase.GetInt(bossName, "PING");
  pingCost = ItemDatabase.GetInt(bossName, "PING_COST");
  aimPower = ItemDatabase.GetInt(bossName, "AIM_PWR");
  //--------------------------------------
  currentPing = ping;
  // The eyes are placed one unit above the spawn point.
  bodySprite = new Sprite(Globals.cSprites.cs["BubbleJackEyes"], xx, yy + 1, zz, true);
  bodySprite.rotated = true;
  bodySprite3D = new Sprite3D(xx + 3.5f, yy, 5);
  // A 500-point sphere of size 5, then reshaped by Tweak1 with a second colour.
  bodySprite3D.GenerateSphere (500, 5, 5, 5, "Bu~bb.le'", Globals.HEX2Color("00aaff"));
  bodySprite3D.Tweak1 (5, 1.6f, 1.3f, Globals.HEX2Color("0055ff"), "Jack", true);
  bodySprite3D.dRotVector = new Vector3(-25, -65, 0);
  bodySprite3D.lightVector = new Vector3(-2, 5, -3);
  bodySprite3D.rotFlag = true;
  bodySprite3D.corruptFlag = true;
  bodySprite3D.corruptCount = 0;
  bodySprite3D.corruptColor = Globals.HEX2Color("221108");

  // The bullet starts at the origin with lighting off. Its scale stays unset until DrawAttack
  // runs.
  bulletBubble3d = new Sprite3D(0, 0, 0);
  bulletBubble3d.GenerateSphere(120, 2.5f, 2.5f, 2.5f, "BUBBLEbullet'", Globals.HEX2Color("0044ff"), false, 1);
  bulletBubble3d.dRotVector = new Vector3(-225, -65, 0);
  bulletBubble3d.lightFlag = false;
  bulletBubble3d.rotFlag = true;
  
  fire = f;
  fireJet = fj;
  flyCaption = fc;
  //------------------------
  if (tag == 1) {
    SetModeSwitching(2, 4f, 0.5f);
    Sprite3D.editor_on = true;
    for (int k = 0; k < 10; k++) {
      bodySprite3D.cursorPointID = Globals.Range (0, 220);
      bodySprite3D.ToggleEluminated();
      bodySprite3D.MakeLevelChange(2,1.15f);
    }
    Sprite3D.editor_on = false;
  }
  traceVec = new Vec2(0, 0);
  traceShotVec = new Vec2(0, 0);
  bodySprite.SetTracePosition(2, 0, traceVec);
  bodySprite.SetTracePosition2(2, 0, traceShotVec);
  orderIconStr = "(>.<)";
  resSet = Globals.reses.LoadResSet ("bossBubbleJack");
}
//------------------------
public override void Appear() {
  appearTime = Globals.frameStartTime;
  appearY = -5;
  appearFlag = true;
  // Two layers of 50 dots each, plus delayed bursts at 0.15 s and 0.3 s.
  for (int i = 0; i < 50; i++) {
    var c = Globals.RangeCirc ();
    fire.dots.Add (new Vector2 (x + 6.5f + 10 * c.Item1, appearY + 6 * c.Item2));
    fire.dotValues.Add (1f);
    fire.dots.Add (new Vector2 (x + 6.5f + 10 * c.Item1, appearY + 4 + 6 * c.Item2));
    fire.dotValues.Add (0.7f);
  }
  Globals.CreateDelayCall(this, "AppearBubbles", 0.15f);
  Globals.CreateDelayCall(this, "AppearBubbles", 0.3f);
  Globals.sounds.Play ("bubble_appear");
}
//------------------------
public void AppearBubbles() {
  // Uses the same rise offset as Draw, so delayed bursts appear at the body's current height.
  float t = (Globals.frameStartTime - appearTime) * 0.75f;
  float dyy = (appearY - y) * (1 - t) * (1 - t);
  for (int i = 0; i < 50; i++) {
    var c = Globals.RangeCirc ();
    fire.dots.Add (new Vector2 (x + 6.5f + 10 * c.Item1, y + dyy + 6 * c.Item2));
    fire.dotValues.Add (1f);
  }
}
//------------------------
public override void MakeDead() {
  iAmDead = true;
  // The index is looked up first, so the reward flight starts with this boss before it is removed.
  int p = screen.bosses.IndexOf (this);
  screen.flyToResesManager.StartByBoss (screen.bosses [p]);
  screen.bosses.RemoveAt (p);
  PING.RemoveBoss (screen.battleController, this);
  Globals.sounds.Play ("bubble_killed");
}
//------------------------
public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null) {
  if (crit) screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1, -3, -1, -1, 0, true);
  screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3, -1, -1, 0);
  // Captions come first; a fatal hit then stops at MakeDead.
  curHP -= HP;
  if (curHP <= 0) {
    MakeDead();
    return;
  }
  bodySprite.SetBlink (Color.white, 0.3f);
  damageFlag = true;
  damageTime = Globals.frameStartTime;
  // corruptCount matches the share of HP lost, so at half HP half the codes are corrupted.
  bodySprite3D.corruptCount = Mathf.RoundToInt (bodySprite3D.codes.Count * (1 - (float)curHP / maxHP));
  Globals.sounds.Play ("bubble_damaged");
}
//------------------------
public override void ModeChangeStart(float t) {
  // Mode 0 returns to the constructor's spin and light. Other modes show the hiding caption.
  if (mode == 0) {
    bodySprite3D.dRotVector = new Vector3(-25, -65, 0);
    bodySprite3D.lightVector = new Vector3(-2, 5, -3);
    Globals.sounds.Play("unhiding");
  } else {
    bodySprite3D.dRotVector = new Vector3(-150, 0, 0);
    bodySprite3D.lightVector = new Vector3(5, 5, -3);
    screen.flyCaption.Add(Globals.S("bossHiding"), traceVec.x, traceVec.y, -3, -1, -1, 1, true);
    Globals.sounds.Play("hiding");
  }
}
//------------------------
public override void Attack(int aType, Hero tHero, int aDamage) {
  targetHero = tHero;
  attackDamageAct = aDamage;
  attackType = aType;
  attackTime = Globals.frameStartTime;
  // No delayed hit is scheduled: DrawAttack deals the damage when the 2 s throw ends.
  attackFlag = true;
  isShotMade = false;
  distanceToHero = Globals.rho(tHero.traceVec.x, tHero.traceVec.y, traceShotVec.x, traceShotVec.y);
  Globals.sounds.Play ("fullBubble");
  // The throw sound waits 1 s, the moment DrawAttack switches from growing the bullet to flying
  // it.
  Globals.CreateDelayCall(Globals.sounds, "Play", 1, "throwBubble", false);
}
//------------------------
public override void StartTurn(BattleController bc) {
  // There is no heal branch. The turn ends with 1 when there are no heroes, otherwise with 2.5
  // after the attack.
  if (bc.heroes.Count == 0) {
    bc.EndTurn(1);
    return;
  }
  // The local maxHP tracks the highest living hero HP and minHP holds its index; the first of
  // equal heroes wins.
  int maxHP = -1;
  int minHP = 0;
  for (int i = 0; i < bc.heroes.Count; i++) {
    if (bc.heroes[i].aliveFlag && bc.heroes[i].curHP > maxHP) {
      maxHP = bc.heroes[i].curHP;
      minHP = i;
    }
  }
  if (maxHP >= 0) Attack(0, bc.heroes[minHP], 25);
  else Debug.Log("Bubble Jack: No Alive Hero Found!");
  bc.EndTurn(2.5f);
}
//------------------------
//------------------------------------------------------------
//---------------------- Draw
//------------------------------------------------------------
public override void Draw (float t, float dt) {
  float dy = 0;
  float scaleMod = 1, colMod = 1;
  if (modeSwitchingFlag) UpdateModesSwitching (t, dt);
  bodySprite.x = x;
  bodySprite.y = y;
  if (appearFlag) {
    float tRate = (t - appearTime) * 0.75f;
    if (tRate >= 1f) {
      appearFlag = false;
      tRate = 1f;
    }
    dy = (appearY - y) * (1 - tRate) * (1 - tRate);
  }
  if (damageFlag) {
    float dd = (t - damageTime) * 0.75f;
    if (dd >= 1.0f) {
      damageFlag = false;
      dd = 1f;
    }
    colMod = 0.3f + 0.7f * Globals.easingBounce (dd);
    scaleMod = 2.0f - Globals.easingBounce (dd);
    bodySprite.ax = 30 * Mathf.Sin (dd * Mathf.PI * 8) * (1 - dd);
    bodySprite.ay = 30 * Mathf.Sin (dd * Mathf.PI * 4) * (1 - dd);
  }
  if (attackFlag) {
    // At rate 0.5 the attack lasts 2 s. The body shrinks from 1 to 0.5 while the bullet grows,
    // then wobbles between 0.6 and 1.0 while it flies.
    float attRate = (t - attackTime) * 0.5f;
    if (attRate < 0.5f) scaleMod = 1 - attRate;
    else scaleMod = 0.8f + 0.2f * Mathf.Cos (20 * attRate);
    // The hop peaks near 0.98 at a = 1/3, about 0.67 s in.
    attRate = 6.6f * attRate * (1 - attRate) * (1 - attRate);
    bodySprite.y = y - attRate * 2;
  }
  float sy = Mathf.Sin (7.6f * t);
  float cy = Mathf.Cos (7.6f* t);
  bodySprite3D.scaleVector.x = (1.1f - 0.07f * cy) * scaleMod * colMod;
  bodySprite3D.scaleVector.y = (1.1f - 0.07f * sy) * scaleMod;
  bodySprite3D.scaleVector.z = (1.1f - 0.07f * Mathf.Sin (7.6f* t + 0.7f)) * scaleMod;
  sy = Mathf.Sin (1.5f * t);
  cy = Mathf.Cos (2.5f * t);
  bodySprite3D.Update (t, dt, 0, 0, 0, sy, cy * 0.5f + dy);
  Globals.RenderNextLayer (true, false);
  bodySprite.x = x + sy;
  bodySprite.y = y + cy * 0.5f + dy;
  bodySprite.Draw (t);
    // The frame is 26 wide and 12 tall around traceShotVec, whatever the tag or mode.
    frameCursorPos.x = traceShotVec.x - 12;
    frameCursorPos.y = traceShotVec.y + 6;
    frameCursorPos.z = frameCursorPos.x + 26;
    frameCursorPos.w = frameCursorPos.y - 12;
}
//------------------------
public void MakeDamageToHero() {
  targetHero.TakeDamage(Calc.CalcBossToHeroDamage (this, targetHero));
  // Called from DrawAttack at the end of the throw. Besides the damage, it sets the hero's
  // lagFlag.
  targetHero.lagFlag = true;
  Globals.sounds.Play ("bomb_expl");
}
//------------------------
public override void DrawAttack (float t, float dt) {
  if (attackFlag) {
    float attRate = (t - attackTime) * 0.5f;
    // The bullet launches 4 units left of traceShotVec and flies to the hero's traceVec.
    float bossx = traceShotVec.x - 4;
    float bossy = traceShotVec.y + 0;
    float herox = targetHero.traceVec.x;
    float heroy = targetHero.traceVec.y;
    float angle, speed;
    // On the last frame the rate is clamped to 1, damage is dealt, and 64 dots spray over a 12×8
    // area. The branch below then puts the bullet on the hero with zero speed and angle.
    if (attRate >= 1) {
      attRate = 1;
      attackFlag = false;
      attackTime = t;
      MakeDamageToHero();
      for (int i = 0; i < 64; i++) {
        fire.dots.Add(new Vector2(herox + Globals.Range(-6f, 6f), heroy + Globals.Range(-4f, 4f)));
        fire.dotValues.Add(1);
      }
    }
    if (attRate < 0.5f) {
      // In the first half, a local 0-to-1 rate sets the bullet scale directly. Its ease-out then
      // raises speed to 13 and angle to 6 while the bullet stays at the boss.
      attRate *= 2;
      bulletBubble3d.scaleVector.x = attRate;
      bulletBubble3d.scaleVector.y = attRate;
      bulletBubble3d.scaleVector.z = attRate;
      attRate = 1 - (1 - attRate) * (1 - attRate);
      speed = attRate * 13;
      angle = attRate * 6;
      bulletBubble3d.x = bossx;
      bulletBubble3d.y = bossy;
    } else {
      // In the second half, the bullet moves from boss to hero on a squared ease-in. At attRate
      // 0.75 the local rate is 0.5, squared to 0.25: a quarter of the way, with speed 9.75 and
      // angle 4.5.
      attRate = 2 * (attRate - 0.5f);
      attRate *= attRate;
      bulletBubble3d.x = attRate * herox + (1 - attRate) * bossx;
      bulletBubble3d.y = attRate * heroy + (1 - attRate) * bossy;
      speed = (1 - attRate) * 13;
      angle = (1 - attRate) * 6;
    }
    bulletBubble3d.Update(t, dt, 0, 0, 0, speed, angle, 0);
  }
}
//------------------------------------------------------------
//---------------------- DrawInfo
//------------------------------------------------------------
public override void DrawInfo (float t, float dt) { 
  // The HP bar centres on frameCursorPos from Draw, and tag 1 moves the timer 2 units to the
  // right.
  float dxx = tag == 0 ? 0 : 2;
  if (showSelectCursor) Globals.DrawCreatureCursor (frameCursorPos); 
  Globals.RenderNextLayer (false, false);
  // The remaining time and the total are both halved before drawing.
  if (waitTimerFlag)
    Globals.DrawTimerInfo (traceVec.x + 9 + dxx, traceVec.y + 5, -3, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime) * 0.5f, waitTimerDuration / 2);
  float hx = (frameCursorPos.x + frameCursorPos.z) * 0.5f;
  float hy = frameCursorPos.w - 1;
  Globals.DrawHP (hx - 2, hy, -3, curHP, maxHP);
}
//--------------------------
}
