/*
 * Holds the shared state of a battle creature (HP, attack stats, animation flags with start times,
 * targets) and two timers read against Globals.frameStartTime: a pausable wait timer and a mode
 * cycler that advances only while UpdateModesSwitching is called each frame. Drawing, damage,
 * attack, heal and turn handling are empty virtual hooks for subclasses to override. FabricCreate
 * turns a type constant into the matching subclass, and the constructor takes the hero and boss
 * lists from the screen so every creature works on the lists the screen holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class Boss
{
    public int type;//type of creature: 1 - smallPlane, 
    public float x, y, z;
    public int curHP;
    public int maxHP;
    public int attackDamage;
    public int attackDamage2;
    public int stepsToDamage2;
    public int vulnFactor;
    public int aimPower;
    public int healHP;
    public int ping;
    public int pingCost;
    public int currentPing;
    public int attackDamageAct;
    public Vec2 traceVec;
    public Vec2 traceShotVec;
    public bool enabled;

    public const int bossSmallPlane = 1;
    public const int bossUshan = 2;
    public const int bossUshanLong = 3;
    public const int bossBigGrass = 4;
    public const int bossSmallBubble = 5;
    public const int bossBubble = 6;
    public const int bossBubbleJack = 7;
    public const int bossSmallBug = 8;
    public const int bossBug = 9;
    public const int bossPumpkin = 10;
    public const int bossHair = 11;
    public const int bossBeard = 12;

    public Sprite bodySprite;
    public Sprite3D bodySprite3D;
    public float attackTime;//starting time of attack animation
    public float appearTime;//starting time of showing
    public float damageTime;
    public float deadTime;
    public float healTime;
    public float healStepTime;
    public float appearDur = 1f;
    public float attackTimeCorrection;
    public bool appearFlag;
    public bool damageFlag;
    public bool attackFlag;
    public bool deadFlag;
    public bool healFlag;
    public Boss targetBoss;//attacked, damaged, healed boss
    public Hero targetHero;//attacked hero
    public bool isShotMade;
    public int attackType;//0 - attack with default target, 1 - attack of all heroes, 2 - attack of particular hero+friendly bosses
    public Dictionary<int, int> resSet;
    public bool iAmDead;
    public int tag;//0 - нет тэга
    public int tagInt;
    public bool modeSwitchingFlag;
    public bool modeChangeFlag;
    public int mode;
    public int modesCount = 1;
    public float modeTime;
    public float modeChangeTime;
    public float modeDur = 4f;
    public float modeChangeDur = 0.5f;
    public float modeTimeCorrection;

    public string orderIconStr;//строка из иконок которые отображают очерёдность - показывается во время выполнения последнего действия

    public bool waitTimerFlag;//таймер ожидания - отсчитывающий время до следующего действия
    public float waitTimerStartTime;
    public float waitTimerStopTime;
    public int waitTimerDuration = 10;

    public bool showReadyCursor;//Отображать иконку готовности хода
    public bool showSelectCursor;//отображать иконку выбора среди иных существ - мигающая рамка
    public Vec4 frameCursorPos;

    public TextScreen screen;

    public Fire fire;
    public FireJet fireJet;
    public FlyCaption flyCaption;

    public List<Hero> heroes;
    public List<Boss> bosses;


    /// <summary>
    /// heroes and bosses get references to the screen's lists, not copies, so additions and
    /// removals made through the screen show up here.
    /// </summary>
    public Boss(TextScreen scr, int HP, int tp)
    {
        type = tp;
        maxHP = HP;
        curHP = HP;
        screen = scr;
        frameCursorPos = new Vec4(0, 0, 0, 0);
        enabled = true;
        heroes = scr.heroes;
        bosses = scr.bosses;
    }

    /// <summary>
    /// Sets maximum and current HP together, so calling it mid-battle also restores full health.
    /// </summary>
    public void SetHP(int HP)
    {
        maxHP = HP;
        curHP = HP;
    }

    /// <summary>
    /// The duration is compared with Globals.frameStartTime, so it uses the same time units; the
    /// default of 20 differs from the field's initial 10.
    /// </summary>
    public void SetWaitTimer(int dur=20)
    {
        waitTimerFlag = true;
        waitTimerStartTime = Globals.frameStartTime;
        waitTimerDuration = dur;
    }

    /// <summary>
    /// Records no stop time, so a later ResumeWaitTimer would shift the start by whatever stop time
    /// was stored last.
    /// </summary>
    public void KillWaitTimer()
    {
        waitTimerFlag = false;
    }

    public void StopWaitTimer()
    {
        waitTimerFlag = false;
        waitTimerStopTime = Globals.frameStartTime;
    }

    /// <summary>
    /// Pushes the start forward by the length of the pause so elapsed time is kept: started at 10,
    /// stopped at 14 and resumed at 20 gives a start of 16, and with duration 10 the timer finishes
    /// at 26.
    /// </summary>
    public void ResumeWaitTimer()
    {
        waitTimerFlag = true;
        waitTimerStartTime += Globals.frameStartTime - waitTimerStopTime;
    }

    public bool IsWaitTimerDone()
    {
        // A stopped or killed timer never reports done, even if its duration has passed.
        if (!waitTimerFlag) return false;
        return (waitTimerStartTime + waitTimerDuration <= Globals.frameStartTime);
    }

    public virtual void DrawPre(float t, float dt)
    {
    }

    public virtual void Draw(float t, float dt)
    {
    }

    public virtual void DrawAttack(float t, float dt)
    {
    }

    public virtual void DrawInfo(float t, float dt)
    {
    }

    public virtual void MakeDead()
    {
    }

    public virtual void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
    }

    public virtual void Appear()
    {
    }

    public virtual void Attack(int aType, Hero tHero, int aDamage)//attackType: 0 - attack with default target, 1 - attack of all heroes, 2 - attack of particular hero+friendly bosses
    {
    }

    public virtual void Heal(Boss boss)
    {
    }

    public virtual void StartTurn(BattleController bc)
    {

    }

    /// <summary>
    /// t must be on the same clock as Globals.frameStartTime, which SetModeSwitching stores in
    /// modeTime. With 3 modes the sequence runs 0, 1, 2, 0; ModeChangeStart sees the new mode
    /// already set. modeTime is reset to t, not to the scheduled time, so late frames push every
    /// later switch back.
    /// </summary>
    public void UpdateModesSwitching(float t, float dt)
    {
        if (!modeSwitchingFlag) return;

        if (t >= modeTime + modeDur)//пора менять режим
        {
            modeTime = t;
            modeChangeTime = t;
            modeChangeFlag = true;//мы в режиме смены режимов
            mode++;
            if (mode >= modesCount) mode = 0;
            ModeChangeStart(t);
        }

        // This check also runs right after a switch; if modeChangeDur is not shorter than modeDur,
        // each switch resets modeChangeTime before this can hold, and ModeChangeDone never runs.
        if (modeChangeFlag && t > modeChangeTime + modeChangeDur)//смены режимов завершена - иконка типа исчезла
        {
            modeChangeFlag = false;
            ModeChangeDone(t);
        }
    }

    public virtual void ModeChangeStart(float t)
    {
    }

    public virtual void ModeChangeDone(float t)
    {
    }

    /// <summary>
    /// Counts characters above space in both sprites. 3D-sprite counts are halved and rounded up,
    /// so 5 occurrences become 3; counts from the 2D sprite's current frame are then added in full.
    /// With neither sprite the result is empty.
    /// </summary>
    public Dictionary<char, int> GetChars()
    {
        Dictionary<char, int> chars = new Dictionary<char, int>();
        char chr;
        if (bodySprite3D != null)
        {
            for (int i = 0; i < bodySprite3D.codes.Count; i++)
            {
                chr = (char)(bodySprite3D.codes[i]);
                if (chr <= ' ') continue;
                if (!chars.ContainsKey(chr)) chars[chr] = 0;
                chars[chr]++;
            }
        }

        Dictionary<char, int> chars2 = new Dictionary<char, int>();
        foreach (var key in chars.Keys)
        {
            chars2[key] = (Mathf.CeilToInt(chars[key] * 0.5f));
        }


        if (bodySprite != null)
        {
            for (int row = 0; row < bodySprite.cs.rows; row++)
            {
                for (int col = 0; col < bodySprite.cs.cols; col++)
                {
                    chr = (char)(bodySprite.cs.codes[bodySprite.curFrame, row, col]);
                    if (chr <= ' ') continue;
                    if (!chars2.ContainsKey(chr)) chars2[chr] = 0;
                    chars2[chr]++;
                }
            }
        }

        return chars2;
    }

    public void SetModeSwitching(int count, float dur, float changeDur)//включить режим автоматического переключения мод после заданной длительности
    {
        modeSwitchingFlag = true;
        modeChangeFlag = false;
        mode = 0;
        modesCount = count;
        modeTime = Globals.frameStartTime;
        modeChangeTime = 0f;
        modeDur = dur;
        modeChangeDur = changeDur;
    }

    /// <summary>
    /// Builds the subclass for bType at (xx, yy, zz); bossBigGrass and any unknown value return
    /// null, so callers have to check. The small plane and both Ushan types are built without the
    /// FireJet.
    /// </summary>
    public static Boss FabricCreate(int bType, TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tag_ = 0)
    {
        switch (bType)
        {
            case bossSmallPlane:
                return new BossSmallPlane(scr, xx, yy, zz, f, fc, tag_);
            case bossUshan:
                return new BossUshan(scr, xx, yy, zz, f, fc, tag_);
            case bossUshanLong:
                return new BossUshanLong(scr, xx, yy, zz, f, fc, tag_);
            case bossBigGrass:
                return null;
            case bossSmallBubble:
                return new BossSmallBubble(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossBubble:
                return new BossBubble(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossBubbleJack:
                return new BossBubbleJack(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossSmallBug:
                return new BossSmallBug(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossBug:
                return new BossBug(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossPumpkin:
                return new BossPumpkin(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossHair:
                return new BossHair(scr, xx, yy, zz, f, fj, fc, tag_);
            case bossBeard:
                return new BossBeard(scr, xx, yy, zz, f, fj, fc, tag_);
            default:
                return null;
        }
    }

}
