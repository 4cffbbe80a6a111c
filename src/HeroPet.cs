/*
 * A Hero subclass for pets that follow their owner, plus a Hero subclass for meshes that carries
 * only stats and an icon. For pets, only the sparrow subtype has behaviour. Attack records the
 * target and damage, and Draw then plays the sparrow's hover, knockback, dive and return animation
 * frame by frame from those fields. Create must be used to build either type, because it wires up
 * the screen, fire and caption references, the sprites and the HP that the other methods read.
 */
using UnityEngine;

public class HeroPet : Hero
{
	/// <summary>
	/// Working sprite position, rebuilt every Draw from the owner's sprite and then shifted by the
	/// damage and attack animations.
	/// </summary>
	public float xx;
	public float yy;

	public const int petSparrow = 1;
	public const int petFirefly = 2;
	public const int petMiniPig = 3;

	public const int atkNative = 1;

	public CS attackCS;
	public HeroCharacter ownerHero;
	/// <summary>
	/// 1 while the sparrow dives at its target and 2 while it flies back; Attack is the only place
	/// that sets it to 1.
	/// </summary>
	public int attackMode;

	public HeroPet (int sType, int HP, float xx, float yy, float zz) : base (HP, 2)
	{
		subType = sType;
		this.x = xx;
		this.y = yy;
		z = zz;
	}

	/// <summary>
	/// Blinks the sprite, shows a "-HP" caption at traceShotVec, and stamps damageTime so that Draw
	/// plays a two-second knockback.
	/// </summary>
	override public void TakeDamage (int HP)
	{
		bodySprite.SetBlink (Color.white, 0.3f);
		screen.flyCaption.Add ("-" + HP.ToString (), traceShotVec.x, traceShotVec.y, -3, -1, -1);

		curHP -= HP;
		damageFlag = true;
		damageTime = Globals.frameStartTime;
	}

	/// <summary>
	/// A negative aDamage marks a critical hit: -30 stores attackDamage 30 with attackCrit true.
	/// </summary>
	override public void Attack (int aType, Boss tBoss, int aDamage, bool isMiss = false, float dx = 0, float dy = 0, float r = 0, Thing th = null, bool killAllFlag = false)
	{
		targetBoss = tBoss;
		attackDamage = Mathf.Abs (aDamage);
		attackCrit = (aDamage < 0);
		attackType = aType;

		attackTime = Globals.frameStartTime;
		attackFlag = true;
		attackPostFlag = false;
		isShotMade = false;
		attackIsMissFlag = isMiss;

		switch (subType) {
		case petSparrow:
			// The sparrow starts its dive only on screen 11 for a native attack; otherwise
			// attackFlag is still set and Draw goes straight to the return branch.
			if (Globals.curScreenID == 11 && aType == atkNative) {
				attackMode = 1;
				bodySprite.ChangeCS (attackCS);
				Globals.sounds.Play ("sparrow_click");
			}
			break;

		case petFirefly:
			break;

		case petMiniPig:
			break;
		}
	}

	override public void DrawLight (float t, float dt)
	{
		switch (subType) {
		case petSparrow:
			break;

		case petFirefly:
			break;

		case petMiniPig:
			break;
		}
	}

