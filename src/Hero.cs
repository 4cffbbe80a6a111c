/*
 * Base class for characters, pets and mechs. It holds stats, position, level progress and
 * per-battle attack state, and it keeps two-way ownership links with its things and its cartridge.
 * StartMover stores a path, and UpdateMover, called every frame, eases x and y along it. The
 * virtual drawing, attack and damage hooks are empty here and are filled in by subclasses. Skills
 * is only created for heroCharacter, so CalcMaxHP needs that type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Hero
{
	public const int heroCharacter = 1;
	public const int heroPet = 2;
	public const int heroMech = 3;
	
	public int type;
	public int subType;
	
	public int level = 1;
	public int exp;
	public int upgradePoints;
	
	public float x;
	public float y;
	public float z;
	
	public int curHP;
	public int maxHP;
	public int baseHP;
	public int ping;
	public int sacriPingCost;
	public int currentPing;
	public Dictionary<BattleController, int> pings = new Dictionary<BattleController, int>();
	
	public Vec2 traceVec;
	public Vec2 traceShotVec;
	
	public Sprite bodySprite;
	public Sprite iconSprite;
	public Sprite idleSprite;
	public float iconDY;
	
	public CS bodyCS;
	public CS iconCS;
	
	public Boss targetBoss;
	public float attackDelay = 1f;
	public int attackDamage;
	public int attackType;
	public bool attackCrit;
	public float attackTime;
	public bool attackFlag;
	public bool attackIsMissFlag;
	public bool attackPostFlag;
	public bool aliveFlag = true;
	public bool isShotMade;
	public Thing attackThing;
	public float attackDX;
	public float attackDY;
	public float attackR;
	
	public bool damageFlag;
	public float damageTime;

	public bool boolHealTaked;

	public int curBodyOwnerID;
	
	public string nameResID;
	
	public Skills skills;
	public List<int> focusedSkills = new List<int>();
	
	public bool wasLevelUpFlag;
	
	public int uniqueAbility;
	public int uniquePrice;
	public int uniqueValue;
	public string uniqueAbilityRes;
	
	public int slotsCount;
	public int missCount;
	
	public bool lagFlag;
	
	public Cartridge cartridge;
	public List<Thing> things = new List<Thing>();
	
	public bool showReadyCursor;
	public bool showSelectCursor;
	
	public Vec4 frameCursorPos;
	public Vec2 slotsPos;
	
	public TextScreen screen;
	
	public Fire fire;
	public FlyCaption flyCaption;
	public PopUpPropPanel popUpPropPanel;
	
	public bool isMoving;
	public Vector2 movingFrom;
	public Vector2 movingTo;
	public float movingTime;
	public float movingDur;
	
	public Hero(int HP, int tp)
	{
		type = tp;
		maxHP = HP;
		curHP = HP;
		
		frameCursorPos = new Vec4(0, 0, 0, 0);
		slotsPos = new Vec2(0, 0);
		
		if (type == Hero.heroCharacter)
		{
			skills = new Skills();
		}
	}
	/// <summary>
	/// A duplicate add is ignored; otherwise the thing also gets this hero as its owner.
	/// </summary>
	public void AddThing(Thing th)
	{
		if (things.IndexOf(th) >= 0)
		{
			return;
		}
		things.Add(th);
		th.ownerHero = this;
	}
	public void AddCartridge(Cartridge crt)
	{
		cartridge = crt;
		crt.ownerHero = this;
	}
	/// <summary>
	/// A thing not held by this hero is ignored; otherwise its owner link is cleared as well.
	/// </summary>
	public void DeleteThing(Thing th)
	{
		int id;
		
		id = things.IndexOf(th);
		if (id < 0)
		{
			return;
		}
		
		things.RemoveAt(id);
		th.ownerHero = null;
	}
	/// <summary>
	/// Clears this hero's slot whatever crt is passed, and unlinks crt.
	/// </summary>
	public void DeleteCartridge(Cartridge crt)
	{
		cartridge = null;
		crt.ownerHero = null;
	}
	/// <summary>
	/// Experience needed to finish the current level: level 1 needs 200, and level 3 needs (200 +
	/// 100) * 3 = 900.
	/// </summary>
	public int GetNextExp()
	{
		return ((200 + 50 * (level - 1)) * level);
	}
	public void StartMover(float x1, float y1, float x2, float y2, float duration)
	{
		movingFrom = new Vector2(x1, y1);
		movingTo = new Vector2(x2, y2);
		movingDur = duration;
		movingTime = Globals.frameStartTime;
		isMoving = true;
	}
	/// <summary>
	/// Converts elapsed time into a 0 to 1 fraction of movingDur and applies quadratic easing
	/// before interpolating. Once the fraction reaches 1 it snaps to the destination and stops.
	/// </summary>
	public void UpdateMover(float t)
	{
		float dt;
		
		if (isMoving != true)
		{
			return;
		}
		
		dt = (t - movingTime) / movingDur;
		if (dt >= 1f)
		{
			x = movingTo.x;
			y = movingTo.y;
			isMoving = false;
			return;
		}
	
		dt = Globals.easingQuad(dt);
		x = dt * movingTo.x + (1f - dt) * movingFrom.x;
		y = dt * movingTo.y + (1f - dt) * movingFrom.y;
	}
	public void CalcMaxHP()
	{
		// Each Power skill level adds 20 to baseHP; for example, level 3 gives baseHP + 60.
		maxHP = baseHP + 20 * skills.LevelByType(Skills.skllPower);
	}
	public virtual void Attack(int aType, Boss tBoss, int aDamage, bool isMiss = false, float dx = 0f, float dy = 0f, float r = 0f, Thing th = null, bool killAllFlag = false)
	{
	}
	public virtual void DrawLight(float t, float dt)
	{
	}
	public virtual void Draw(float t, float dt)
	{
	}
	public virtual void DrawAttack(float t, float dt)
	{
	}
	public virtual void DrawInfo(float t, float dt, bool fadedFrame = false)
	{
	}
	public virtual void TakeDamage(int HP)
	{
	}
	public virtual void TakeHeal(int HP, Hero fromHero)
	{
	}
	public virtual void Appear()
	{
	}
	public virtual void SelectBody(int sid)
	{
	}
}
