/*
 * Models one of four shield cartridges a hero can carry. The constructor loads its stats from
 * ItemDatabase under a per-type key and sets up colors and a PeriodicTrans wobble for its label
 * card. Attack types (0 and 2) are driven in two steps: StartAttack fixes the start time and the
 * targets, then DrawAtack runs every frame, animating the effect and dealing damage. Cover types
 * (1 and 3) are driven the same way: StartCover sets shield state on HeroCharacter objects and
 * then DrawAtack draws the rings. DrawAtack reads ownerHero, which Hero.AddCartridge sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cartridge
{
	/// <summary>
	/// Category codes; the constructor only ever assigns category 0, and frameColors has an entry
	/// for each of the five codes because Draw looks the category up there.
	/// </summary>
	public const int crtCatShielding = 0;
	public const int crtCatSustain = 1;
	public const int crtCatAssault = 2;
	public const int crtCatControl = 3;
	public const int crtCatUtility = 4;
	/// <summary>
	/// Type codes; these values are the cases the constructor, StartAttack, StartCover and
	/// DrawAtack switch on.
	/// </summary>
	public const int crtPowerShield = 0;
	public const int crtInductor = 1;
	public const int crtEnergyShield = 2;
	public const int crtChaosShield = 3;
	public const int TYPE_SHIELD = crtPowerShield, TYPE_BARRIER = crtInductor, TYPE_WAVE = crtEnergyShield, TYPE_ALLOY = crtChaosShield;
	
	public int category;
	public int type;
	
	/// <summary>
	/// String resource keys derived from the type key in the constructor; Draw resolves the two
	/// name keys through Globals.S.
	/// </summary>
	public string nameStrRes1 = "";
	public string nameStrRes2 = "";
	public string descStrRes = "";
	public string actStrRes = "";
	
	public Dictionary<int, Color> frameColors = new Dictionary<int, Color>();
	/// <summary>
	/// Draw recomputes cols from the label lengths on every call, never below minCols.
	/// </summary>
	public int cols = 6;
	public int rows = 3;
	public int minCols = 6;
	
	/// <summary>
	/// Loaded from ItemDatabase by the constructor; coverPing is how many pings past the current
	/// one a cover lasts, as applied in StartCover.
	/// </summary>
	public int ping;
	public int block;
	public int blockCover;
	public int attackDamage;
	public int coverPing;
	
	public Hero ownerHero;
	public List<Hero> coverHeroes = new List<Hero>();
	
	public PeriodicTrans periodicT;
	
	public Color textColor;
	public Color lineColor;
	/// <summary>
	/// Static, set once in the static constructor and again to the same value by every instance
	/// constructor.
	/// </summary>
	public static Color lineColorE;
	public Color shieldAttackColor;
	
	public bool attackFlag;
	public float attackTime;
	/// <summary>
	/// Seconds for attack animations (3.5 for type 0, 0.65 for type 2); the cover types keep 1 and
	/// use it to normalize elapsed time.
	/// </summary>
	public float attackDuration = 1f;
	/// <summary>
	/// For type 0, targetList and targetDistList are parallel, so index i in one matches index i in
	/// the other, and entries are removed from both together.
	/// </summary>
	public List<Boss> targetList = new List<Boss>();
	public List<float> targetDistList = new List<float>();
	/// <summary>
	/// Dealt in a single hit by the type 2 attack, then reset to zero.
	/// </summary>
	public int attackDamageAccumulated;
	
	/// <summary>
	/// Cleared by StartAttack and set again after the type 2 hit, so that damage lands once
	/// although DrawAtack runs every frame.
	/// </summary>
	public bool isShotMade = true;
	
	public bool coverFlag;
	public int curCoverStep;
	public float coverTime;
	/// <summary>
	/// Reference to the battle's hero list, stored by StartCover and walked by the type 3 cover
	/// drawing.
	/// </summary>
	public List<Hero> allHeroes;
	static Cartridge()
	{
		lineColorE = Globals.HEX2Color("990a4a");
	}
	/// <summary>
	/// Types outside 0 to 3 match no case, so category stays 0 and attackDuration keeps its default
	/// of 1.
	/// </summary>
	public Cartridge(int tp)
	{
		string key = "";
		
		type = tp;
		switch (type)
		{
			case 0:
				category = 0;
				key = "crtPowerShield";
				attackDuration = 3.5f;
				break;
				
			case 1:
				category = 0;
				key = "crtInductor";
				break;
				
			case 2:
				category = 0;
				key = "crtEnergyShield";
				attackDuration = 0.65f;
				break;
				
			case 3:
				category = 0;
				key = "crtChaosShield";
				break;
		}
		nameStrRes1 = key + "1";
		nameStrRes2 = key + "2";
		actStrRes = key + "Act";
		
		ping = ItemDatabase.GetInt(key, "PING_COST");
		block = ItemDatabase.GetInt(key, "BLOCK");
		blockCover = ItemDatabase.GetInt(key, "BLOCK_2");
		attackDamage = ItemDatabase.GetInt(key, "ATTACK");
		coverPing = ItemDatabase.GetInt(key, "COV_PING");
		
		periodicT = new PeriodicTrans();
		periodicT.SetPeriodicAngleX(7f, 1f, 0f);
		periodicT.SetPeriodicAngleY(13f, 2f, 0f);
		
		
		frameColors[0] = Globals.HEX2Color("343c75");
		frameColors[1] = Globals.HEX2Color("343c75");
		frameColors[2] = Globals.HEX2Color("343c75");
		frameColors[3] = Globals.HEX2Color("343c75");
		frameColors[4] = Globals.HEX2Color("343c75");
		
		textColor = Globals.HEX2Color("ca9355") * 0.7f;
		lineColor = Globals.HEX2Color("990a4a");
		
		lineColorE = Globals.HEX2Color("990a4a");
		shieldAttackColor = Globals.HEX2Color("0088ff");
	}
	/// <summary>
	/// Both lists are emptied first, so each attack starts from fresh targets. Type 0 records every
	/// non-null boss together with its distance from the selected hero's shot point, and type 2
	/// records only the nearest one. Any other type leaves the lists empty.
	/// </summary>
	public void StartAttack(BattleController bc)
	{
		int i;
		float dist, distMin;
		
		attackFlag = true;
		attackTime = Globals.frameStartTime;
		isShotMade = false;
		targetList.Clear();
		targetDistList.Clear();
		
		switch (type)
		{
			case 0:
			{
				for (i = 0; i < bc.bosses.Count; i++)
				{
					if (bc.bosses[i] != null)
					{
						targetList.Add(bc.bosses[i]);
						targetDistList.Add
						(
							Globals.rhoTXT2
							(
								bc.selHero.traceShotVec.x,
								bc.selHero.traceShotVec.y,
								bc.bosses[i].traceVec.x,
								bc.bosses[i].traceVec.y
							)
						);
					}
				}
				
				Globals.sounds.Play("shield_attack2", false);
				// Queues the second sound 2 seconds in, the same point at which the type 0
				// animation in DrawAtack switches to its expanding phase.
				Globals.CreateDelayCall(Globals.sounds, "Play", 2f, new object[] {"shield_attack3", false});
			}
			break;
			
			case 2:
			{
				// Starts far above any expected distance so the first boss checked replaces it; on
				// a tie the earlier boss is kept because the comparison is strict.
				distMin = 1000000f;
				Boss nearest = null;
				for (i = 0; i < bc.bosses.Count; i++)
				{
					if (bc.bosses[i] != null)
					{
						dist = Globals.rhoTXT2
						(
							bc.selHero.traceShotVec.x,
							bc.selHero.traceShotVec.y,
							bc.bosses[i].traceVec.x,
							bc.bosses[i].traceVec.y
						);
						if (dist < distMin)
						{
							distMin = dist;
							nearest = bc.bosses[i];
						}
					}
				}
				// Only the nearest live boss is targeted here; DrawAtack reads
				// targetList[0], so the list must not be empty.
				targetList.Add(nearest);
			}
			break;
		}
	}
	/// <summary>
	/// Type 1 shields only h, while type 3 shields every living hero in the battle. The cover lasts
	/// until the ping of the first entry in bc.order plus coverPing; for example, 40 + 25 gives 65.
	/// With an empty order it is just coverPing. The casts need each shielded hero to be a
	/// HeroCharacter.
	/// </summary>
	public void StartCover(BattleController bc, Hero h)
	{
		coverFlag = true;
		coverTime = Globals.frameStartTime;
		allHeroes = bc.heroes;
		
		switch (type)
		{
			case 1:
			{
				curCoverStep = 0;
				((HeroCharacter)h).modShield = true;
				((HeroCharacter)h).modShieldTime = Globals.frameStartTime;
				((HeroCharacter)h).shieldingCartridge = this;
				((HeroCharacter)h).coverTillPing = bc.order.Count > 0 ? bc.order[0].currentPing + coverPing : coverPing;
				Globals.sounds.Play("shield_on", false);
			}
			break;
			
			case 3:
			{
				int i;
				
				curCoverStep = 0;
				for (i = 0; i < allHeroes.Count; i++)
				{
					if (allHeroes[i].aliveFlag == true)
					{
						((HeroCharacter)allHeroes[i]).modShield = true;
						((HeroCharacter)allHeroes[i]).modShieldTime = Globals.frameStartTime;
						((HeroCharacter)allHeroes[i]).shieldingCartridge = this;
						((HeroCharacter)allHeroes[i]).coverTillPing = bc.order.Count > 0 ? bc.order[0].currentPing + coverPing : coverPing;
					}
				}
				Globals.sounds.Play("shield_on", false);
			}
			break;
		}
	}
	/// <summary>
	/// hAlign 1 treats x as the right edge and hAlign 3 as the center, while any other value leaves
	/// x as the left edge. Example: labels of 5 and 8 characters give cols = max(8 + 2, 6) = 10,
	/// and with hAlign 3 the card starts at x - 5.
	/// </summary>
	public void Draw(float x, float y, float z, float t, int hAlign)
	{
		int i;
		Color lcl;
		string lbl1, lbl2;
		float tx;
		
		lcl = frameColors[category];
		lbl1 = Globals.S(nameStrRes1);
		lbl2 = Globals.S(nameStrRes2);
		cols = Mathf.Max(Mathf.Max(lbl1.Length, lbl2.Length) + 2, minCols);
		
		if (hAlign == 1)
		{
			x -= cols;
		}
		else
		if (hAlign == 3)
		{
			x -= Mathf.Floor(cols * 0.5f);
		}
		
		periodicT.cx = x + cols * 0.5f;
		periodicT.cy = y - 1f;
		periodicT.cz = z + 2f;
		// The top row has cols - 2 glyphs whose brightness pulses along the row, and below it sit
		// two rows of line glyphs.
		for (i = 0; i < (cols - 2); i++)
		{
			periodicT.cz = z + 0.2f;
			Globals.RenderChrT(44, x + 1f + i, y, z + 0.01f, lcl * (0.7f + 0.3f * Mathf.Sin(t * 6f + 0.6f * i)), periodicT, t, false, true, false);
			periodicT.cz = z + 0.02f;
			Globals.RenderChrT(45, x + 1f + i, y - 1f, z + 0.02f, lineColor, periodicT, t, false, true, false);
			Globals.RenderChrT(45, x + 1f + i, y - 2f, z + 0.02f, lineColor, periodicT, t, false, true, false);
		}
		Globals.RenderNextLayer(false, false);
		
		// Centers the first label: with x = 0, cols = 10 and a 5-character label, tx = floor(5 -
		// 2.5) = 2.
		tx = Mathf.Floor(x + 0.5f * cols - 0.5f * lbl1.Length);
		
		periodicT.cz = z + 0.4f;
		// Edge glyphs on the two label rows close the frame left and right.
		Globals.RenderChrT(124, x, y - 1f, z + 0.01f, lcl, periodicT, t, false, true, false);
		Globals.RenderChrT(124, x + cols - 1f, y - 1f, z + 0.01f, lcl, periodicT, t, false, true, false);
		Globals.RenderChrT(92, x, y - 2f, z + 0.01f, lcl, periodicT, t, false, true, false);
		Globals.RenderChrT(47, x + cols - 1f, y - 2f, z + 0.01f, lcl, periodicT, t, false, true, false);
		periodicT.cz = z + 1f;
		Globals.RenderStringT(lbl1, tx, y - 1f, z, textColor, periodicT, t, true, true, false, false);
		
		tx = Mathf.FloorToInt(x + 0.5f * cols - 0.5f * lbl2.Length);
		Globals.RenderStringT(lbl2, tx, y - 2f, z, textColor, periodicT, t, true, true, false, false);
	}
	/// <summary>
	/// Called every frame with the current time t. It advances whichever attack and cover
	/// animations are flagged, and it also applies the damage for the two attack types.
	/// </summary>
	public void DrawAtack(float t)
	{
		float t2, x, y, x1, y1, x2, y2, f1, f2, r2, m;
		int L, N, i, damage;
		string s;
		
		float hr, hr2, dx, alpha;
		
		if (attackFlag == true)
		{
			switch (type)
			{
				case 0:
				{
					// The glyph count N grows by 30 per second from 15. After 2 s it triples and
					// dx grows quadratically, pushing the ring outward by 90 * dx. Example: t2 =
					// 2.5 gives N = 90 * 3 = 270, dx = 0.25 and an extra 22.5 on the radius.
					t2 = t - attackTime;
					x = ownerHero.traceShotVec.x;
					y = ownerHero.traceShotVec.y;
					s = "s%*YsX%Y";
					L = s.Length;
					N = (int)((t2 + 0.5f) * 30f);
					dx = 0f;
					hr = 0f;
					if (t2 >= 2f)
					{
						N *= 3;
						dx = (t2 - 2f) * (t2 - 2f);
					}
					for (i = 0; i < N; i++)
					{
						r2 = 6f + (1f + dx * 3f) * Mathf.Sin(t2 * 10f + i * 40f) + (1f + dx * 3f) * Mathf.Sin(t2 * 15f + i * 25f);
						r2 += dx * 90f;
						f1 = 101f * i + t * (2f + dx * 3f);
						Globals.RenderChr
						(
							s[Mathf.FloorToInt(L * (f1 % 6.29f) / 6.29f) % L],
							x + r2 * Mathf.Cos(f1),
							y + r2 * Mathf.Sin(f1) / 1.75f,
							-2.9f,
							shieldAttackColor * (0.2f + 0.8f * Mathf.Sin(i)), false, true, false
						);
						// hr ends up as the largest radius drawn this frame, and it is compared
						// with the stored target distances below.
						if (r2 >= hr)
						{
							hr = r2;
						}
					}
					
					damage = Calc.CalcShieldAttack(ownerHero, ownerHero.cartridge);
					// A boss is hit once the ring's radius exceeds its recorded distance, and it
					// is then removed from both lists so it is not hit twice. The break limits
					// hits to one boss per frame. Experience equals the boss's maxHP if the hit
					// killed it, otherwise the damage dealt.
					for (i = 0; i < targetDistList.Count; i++)
					{
						if (hr > targetDistList[i])
						{
							targetList[i].TakeDamage(damage, false, ownerHero);
							Calc.AddExp(ownerHero, targetList[i].iAmDead == true ? targetList[i].maxHP : damage);
							Globals.sounds.Play("grenade", false);
							targetDistList.RemoveAt(i);
							targetList.RemoveAt(i);
							break;
						}
					}
					if (t2 > attackDuration)
					{
						attackFlag = false;
					}
				}
				break;
				
				case 2:
				{
					// The beam brightness factor 1 - (1 - t2)^2 rises from 0: t2 = 0.5 gives 0.75
					// and t2 = 0.65 gives about 0.88. Both endpoints jitter on sine waves of
					// different speeds.
					t2 = t - attackTime;
					x1 = ownerHero.traceShotVec.x;
					y1 = ownerHero.traceShotVec.y;
					x2 = targetList[0].traceVec.x;
					y2 = targetList[0].traceVec.y;
					x1 += Mathf.Sin(t2 * 30f);
					y1 += Mathf.Cos(t2 * 40f);
					x2 += Mathf.Sin(t2 * 25f);
					y2 += Mathf.Cos(t2 * 35f);
					// Integer cell coordinates are passed for the endpoints, and the fractional
					// parts of the start point are passed as the last two arguments.
					Globals.RenderLine
					(
						(int)x1,
						(int)y1,
						(int)x2,
						(int)y2,
						-3.05f,
						"!\\",
						shieldAttackColor * (1f - (1f - t2) * (1f - t2)),
						0,
						0,
						null,
						1f,
						1f,
						x1 - (int)x1,
						y1 - (int)y1
					);
					if (isShotMade == false)
					{
						isShotMade = true;
						targetList[0].TakeDamage(attackDamageAccumulated, false, ownerHero);
						Calc.AddExp(ownerHero, targetList[0].iAmDead == true ? targetList[0].maxHP : attackDamageAccumulated);
						attackDamageAccumulated = 0;
						Globals.sounds.Play("shield_attack1", false);
					}
					if (t2 > attackDuration)
					{
						attackFlag = false;
					}
				}
				break;
			}
		}
		if (coverFlag == true)
		{
			switch (type)
			{
				case 1:
				{
					// t2 runs from 0 to 1 over the cover time. Alpha stays 1 until 0.8 and then
					// falls linearly, reaching 0.5 at t2 = 0.9 and 0 at 1.
					t2 = (t - coverTime) / attackDuration;
					x = ownerHero.traceShotVec.x;
					y = ownerHero.traceShotVec.y;
					s = "SHIELD";
					L = s.Length;
					// 24 glyphs are spaced 2π/24 apart and rotate with t2. The radius grows as 2 +
					// 6 times the bounce easing, and m to the fourth power adds up to 10% at eight
					// points per revolution.
					N = L * 4;
					dx = 6.2831855f / N;
					hr = 2f + 6f * Globals.easingBounce(t2);
					hr2 = 0.1f;
					if (t2 <= 0.8)
					{
						alpha = 1f;
					}
					else
					{
						alpha = (1f - (t2 - 0.8f) * 5f);
					}
					for (i = 0; i < N; i++)
					{
						f1 = dx * i + t2 * 3f;
						m = Mathf.Sin(4f * f1);
						f2 = Mathf.Cos(f1) * (1f + hr2 * m * m * m * m);
						r2 = Mathf.Sin(f1) * (1f + hr2 * m * m * m * m);
						Globals.RenderChr
						(
							s[i % L], x + hr * f2, y + hr * r2 / 1.75f, -2.9f, shieldAttackColor * alpha, false, true, false
						);
						// A second copy of each glyph is drawn at 80% radius and 30% brightness to
						// give the ring depth.
						Globals.RenderChr
						(
							s[i % L], x + 0.8f * hr * f2, y + 0.8f * hr * r2 / 1.75f, -2.9f, shieldAttackColor * 0.3f * alpha, false, true, false
						);
					}
					if (t2 > attackDuration)
					{
						coverFlag = false;
					}
				}
				break;
				
				case 3:
				{
					t2 = (t - coverTime) / attackDuration;
					s = "SHIELD";
					L = s.Length;
					N = L * 4;
					dx = 6.2831855f / N;
					hr = 2f + 6f * Globals.easingBounce(t2);
					hr2 = 0.1f;
					if (t2 <= 0.8)
					{
						alpha = 1f;
					}
					else
					{
						alpha = (1f - (t2 - 0.8f) * 5f);
					}
					// Draws the same double ring around each living hero, reusing N as the glyph
					// loop counter.
					for (i = 0; i < allHeroes.Count; i++)
					{
						if (allHeroes[i].aliveFlag == true)
						{
							x = allHeroes[i].traceShotVec.x;
							y = allHeroes[i].traceShotVec.y;
							
							for (N = 0; N < L * 4; N++)
							{
								f1 = dx * N + t2 * 3f;
								m = Mathf.Sin(4f * f1);
								f2 = Mathf.Cos(f1) * (1f + hr2 * m * m * m * m);
								r2 = Mathf.Sin(f1) * (1f + hr2 * m * m * m * m);
								Globals.RenderChr
								(
									s[N % L], x + hr * f2, y + hr * r2 / 1.75f, -2.9f, shieldAttackColor * alpha, false, true, false
								);
								Globals.RenderChr
								(
									s[N % L], x + 0.8f * hr * f2, y + 0.8f * hr * r2 / 1.75f, -2.9f, shieldAttackColor * 0.3f * alpha, false, true, false
								);
							}
						}
					}
					if (t2 > attackDuration)
					{
						coverFlag = false;
					}
				}
				break;
			}
		}
	}
}
