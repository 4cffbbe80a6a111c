/*
 * Runs one bubble-shaped boss in a turn-based battle. The constructor reads its stats from
 * ItemDatabase under "bossBubble", builds an eye sprite over a rotating 3D sphere, and ties
 * traceVec and traceShotVec to the sprite; captions, jets, heal beams and the selection frame all
 * read those two vectors. StartTurn either heals a weak ally or attacks the healthiest living
 * hero, then ends the turn through the BattleController. Attack, Heal, TakeDamage and Appear only
 * record a start time and raise a flag. Draw and DrawAttack turn the elapsed time into animation
 * each frame and clear each flag once its ratio reaches 1.
 */
using System;
using UnityEngine;

public class BossBubble : Boss {
public float distanceToHero;
/// <summary>
/// Start height for the rise-in. Appear resets it to -5, so this initial value matters only before
/// the first Appear.
/// </summary>
public float appearY = -4f;
//------------------------------------------------------------
//                  Constructor
//------------------------------------------------------------
public BossBubble(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0) : base(scr, 0, 6) { 
  x = xx; y = yy; z = zz;
  tag = tg;
  string bossName = "bossBubble";
  // All stats come from ItemDatabase rows keyed by bossName, so balance changes belong in that
  // data rather than in this code.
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
  bodySprite = new Sprite(Globals.cSprites.cs["BubbleEyes"], xx, yy, zz, true);
  bodySprite.rotated = true;
  bodySprite3D = new Sprite3D(xx + 3.5f, yy, 5);
  // Builds a 220-point sphere. The tag chooses one of two label strings, and both tags get the
  // same colour.
  bodySprite3D.GenerateSphere (220, 3, 3, 3, tag == 0 ? "Bu~bb.le'" : "Bu+b++le'", Globals.HEX2Color("006eff"));
  bodySprite3D.dRotVector = new Vector3(-25, -65, 0);
  bodySprite3D.lightVector = new Vector3(-2, 5, -3);
  bodySprite3D.rotFlag = true;
  // Corruption is switched on but starts at 0. TakeDamage and heal steps then set corruptCount
  // from the share of HP lost.
  bodySprite3D.corruptFlag = true;
  bodySprite3D.corruptCount = 0;
  bodySprite3D.corruptColor = Globals.HEX2Color("221108");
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
  // These vectors are tied to the sprite here. Later code reads traceVec for captions and the
  // timer, and traceShotVec for the jet origin, heal beams and the selection frame.
  bodySprite.SetTracePosition(2, 0, traceVec);
  bodySprite.SetTracePosition2(2, 0, traceShotVec);
  orderIconStr = "(>.<)";
  resSet = Globals.reses.LoadResSet ("bossBubble");
}
//------------------------
public override void Appear() {
  // The rise lasts about 1.33 s at the 0.75 rate. Draw adds an offset that starts at appearY - y
  // and shrinks to zero.
  appearTime = Globals.frameStartTime;
  appearY = -5;
  appearFlag = true;
  // Adds 100 fire dots in two layers. Both are centred 6.5 units right of x and spread by
  // RangeCirc scaled 10 by 6; the second layer sits 4 units higher at 0.7 intensity.
  for (int i = 0; i < 50; i++) {
    var c = Globals.RangeCirc ();
    fire.dots.Add (new Vector2 (x + 6.5f + 10 * c.Item1, appearY + 6 * c.Item2));
    fire.dotValues.Add (1f);
    fire.dots.Add (new Vector2 (x + 6.5f + 10 * c.Item1, appearY + 4 + 6 * c.Item2));
    fire.dotValues.Add (0.7f);
  }
  // Two more bursts of dots follow, at 0.15 s and at 0.3 s.
  Globals.CreateDelayCall(this, "AppearBubbles", 0.15f);
  Globals.CreateDelayCall(this, "AppearBubbles", 0.3f);
  Globals.sounds.Play ("bubble_appear");
}
//------------------------
public void AppearBubbles() {
  // Recomputes Draw's rise offset so each burst follows the body. At the 0.15 s call t = 0.1125
  // and (1 - t)² ≈ 0.79, so with y = 0 and appearY = -5 the dots centre near -3.9.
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
  // The index is read before RemoveAt, so flyToResesManager gets this boss before it leaves
  // screen.bosses.
  int p = screen.bosses.IndexOf (this);
  screen.flyToResesManager.StartByBoss (screen.bosses [p]);
  screen.bosses.RemoveAt (p);
  PING.RemoveBoss (screen.battleController, this);
  Globals.sounds.Play ("bubble_killed");
}
//------------------------
public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null) {
  // Captions are added before the HP check, so a killing blow still shows its damage.
  if (crit) screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1, -3, -1, -1, 0, true);
  screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3, -1, -1, 0);
  curHP -= HP;
  // A fatal hit goes straight to MakeDead and skips the blink, shake and corruption update.
  if (curHP <= 0) {
    MakeDead();
    return;
  }
  bodySprite.SetBlink (Color.white, 0.3f);
  damageFlag = true;
  damageTime = Globals.frameStartTime;
  // The float cast stops integer division. With 220 codes and 25 of 100 HP left, corruptCount =
  // round(220 × 0.75) = 165.
  bodySprite3D.corruptCount = Mathf.RoundToInt (bodySprite3D.codes.Count * (1 - (float)curHP / maxHP));
  Globals.sounds.Play ("bubble_damaged");
}
//------------------------
public override void ModeChangeStart(float t) {
  // Mode 0 restores the constructor's rotation and light. Any other mode spins the sphere
  // differently and shows the hiding caption.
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
  // attackFlag drives the pulse in Draw. DrawAttack clears it after 1.25 s.
  attackFlag = true;
  isShotMade = false;
  distanceToHero = Globals.rho(tHero.traceVec.x, tHero.traceVec.y, traceShotVec.x, traceShotVec.y);
  // The hit waits 0.028 s per unit of distance, so a hero 50 units away is hit 1.4 s after the jet
  // starts.
  Globals.CreateDelayCall(this, "MakeDamageToHero", 0.028f * distanceToHero);
  // The jet angle is the negative Vector2.Angle from the x axis to the hero offset, with dx
  // divided by 1.7 and dy flipped. Vector2.Angle is unsigned, so the result lies between 0 and
  // -180.
  fireJet.Start(traceShotVec.x, traceShotVec.y, -Vector2.Angle( new Vector2(1, 0), new Vector2((tHero.traceVec.x - traceShotVec.x) / 1.7f, traceShotVec.y - tHero.traceVec.y)), 5, 58, 5, 1.2f, 1/60f);
  Globals.sounds.Play ("bubble_attack");
}
//------------------------
public override void StartTurn(BattleController bc) {
  int minHP = -1;
  // Healing comes first: the first other boss at 15 HP or less is healed, and the turn ends
  // without an attack.
  for (int i = 0; i < bc.bosses.Count; i++) {
    if (bc.bosses [i] != (Boss)this && bc.bosses [i].curHP <= 15) {
      Heal (bc.bosses [i]);
      bc.EndTurn (2);
      return;
    }
  }
  if (bc.heroes.Count == 0) {
    bc.EndTurn(1);
    return;
  }
  // This local maxHP shadows the field. It holds the highest HP among living heroes, and minHP
  // holds that hero's index. Strict > keeps the earliest hero on ties, so HPs 30, 50, 50 pick
  // index 1.
  int maxHP = -1;
  minHP = 0;
  for (int i = 0; i < bc.heroes.Count; i++) {
    if (bc.heroes[i].aliveFlag && bc.heroes[i].curHP > maxHP) {
      maxHP = bc.heroes[i].curHP;
      minHP = i;
    }
  }
  // maxHP stays -1 only when no hero is alive; in that case a message is logged and the turn still
  // ends.
  if (maxHP >= 0) Attack(0, bc.heroes[minHP], 25);
  else Debug.Log("Big Bubble: No Alive Hero Found!");
  bc.EndTurn(2);
}
//------------------------
public override void Heal(Boss boss) {
  targetBoss = boss; 
  healFlag = true; 
  healTime = Globals.frameStartTime;
  // healStepTime 0 lets the first +3 step run on the first Draw. Draw's heal block also clears
  // healFlag.
  healStepTime = 0;
}
//------------------------------------------------------------
//---------------------- Draw
//------------------------------------------------------------
public override void Draw (float t, float dt) { 
  // Effect blocks run in this order: damage, attack, mode switching, heal. Where several are
  // active, a later block overrides scaleMod or colMod.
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
    // The offset eases out quadratically. At tRate 0.5 it is a quarter of its start, for example
    // -1.25 for y = 0 and appearY = -5.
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
    // The shake fades linearly to zero as dd reaches 1. The x wobble runs at twice the frequency
    // of the y wobble.
    bodySprite.ax = 30 * Mathf.Sin (dd * Mathf.PI * 8) * (1 - dd);
    bodySprite.ay = 30 * Mathf.Sin (dd * Mathf.PI * 4) * (1 - dd);
  }
  if (attackFlag) {
    float attRate = (t - attackTime) * 0.8f;
    scaleMod = 0.8f + 0.2f * Mathf.Cos (37.7f * attRate);
    // The curve 6.6·a·(1-a)² is zero at both ends and peaks near 0.98 at a = 1/3, which moves the
    // eyes about 1.96.
    attRate = 6.6f * attRate * (1 - attRate) * (1 - attRate);
    bodySprite.y = y - attRate * 2;
  }
  if (modeSwitchingFlag) {
    if (!attackFlag && !damageFlag) {
      if (modeChangeFlag) {
        // In mode 1 the body shrinks from 1.2 to 0.6 over modeChangeDur, and in other modes it
        // grows back. This is skipped during attack or damage so those animations keep their
        // scale.
        float ratio = (t - modeChangeTime) / modeChangeDur;
        if (mode == 1) scaleMod = 1.2f * (1 - ratio) + 0.6f * ratio;
        else scaleMod = 0.6f * (1 - ratio) + 1.2f * ratio;
      } else scaleMod = (mode == 1) ? 0.6f : 1.2f;
    }
  }
  if (healFlag) {
    float hrt = (t - healTime) * 0.5f;
    if (hrt >= 1.0f) {
      healFlag = false;
      hrt = 1f;
    }
    // The marker count rises and falls over the 2 s heal as round(hrt × 40), mirrored after 0.5
    // and capped at 10, which is reached at hrt 0.25.
    int mm = Mathf.RoundToInt (hrt < 0.5f ? hrt * 40 : (1 - hrt) * 40);
    if (mm > 10) mm = 10;
    for (int i = 0; i < mm; i++) {      
      // Markers sit 1/mm apart on the line to the target and slide forward with hrt, wrapping at
      // 1.
      float ht = ((hrt) + (float)i / mm) % 1;
      float hx = traceShotVec.x * (1 - ht) + targetBoss.traceShotVec.x * ht;
      float hy = traceShotVec.y * (1 - ht) + targetBoss.traceShotVec.y * ht;
      Globals.RenderChr (43, hx, hy, -5, Color.green);
      Globals.RenderChr (43, hx, hy + 1, -5, Color.green * 0.3f);
      Globals.RenderChr (43, hx + 1, hy + 1, -5, Color.green * 0.1f);
    }
    // Steps come 0.22 apart in hrt, so one heal gives about five +3 steps, around 15 HP. Each step
    // also refreshes the target's corruption.
    if (hrt > healStepTime) {
      healStepTime = hrt + 0.22f;
      screen.flyCaption.Add("+3", targetBoss.traceVec.x, targetBoss.traceVec.y, -3, -1, -1, 1);
      targetBoss.curHP += 3;
      targetBoss.bodySprite3D.corruptCount = Mathf.RoundToInt (targetBoss.bodySprite3D.codes.Count * (1 - (float)targetBoss.curHP / targetBoss.maxHP));
      Globals.sounds.Play("heal_one");
    }
    // Rounds mm down to an even number (7 becomes 6). At mm 10, colMod is 2.0 and scaleMod is
    // 0.75.
    mm /= 2;
    mm *= 2;
    colMod = 1 + mm * 0.1f;
    scaleMod = 1 - mm * 0.025f;
  }

  float sy = Mathf.Sin (7.6f * t);
  float cy = Mathf.Cos (7.6f* t);
  // colMod multiplies only the x scale.
  bodySprite3D.scaleVector.x = (1.1f - 0.07f * cy) * scaleMod * colMod;
  bodySprite3D.scaleVector.y = (1.1f - 0.07f * sy) * scaleMod;
  bodySprite3D.scaleVector.z = (1.1f - 0.07f * Mathf.Sin (7.6f* t + 0.7f)) * scaleMod;
  sy = Mathf.Sin (1.5f * t);
  cy = Mathf.Cos (2.5f * t);
  // The same sy and cy sway moves both the sphere and the eye sprite, so they stay together. dy
  // adds the rise offset.
  bodySprite3D.Update (t, dt, 0, 0, 0, sy, cy * 0.5f + dy);
  Globals.RenderNextLayer (true, false);
  bodySprite.x = x + sy;
  bodySprite.y = y + cy * 0.5f + dy;
  bodySprite.Draw (t);
  // frameCursorPos stores left x, top y, right z and bottom w around traceShotVec. The box is 12×6
  // for tag 0, 14×8 for tag 1 in mode 0, and 7×4 otherwise.
  if (tag == 0) {
    frameCursorPos.x = traceShotVec.x - 5;
    frameCursorPos.y = traceShotVec.y + 3;
    frameCursorPos.z = frameCursorPos.x + 12;
    frameCursorPos.w = frameCursorPos.y - 6;
  } else {
    if (mode == 0) {
      frameCursorPos.x = traceShotVec.x - 6;
      frameCursorPos.y = traceShotVec.y + 4;
      frameCursorPos.z = frameCursorPos.x + 14;
      frameCursorPos.w = frameCursorPos.y - 8;
    } else {
      frameCursorPos.x = traceShotVec.x - 3;
      frameCursorPos.y = traceShotVec.y + 2;
      frameCursorPos.z = frameCursorPos.x + 7;
      frameCursorPos.w = frameCursorPos.y - 4;
    }
  }
}
//------------------------
public void MakeDamageToHero() {
  // Runs through the delayed call set in Attack, not from DrawAttack.
  targetHero.TakeDamage(Calc.CalcBossToHeroDamage (this, targetHero));
  Globals.sounds.Play ("bomb_expl");
}
//------------------------
public override void DrawAttack (float t, float dt) {
  // At 1.25 s this only ends the attack and sprays 48 dots over an 8×4 area around the hero.
  if (attackFlag) {
    float attRate = (t - attackTime) * 0.8f;
    float herox = targetHero.traceVec.x;
    float heroy = targetHero.traceVec.y;
    if (attRate >= 1) {
      attackFlag = false;
      attackTime = t;
      for (int i = 0; i < 48; i++) {
        fire.dots.Add (new Vector2 (herox + Globals.Range (-4f, 4f), heroy + Globals.Range (-2f, 2f)));
        fire.dotValues.Add (1);
      }
    }
  }
}
//------------------------------------------------------------
//---------------------- DrawInfo
//------------------------------------------------------------
public override void DrawInfo (float t, float dt) { 
  // Tag 1 shifts the timer 2 units to the right.
  float dxx = tag == 0 ? 0 : 2;
  if (showSelectCursor) Globals.DrawCreatureCursor (frameCursorPos); 
  Globals.RenderNextLayer (false, false);
  // The remaining wait time and the total are both halved before drawing.
  if (waitTimerFlag)
    Globals.DrawTimerInfo (traceVec.x + 9 + dxx, traceVec.y + 5, -3, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime) * 0.5f, waitTimerDuration / 2);
  // The HP bar centres under the frame set by Draw, so Draw must run before DrawInfo.
  float hx = (frameCursorPos.x + frameCursorPos.z) * 0.5f;
  float hy = frameCursorPos.w - 1;
  Globals.DrawHP (hx - 2, hy, -3, curHP, maxHP);
}
//--------------------------
}
