/*
 * Models one playable hero. It can draw itself with one of three sprite sets chosen by the current
 * screen ID, take damage and healing, and play timed blaster and grenade attacks. Create builds a
 * hero from ItemDatabase entries and sprite assets. SelectBody then picks the sprite set for a
 * screen and binds traceVec and traceShotVec to it, and the rest of the code measures shot
 * origins, hit points and captions from those vectors. DrawLight writes the drawn offset xx, yy
 * and the damage shake, and Draw places the body from them. Attack stores the attack parameters
 * that DrawAttack plays out frame by frame. TakeDamage, TakeHeal, MakeOff and MakeAlive keep
 * curHP, aliveFlag and the shown CS in step.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class HeroCharacter : Hero
{
	/// <summary>
	/// Subtype codes stored in subType and compared throughout. Only charMisha and charYana get
	/// body sprites, light, motion and attack poses in this class; charSeba and charDemid mostly
	/// fall through to empty cases.
	/// </summary>
	public const int		charMisha		= 1;
	public const int		charYana		= 2;
	public const int		charSeba		= 3;
	public const int		charDemid		= 4;

	/// <summary>
	/// Attack type codes passed to Attack and kept in attackType. DrawAttack animates atkBlaster
	/// and atkGrenade; atkNative reaches the default case and draws nothing.
	/// </summary>
	public const int		atkBlaster		= 1;
	public const int		atkGrenade		= 2;
	public const int		atkNative		= 3;

	/// <summary>
	/// Drawn position: x, y plus the bob and knockback offsets. DrawLight writes these each frame
	/// and Draw reads them, so until DrawLight runs they hold their last values.
	/// </summary>
	public float			xx, yy;

 	/// <summary>
 	/// Phase added to the bob sines. Create sets it to 2 for charMisha and 0 for charYana, so their
 	/// bobbing is offset.
 	/// </summary>
 	public float			phMoto;
	/// <summary>
	/// Vertical offset added to the moto body when drawn. Create sets it to bodyMotoCS.rows - 5.
	/// </summary>
	public float			bodyMotoDY;

 	/// <summary>
 	/// Moto-set poses (idle, shot, throw, shield, knocked out), used on screen 11 by SelectBody,
 	/// Attack, Shield, UnShield and MakeOff.
 	/// </summary>
 	public CS				bodyMotoCS, shotMotoCS, throwMotoCS, shieldMotoCS, offMotoCS;
 	public Sprite			bodyMotoSprite;
	/// <summary>
	/// Characters drawn around each moto wheel. Draw picks one by the point's angle and draws index
	/// 4 in a lighter grey.
	/// </summary>
	public string			sMotoWheel		= "lOn#*WHee";

 	/// <summary>
 	/// Box-set poses, used on screen 19.
 	/// </summary>
 	public CS				bodyBoxCS, shotBoxCS, throwBoxCS, offBoxCS;
 	public Sprite			bodyBoxSprite;

	/// <summary>
	/// Stand-set poses, shared by screens 26 and 30.
	/// </summary>
	public CS				bodyStandCS, shotStandCS, throwStandCS, offStandCS;
	public Sprite			bodyStandSprite;

	/// <summary>
	/// Holds the body CS that was on screen when the hero was knocked out, or the idle CS of the new
	/// sprite set when SelectBody changes scenes while knocked out. MakeAlive puts it back,
	/// so a revived hero returns to the pose it had and not to the idle pose.
	/// </summary>
	public CS				saveBodyCS;

	/// <summary>
	/// grenadeSprite flies from the Attack call until landing. grenadeBoomSprite is enabled at
	/// impact and hidden by DelayedFire3 0.25 s later.
	/// </summary>
	public Sprite			grenadeSprite, grenadeBoomSprite;
	public bool				hasGrenade;

	/// <summary>
	/// The mod flags drive DrawMod, and the times mark when each mod started its blink. modShield
	/// also makes TakeDamage use CalcShieldCoverBlock with shieldingCartridge instead of the hero's
	/// own cartridge.
	/// </summary>
	public bool				modAim, modShield;
	public float			modAimTime, modShieldTime;
	public Cartridge		shieldingCartridge;
	/// <summary>
	/// Count printed between brackets on the shield line in DrawMod.
	/// </summary>
	public int				coverTillPing;

	/// <summary>
	/// Normal, non-blinking colour of the mod lines, set in the constructor.
	/// </summary>
	Color					modColor;

	/// <summary>
	/// Set by Attack; makes the attack always hit and overrides its damage. The grenade path clears
	/// it once its explosion is resolved.
	/// </summary>
	bool					attackKillAllFlag;

	/// <summary>
	/// Sets only subtype and position and passes HP and 1 to Hero. Sprites, trace vectors and stats
	/// stay unset until Create fills them, and Create overwrites curHP with maxHP.
	/// </summary>
	public HeroCharacter(int sType, int HP, float xx, float yy, float zz) : base(HP, 1)
	{
		subType				= sType;
		this.x				= xx;
		this.y				= yy;
		this.z				= zz;

		modColor			= Globals.HEX2Color("225588");
	}

	/// <summary>
	/// Switches the hero to the sprite set for screen sid. It rebinds the trace vectors and sets
	/// bodySprite, then sets aliveFlag and the pose from curHP. For an ID other than 11, 19, 26 or
	/// 30, only curBodyOwnerID changes.
	/// </summary>
	public override void SelectBody(int sid)
	{
		curBodyOwnerID		= sid;

		switch(sid)
		{
		case 11:
			// The two points read from the chosen sprite drive traceVec (where hits land) and
			// traceShotVec (where shots and captions start). Each set uses its own offsets, so
			// both vectors must be rebound whenever bodySprite changes.
			bodyMotoSprite.SetTracePosition(10, 4, traceVec);
			bodyMotoSprite.SetTracePosition2(11, 2, traceShotVec);
			bodySprite		= bodyMotoSprite;

			// aliveFlag is rederived from curHP here because the hero can enter a new scene while
			// knocked out.
			if(curHP > 0)
			{
				aliveFlag	= true;
				bodySprite.ChangeCS(bodyMotoCS);
			}
			else
			{
				aliveFlag	= false;
				saveBodyCS	= bodyMotoCS;
				bodySprite.ChangeCS(offMotoCS);
			}
			break;
		case 19:
			bodyBoxSprite.SetTracePosition(6, 2, traceVec);
			bodyBoxSprite.SetTracePosition2(6, 2, traceShotVec);
			bodySprite		= bodyBoxSprite;

			if(curHP > 0)
			{
				aliveFlag	= true;
				bodySprite.ChangeCS(bodyBoxCS);
			}
			else
			{
				aliveFlag	= false;
				saveBodyCS	= bodyBoxCS;
				bodySprite.ChangeCS(offBoxCS);
			}
			break;
		case 26:
		// Screens 26 and 30 share the stand set and its trace offsets.
		case 30:
			bodyStandSprite.SetTracePosition(3, 2, traceVec);
			bodyStandSprite.SetTracePosition2(3, 2, traceShotVec);
			bodySprite		= bodyStandSprite;

			if(curHP > 0)
			{
				aliveFlag	= true;
				bodySprite.ChangeCS(bodyStandCS);
			}
			else
			{
				aliveFlag	= false;
				saveBodyCS	= bodyStandCS;
				bodySprite.ChangeCS(offStandCS);
			}
			break;
		}
	}

	/// <summary>
	/// Knocks the hero out: curHP is forced to 0 even when damage took it below zero (-7 becomes
	/// 0). The current pose is saved and the off pose for curBodyOwnerID is shown. With an unlisted
	/// owner ID, only the state changes and the pose stays.
	/// </summary>
	public void MakeOff()
	{
		curHP				= 0;
		aliveFlag			= false;

		// The pose is saved before ChangeCS; afterwards bodySprite.cs would already be the off
		// pose and MakeAlive would restore that.
		saveBodyCS			= bodySprite.cs;

		switch(curBodyOwnerID)
		{
		case 11:
			bodySprite.ChangeCS(offMotoCS);
			break;
		case 19:
			bodySprite.ChangeCS(offBoxCS);
			break;
		case 26:
			bodySprite.ChangeCS(offStandCS);
			break;
		case 30:
			bodySprite.ChangeCS(offStandCS);
			break;
		}
	}

	/// <summary>
	/// Only flips aliveFlag and the pose and leaves curHP alone, so callers raise curHP first, as
	/// TakeHeal does. If saveBodyCS is null, the off pose stays on screen.
	/// </summary>
	public void MakeAlive()
	{
		aliveFlag			= true;

		if(saveBodyCS != null)
			bodySprite.ChangeCS(saveBodyCS);
	}

	public override void TakeDamage(int HP)
	{
		// Zero damage means a miss: it shows a miss caption and returns before any blink, HP
		// change or knockback.
		if(HP == 0)
		{
			screen.flyCaption.Add(Globals.S("lblMiss"), traceShotVec.x, traceShotVec.y, -3.0f, -1.0f, -1, 2, true);
			return;
		}

		bodySprite.SetBlink(Color.white, 0.3f);

		int HP1				= 0;
		int pcBlock			= 0;

		// The block percentage comes from the shield mod's covering cartridge when modShield is
		// on, otherwise from the hero's cartridge if its category is 0, otherwise it stays 0.
		if(modShield)
			pcBlock				= Calc.CalcShieldCoverBlock(this, shieldingCartridge);
		else if((cartridge != null) && (cartridge.category == 0))
			pcBlock				= Calc.CalcShieldBlock(this, cartridge);

		// Blocked part, rounded. For example, HP 37 with pcBlock 25 gives 9.25, which rounds to 9;
		// HP2 is then 28 and the caption reads "-28 [+9]". With pcBlock 0 it reads just "-37".
		HP1					= Mathf.RoundToInt(0.01f * pcBlock * HP);

		int HP2				= HP - HP1;
 
		screen.flyCaption.Add("-" + HP2 + (HP1 == 0 ? "" : " [+" + HP1 + "]"), traceShotVec.x, traceShotVec.y, -3.0f, -1.0f, -1, 0, false);

		// curHP may go negative here; MakeOff below resets it to 0.
		curHP				-= HP2;

		// Damage actually taken is stored in the cartridge, capped by CalcShieldAttack. With a cap
		// of 20, an accumulated 15 and HP2 8, the sum 23 is cut back to 20.
		if(cartridge != null)
		{
			int maxD				= Calc.CalcShieldAttack(this, cartridge);

			cartridge.attackDamageAccumulated += HP2;

			if(cartridge.attackDamageAccumulated > maxD)
				cartridge.attackDamageAccumulated = maxD;
		}

		if(curHP <= 0)
			MakeOff();

		// Starts the knockback and shake that DrawLight plays from damageTime.
		damageFlag			= true;
		damageTime			= Globals.frameStartTime;
	}

	/// <summary>
	/// Adds HP up to maxHP and revives the hero if curHP is now positive. The healer's experience
	/// uses the requested HP, not the amount gained after clamping: healing 10 at 95 of 100 still
	/// credits 10.
	/// </summary>
	public override void TakeHeal(int HP, Hero fromHero)
	{
		curHP				+= HP;
		if(curHP > maxHP)
			curHP = maxHP;

		boolHealTaked		= true;

		if((curHP > 0) && !aliveFlag)
			MakeAlive();

		if(fromHero != null)
			Calc.AddExp(fromHero, HP);
	}

	/// <summary>
	/// Computes xx, yy and the damage shake for charMisha and charYana; the other subtypes keep
	/// their old xx, yy. On screen 11 it also adds the moto lights. The bob is two sines: ±1.5 in x
	/// and ±0.75 in y.
	/// </summary>
	public override void DrawLight(float t, float dt)
	{
		float tq;

		switch(subType)
		{
		case charMisha:
		case charYana:
			if(Globals.curScreenID == 11)
			{
				xx					= x + 1.5f * Mathf.Sin(t * 0.37f + phMoto);
				yy					= y + 0.75f * Mathf.Sin(t * 0.8f + phMoto);

				if(damageFlag)
				{
					// The knockback lasts 2 s, since tq = elapsed × 0.5 reaches 1 at 2 s. At that
					// point it clamps and clears damageFlag.
					tq					= (t - damageTime) * 0.5f;
					if(tq >= 1.0f)
					{
						tq					= 1.0f;
						damageFlag			= false;
					}

					// The push-back follows tq(1 - tq)² scaled by 26.4. It peaks at tq = 1/3 with
					// about 3.9 units (26.4 × 0.148) and is back to 0 at tq = 1.
					xx					-= 1.65f * 4.0f * tq * (1.0f - tq) * (1.0f - tq) * 4.0f;

					// Rotation shake with 8 and 4 cycles over the 2 s, fading by (1 - tq). On the
					// final frame tq is 1, so both are written as 0 and the sprite ends level.
					bodySprite.ax		= 30.0f * Mathf.Sin(8.0f * 2.0f * 3.1415927f * tq) * (1.0f - tq);
					bodySprite.ay		= 20.0f * Mathf.Sin(4.0f * 2.0f * 3.1415927f * tq) * (1.0f - tq);
				}

				// Three lights at fixed offsets from xx, yy, so they follow the bob and knockback;
				// only the first is flagged true.
				Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, xx + 7.0f, yy + 1.0f, 20.0f, 45.0f + 50.0f, 14.0f, 0.05f, new Color(0.1f, 0.5f, 0.5f), true, 1.7f);
				Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, xx + 39.0f, yy + 0.0f, 2.0f, 0.0f, 0.0f, 0.0f, new Color(0.5f, 0.9f, 0.9f), false, 4.0f, 0.5f);
				Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, xx - 13.0f, yy - 1.0f, 2.0f, 0.0f, 0.0f, 0.0f, new Color(0.6f, 0.0f, 0.0f), false, 4.0f);
			}
			else if(Globals.curScreenID == 19)
			{
				xx					= x;
				yy					= y;

				if(damageFlag)
				{
					tq					= (t - damageTime) * 0.5f;
					if(tq >= 1.0f)
					{
						tq					= 1.0f;
						damageFlag			= false;
					}

					// Same curve with scale 22.4, so the peak push is about 3.3 units at tq = 1/3.
					// There is no bob, so xx, yy start from x, y.
					xx					-= 5.6f * tq * (1.0f - tq) * (1.0f - tq) * 4.0f;

					// These screens shake ax and az instead of ax and ay.
					bodySprite.ax		= 20.0f * Mathf.Sin(8.0f * 2.0f * 3.1415927f * tq) * (1.0f - tq);
					bodySprite.az		= 10.0f * Mathf.Sin(4.0f * 2.0f * 3.1415927f * tq) * (1.0f - tq);
				}
			}
			else if((Globals.curScreenID == 26) || (Globals.curScreenID == 30))
			{
				xx					= x;
				yy					= y;

				if(damageFlag)
				{
					tq					= (t - damageTime) * 0.5f;
					if(tq >= 1.0f)
					{
						tq					= 1.0f;
						damageFlag			= false;
					}

					xx					-= 5.6f * tq * (1.0f - tq) * (1.0f - tq) * 4.0f;

					bodySprite.ax		= 20.0f * Mathf.Sin(8.0f * 2.0f * 3.1415927f * tq) * (1.0f - tq);
					bodySprite.az		= 10.0f * Mathf.Sin(4.0f * 2.0f * 3.1415927f * tq) * (1.0f - tq);
				}
			}
			break;
		case charSeba:
		case charDemid:
			break;
		}
	}

	/// <summary>
	/// Shield and UnShield change the pose only on screen 11. UnShield always returns to the idle
	/// moto pose, whatever pose came before the shield.
	/// </summary>
	public void Shield()
	{
		if(Globals.curScreenID == 11)
			bodySprite.ChangeCS(shieldMotoCS);
	}

	public void UnShield()
	{
		if(Globals.curScreenID == 11)
			bodySprite.ChangeCS(bodyMotoCS);
	}

	/// <summary>
	/// Records a new attack for DrawAttack to play and sets the throw or shot pose. A negative
	/// aDamage marks a critical hit: -12 becomes damage 12 with attackCrit true.
	/// </summary>
	public override void Attack(int aType, Boss tBoss, int aDamage, bool isMiss = false, float dx = 0.0f, float dy = 0.0f, float r = 0.0f, Thing th = null, bool killAllFlag = false)
	{
		targetBoss			= tBoss;

		attackDamage		= Mathf.Abs(aDamage);
		attackCrit			= (aDamage < 0);

		attackType			= aType;
		attackTime			= Globals.frameStartTime;
		attackFlag			= true;
		attackPostFlag		= false;
		isShotMade			= false;
		attackIsMissFlag	= isMiss;
		attackThing			= th;
		attackKillAllFlag	= killAllFlag;
		attackDX			= dx;
		attackDY			= dy;
		attackR				= r;

		// A kill-all attack can't miss and deals 15 on the blaster path; the grenade path later
		// replaces this with 100.
		if(attackKillAllFlag)
		{
			attackIsMissFlag = false;
			attackDamage = 15;
		}

		// missCount counts consecutive misses and resets on any hit.
		if(attackIsMissFlag)
			missCount++;
		else
			missCount = 0;

		switch(subType)
		{
		case charMisha:
		case charYana:
			if(Globals.curScreenID == 11)
			{
				// DrawAttack waits attackDelay seconds after attackTime before the shot or flight
				// starts. The blaster waits 0.35 s on screen 11 and 0.75 s elsewhere.
				if(aType == atkBlaster)
				{
					attackDelay			= 0.35f;
					bodySprite.ChangeCS(shotMotoCS);
				}
				if(aType == atkGrenade)
				{
					attackDelay			= 0.2f;
					bodySprite.ChangeCS(throwMotoCS);

					// Shows the grenade sprite now, though DrawAttack only draws it once
					// attackDelay has passed.
					grenadeSprite.enabled = true;

					// The throw sound is delayed 0.2 s, the same as the grenade's attackDelay, so
					// it plays as the flight begins.
					Globals.CreateDelayCall(Globals.sounds, "Play", 0.2f, "throw", false);
				}
			}
			else if(Globals.curScreenID == 19)
			{
				if(aType == atkBlaster)
				{
					attackDelay			= 0.75f;
					bodySprite.ChangeCS(shotBoxCS);
				}
				if(aType == atkGrenade)
				{
					attackDelay			= 0.2f;
					bodySprite.ChangeCS(throwBoxCS);

					grenadeSprite.enabled = true;

					Globals.CreateDelayCall(Globals.sounds, "Play", 0.2f, "throw", false);
				}
			}
			else if((Globals.curScreenID == 26) || (Globals.curScreenID == 30))
			{
				if(aType == atkBlaster)
				{
					attackDelay			= 0.75f;
					bodySprite.ChangeCS(shotStandCS);
				}
				if(aType == atkGrenade)
				{
					attackDelay			= 0.2f;
					bodySprite.ChangeCS(throwStandCS);

					grenadeSprite.enabled = true;

					Globals.CreateDelayCall(Globals.sounds, "Play", 0.2f, "throw", false);
				}
			}
			break;
		case charSeba:
		case charDemid:
			break;
		}
	}

	/// <summary>
	/// Places the body and computes slotsPos and frameCursorPos for the current screen, using xx
	/// and yy from DrawLight. It then draws the level-up caption and the lag ring. UpdateMover runs
	/// first.
	/// </summary>
	public override void Draw(float t, float dt)
	{
		UpdateMover(t);

		int i;
		float xp, yp, p;

		switch(subType)
		{
		case charMisha:
			if(Globals.curScreenID == 11)
			{
				// Each wheel is 11 characters on an ellipse with radii 2.275 and 1.3. They are
				// spaced 2π/11 apart and turn at 7 rad/s. The same points are drawn twice, 4 right
				// and 7 left of xx, as two wheels.
				for(i = 0; i < 11; i++)
				{
					p					= 2.0f * 3.1415927f * i / 11 + t * 7.0f;

					xp					= 2.275f * Mathf.Sin(p) + xx;
					yp					= 1.3f * Mathf.Cos(p) + yy - 2.0f;

					// The character index is the fraction of a full turn times the string length.
					// For p = 7 rad, 7 mod 2π is 0.717, which is 0.114 of a turn; times 9 that
					// gives 1.03, so n = 1.
					int n = Mathf.FloorToInt(sMotoWheel.Length * (p % (2.0f * 3.1415927f) / (2.0f * 3.1415927f)));

					Globals.RenderChr((int)sMotoWheel[n], xp + 4.0f, yp, 0.03f, n == 4 ? Globals.HEX2Color("aaaaaa") : Globals.HEX2Color("444444"), false, true);
					Globals.RenderChr((int)sMotoWheel[n], xp - 7.0f, yp, 0.03f, n == 4 ? Globals.HEX2Color("aaaaaa") : Globals.HEX2Color("444444"), false, true);
				}

				Globals.RenderNextLayer(true, true);
				bodySprite.x			= xx - 11.0f;
				bodySprite.y			= yy + 2.0f + bodyMotoDY;
				bodySprite.Draw(t);

				// slotsPos is anchored to x, y rather than xx, yy, so it ignores the bob and
				// knockback.
				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 6.0f;

				// frameCursorPos packs a rectangle: x, y is the corner near traceShotVec, z = x +
				// sprite width and w = y - sprite height + 2. DrawInfo draws the cursor from it,
				// and attackers read its x, z edges for misses and its corners for grenade
				// distance.
				frameCursorPos.x		= traceShotVec.x - 11f;
				frameCursorPos.y		= traceShotVec.y + 0;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			else if(Globals.curScreenID == 19)
			{
				bodySprite.x			= xx;
				bodySprite.y			= yy;
				bodySprite.Draw(t);

				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 6.0f;

				frameCursorPos.x		= traceShotVec.x - 6f;
				frameCursorPos.y		= traceShotVec.y + 0.5f;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			else if(Globals.curScreenID == 26)
			{
				bodySprite.x			= xx;
				bodySprite.y			= yy;
				bodySprite.Draw(t);

				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 3.0f;

				frameCursorPos.x		= traceShotVec.x - 6f;
				frameCursorPos.y		= traceShotVec.y + 0.5f;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			else if(Globals.curScreenID == 30)
			{
				bodySprite.x			= xx;
				bodySprite.y			= yy;
				bodySprite.Draw(t);

				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 3.0f;

				frameCursorPos.x		= traceShotVec.x - 6f;
				frameCursorPos.y		= traceShotVec.y + 0.5f;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			break;
		case charYana:
			if(Globals.curScreenID == 11)
			{
				for(i = 0; i < 11; i++)
				{
					p					= 2.0f * 3.1415927f * i / 11 + t * 7.0f;

					xp					= 2.275f * Mathf.Sin(p) + xx;
					yp					= 1.3f * Mathf.Cos(p) + yy - 2.0f;

					int n = Mathf.FloorToInt(sMotoWheel.Length * (p % (2.0f * 3.1415927f) / (2.0f * 3.1415927f)));

					Globals.RenderChr((int)sMotoWheel[n], xp + 4.0f, yp, 0.03f, n == 4 ? Globals.HEX2Color("aaaaaa") : Globals.HEX2Color("444444"), false, true);
					Globals.RenderChr((int)sMotoWheel[n], xp - 7.0f, yp, 0.03f, n == 4 ? Globals.HEX2Color("aaaaaa") : Globals.HEX2Color("444444"), false, true);
				}

				Globals.RenderNextLayer(true, true);
				bodySprite.x			= xx - 11.0f;
				bodySprite.y			= yy + 2.0f + bodyMotoDY;
				bodySprite.Draw(t);

				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 6.0f;

				frameCursorPos.x		= traceShotVec.x - 11f;
				frameCursorPos.y		= traceShotVec.y + 0;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			else if(Globals.curScreenID == 19)
			{
				bodySprite.x			= xx;
				bodySprite.y			= yy;
				bodySprite.Draw(t);

				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 6.0f;

				frameCursorPos.x		= traceShotVec.x - 6f;
				frameCursorPos.y		= traceShotVec.y + 0.5f;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			else if((Globals.curScreenID == 26) || (Globals.curScreenID == 30))
			{
				bodySprite.x			= xx;
				bodySprite.y			= yy;
				bodySprite.Draw(t);

				slotsPos.x				= x + bodySprite.cs.cols - 8.0f;
				slotsPos.y				= y - bodySprite.cs.rows + 3.0f;

				frameCursorPos.x		= traceShotVec.x - 6f;
				frameCursorPos.y		= traceShotVec.y + 0.5f;
				frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
				frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			}
			break;
		// charSeba and charDemid only update the cursor rectangle from bodySprite and
		// traceShotVec.
		case charSeba:
			frameCursorPos.x		= traceShotVec.x - 11f;
			frameCursorPos.y		= traceShotVec.y + 0;
			frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
			frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			break;
		case charDemid:
			frameCursorPos.x		= traceShotVec.x - 11f;
			frameCursorPos.y		= traceShotVec.y + 0;
			frameCursorPos.z		= frameCursorPos.x + bodySprite.cs.cols;
			frameCursorPos.w		= frameCursorPos.y - bodySprite.cs.rows + 2;
			break;
		}

		// The level-up caption shows once, because the flag is cleared as soon as it is queued.
		if(wasLevelUpFlag)
		{
			screen.flyCaption.Add(Globals.S("lblLevelUp"), traceShotVec.x - 5.0f, traceShotVec.y, -3.0f, -0.5f, 4f, 1);
			wasLevelUpFlag = false;
		}

		if(lagFlag)
		{
			// d is 1.5 times the distance from the cursor's left edge to traceShotVec. On screen
			// 11 that distance is 11, so d = 16.5. The ring radius r pulses between 0.9d and 1.3d,
			// here 14.85 to 21.45.
			float d				= (traceShotVec.x - frameCursorPos.x) * 1.5f;
			float r				= d * (1.1f + 0.2f * Mathf.Sin(t * 5.0f));

			// These locals hide the hero's x and y fields inside this block.
			float x, y;

			string s			= "LAG++";
			int j;

			// 50 characters (five letters × 10) are spaced evenly around a loop that turns at 0.6
			// rad/s. Each point's angle picks a quarter j (0 to 3) and its progress p (0 to 1)
			// within that quarter.
			int np				= s.Length * 10;
			float dp			= 2.0f * 3.1415927f / np;

			for(i = 0; i < np; i++)
			{
				p = (t * 0.6f + dp * i) % (2.0f * 3.1415927f);

				j					= Mathf.FloorToInt(p / (0.5f * 3.1415927f));
				p					%= (0.5f * 3.1415927f);
				p					/= (0.5f * 3.1415927f);

				// Each quarter draws a quarter circle of radius r around its own shifted centre,
				// squashed in y by 1.85. Colour scales with p, so every quarter fades in from
				// black. Quarters 0 and 1 walk the string backwards and quarters 2 and 3 forwards.
				if(j == 0)
				{
					x = d - r + r * Mathf.Cos(p * 3.1415927f / 2.0f);
					y = 0.0f + r * Mathf.Sin(p * 3.1415927f / 2.0f);

					Globals.RenderChr((int)s[s.Length - i % s.Length - 1], traceShotVec.x + x, traceShotVec.y + y / 1.85f, -2.0f, Globals.lagColor * p, false, true);
				}
				else if(j == 1)
				{
					x = 0.0f + r * Mathf.Cos((p + 1.0f) * 3.1415927f / 2.0f);
					y = d - r + r * Mathf.Sin((p + 1.0f) * 3.1415927f / 2.0f);

					Globals.RenderChr((int)s[s.Length - i % s.Length - 1], traceShotVec.x + x, traceShotVec.y + y / 1.85f, -2.0f, Globals.lagColor * p, false, true);
				}
				else if(j == 2)
				{
					x = r - d + r * Mathf.Cos((p + 2.0f) * 3.1415927f / 2.0f);
					y = 0.0f + r * Mathf.Sin((p + 2.0f) * 3.1415927f / 2.0f);

					Globals.RenderChr((int)s[i % s.Length], traceShotVec.x + x, traceShotVec.y + y / 1.85f, -2.0f, Globals.lagColor * p, false, true);
				}
				else
				{
					x = 0.0f + r * Mathf.Cos((p + 3.0f) * 3.1415927f / 2.0f);
					y = r - d + r * Mathf.Sin((p + 3.0f) * 3.1415927f / 2.0f);

					Globals.RenderChr((int)s[i % s.Length], traceShotVec.x + x, traceShotVec.y + y / 1.85f, -2.0f, Globals.lagColor * p, false, true);
				}		
			}
		}
	}

	/// <summary>
	/// DrawAttack calls DelayedFire1 and DelayedFire2 through CreateDelayCall by method name, 0.1 s
	/// and 0.2 s after a grenade lands, so renaming these breaks the calls. Each adds 64 fire dots
	/// scattered around the impact point, squashed in y by 1.75. DelayedFire1 uses 0.7 × attackR at
	/// value 0.7, and DelayedFire2 uses the full attackR at value 0.5.
	/// </summary>
	public void DelayedFire1()
	{
		for(int qw = 0; qw < 64; qw++)
		{
			(float rx, float ry) = Globals.RangeCirc();
			fire.dots.Add(new Vector2(targetBoss.traceVec.x + attackDX + attackR * rx * 0.7f, targetBoss.traceVec.y + attackDY + 0.7f * attackR * ry / 1.75f));
			fire.dotValues.Add(0.7f);
		}
	}

	public void DelayedFire2()
	{
		for(int qw = 0; qw < 64; qw++)
		{
			(float rx, float ry) = Globals.RangeCirc();
			fire.dots.Add(new Vector2(targetBoss.traceVec.x + attackDX + attackR * rx * 1f, targetBoss.traceVec.y + attackDY + attackR * ry / 1.75f));
			fire.dotValues.Add(0.5f);
		}
	}

	/// <summary>
	/// Called by name 0.25 s after landing to hide the explosion sprite that DrawAttack enabled.
	/// </summary>
	public void DelayedFire3()
	{
		grenadeBoomSprite.enabled = false;
	}

	/// <summary>
	/// Plays the attack stored by Attack for every subtype, then lets the cartridge draw its own
	/// attack or cover effect.
	/// </summary>
	public override void DrawAttack(float t, float dt)
	{
		float x1, y1, x2, y2, ph;

		switch(subType)
		{
		case charMisha:
		case charYana:
        case charSeba:
        case charDemid:
            if(attackFlag)
			{
				switch(attackType)
				{
				case atkBlaster:	// blaster
					// Nothing is drawn until attackDelay has passed; ph then counts seconds of the
					// shot.
					if(t - attackTime < attackDelay)
						break;

					ph					= t - attackTime - attackDelay;

					if(Globals.curScreenID == 11)
					{
						x1					= traceShotVec.x + 5.0f;
						y1					= traceShotVec.y + 1.0f;
					}
					else if(Globals.curScreenID == 19)
					{
						x1					= traceShotVec.x + 7.0f;
						y1					= traceShotVec.y + 1.0f;
					}
					else
					{
						x1					= traceShotVec.x + 7.0f;
						y1					= traceShotVec.y + 1.0f;
					}

					// A miss aims just beside the target's frame: at its left edge minus 1 when
					// the target is at or left of this hero, otherwise at its right edge plus 1.
					if(attackIsMissFlag)
					{
						if(targetBoss.x <= x)
						{
							x2					= targetBoss.frameCursorPos.x - 1.0f;
							y2					= targetBoss.frameCursorPos.y + 1.0f;
						}
						else
						{
							x2					= targetBoss.frameCursorPos.z + 1.0f;
							y2					= targetBoss.frameCursorPos.y + 1.0f;
						}
					}
					else
					{
						x2					= targetBoss.traceVec.x;
						y2					= targetBoss.traceVec.y;
					}

					// The beam is white for the first 0.1 s, dim magenta until 0.2 s and faint
					// grey until 0.4 s, then nothing is drawn. Only the first white frame passes
					// fire and the 0.2/0.5 values to RenderLine; later frames pass null.
					if(ph <= 0.1f)
					{
						if(!isShotMade)
							Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.white, 0, 0, fire, 0.2f, 0.5f, x1 - (int)x1, y1 - (int)y1);
						else
							Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.white, 0, 0, null, 1.0f, 1.0f, x1 - (int)x1, y1 - (int)y1);
					}
					else if(ph <= 0.2f)
					{
						Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.magenta * 0.6f, 0, 0, null, 1.0f, 1.0f, x1 - (int)x1, y1 - (int)y1);
					}
					else if(ph <= 0.4f)
					{
						Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.grey * 0.05f, 0, 0, null, 1.0f, 1.0f, x1 - (int)x1, y1 - (int)y1);
					}

					// The hit, fire burst, experience and sound happen once, on the first frame
					// after the delay, guarded by isShotMade.
					if(!isShotMade)
					{
						isShotMade			= true;

						if(attackIsMissFlag)
						{
							targetBoss.screen.flyCaption.Add(Globals.S("lblMiss"), targetBoss.traceVec.x - 2.0f, targetBoss.traceVec.y, -3.0f, -1.0f, -1, 2);
						}
						else
						{
							targetBoss.TakeDamage(attackDamage, attackCrit, this);

							for(int qw = 0; qw < 48; qw ++)
							{
								fire.dots.Add(new Vector2(x2 + Globals.Range(-4.0f, 4.0f), y2 + Globals.Range(-2.0f, 2.0f)));
								fire.dotValues.Add(1.0f);
							}

							// Experience is the target's maxHP if it died from this hit, otherwise
							// the damage dealt. Kill-all attacks give none.
							if(!attackKillAllFlag)
								Calc.AddExp(this, targetBoss.iAmDead ? targetBoss.maxHP : attackDamage);
						}

						Globals.sounds.Play("shot_plazma", false);
					}

					// attackFlag stays set until 1 s after the shot starts, though the beam stops
					// drawing at 0.4 s.
					if(ph > 1.0f)
						attackFlag			= false;
					break;
				case atkGrenade:	// plazma grenade
					if(t - attackTime < attackDelay)
						break;

					// The flight lasts 1.5 s after the delay, so ph runs from 0 to 1.
					ph					= (t - attackTime - attackDelay) / 1.5f;

					x1					= traceShotVec.x + 1f;
					y1					= traceShotVec.y + 1f;

					x2					= targetBoss.traceVec.x + attackDX;
					y2					= targetBoss.traceVec.y + attackDY;

					// On landing the attack ends: attackPostFlag is set and attackTime restarts at
					// t. Damage, fire, delayed effects and the explosion are all resolved in this
					// one frame.
					if(ph >= 1.0f)
					{
						ph					= 1.0f;
						attackFlag			= false;
						attackPostFlag		= true;
						attackTime			= t;

						grenadeSprite.enabled = false;

						// The loop iterates over a copy of screen.bosses, so it isn't affected if
						// the list changes during TakeDamage.
						List<Boss> qqq = new List<Boss>();

						for(int qw = 0; qw < screen.bosses.Count; qw++)
							qqq.Add(screen.bosses[qw]);

						for(int q = 0; q < qqq.Count; q++)
							if(qqq[q] != null)
							{
								if(Globals.IsBossInsideCircle(qqq[q], x2, y2, attackR, x1, y1) || attackKillAllFlag)
								{
									Calc.CalcGrenadeAccuracy((ThingGrenade)attackThing, skills.levels[2]);
									int maxDmg			= ((ThingGrenade)attackThing).attackDamage;
									// Damage zones: inside r1 = attackR × vulnFactor%, damage is
									// double maxDmg. Between r1 and attackR it moves from maxDmg
									// to midDmg with the distance to the target's rectangle. For
									// example, maxDmg 20 and variance 0.4 give midDmg 12; with
									// attackR 10, vulnFactor 30 (r1 = 3) and distance 6.5, tq is
									// 0.5 and damage is ceil(10 + 6) = 16.
									int realMaxDmg		= maxDmg * 2;
									int midDmg			= Mathf.RoundToInt(maxDmg * (1.0f - Calc.CalcGrenadeVariance(this, attackThing)));

									float r1			= attackR * (0.01f * qqq[q].vulnFactor);

									if(Globals.IsBossInsideCircle(qqq[q], x2, y2, r1, x1, y1))
									{
										attackDamage = realMaxDmg;
									}
									else
									{
										// The rectangle is passed as x, w, z, y of frameCursorPos.
										// InverseLerp clamps tq to 0..1, so targets reached only
										// through kill-all get midDmg before the override below.
										float tq				= Mathf.InverseLerp(r1, attackR, Globals.DistancePointToRect(x2, y2, qqq[q].frameCursorPos.x, qqq[q].frameCursorPos.w, qqq[q].frameCursorPos.z, qqq[q].frameCursorPos.y));
										attackDamage			= Mathf.CeilToInt(maxDmg * (1.0f - tq) + midDmg * tq);
									}

									if(attackKillAllFlag)
										attackDamage = 100;

									qqq[q].TakeDamage(attackDamage, false, this);

									if(!attackKillAllFlag)
										Calc.AddExp(this, qqq[q].iAmDead ? qqq[q].maxHP : attackDamage);
								}
							}

						for(int qw = 0; qw < 48; qw++)
						{
							fire.dots.Add(new Vector2(x2 + Globals.Range(-4.0f, 4.0f), y2 + Globals.Range(-2.0f, 2.0f)));
							fire.dotValues.Add(1.0f);
						}

						// These three follow-up effects run by method name after 0.1, 0.2 and 0.25
						// s.
						Globals.CreateDelayCall(this, "DelayedFire1", 0.1f);
						Globals.CreateDelayCall(this, "DelayedFire2", 0.2f);

						Globals.CreateDelayCall(this, "DelayedFire3", 0.25f);

						grenadeBoomSprite.x = x2 - 3.0f;
						grenadeBoomSprite.y = y2 + 1.0f;
						grenadeBoomSprite.enabled = true;

						// Kill-all applies to a single explosion and is cleared here.
						attackKillAllFlag = false;

						Globals.sounds.Play("grenade", false);
					}

					// From halfway through the flight, a dashed marker of round(4 × attackR)
					// points shows the blast radius around the landing spot. Points are drawn in
					// groups of four, alternating on and off, and turn at 0.8 rad/s; with attackR
					// 10 that is 40 points in 5 dashes of 4. The ring's y is squashed by 1.75 to
					// match the ellipse used for hit tests.
					if(ph >= 0.5f)
					{
						int rnum = Mathf.RoundToInt(4 * attackR);
						float rph = 6.28318f / rnum;

						for(int qw = 0; qw < rnum; qw++)
							if((qw / 4) % 2 == 0)
								Globals.RenderChr(46, x2 + attackR * Mathf.Cos(rph * qw + t * 0.8f), y2 + attackR * Mathf.Sin(rph * qw + t * 0.8f) / 1.75f, -4.0f, Color.red, false, true);
					}

					// The flight is a quadratic Bézier. The control point's x is the midpoint and
					// its y is y2 × 1.6, which bends the path off the straight line. With y1 = y2
					// = 10, ph 0.5 gives y = 13.
					grenadeSprite.x			= x1 * (1.0f - ph) * (1.0f - ph) + 2.0f * ph * (1.0f - ph) * (x1 + x2) * 0.5f + x2 * ph * ph;
					grenadeSprite.y			= y1 * (1.0f - ph) * (1.0f - ph) + 2.0f * ph * (1.0f - ph) * y2 * 1.6f + y2 * ph * ph;
					grenadeSprite.Draw(t);
					break;
				default:
					break;
				}
			}

			if(cartridge != null)
				if(cartridge.attackFlag || cartridge.coverFlag)
					cartridge.DrawAtack(t);
			break;
		}
	}

	/// <summary>
	/// Draws one line per active mod, starting at yy and moving one row down each time. Right after
	/// activation a mod blinks for 1 s (aim) or 2 s (shield). It is white while 4 × elapsed mod 1
	/// &lt; 0.5, so for elapsed 0.3 the value is 0.2 and the line is white.
	/// </summary>
	public void DrawMod(float xx, float yy, float zz)
	{
		if(!aliveFlag)
			return;

		float yy1			= yy;
		Color c;
		bool flag;

		if(modAim)
		{
			if((Globals.frameStartTime - modAimTime <= 1.0f) && (4.0f * (Globals.frameStartTime - modAimTime) % 1.0f < 0.5f))
			{
				c = Color.white;
				flag = false;
			}
			else
			{
				c = modColor;
				flag = true;
			}

			Globals.RenderChr(43, xx, yy1, zz, c * 2.0f, flag);
			Globals.RenderString(Globals.S("lblModAim"), xx + 1.0f, yy1, zz, c * 0.6f, true, true);
			yy1 -= 1.0f;
		}

		if(modShield)
		{
			if((Globals.frameStartTime - modShieldTime <= 2.0f) && (4.0f * (Globals.frameStartTime - modShieldTime) % 1.0f < 0.5f))
			{
				c = Color.white;
				flag = false;
			}
			else
			{
				c = modColor;
				flag = true;
			}

			Globals.RenderChr(43, xx, yy1, zz, c * 2.0f, flag);
			// The shield line reads [count]. The closing bracket is placed after the digits: with
			// coverTillPing 12 the digits sit at xx+3 and xx+4 and the bracket at xx+5.
			Globals.RenderString("[", xx + 1.0f, yy1, zz, c * 0.3f, flag);
			Globals.RenderChr(35, xx + 2.0f, yy1, zz, Globals.COLOR_CREY_1, flag);
			Globals.RenderString(coverTillPing.ToString(), xx + 3, yy1, zz, c, flag);
			Globals.RenderString("]", xx + Globals.GetDigitsCount(coverTillPing) + 3, yy1, zz, c * 0.3f, flag);
			yy1 -= 1.0f;
		}
	}

	/// <summary>
	/// Draws nothing while knocked out. A faded frame draws the cursor at 0.3 and takes precedence
	/// over the full select cursor. Then the HP bar and mods for the two drawn subtypes, the name,
	/// and the explosion sprite are drawn.
	/// </summary>
	public override void DrawInfo(float t, float dt, bool fadedFrame = false)
	{
		if(!aliveFlag)
			return;

		if(fadedFrame)
			Globals.DrawCreatureCursor(frameCursorPos, 0.3f);
		else if(showSelectCursor)
			Globals.DrawCreatureCursor(frameCursorPos, 1);

		Globals.RenderNextLayer(false, false);
		switch(subType)
		{
		case charMisha:
			if(Globals.curScreenID == 11)
			{
				Globals.DrawHP(x - 5.0f, y - 5.0f, -3, curHP, maxHP, true);
				DrawMod(x - 5, y - 6.0f, -3);
			}
			else if(Globals.curScreenID == 19)
			{
				Globals.DrawHP(x - 6, y - 1, -3, curHP, maxHP, true);
				DrawMod(x - 6, y - 2, -3);
			}
			else if(Globals.curScreenID == 26)
			{
				Globals.DrawHP(x + 6, y - 3, -3, curHP, maxHP, true);
				DrawMod(x + 6, y - 4, -3);
			}
			else if(Globals.curScreenID == 30)
			{
				Globals.DrawHP(x + 6, y - 3, -3, curHP, maxHP, true);
				DrawMod(x + 6, y - 4, -3);
			}
			break;
		case charYana:
			if(Globals.curScreenID == 11)
			{
				Globals.DrawHP(x - 5.0f, y - 5.0f, -3, curHP, maxHP, true);
				DrawMod(x - 5, y - 6.0f, -3);
			}
			else if(Globals.curScreenID == 19)
			{
				Globals.DrawHP(x - 6, y - 1, -3, curHP, maxHP, true);
				DrawMod(x - 6, y - 2, -3);
			}
			else if((Globals.curScreenID == 26) || (Globals.curScreenID == 30))
			{
				Globals.DrawHP(x + 6, y - 3, -3, curHP, maxHP, true);
				DrawMod(x + 6, y - 4, -3);
			}
			break;
		case charSeba:
        case charDemid:
			break;
		}
		Globals.RenderNextLayer(false, false);

		// The name sits next to the HP bar, with screen-specific offsets. Its colour switches to
		// the ready colour when showReadyCursor is set.
		if(Globals.curScreenID == 11)
			Globals.RenderString(Globals.S(nameResID), x - 5.0f, y - 4.0f, -3, showReadyCursor ? Globals.COLOR_CRE_READY : Globals.COLOR_CREY_2, true, true);
		else if(Globals.curScreenID == 19)
			Globals.RenderString(Globals.S(nameResID), x - 6.0f, y - 0.0f, -3, showReadyCursor ? Globals.COLOR_CRE_READY : Globals.COLOR_CREY_2, true, true);
		else if(Globals.curScreenID == 26)
			Globals.RenderString(Globals.S(nameResID), x + 6.0f, y - 2.0f, -3, showReadyCursor ? Globals.COLOR_CRE_READY : Globals.COLOR_CREY_2, true, true);
		else if(Globals.curScreenID == 30)
			Globals.RenderString(Globals.S(nameResID), x + 6.0f, y - 2.0f, -3, showReadyCursor ? Globals.COLOR_CRE_READY : Globals.COLOR_CREY_2, true, true);

		Globals.RenderNextLayer(false, false);
		// The explosion sprite is drawn here, after the info layers, and is visible only between
		// landing and DelayedFire3.
		grenadeBoomSprite.Draw(t);
	}

	/// <summary>
	/// Builds a hero of subtype sType and wires it to the shared screen, fire buffer and caption
	/// list. Stats come from ItemDatabase under a name key. A positive SK_ entry adds its skill
	/// index 0 to 6 to focusedSkills in fixed order. An unlisted sType returns a hero with only the
	/// constructor fields and these references set.
	/// </summary>
	public static HeroCharacter Create(int sType, float xx, float yy, float zz, TextScreen scr, Fire f, FlyCaption fc)
	{
		HeroCharacter hero		= new HeroCharacter(sType, 1, xx, yy, zz);

        hero.screen = scr;
        hero.fire       = f;
        hero.flyCaption = fc;

        string qw;

        switch(sType)
        {
		case charMisha:
	        qw							= "Misha";

			hero.baseHP					= ItemDatabase.GetInt(qw, "BASE_HP");
			hero.uniqueValue			= ItemDatabase.GetInt(qw, "U_VALUE");
			hero.uniquePrice			= ItemDatabase.GetInt(qw, "U_PRICE");
			hero.ping					= ItemDatabase.GetInt(qw, "PING");
			hero.sacriPingCost			= ItemDatabase.GetInt(qw, "SAC_PING");

			if(ItemDatabase.GetInt(qw, "SK_POWER") > 0)
				hero.focusedSkills.Add(0);
			if(ItemDatabase.GetInt(qw, "SK_BLASTER") > 0)
				hero.focusedSkills.Add(1);
			if(ItemDatabase.GetInt(qw, "SK_GRENADE") > 0)
				hero.focusedSkills.Add(2);
			if(ItemDatabase.GetInt(qw, "SK_CART") > 0)
				hero.focusedSkills.Add(3);
			if(ItemDatabase.GetInt(qw, "SK_INJECTOR") > 0)
				hero.focusedSkills.Add(4);
			if(ItemDatabase.GetInt(qw, "SK_TALENT") > 0)
				hero.focusedSkills.Add(5);
			if(ItemDatabase.GetInt(qw, "SK_PING") > 0)
				hero.focusedSkills.Add(6);

			// maxHP is computed after the stats and focused skills are loaded, and the hero starts
			// at full HP and full ping.
			hero.CalcMaxHP();
			hero.curHP					= hero.maxHP;
			hero.currentPing			= hero.ping;
			hero.slotsCount				= 1;
			hero.nameResID				= "hnMisha";
			hero.uniqueAbility			= 10;
			hero.uniqueAbilityRes		= "actSacriDesc";

			hero.iconCS					= Globals.cSprites.cs["HeroIdle1"];
			hero.iconSprite				= new Sprite(hero.iconCS);
			hero.iconSprite.rotated		= true;
			hero.idleSprite				= new Sprite(Globals.cSprites.cs["HeroIdle1_1"]);
			hero.idleSprite.rotated		= true;

			hero.traceVec				= new Vec2(0, 0);
			hero.traceShotVec			= new Vec2(0, 0);

			hero.bodyMotoCS				= Globals.cSprites.cs["Moto1"];
			hero.shotMotoCS				= Globals.cSprites.cs["MotoShot1"];
			hero.throwMotoCS			= Globals.cSprites.cs["MotoThrow1"];
			hero.shieldMotoCS			= Globals.cSprites.cs["MotoShield1"];
			hero.offMotoCS				= Globals.cSprites.cs["MotoOff1"];
			// The three body sprites are built from the idle CS of each set at the hero's
			// position; SelectBody chooses among them later.
			hero.bodyMotoSprite			= new Sprite(hero.bodyMotoCS, hero.x, hero.y + hero.bodyMotoDY, hero.z);
			hero.bodyMotoSprite.rotated	= true;
			hero.phMoto					= 2.0f;
			// Rows minus 5 of the idle moto CS, for example 5 for a CS of 10 rows.
			hero.bodyMotoDY				= hero.bodyMotoCS.rows - 5;
			hero.bodyMotoSprite.SetTracePosition(10, 4, hero.traceVec);
			hero.bodyMotoSprite.SetTracePosition2(11, 2, hero.traceShotVec);

			hero.shotBoxCS				= Globals.cSprites.cs["BoxMishaGun1"];
			hero.throwBoxCS				= Globals.cSprites.cs["BoxMishaThrow1"];
			hero.bodyBoxCS				= Globals.cSprites.cs["BoxMisha1"];
			hero.offBoxCS				= Globals.cSprites.cs["BoxMishaOff1"];
			hero.bodyBoxSprite			= new Sprite(hero.bodyBoxCS, hero.x, hero.y, hero.z);
			hero.bodyBoxSprite.rotated	= true;

			hero.shotStandCS			= Globals.cSprites.cs["HeroGunShot1"];
			hero.throwStandCS			= Globals.cSprites.cs["MishaThrow1"];
			hero.bodyStandCS			= Globals.cSprites.cs["HeroGunIdle1"];
			hero.offStandCS				= Globals.cSprites.cs["MishaOff1"];
			hero.bodyStandSprite		= new Sprite(hero.bodyStandCS, hero.x, hero.y, hero.z);
			hero.bodyStandSprite.rotated = true;

			hero.hasGrenade				= true;
			hero.grenadeSprite			= new Sprite(Globals.cSprites.cs["PlasmaGrenadesThrow"]);
			hero.grenadeSprite.enabled	= false;
			// Unlike charYana's, this explosion sprite is created at z -4 with position 0, 0;
			// DrawAttack sets x and y on landing.
			hero.grenadeBoomSprite		= new Sprite(Globals.cSprites.cs["PlazmaBoom1"], 0, 0, -4.0f);
			hero.grenadeBoomSprite.enabled = false;

			// Panel shown for the unique ability, listing its power in HP and, here, accuracy.
			hero.popUpPropPanel			= new PopUpPropPanel("actSacri");
			hero.popUpPropPanel.AddProp("propPower", hero.uniqueValue.ToString(), "HP", false);
			hero.popUpPropPanel.AddProp("propAccuracy", "100%", "%", false);
			break;
		case charYana:
	        qw							= "Yana";

			hero.baseHP					= ItemDatabase.GetInt(qw, "BASE_HP");
			hero.uniqueValue			= ItemDatabase.GetInt(qw, "U_VALUE");
			hero.uniquePrice			= ItemDatabase.GetInt(qw, "U_PRICE");
			hero.ping					= ItemDatabase.GetInt(qw, "PING");
			hero.sacriPingCost			= ItemDatabase.GetInt(qw, "SAC_PING");

			if(ItemDatabase.GetInt(qw, "SK_POWER") > 0)
				hero.focusedSkills.Add(0);
			if(ItemDatabase.GetInt(qw, "SK_BLASTER") > 0)
				hero.focusedSkills.Add(1);
			if(ItemDatabase.GetInt(qw, "SK_GRENADE") > 0)
				hero.focusedSkills.Add(2);
			if(ItemDatabase.GetInt(qw, "SK_CART") > 0)
				hero.focusedSkills.Add(3);
			if(ItemDatabase.GetInt(qw, "SK_INJECTOR") > 0)
				hero.focusedSkills.Add(4);
			if(ItemDatabase.GetInt(qw, "SK_TALENT") > 0)
				hero.focusedSkills.Add(5);
			if(ItemDatabase.GetInt(qw, "SK_PING") > 0)
				hero.focusedSkills.Add(6);

			hero.CalcMaxHP();
			hero.curHP					= hero.maxHP;
			hero.currentPing			= hero.ping;
			hero.slotsCount				= 1;
			hero.nameResID				= "hnYana";
			hero.uniqueAbility			= 11;
			hero.uniqueAbilityRes		= "actSacriHealDesc";

			hero.iconCS					= Globals.cSprites.cs["HeroIdle2"];
			hero.iconSprite				= new Sprite(hero.iconCS);
			hero.iconSprite.rotated		= true;
			hero.idleSprite				= new Sprite(Globals.cSprites.cs["HeroIdle2_1"]);
			hero.idleSprite.rotated		= true;

			hero.bodyMotoCS				= Globals.cSprites.cs["Moto2"];
			hero.shotMotoCS				= Globals.cSprites.cs["MotoShot2"];
			hero.throwMotoCS			= Globals.cSprites.cs["MotoThrow2"];
			hero.shieldMotoCS			= Globals.cSprites.cs["MotoShield2"];
			hero.offMotoCS				= Globals.cSprites.cs["MotoOff2"];
			hero.phMoto					= 0.0f;
			hero.bodyMotoDY				= hero.bodyMotoCS.rows - 5;
			hero.bodyMotoSprite			= new Sprite(hero.bodyMotoCS, hero.x, hero.y + hero.bodyMotoDY, hero.z);
			hero.bodyMotoSprite.rotated	= true;

			hero.shotBoxCS				= Globals.cSprites.cs["BoxYanaGun1"];
			hero.throwBoxCS				= Globals.cSprites.cs["BoxYanaThrow1"];
			hero.bodyBoxCS				= Globals.cSprites.cs["BoxYana1"];
			hero.offBoxCS				= Globals.cSprites.cs["BoxYanaOff1"];
			hero.bodyBoxSprite			= new Sprite(hero.bodyBoxCS, hero.x, hero.y, hero.z);
			hero.bodyBoxSprite.rotated	= true;

			hero.shotStandCS			= Globals.cSprites.cs["HeroGunShot2"];
			hero.throwStandCS			= Globals.cSprites.cs["YanaThrow1"];
			hero.bodyStandCS			= Globals.cSprites.cs["HeroGunIdle2"];
			hero.offStandCS				= Globals.cSprites.cs["YanaOff1"];
			hero.bodyStandSprite		= new Sprite(hero.bodyStandCS, hero.x, hero.y, hero.z);
			hero.bodyStandSprite.rotated = true;

			hero.traceVec				= new Vec2(0, 0);
			hero.traceShotVec			= new Vec2(0, 0);

			hero.bodyMotoSprite.SetTracePosition(10, 4, hero.traceVec);
			hero.bodyMotoSprite.SetTracePosition2(11, 2, hero.traceShotVec);

			// charYana starts with bodySprite on the moto set before any SelectBody call.
			hero.bodySprite				= hero.bodyMotoSprite;

			hero.hasGrenade				= true;
			hero.grenadeSprite			= new Sprite(Globals.cSprites.cs["PlasmaGrenadesThrow"]);
			hero.grenadeSprite.enabled	= false;
			hero.grenadeBoomSprite		= new Sprite(Globals.cSprites.cs["PlazmaBoom1"]);
			hero.grenadeBoomSprite.enabled = false;

			hero.popUpPropPanel			= new PopUpPropPanel("actSacriHeal");
			hero.popUpPropPanel.AddProp("propPower", hero.uniqueValue.ToString(), "HP", false);
			break;
		// For this subtype only stats, name, icons and the panel are set; no body, trace or
		// grenade objects are created here.
		case charSeba:
	        qw							= "Seba";

			hero.baseHP					= ItemDatabase.GetInt(qw, "BASE_HP");
			hero.uniqueValue			= ItemDatabase.GetInt(qw, "U_VALUE");
			hero.uniquePrice			= ItemDatabase.GetInt(qw, "U_PRICE");
			hero.ping					= ItemDatabase.GetInt(qw, "PING");
			hero.sacriPingCost			= ItemDatabase.GetInt(qw, "SAC_PING");

			if(ItemDatabase.GetInt(qw, "SK_POWER") > 0)
				hero.focusedSkills.Add(0);
			if(ItemDatabase.GetInt(qw, "SK_BLASTER") > 0)
				hero.focusedSkills.Add(1);
			if(ItemDatabase.GetInt(qw, "SK_GRENADE") > 0)
				hero.focusedSkills.Add(2);
			if(ItemDatabase.GetInt(qw, "SK_CART") > 0)
				hero.focusedSkills.Add(3);
			if(ItemDatabase.GetInt(qw, "SK_INJECTOR") > 0)
				hero.focusedSkills.Add(4);
			if(ItemDatabase.GetInt(qw, "SK_TALENT") > 0)
				hero.focusedSkills.Add(5);
			if(ItemDatabase.GetInt(qw, "SK_PING") > 0)
				hero.focusedSkills.Add(6);

			hero.CalcMaxHP();
			hero.curHP					= hero.maxHP;
			hero.currentPing			= hero.ping;
			hero.slotsCount				= 1;
			hero.nameResID				= "hnSeba";
			hero.uniqueAbility			= 10;
			hero.uniqueAbilityRes		= "actSacriDesc";

			hero.iconCS					= Globals.cSprites.cs["HeroIdle3"];
			hero.iconSprite				= new Sprite(hero.iconCS);
			hero.iconSprite.rotated		= true;
			hero.idleSprite				= new Sprite(Globals.cSprites.cs["HeroIdle3_1"]);
			hero.idleSprite.rotated		= true;

			hero.popUpPropPanel			= new PopUpPropPanel("actSacri");
			hero.popUpPropPanel.AddProp("propPower", hero.uniqueValue.ToString(), "HP", false);
			hero.popUpPropPanel.AddProp("propAccuracy", "100", "%", false);
			break;
		case charDemid:
	        // charDemid reads its stats from the same ItemDatabase entry as charSeba, with its own
	        // name and icons.
	        qw							= "Seba";

			hero.baseHP					= ItemDatabase.GetInt(qw, "BASE_HP");
			hero.uniqueValue			= ItemDatabase.GetInt(qw, "U_VALUE");
			hero.uniquePrice			= ItemDatabase.GetInt(qw, "U_PRICE");
			hero.ping					= ItemDatabase.GetInt(qw, "PING");
			hero.sacriPingCost			= ItemDatabase.GetInt(qw, "SAC_PING");

			if(ItemDatabase.GetInt(qw, "SK_POWER") > 0)
				hero.focusedSkills.Add(0);
			if(ItemDatabase.GetInt(qw, "SK_BLASTER") > 0)
				hero.focusedSkills.Add(1);
			if(ItemDatabase.GetInt(qw, "SK_GRENADE") > 0)
				hero.focusedSkills.Add(2);
			if(ItemDatabase.GetInt(qw, "SK_CART") > 0)
				hero.focusedSkills.Add(3);
			if(ItemDatabase.GetInt(qw, "SK_INJECTOR") > 0)
				hero.focusedSkills.Add(4);
			if(ItemDatabase.GetInt(qw, "SK_TALENT") > 0)
				hero.focusedSkills.Add(5);
			if(ItemDatabase.GetInt(qw, "SK_PING") > 0)
				hero.focusedSkills.Add(6);

			hero.CalcMaxHP();
			hero.curHP					= hero.maxHP;
			hero.currentPing			= hero.ping;
			hero.slotsCount				= 1;
			hero.nameResID				= "hnDemid";
			hero.uniqueAbility			= 10;
			hero.uniqueAbilityRes		= "actSacriDesc";

			hero.iconCS					= Globals.cSprites.cs["HeroIdle4"];
			hero.iconSprite				= new Sprite(hero.iconCS);
			hero.iconSprite.rotated		= true;
			hero.idleSprite				= new Sprite(Globals.cSprites.cs["HeroIdle4_1"]);
			hero.idleSprite.rotated		= true;

			hero.popUpPropPanel			= new PopUpPropPanel("actSacri");
			hero.popUpPropPanel.AddProp("propPower", hero.uniqueValue.ToString(), "HP", false);
			hero.popUpPropPanel.AddProp("propAccuracy", "100", "%", false);
			break;
        }

		return hero;
	}
}
