/*
 * Combat formulas for hit chance, damage ranges, grenade spread, healing, shields, boss attacks,
 * experience and type-bomb damage. For blasters and grenades, the angular size of the boss frame
 * seen from the hero's shot origin (CalcViewAngle) is divided by a weapon accuracy cone. That
 * ratio gives the hit and crit chances returned with the damage bounds, and CalcBlasterDamage
 * later rolls against those chances. Hero skill levels come from h.skills.levels at indices 1 to
 * 5. Many results are scaled by the Globals buff flags and values.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Calc
{
    /// <summary>
    /// Mutable tuning values shared by the variance and injector formulas below; changing them at
    /// runtime affects every later call.
    /// </summary>
    public static int HERO_SKIP_PING_COST = 100;
    public static float AIM_PING_COST_FACTOR = 0.5f;
    public static float MAX_BLASTER_VARIANCE = 0.4f;
    public static float ACC_BLASTER_SKILL_F = 0.25f;
    public static float MAX_GRENADE_VARIANCE = 0.4f;
    public static float ACC_GRENADE_SKILL_F = 0.25f;
    public static float MAX_INJECTOR_VARIANCE = 0.4f;
    public static float ACC_INJECTOR_SKILL_F = 0.2f;

    /// <summary>
    /// Measures the angle between all six pairs of the rectangle's four corners as seen from (xx,
    /// yy) and returns the largest, in degrees (0 to 180). Horizontal offsets are divided by 1.7
    /// first, so horizontal distances count for less than vertical ones.
    /// </summary>
    public static float CalcViewAngle(float xx, float yy, float left, float top, float right, float bottom)
    {
        float u1 = Vector2.Angle(new Vector2((left - xx) / 1.7f, (top - yy)), new Vector2((right - xx) / 1.7f, (top - yy)));
        float u2 = Vector2.Angle(new Vector2((left - xx) / 1.7f, (top - yy)), new Vector2((right - xx) / 1.7f, (bottom - yy)));
        float b1 = Vector2.Angle(new Vector2((left - xx) / 1.7f, (top - yy)), new Vector2((left - xx) / 1.7f, (bottom - yy)));
        float b2 = Vector2.Angle(new Vector2((right - xx) / 1.7f, (top - yy)), new Vector2((right - xx) / 1.7f, (bottom - yy)));
        float b3 = Vector2.Angle(new Vector2((right - xx) / 1.7f, (top - yy)), new Vector2((left - xx) / 1.7f, (bottom - yy)));
        float b4 = Vector2.Angle(new Vector2((right - xx) / 1.7f, (bottom - yy)), new Vector2((left - xx) / 1.7f, (bottom - yy)));
        return Mathf.Max(new float[] { u1, u2, b1, b2, b3, b4 });
    }

    /// <summary>
    /// True only when the hero has an aim entry and that entry is the hero's first thing
    /// (things[0]).
    /// </summary>
    public static bool IsHeroAimThing(BattleController bc, Hero h)
    {
        return bc.aimHeroDic.ContainsKey(h) && bc.aimHeroDic[h] == h.things[0];
    }

    /// <summary>
    /// Returns the spread cone in degrees: 30 times the part of accuracy the factor does not cover.
    /// Example: accuracy 60, skill 3 and no aiming give factor 1.1, then 0.66, then a cone of 0.34
    /// * 30 = 10.2. Once accuracy times factor reaches 100 the cone is 0.
    /// </summary>
    public static float CalcBlasterAccuracy(ThingBlaster blaster, int skillLevel, bool aiming, Vector3 bonusLastShot)
    {
        float factor = 1.0f;
        // Each skill level above 1 adds 5% to the factor; level 1 adds nothing.
        factor = factor + 0.05f * (float)(skillLevel - 1);
        float aimFactor;
        if (aiming)
        {
            // aimFactor is a percentage, so an aimFactor of 20 adds 0.2. The aiming buff
            // multiplies this bonus by 1 plus its value.
            aimFactor = 0.01f * (float)blaster.aimFactor * (Globals.BUFF_aiming ? Globals.BUFF_aiming_value + 1.0f : 1.0f);
            factor = factor + aimFactor;
        }
        float shot1Factor, shot2Factor, shot3Factor;
        // Each lastShot component is taken as the larger of the blaster's own value and the
        // caller's bonus, so a bonus can only raise it.
        shot1Factor = 0.01f * Mathf.Max(blaster.lastShot.x, bonusLastShot.x);
        shot2Factor = 0.01f * Mathf.Max(blaster.lastShot.y, bonusLastShot.y);
        shot3Factor = 0.01f * Mathf.Max(blaster.lastShot.z, bonusLastShot.z);
        // Uses remaining: 1 left applies the x bonus, 2 left y, 3 left z. Any other count adds no
        // last-shot bonus.
        switch (blaster.maxUsesCount - blaster.curUsesCount)
        {
            case 1:
                factor = factor + shot1Factor;
                break;
            case 2:
                factor = factor + shot2Factor;
                break;
            case 3:
                factor = factor + shot3Factor;
                break;
        }
        // An active accuracy buff shrinks the cone by its fraction.
        float buffAccCoef = Globals.BUFF_accuracy ? (1.0f - Globals.BUFF_accuracy_value) : 1.0f;
        return (1.0f - Mathf.Min(1.0f, 0.01f * blaster.accuracy * factor)) * 30.0f * buffAccCoef;
    }

    /// <summary>
    /// Same cone formula as blasters, but skill adds 7% per level and there is no aiming or
    /// last-shot bonus. Example: accuracy 50 at skill 1 gives (1 - 0.5) * 30 = 15.
    /// </summary>
    public static float CalcGrenadeAccuracy(ThingGrenade grenade, int skillLevel)
    {
        float factor = 1.0f;
        factor = factor + 0.07f * (float)(skillLevel - 1);
        float buffAccCoef = Globals.BUFF_accuracy ? (1.0f - Globals.BUFF_accuracy_value) : 1.0f;
        return (1.0f - Mathf.Min(1.0f, 0.01f * grenade.accuracy * factor)) * 30.0f * buffAccCoef;
    }

    /// <summary>
    /// Returns (hit chance, crit chance, min damage, base damage, max damage, cone angle).
    /// </summary>
    public static (float, float, int, int, int, float) GetBlasterHitChance(BattleController bc, Hero h, Thing th, Boss b, bool unique = false)
    {
        int curDamageMin = 0, curDamage = 0, curDamageMax = 0;
        bool aim;
        float accAngle = 0f;
        float angle = CalcViewAngle(h.traceShotVec.x, h.traceShotVec.y, b.frameCursorPos.x, b.frameCursorPos.y, b.frameCursorPos.z, b.frameCursorPos.w);
        if (unique)
        {
            // For the unique attack the cone is tiny, so any nonzero target angle gives a hit
            // chance of 1. Damage is fixed: min, base and max are equal.
            accAngle = 0.0001f;
            // uniqueValue grows 7% per level of skill 5 above 1, then the talent buff multiplies
            // it.
            curDamageMin = Mathf.RoundToInt((float)h.uniqueValue * (1f + 0.07f * ((float)h.skills.levels[5] - 1f)) * (Globals.BUFF_talent ? Globals.BUFF_talent_value + 1.0f : 1.0f));
            curDamage = curDamageMin;
            curDamageMax = curDamage;
        }
        else
        {
            aim = IsHeroAimThing(bc, h);
            accAngle = CalcBlasterAccuracy((ThingBlaster)th, h.skills.levels[1], aim, new Vector3(0f, 0f, 0f));
            curDamage = ((ThingBlaster)th).attackDamage;
            // The minimum damage is the base damage reduced by the shoot variance; the maximum is
            // the crit value, twice the base, matching CalcBlasterDamage.
            curDamageMin = Mathf.RoundToInt(curDamage * (1.0f - CalcShootVariance(h, th)));
            curDamageMax = curDamage * 2;
        }
        // Example: a target angle of 5 against a cone of 10 gives a 0.5 hit chance. With
        // vulnFactor 20 the crit chance is 0.2 * 0.5 = 0.1.
        float prob = Mathf.Min(1.0f, angle / accAngle);
        float probCrit = Mathf.Min(1.0f, (0.01f * b.vulnFactor * angle / accAngle));
        return (prob, probCrit, curDamageMin, curDamage, curDamageMax, accAngle);
    }

    /// <summary>
    /// Same tuple layout as GetBlasterHitChance, except the last element is the spread radius from
    /// CalcSpreadGrenadeRadius rather than the cone angle.
    /// </summary>
    public static (float, float, int, int, int, float) GetGrenadeHitChance(BattleController bc, Hero h, Thing th, Boss b)
    {
        int curDamageMin, curDamage, curDamageMax;
        float accAngle;
        float angle = CalcViewAngle(h.traceShotVec.x, h.traceShotVec.y, b.frameCursorPos.x, b.frameCursorPos.y, b.frameCursorPos.z, b.frameCursorPos.w);
        accAngle = CalcGrenadeAccuracy((ThingGrenade)th, h.skills.levels[2]);
        curDamage = ((ThingGrenade)th).attackDamage;
        curDamageMax = curDamage * 2;
        curDamageMin = Mathf.RoundToInt(curDamage * (1.0f - CalcGrenadeVariance(h, th)));
        float prob = Mathf.Min(1.0f, angle / accAngle);
        float probCrit = Mathf.Min(1.0f, (0.01f * b.vulnFactor * angle / accAngle));
        return (prob, probCrit, curDamageMin, curDamage, curDamageMax, CalcSpreadGrenadeRadius(bc, h, b, th, prob));
    }

    public static float CalcSpreadGrenadeRadius(BattleController bc, Hero h, Boss b, Thing th, float prob)
    {
        // Area of the boss frame, width (z - x) times height (y - w), stretched by 1.75.
        float bossSqr = (b.frameCursorPos.z - b.frameCursorPos.x) * (b.frameCursorPos.y - b.frameCursorPos.w) * 1.75f;
        float R = ((ThingGrenade)th).R1;
        // Radius of a circle whose area is the grenade circle (scaled by hit chance and 1.75) plus
        // the boss area. Example: R1 2, prob 1 and a 4 by 2 frame give sqrt((21.99 + 14) / π),
        // about 3.39.
        return Mathf.Sqrt((Mathf.PI * R * R * prob * 1.75f + bossSqr) / Mathf.PI);
    }

    /// <summary>
    /// Returns a random offset from the aim point inside half the spread radius.
    /// </summary>
    public static Vector2 GenerateImpactPoint(BattleController bc, Hero h, Boss b, Thing th, float prob)
    {
        float Radius = 0.5f * CalcSpreadGrenadeRadius(bc, h, b, th, prob);
        float angleGen = Globals.Range(0.0f, Mathf.PI * 2f);
        // Taking the square root of a uniform number spreads points evenly over the disc's area
        // instead of bunching them at the centre.
        float radiusRand = Radius * Mathf.Sqrt(Globals.Range(0.0f, 1.0f));
        // x is stretched by 1.75, the same factor the spread radius uses.
        return new Vector2(Mathf.Cos(angleGen) * 1.75f, Mathf.Sin(angleGen)) * radiusRand;
    }

    /// <summary>
    /// Returns the lowest and highest heal CalcInjectorPowerHP can produce. The unique case ceils
    /// uniqueValue raised 10% per skill-5 level above 1 and returns it as both bounds.
    /// </summary>
    public static (int, int) CalcInjectorMinMaxHP(BattleController bc, Hero h, Thing th, bool unique)
    {
        int A, B;
        if (unique)
        {
            B = Mathf.CeilToInt((float)((HeroCharacter)h).uniqueValue * (1f + 0.1f * ((float)h.skills.levels[5] - 1f)));
            return (B, B);
        }
        float addMult = CalcInjectorVariance(h);
        float restHP;
        // A full-restore injector heals from maxHP; otherwise restoreHP is scaled by the injector
        // buff and rounded.
        if (((ThingInjector)th).fullRestoreFlag)
            restHP = (float)h.maxHP;
        else
            restHP = Mathf.RoundToInt(((ThingInjector)th).restoreHP * (Globals.BUFF_injector ? Globals.BUFF_injector_value + 1.0f : 1.0f));
        // Example: restHP 100 at skill 1 (addMult 0.4) gives A = 100 * 0.4 * 0.6 = 24 and B = 100
        // * 0.56 = 56. B never exceeds restHP because of the Min.
        A = Mathf.RoundToInt(restHP * addMult * (1.0f - MAX_INJECTOR_VARIANCE));
        B = Mathf.RoundToInt(restHP * Mathf.Min(1.0f, addMult * (1.0f + MAX_INJECTOR_VARIANCE)));
        return (A, B);
    }

    public static int CalcInjectorPowerHP(BattleController bc, Hero h, Thing th, bool unique)
    {
        int C;
        if (unique)
        {
            return Mathf.CeilToInt((float)((HeroCharacter)h).uniqueValue * (1f + 0.1f * ((float)h.skills.levels[5] - 1f)) * (Globals.BUFF_talent ? Globals.BUFF_talent_value + 1.0f : 1.0f));
        }
        float restHP;
        if (((ThingInjector)th).fullRestoreFlag)
            restHP = (float)h.maxHP;
        else
            restHP = Mathf.RoundToInt(((ThingInjector)th).restoreHP * (Globals.BUFF_injector ? Globals.BUFF_injector_value + 1.0f : 1.0f));
        float addMult = CalcInjectorVariance(h);
        // Rolls a multiplier uniformly between 0.6 and 1.4 times addMult, capped at 1, so the
        // result falls between CalcInjectorMinMaxHP's bounds apart from rounding.
        C = Mathf.RoundToInt(restHP * Mathf.Min(1.0f, addMult * Random.Range((1.0f - MAX_INJECTOR_VARIANCE), (1f + MAX_INJECTOR_VARIANCE))));
        return C;
    }

    /// <summary>
    /// Fraction by which the minimum blaster damage sits below the base. Example: accuracy 50 and
    /// skill 3 give min(0.2, 0.4) / 1.5, about 0.133.
    /// </summary>
    public static float CalcShootVariance(Hero h, Thing th)
    {
        return Mathf.Min(MAX_BLASTER_VARIANCE * (1f - 0.01f * ((ThingBlaster)th).accuracy), MAX_BLASTER_VARIANCE) * (1f / (1f + ((float)(h.skills.levels[1] - 1) * ACC_BLASTER_SKILL_F)));
    }

    public static float CalcGrenadeVariance(Hero h, Thing th)
    {
        return Mathf.Min(MAX_GRENADE_VARIANCE * (1f - 0.01f * ((ThingGrenade)th).accuracy), MAX_GRENADE_VARIANCE) * (1f / (1f + ((float)(h.skills.levels[2] - 1) * ACC_GRENADE_SKILL_F)));
    }

    /// <summary>
    /// Heal multiplier rising from 0.4 at skill 1 towards 1. Example: level 6 gives 1 - 0.6 * e^-1,
    /// about 0.78.
    /// </summary>
    public static float CalcInjectorVariance(Hero h)
    {
        return Mathf.Clamp01(1f - (1f - MAX_INJECTOR_VARIANCE) * Mathf.Exp(-(float)(h.skills.levels[4] - 1) * ACC_INJECTOR_SKILL_F));
    }

    /// <summary>
    /// Rolls one blaster shot. It returns 0 on a miss and a negative value on a crit, so callers
    /// can tell crits apart by sign.
    /// </summary>
    public static int CalcBlasterDamage(BattleController bc, Hero h, Thing th, float PROB, float PROB_CRIT)
    {
        float variance = CalcShootVariance(h, th), rand;
        int curDamage;
        rand = Globals.Range(0.0f, 1.0f);
        // The miss band shrinks by half for each counted miss. Example: PROB 0.6 with missCount 1
        // misses only when rand is above 0.8. Below that, rand under PROB_CRIT crits for twice the
        // damage; otherwise damage falls between the variance minimum and attackDamage.
        if (rand > 1.0f - (1.0f - PROB) / Mathf.Pow(2, h.missCount))
            curDamage = 0;
        else if (rand < PROB_CRIT)
            curDamage = -Mathf.RoundToInt(((ThingBlaster)th).attackDamage * 2f);
        else
            curDamage = Globals.Range(Mathf.RoundToInt(((ThingBlaster)th).attackDamage * (1.0f - variance)), ((ThingBlaster)th).attackDamage + 1);
        return curDamage;
    }

    /// <summary>
    /// Negative like a blaster crit: uniqueValue raised 7% per skill-5 level above 1, times the
    /// talent buff.
    /// </summary>
    public static int CalcSacriShotDamage(BattleController bc, Hero h)
    {
        return -Mathf.RoundToInt((float)h.uniqueValue * (1f + 0.07f * ((float)h.skills.levels[5] - 1)) * (Globals.BUFF_talent ? Globals.BUFF_talent_value + 1.0f : 1.0f));
    }

    /// <summary>
    /// Price is uniquePrice percent of maxHP, floored. Example: maxHP 150 and uniquePrice 20 give
    /// 30.
    /// </summary>
    public static int CalcSacriShotPrice(Hero h)
    {
        return Mathf.FloorToInt(0.01f * (float)h.maxHP * (float)h.uniquePrice);
    }

    /// <summary>
    /// 0 at level 1, rising towards 50 and rounded up. Example: level 11 gives 50 * (1 - e^-0.45) =
    /// 18.12, so 19.
    /// </summary>
    public static int CalcPercentBySkill(int skillLevel)
    {
        return Mathf.CeilToInt(50f * (1f - Mathf.Exp(-0.045f * (float)(skillLevel - 1))));
    }

    /// <summary>
    /// 1 at level 1, approaching 1 + max as the level grows.
    /// </summary>
    public static float CalcFactorBySkill(int skillLevel, float max)
    {
        return 1f + max * (1f - Mathf.Exp(-0.045f * (float)(skillLevel - 1)));
    }

    /// <summary>
    /// Only subType 1 heroes add the skill-3 percentage to the cartridge block; every other subType
    /// uses it unchanged.
    /// </summary>
    public static int CalcShieldBlock(Hero h, Cartridge crt)
    {
        if (h.subType == 1)
            return crt.block + CalcPercentBySkill(h.skills.levels[3]);
        else
            return crt.block;
    }

    public static int CalcShieldCoverBlock(Hero h, Cartridge crt)
    {
        if (h.subType == 1)
            return crt.blockCover + CalcPercentBySkill(h.skills.levels[3]);
        else
            return crt.blockCover;
    }

    /// <summary>
    /// subType 1 multiplies the cartridge attack by up to 6. Example: level 11 gives 1 + 5 *
    /// 0.3624, about 2.81.
    /// </summary>
    public static int CalcShieldAttack(Hero h, Cartridge crt)
    {
        if (h.subType == 1)
            return Mathf.CeilToInt(((float)crt.attackDamage) * Calc.CalcFactorBySkill(h.skills.levels[3], 5f));
        else
            return crt.attackDamage;
    }

    public static int CalcBossToHeroDamage(Boss b, Hero h)
    {
        float rho = Globals.rhoTXT2(b.traceVec.x, b.traceVec.y, h.traceVec.x, h.traceVec.y);
        // Hit chance falls as rho grows and rises with aimPower; aimPower 100 or rho 0 gives 1.
        // Example: rho 32 and aimPower 50 give 1 / (1 + 2.83 * 0.5), about 0.41.
        float prob = 1f / (1f + Mathf.Pow(rho, 0.3f) * (1f - 0.01f * b.aimPower));
        if (Globals.Range(0f, 1f) > prob)
            return 0;
        float randFactor = Random.Range(-0.15f, 0.15f);
        // The damage fraction is the hit chance jittered by ±0.15 and kept in 0 to 1.
        float finalM = Mathf.Clamp01(prob + randFactor);
        // A hit always deals at least 20% of attackDamage and at most all of it.
        return Mathf.RoundToInt(Mathf.Clamp(b.attackDamage * finalM, 0.2f * b.attackDamage, (float)b.attackDamage));
    }

    /// <summary>
    /// Adds buff-scaled experience without subtracting it on level-up, so h.exp is a running total
    /// compared against GetNextExp.
    /// </summary>
    public static void AddExp(Hero h, int exp)
    {
        bool levelUp = false;
        float buffExp = Globals.BUFF_exp ? Globals.BUFF_exp_value + 1.0f : 1.0f;
        h.exp += Mathf.RoundToInt(((float)exp) * buffExp);
        // Each pass adds a level and one upgrade point. The loop ends only if GetNextExp grows
        // with level.
        while (h.exp >= h.GetNextExp())
        {
            h.level = h.level + 1;
            h.upgradePoints = h.upgradePoints + 1;
            levelUp = true;
        }
        // The flag is only set here, never cleared.
        if (levelUp)
            h.wasLevelUpFlag = true;
    }

    /// <summary>
    /// Converts matched characters into damage. Each character the boss holds is worth 1.2 * maxHP
    /// / total count, so matching all of them deals 120% of maxHP.
    /// </summary>
    public static int CalcTypeBombToBossDamage(TypeBomb tb, Boss b)
    {
        Dictionary<char, int> bossCodes = b.GetChars();
        int weight = 0;
        foreach (char code in bossCodes.Keys)
        {
            weight += bossCodes[code];
        }
        // A boss with no characters takes no damage; this also keeps the division below from using
        // zero.
        if (weight == 0)
            return 0;
        float hpPerChar = 1.2f * b.maxHP / weight;
        weight = 0;
        // Counts bomb cells with positive height whose character the boss still has. Decrementing
        // the count stops duplicate bomb characters from matching more often than the boss holds
        // them.
        for (int i = 0; i < tb.rows; i++)
            for (int j = 0; j < tb.cols; j++)
                if (tb.heights[i, j] > 0.0f)
                {
                    char chr = tb.codes[i, j];
                    if (bossCodes.ContainsKey(chr) && bossCodes[chr] > 0)
                    {
                        bossCodes[chr]--;
                        weight++;
                    }
                }
        // Example: boss counts {a:2, b:1} with maxHP 100 give 40 per char. Bomb cells a, a, a, b
        // match 3 times, for 120 damage.
        return Mathf.CeilToInt(weight * hpPerChar);
    }
}