	override public void Draw (float t, float dt)
	{
		UpdateMover (t);

		switch (subType) {
		case petSparrow:
			// Hover point 3 units right of and 5 above the owner, bobbing ±1.1 in x and ±0.5 in y
			// at different rates.
			xx = ownerHero.bodySprite.x + 3 + 1.1f * Mathf.Sin (t * 1.5f);
			yy = ownerHero.bodySprite.y + 5 + 0.5f * Mathf.Sin (t * 2f);

			float pc;

			if (damageFlag) {
				// pc runs from 0 to 1 over 2 seconds. The knockback 26.4·pc·(1−pc)² peaks at pc =
				// 1/3, about 3.9 units left, and the wobble's 8π and 4π factors give four and two
				// sine cycles that fade with (1−pc).
				pc = (t - damageTime) * 0.5f;
				if (pc >= 1) {
					pc = 1;
					damageFlag = false;
				}
				xx -= 6.6f * pc * (1f - pc) * (1f - pc) * 4f;
				bodySprite.ax = 50f * Mathf.Sin (25.132740318775177f * pc) * (1f - pc);
				bodySprite.ay = 40f * Mathf.Sin (12.56637015938759f * pc) * (1f - pc);
			}

			if (attackFlag) {
				// Elapsed seconds. In mode 1 pc is squared so the dive speeds up and lands after 1
				// s, where damage and 48 fire dots hit the target once.
				pc = (t - attackTime);

				float tx = targetBoss.traceVec.x;
				float ty = targetBoss.traceVec.y;

				if (attackMode == 1) {
					if (pc >= 1f) {
						attackMode = 2;
						attackTime = t;
						pc = 1;

						targetBoss.TakeDamage (attackDamage, attackCrit, this);
						for (int i = 0; i < 48; i++) {
							fire.dots.Add (new Vector2 (tx + Globals.Range (-4, 4), ty + Globals.Range (-2, 2)));
							fire.dotValues.Add (1);
						}
						Globals.sounds.Play ("sparrow_attack");
					}
					pc *= pc;
				} else {
					// The return takes 2 s, and the blend weight moves from easingQuad(1) to
					// easingQuad(0) as the sparrow goes back to hover.
					pc /= 2;
					if (pc >= 1f) {
						pc = 1;
						attackFlag = false;
					}
					pc = Globals.easingQuad (1 - pc);
				}

				// Blends toward a point one sprite width left of the target's trace point, so the
				// sprite ends up next to the target rather than over it.
				xx = xx * (1 - pc) + (tx - bodyCS.cols) * pc;
				yy = yy * (1 - pc) + ty * pc;
			}

			bodySprite.x = xx;
			bodySprite.y = yy;
			bodySprite.Draw (t);

			slotsPos.x = xx + bodySprite.cs.cols + 2;
			slotsPos.y = yy - bodySprite.cs.rows + 5;
			break;

		case petFirefly:
			break;

		case petMiniPig:
			break;
		}

		// The cursor box runs from the shot trace point, with z and w as its right and bottom
		// edges taken from the sprite's size.
		frameCursorPos.x = traceShotVec.x - 2;
		frameCursorPos.y = traceShotVec.y + 1;
		frameCursorPos.z = frameCursorPos.x + bodySprite.cs.cols + 1;
		frameCursorPos.w = frameCursorPos.y - bodySprite.cs.rows + 1;
	}

	override public void DrawAttack (float t, float dt)
	{
		switch (subType) {
		case petSparrow:
			break;

		case petFirefly:
			break;

		case petMiniPig:
			break;
		}
	}

	override public void DrawInfo (float t, float dt, bool fadedFrame = false)
	{
		switch (subType) {
		case petSparrow:
			Globals.DrawHP (bodySprite.x - 4, bodySprite.y + 3.5f, -3, curHP, maxHP);
			break;

		case petFirefly:
			break;

		case petMiniPig:
			break;
		}

		if (showSelectCursor)
			Globals.DrawCreatureCursor (frameCursorPos);
		if (showReadyCursor) {
			Globals.RenderNextLayer ();
			// The READY label alternates between two colours every 0.625 s.
			Globals.RenderString (Globals.S ("lblREADY"), frameCursorPos.x, frameCursorPos.y + 1, -3, ((int)(t * 1.6f) % 2 == 0 ? Globals.COLOR_CRE_READY :Globals.COLOR_CREY_2), true);
		}
	}

	/// <summary>
	/// The constructor gets HP 1 and the owner's position; the switch sets the real HP and sprites
	/// only for the sparrow, and the other subtypes keep those defaults.
	/// </summary>
	public static HeroPet Create (int sType, TextScreen scr, Fire f, FlyCaption fc, HeroCharacter owner)
	{
		HeroPet hp = new HeroPet (
			            sType,
			            1,
			            owner.x, owner.y, owner.z);

		hp.screen = scr;
		hp.fire = f;
		hp.flyCaption = fc;
		
		switch (sType) {
		case petSparrow:
			hp.maxHP = hp.curHP = 50;
			hp.iconCS = Globals.cSprites.cs ["SparrowFly"];
			hp.iconSprite = new Sprite (hp.iconCS, 0, 0, 0);
			hp.iconSprite.rotated = true;
			hp.idleSprite = new Sprite (Globals.cSprites.cs ["SparrowIdle"], 0, 0, 0);
			hp.idleSprite.rotated = true;
			hp.bodyCS = Globals.cSprites.cs ["SparrowFly"];
			hp.attackCS = Globals.cSprites.cs ["SparrowAttack"];
			hp.ownerHero = owner;
            hp.bodySprite = new Sprite(hp.bodyCS, hp.x, hp.y, hp.z, true);
			hp.bodySprite.rotated = true;
			hp.traceVec = new Vec2 (0, 0);
			hp.traceShotVec = new Vec2 (0, 0);
			hp.bodySprite.SetTracePosition (2, 1, hp.traceVec);
			hp.bodySprite.SetTracePosition2 (1, 1, hp.traceShotVec);
			hp.iconDY = -0.5f;
			break;

		case petFirefly:
			break;

		case petMiniPig:
			break;
		}

		return hp;
	}
}

/// <summary>
/// Every override is empty except Attack, which keeps the miss flag, so a mesh acts only through
/// its HP and icon.
/// </summary>
public class HeroMesh : Hero
{
	public const int meshFlameThrow = 1;
	public const int meshChatterHead = 2;
	public const int meshColossusHeart = 3;
	public const int meshInductionBoost = 4;
	public const int meshSparrow = 5;

	public int attackMode;

	public HeroMesh (int sType, int HP, float xx, float yy, float zz) : base (HP, 3)
	{
		subType = sType;
		this.x = xx;
		this.y = yy;
		z = zz;
	}

	override public void TakeDamage (int HP)
	{
	}

	override public void Attack (int aType, Boss tBoss, int aDamage, bool isMiss = false, float dx = 0, float dy = 0, float r = 0, Thing th = null, bool killAllFlag = false)
	{
		attackIsMissFlag = isMiss;
	}

	override public void DrawLight (float t, float dt)
	{
	}

	override public void Draw (float t, float dt)
	{
	}

	override public void DrawAttack (float t, float dt)
	{
	}

	override public void DrawInfo (float t, float dt, bool fadedFrame = false)
	{
	}

    /// <summary>
    /// Starts at the origin. Flame-thrower, chatter-head and sparrow meshes get icons; colossus
    /// heart and induction boost get only HP.
    /// </summary>
    public static HeroMesh Create(
        int sType, TextScreen scr, Fire f = null, FlyCaption fc = null)
    {
		HeroMesh hp = new HeroMesh (
            sType,
                        1,
            0, 0, 0);

		hp.screen = scr;
		hp.fire = f;
		hp.flyCaption = fc;
		switch (sType) {
		case meshFlameThrow:
			hp.maxHP = hp.curHP = 250;
			hp.iconCS = Globals.cSprites.cs ["Copter1_1"];
			hp.iconSprite = new Sprite (hp.iconCS, 0, 0, 0);
			hp.iconSprite.rotated = true;
			hp.iconDY = -1;
			break;

		case meshChatterHead:
			hp.maxHP = hp.curHP = 290;
			hp.iconCS = Globals.cSprites.cs ["RobotTalk1"];
			hp.iconSprite = new Sprite (hp.iconCS, 0, 0, 0);
			hp.iconSprite.rotated = true;
			break;

		case meshSparrow:
			hp.maxHP = hp.curHP = 190;
			hp.iconCS = Globals.cSprites.cs ["SparrowFly"];
			hp.iconSprite = new Sprite (hp.iconCS, 0, 0, 0);
			hp.iconSprite.rotated = true;
			break;

		case meshColossusHeart:
			hp.maxHP = hp.curHP = 700;
			break;

		case meshInductionBoost:
			hp.maxHP = hp.curHP = 500;
			break;
		}
		return hp;
	}
}
