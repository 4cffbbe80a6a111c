/*
 * Runs the battle of one screen as a loop of turns. The loop is StartTurn, then the player's input
 * or Boss.StartTurn, then MakeAction or the boss calling EndTurn, then a delayed EndTurnDone,
 * which moves the timeline through StepProg and calls StartTurn again. The battle leaves this loop
 * through LocationComplete and FinishLocation, or through Retreat. The screen forwards input to
 * Click, KeyPress, ArrowPress and the other press methods; each of them that has a body first asks
 * InputBlocked. Delayed steps are called by method name through Globals.CreateDelayCall, so
 * EndTurnDone, FinishLocation and TypeBombDone must keep their names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Runs the battle of one screen. The screen's BattleProg is a timeline of slots: a slot with
/// bosses or callbacks is played as soon as the timeline reaches it, an empty slot costs one turn
/// while bosses are alive and is skipped when none are. The PING order decides who acts: a hero at
/// the head of the order gives the player a turn (hero, thing, action, target), a boss at the head
/// plays Boss.StartTurn, and every turn ends through EndTurn. The screen draws heroes and bosses;
/// this class draws the battle interface over them.
/// </summary>
public class BattleController
{
    // Kinds of the entries in the hero's action list.
    const int KIND_THING = 0;
    const int KIND_CARTRIDGE = 1;
    const int KIND_UNIQUE = 2;
    /// <summary>
    /// KIND_SKIP is always the last entry BuildActions adds, which is why the K key chooses
    /// actions.Count - 1.
    /// </summary>
    const int KIND_SKIP = 3;

    // Thing action ids, as listed in Thing.actionTypes.
    const int ACT_SHOT = 0;
    const int ACT_AIM = 1;
    const int ACT_INJECT_SELF = 2;
    const int ACT_INJECT_ALLY = 3;
    /// <summary>
    /// Ids in Thing.actionTypes that match none of these constants fall through BuildActions'
    /// switch and give no line in the action list.
    /// </summary>
    const int ACT_THROW = 5;

    // Targets of an action. While a target is being chosen the same value is kept in
    // dynaTargetMode, and PING.Draw reads 1 and 2 as "a boss is being aimed at".
    const int TARGET_NONE = 0;
    const int TARGET_BOSS = 1;
    const int TARGET_AREA = 2;
    /// <summary>
    /// TARGET_HERO makes dynaTargetMode non-zero, so Confirm goes to ConfirmTarget, but ClickRight,
    /// Esc and Backspace call Cancel, which leaves target mode without acting.
    /// </summary>
    const int TARGET_HERO = 3;

    // Unique abilities of HeroCharacter.uniqueAbility.
    const int UNIQUE_SACRI_SHOT = 10;
    /// <summary>
    /// These values also serve as actionType in KIND_UNIQUE entries, and MakeAction tells the
    /// sacrifice shot from the sacrifice heal by comparing against UNIQUE_SACRI_SHOT.
    /// </summary>
    const int UNIQUE_SACRI_HEAL = 11;

    // Position of the in-battle inventory panel (Thing.DrawInvPanel), above the PING line.
    const float INV_X = 30f;
    /// <summary>
    /// Click also uses these to find the page arrows of the panel: columns INV_X to INV_X+3 page
    /// back and INV_X+62 to INV_X+65 page forward, on rows INV_Y+1 to INV_Y+3.
    /// </summary>
    const float INV_Y = 9f;

    /// <summary>
    /// One line of the action list. actionType holds the Thing action id for KIND_THING, the
    /// Cartridge type for KIND_CARTRIDGE, the UNIQUE_ value for KIND_UNIQUE and 0 for KIND_SKIP.
    /// ping is the cost before PING.GetPingDebuff, which is the cost the list prints.
    /// </summary>
    class BattleAction
    {
        public int kind;
        public int actionType;
        public int ping;
        public int target;
        /// <summary>
        /// Set only for KIND_THING entries; the other kinds leave it null, so code reading ba.thing
        /// first checks that kind.
        /// </summary>
        public Thing thing;
        public string label;
        /// <summary>
        /// Recomputed by UpdateActionsEnabled after every BuildActions and on every Draw during the
        /// player's turn, so a boss dying or a thing running out shows at once.
        /// </summary>
        public bool enabled;
    }

    public TextScreen screen;
    public List<Hero> heroes;
    /// <summary>
    /// ResetBattle clears this list. Because it is the screen's own list, the screen's bosses are
    /// cleared with it.
    /// </summary>
    public List<Boss> bosses;

    /// <summary>
    /// May be null. StepProg then does nothing and IsProgComplete reports true, so outside the
    /// tutorial a battle with no bosses is won by the first StartTurn.
    /// </summary>
    public BattleProg battleProg;
    /// <summary>
    /// Enabled only for the player's turn (StartTurn) and disabled for actions, boss turns, the
    /// type bomb and the end of the location; it may be null.
    /// </summary>
    public Button screenConsoleButton;

    /// <summary>
    /// The turn order: order[0] is whoever StartTurn gives the turn to. An entry of type 0 carries
    /// a hero; any other type is read as a boss. PING.Sort is called after an entry is added here.
    /// </summary>
    public List<OneTurnPerson> order = new List<OneTurnPerson>();
    /// <summary>
    /// Only the first orderSaveLength entries are read. PingBossAt uses their type, boss, x and w
    /// to hit-test the boss icons on the PING line.
    /// </summary>
    public OneTurnPerson[] orderSave;
    public int orderSaveLength;
    public bool orderSaveChanged;

    /// <summary>
    /// AddHeroToOrder sets wasHeros[h] to 1 for a revived hero; ResetBattle clears both
    /// dictionaries.
    /// </summary>
    public Dictionary<Hero, int> wasHeros = new Dictionary<Hero, int>();
    public Dictionary<Boss, int> wasBosses = new Dictionary<Boss, int>();
    /// <summary>
    /// Maps a hero to the thing it aimed with. BuildActions disables a second aim with the same
    /// thing. The entry is removed by a shot, by equipping a new thing, by the hero's death and by
    /// ResetBattle.
    /// </summary>
    public Dictionary<Hero, Thing> aimHeroDic = new Dictionary<Hero, Thing>();

    /// <summary>
    /// -1 when no ping is pending; ResetBattle restores -1. The PING.ShouldAddPing calls fill these
    /// fields before the turn ends, and EndTurnDone passes them on to PING.AddEndTurnPing.
    /// </summary>
    public int shouldAddPing = -1;
    public int shouldAddPingAmount;
    public Hero shouldAddPingHero;
    public Boss shouldAddPingBoss;

    /// <summary>
    /// The hero of the ready group whose actions are listed. It is kept between turns, so StartTurn
    /// only replaces it when it has left the ready group.
    /// </summary>
    public Hero selHero;
    /// <summary>
    /// The boss last aimed at, kept across turns so the next StartTurn that aims at a boss begins
    /// on the same boss; ConfirmTarget acts on it.
    /// </summary>
    public Boss selBoss;

    /// <summary>
    /// 0 - the player's turn, 1 - an action or a boss turn is playing, 2 - paused by a script, a
    /// dialog or the tutorial.
    /// </summary>
    public int turnMode = 2;
    /// <summary>
    /// EndTurnDone increments this once per ended turn, hero or boss; ResetBattle sets it back to
    /// 0.
    /// </summary>
    public int turnCount;
    /// <summary>
    /// False until the first OnEnter runs StartBattle, and false again after ResetBattle. Nearly
    /// every entry point returns at once while it is false.
    /// </summary>
    public bool battleStartedFlag;
    public bool showPingFlag = true;

    public TypeBomb typeBomb;

    /// <summary>
    /// The debuffed ping of the highlighted action, shown while choosing. It is 0 while the
    /// inventory panel has focus and during boss turns.
    /// </summary>
    public int curActionPing;
    /// <summary>
    /// Which part of the player's turn has the cursor: 0 - the inventory panel, 1 - the action list.
    /// </summary>
    public int actionCursorID;
    /// <summary>
    /// 0 while no target is being chosen; otherwise one of the TARGET_ values.
    /// </summary>
    public int dynaTargetMode;
    /// <summary>
    /// Refreshed from battleProg on every Draw; Retreat writes it into the world map location.
    /// </summary>
    public int curCompletePercent;

    public bool tutorialFlag;
    public bool tutorialFirstBoss;
    public List<BattleTutorialStep> tutorialSteps = new List<BattleTutorialStep>();
    public int tutorialStep = -1;
    public BattleTutorialMode tutorialMode;
    public bool tutBlockInput;
    /// <summary>
    /// tutShowWinFlag and tutShowBossBubbleFlag only decide whether DrawTutorial draws tutInfoWin
    /// and tutBossBubble.
    /// </summary>
    public bool tutShowWinFlag;
    public bool tutShowBossBubbleFlag;
    public InfoWindow tutInfoWin;
    public TextBubble tutBossBubble;
    public Boss tutBoss;
    /// <summary>
    /// One-shot flags: whichever event they wait for (EndTurnDone, StartTurn, MakeAction) clears
    /// its flag before calling TutorialNextStep, so each step advances once.
    /// </summary>
    public bool tutWaitEndTurnFlag;
    public bool tutWaitStartTurnFlag;
    public bool tutWaitMakeActionFlag;
    public int tutShouldItemType;
    public int tutShouldItemSubType;
    /// <summary>
    /// An index into actions (CanChooseAction, TutorialNextStep), while tutShouldBossID is an index
    /// into bosses and the two item fields are compared by CanEquip.
    /// </summary>
    public int tutShouldItemID;
    public int tutShouldBossID;

    float menuDX, menuDY;
    float menuX, menuY;
    /// <summary>
    /// Written by DrawActionList and read by MenuLineAt for mouse hits. menuLines is set to 0 while
    /// the inventory panel is drawn, so clicks then hit no action line.
    /// </summary>
    int menuW, menuLines;

    /// <summary>
    /// Filled by PING.GetReadyGroup in StartTurn. SelectHero and NextReadyHero only move among
    /// these heroes.
    /// </summary>
    List<Hero> readyHeroes = new List<Hero>();
    List<BattleAction> actions = new List<BattleAction>();
    int actionIndex;
    /// <summary>
    /// Wraps in UpdateTarget. It indexes bosses when aiming at a boss and GetHeroTargets() when
    /// aiming at a hero.
    /// </summary>
    int targetIndex;
    Hero targetHero;

    bool heroTurnFlag;
    /// <summary>
    /// Set by LocationComplete, which makes StartTurn, EndTurn and EndTurnDone return at once. It
    /// is cleared only by ResetBattle and by a resuming OnEnter.
    /// </summary>
    bool endFlag;

    bool typeBombEffectFlag;
    /// <summary>
    /// The frameStartTime at which the bomb burst, so DrawTypeBombEffect can measure the burst from
    /// it.
    /// </summary>
    float typeBombTime;

    /// <summary>
    /// Things lent by CreateTutorialThings; RemoveTutorialThings takes exactly these back out of
    /// the heroes and Globals.thingList.
    /// </summary>
    List<Thing> tutorialThings = new List<Thing>();

    Color menuColor, menuSelColor, menuOffColor, menuFrameColor, pingCostColor;

    /// <summary>
    /// dx and dy place the action list relative to the selected hero. The lists are the screen's
    /// own, so heroes and bosses added by the screen are seen here.
    /// </summary>
    public BattleController(TextScreen scr, List<Hero> heroes_, List<Boss> bosses_, int dx, int dy)
    {
        screen = scr;
        heroes = heroes_;
        bosses = bosses_;
        menuDX = dx;
        menuDY = dy;

        // The order save is created before the first Draw, and ResetBattle creates it again
        // whenever the order is cleared.
        PING.CreateOrderSave(this);

        menuColor = Globals.COLOR_CREY_B;
        menuSelColor = Globals.COLOR_CRE_READY;
        menuOffColor = Globals.COLOR_CREY_4;
        // Multiplying the colour by 0.5 halves each channel, so the frame around the action list
        // is drawn dimmer than the hex colour.
        menuFrameColor = Globals.HEX2Color("225588") * 0.5f;
        pingCostColor = Globals.HEX2Color("aa5500");
    }

    //--------------------------------------------------------------------------------
    // Start, turns and the timeline

    void StartBattle()
    {
        // Reset first, so a battle that was finished or lost earlier starts from an empty order,
        // slot 0 of the timeline and cleared hero states.
        ResetBattle();
        battleStartedFlag = true;

        // A blaster's uses are its clip, loaded again for every battle.
        for (int i = 0; i < Globals.thingList.Count; i++)
        {
            if (Globals.thingList[i].type == Thing.thngBlaster)
            {
                Globals.thingList[i].curUsesCount = Globals.thingList[i].maxUsesCount;
            }
        }

        // Lent things go into Globals.thingList before the first turn, so the inventory panel
        // already lists what the SelectItem steps ask for.
        if (tutorialFlag)
        {
            CreateTutorialThings();
        }

        PING.SelectHeroesCurrentPing(this);
        PING.RefreshHeroes(this);

        // StepProg(false) spawns slot after slot until the first empty slot with bosses alive.
        // Records [[boss A], [empty], [boss B]] spawn A and stop at slot 1. When a callback ran,
        // the callback starts the first turn instead.
        if (!StepProg(false))
        {
            StartTurn();
        }

        if (tutorialFlag)
        {
            // The tutorial starts after the first turn has been set up (unless a callback took
            // over), so its first step finds the action list built and the focus chosen.
            tutorialStep = -1;
            TutorialNextStep();
        }
    }

    /// <summary>
    /// Puts the battle back to its state before the first entry, so the next entry starts it anew.
    /// </summary>
    void ResetBattle()
    {
        if (tutorialFlag)
        {
            // Lent things are removed before anything else is reset, while their ownerHero links
            // still show which heroes must give them back.
            RemoveTutorialThings();
        }

        // Cursors are cleared before bosses.Clear, so the bosses' select cursors are turned off
        // while they are still in the list.
        ClearCursors();

        bosses.Clear();
        order.Clear();
        PING.CreateOrderSave(this);
        wasHeros.Clear();
        wasBosses.Clear();
        aimHeroDic.Clear();
        shouldAddPing = -1;

        for (int i = 0; i < heroes.Count; i++)
        {
            // The hero's ping entry for this battle is removed; AddHeroToOrder only writes
            // pings[this] when the entry exists.
            heroes[i].pings.Remove(this);
            heroes[i].lagFlag = false;
            if (heroes[i].type == Hero.heroCharacter)
            {
                ((HeroCharacter)heroes[i]).modAim = false;
                ((HeroCharacter)heroes[i]).modShield = false;
                ((HeroCharacter)heroes[i]).shieldingCartridge = null;
            }
        }

        if (battleProg != null)
        {
            battleProg.curID = 0;
            // The keys are copied into a list first, so the loop does not enumerate the dictionary
            // it writes to. Every slot ends not done and the timeline restarts at curID 0.
            List<int> keys = new List<int>(battleProg.doneFlags.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                battleProg.doneFlags[keys[i]] = false;
            }
        }

        battleStartedFlag = false;
        endFlag = false;
        heroTurnFlag = false;
        turnMode = 2;
        turnCount = 0;
        curActionPing = 0;
        actionCursorID = 0;
        dynaTargetMode = 0;
        selHero = null;
        selBoss = null;
        // The flag lives on the screen, so resetting it makes the type bomb usable again in the
        // next battle on this screen.
        screen.typeBombUsedFlag = false;
        typeBombEffectFlag = false;

        tutorialStep = -1;
        tutorialMode = BattleTutorialMode.None;
        tutBlockInput = false;
        tutShowWinFlag = false;
        tutShowBossBubbleFlag = false;
        tutWaitEndTurnFlag = false;
        tutWaitStartTurnFlag = false;
        tutWaitMakeActionFlag = false;
    }

    /// <summary>
    /// Plays the timeline from battleProg.curID. Bosses of a slot are created and callbacks run in
    /// record order; an empty slot stops the step while bosses are alive (tick lets one pass, one
    /// per turn) and is skipped when none are. Returns true when a callback ran: the battle then
    /// waits until the callback calls StartTurn or EndTurn.
    /// </summary>
    bool StepProg(bool tick)
    {
        if (battleProg == null)
        {
            return false;
        }

        // The loop goes on past a slot that only spawned bosses, so consecutive boss slots spawn
        // together. It stops at an empty slot while bosses live, at a callback, or at the end of
        // the records.
        while (battleProg.curID < battleProg.records.Count)
        {
            int slot = battleProg.curID;
            List<BattleProgRecord> recs = battleProg.records[slot];

            // A slot is empty only when every record is bprEmpty, so a slot with no records at all
            // also counts as empty.
            bool empty = true;
            for (int i = 0; i < recs.Count; i++)
            {
                if (recs[i].type != BattleProgRecord.bprEmpty)
                {
                    empty = false;
                }
            }

            if (empty)
            {
                // With bosses alive, tick lets exactly one empty slot pass, and the next empty
                // slot stops the step. EndTurnDone passes tick = true, so each turn moves the
                // timeline one empty slot. With no bosses, every empty slot passes at once.
                if (bosses.Count > 0)
                {
                    if (!tick)
                    {
                        return false;
                    }
                    tick = false;
                }
                battleProg.doneFlags[slot] = true;
                battleProg.curID++;
                continue;
            }

            List<BattleProgRecord> calls = new List<BattleProgRecord>();
            bool spawned = false;
            for (int i = 0; i < recs.Count; i++)
            {
                if (recs[i].type == BattleProgRecord.bprBoss)
                {
                    Boss b = Boss.FabricCreate(recs[i].bossType, screen, recs[i].bossPos.x, recs[i].bossPos.y, recs[i].bossPos.z,
                        screen.fire, screen.fireJet, screen.flyCaption, recs[i].tag);
                    // A null from FabricCreate adds nothing and leaves spawned false, so the slot
                    // passes without a boss.
                    if (b != null)
                    {
                        bosses.Add(b);
                        b.Appear();
                        spawned = true;
                    }
                }
                else if (recs[i].type == BattleProgRecord.bprRunProg)
                {
                    calls.Add(recs[i]);
                }
            }

            // The slot is marked done and curID moves past it before the callbacks run. When a
            // callback calls StartTurn with no bosses and StartTurn steps the timeline again, this
            // slot is not played twice.
            battleProg.doneFlags[slot] = true;
            battleProg.curID++;

            if (spawned)
            {
                // Newly spawned bosses are put into the PING order before any callback or turn can
                // read it.
                PING.RefreshBosses(this);
            }

            if (calls.Count > 0)
            {
                // The callback takes over: it shows its hint or dialog and then calls StartTurn or
                // EndTurn.
                heroTurnFlag = false;
                turnMode = 2;
                ClearCursors();
                for (int i = 0; i < calls.Count; i++)
                {
                    // Null callbacks are skipped. Each callback gets its own callbackID, in the
                    // order its records appear in the slot.
                    if (calls[i].callback != null) calls[i].callback(calls[i].callbackID);
                }
                return true;
            }
        }
        return false;
    }

    bool IsProgComplete()
    {
        return battleProg == null || battleProg.curID >= battleProg.records.Count;
    }

    /// <summary>
    /// Starts the turn of whoever heads the PING order: the player's turn for the ready group of
    /// heroes, Boss.StartTurn for a boss (the boss ends it through EndTurn).
    /// </summary>
    public void StartTurn()
    {
        if (!battleStartedFlag || endFlag)
        {
            return;
        }

        // Cursors are cleared and dead heroes leave the order before the head is read, so a dead
        // hero never gets a turn.
        ClearCursors();
        RemoveDeadHeroes();

        if (GetFirstAliveHeroID() < 0)
        {
            LocationComplete(false);
            return;
        }

        // With no boss left (a callback may resume the battle between waves) the timeline runs on
        // to the next wave at once.
        if (bosses.Count == 0)
        {
            if (StepProg(false))
            {
                return;
            }
            // The tutorial never wins here; it ends through its own script.
            if (!tutorialFlag && IsProgComplete() && bosses.Count == 0)
            {
                LocationComplete(true);
                return;
            }
        }

        // Expired covers are dropped before anyone acts, so a cover does not protect during the
        // turn in which the head reaches coverTillPing.
        ExpireCovers();

        if (order.Count == 0)
        {
            // With nobody in the order, the half-second EndTurn ticks the timeline and comes back
            // here. This repeats until a slot spawns bosses or the battle ends.
            EndTurn(0.5f);
            return;
        }

        if (order[0].type == 0)
        {
            PING.GetReadyGroup(this, readyHeroes);

            // selHero is kept while it is still in the ready group, so a player who switched
            // heroes keeps that choice for as long as the group lasts.
            if (selHero == null || readyHeroes.IndexOf(selHero) < 0)
            {
                selHero = readyHeroes[0];
            }
            for (int i = 0; i < readyHeroes.Count; i++)
            {
                readyHeroes[i].showReadyCursor = true;
            }

            heroTurnFlag = true;
            turnMode = 0;
            dynaTargetMode = 0;
            BuildActions();
            actionIndex = 0;
            // The order matters: BuildActions sets actionIndex back to 0 when it is out of range,
            // DefaultFocus reads selHero's things, and UpdateActionPing needs both actions and
            // actionCursorID.
            actionCursorID = DefaultFocus();
            UpdateActionPing();
            EnableScreenButtons();

            if (tutWaitStartTurnFlag)
            {
                tutWaitStartTurnFlag = false;
                TutorialNextStep();
            }
        }
        else
        {
            Boss b = order[0].boss;
            if (b == null || b.iAmDead)
            {
                // A dead or missing boss at the head is dropped, and the recursive StartTurn tries
                // the next entry.
                order.RemoveAt(0);
                StartTurn();
                return;
            }

            heroTurnFlag = false;
            turnMode = 1;
            curActionPing = 0;
            DisableScreenButtons();

            b.showReadyCursor = true;
            // The boss's ping is made pending before Boss.StartTurn, so it is in place when the
            // boss ends its turn through EndTurn.
            PING.ShouldAddPingBoss(this, b, b.pingCost);
            b.StartTurn(this);
        }
    }

    /// <summary>
    /// Ends the current turn after delay seconds (the time the attack needs to play).
    /// </summary>
    public void EndTurn(float delay = 0f)
    {
        if (!battleStartedFlag || endFlag)
        {
            return;
        }

        // turnMode 1 blocks input at once, so the player cannot act while the attack plays out
        // during the delay.
        heroTurnFlag = false;
        turnMode = 1;

        if (delay <= 0f)
        {
            EndTurnDone();
        }
        else
        {
            // Called by name, so EndTurnDone must stay public and keep its name. The battle may
            // end before the delay runs out; EndTurnDone checks endFlag again.
            Globals.CreateDelayCall(this, "EndTurnDone", delay);
        }
    }

    /// <summary>
    /// Called by name from EndTurn. Applies the ping of the finished action, moves the timeline
    /// one turn and checks the end of the battle before the next turn starts.
    /// </summary>
    public void EndTurnDone()
    {
        if (!battleStartedFlag || endFlag)
        {
            return;
        }

        // The finished action's ping is applied first, so the order is already updated when
        // StartTurn reads its head.
        PING.AddEndTurnPing(this);
        for (int i = 0; i < bosses.Count; i++)
        {
            // Only the bosses' ready cursors are cleared here; the heroes' are cleared by
            // ClearCursors in StartTurn and MakeAction.
            bosses[i].showReadyCursor = false;
        }
        turnCount++;
        AutoSave.MarkDirty();

        if (tutWaitEndTurnFlag)
        {
            tutWaitEndTurnFlag = false;
            TutorialNextStep();
        }

        // A boss attack may have killed the last hero, so the loss check comes before the timeline
        // moves on.
        RemoveDeadHeroes();
        if (GetFirstAliveHeroID() < 0)
        {
            LocationComplete(false);
            return;
        }

        // The sea's first boss has fallen (its dust flies into the schematics): the print hint
        // waits for the player, and its EndHint3 starts the next turn.
        if (tutorialFirstBoss && bosses.Count == 0 && screen is ScreenSea sea)
        {
            tutorialFirstBoss = false;
            // turnMode 2 blocks input until the hint's EndHint3 starts the next turn.
            turnMode = 2;
            sea.hintWin3.Show();
            return;
        }

        // tick = true: with bosses alive, one empty slot passes per turn, so the next wave comes
        // after a fixed number of turns.
        if (StepProg(true))
        {
            return;
        }

        // The tutorial ends by its own script (LocComplete), not by the timeline.
        if (!tutorialFlag && IsProgComplete() && bosses.Count == 0)
        {
            LocationComplete(true);
            return;
        }

        StartTurn();
    }

    void RemoveDeadHeroes()
    {
        // Dead heroes stay in heroes, where an injection can still target and revive them; only
        // their place in the order and their aim are dropped.
        for (int i = 0; i < heroes.Count; i++)
        {
            if (!heroes[i].aliveFlag)
            {
                PING.RemoveHero(this, heroes[i]);
                aimHeroDic.Remove(heroes[i]);
            }
        }
    }

    /// <summary>
    /// A revived hero comes back into the order, no earlier than the current head.
    /// </summary>
    void AddHeroToOrder(Hero h)
    {
        for (int i = 0; i < order.Count; i++)
        {
            // A hero already in the order is left alone, so a hero revived twice keeps a single
            // entry.
            if (order[i].type == 0 && order[i].hero == h)
            {
                return;
            }
        }
        int p = h.currentPing;
        // A revived hero cannot act before the current head. With currentPing 40 and a head at 55,
        // the hero gets 55 and is sorted in at or after the head.
        if (order.Count > 0 && order[0].currentPing > p)
        {
            p = order[0].currentPing;
        }
        h.currentPing = p;
        if (h.pings.ContainsKey(this))
        {
            h.pings[this] = p;
        }
        order.Add(new OneTurnPerson(h, p));
        wasHeros[h] = 1;
        PING.Sort(this);
    }

    /// <summary>
    /// A cartridge cover lasts until the head of the order reaches coverTillPing.
    /// </summary>
    void ExpireCovers()
    {
        if (order.Count == 0)
        {
            return;
        }
        for (int i = 0; i < heroes.Count; i++)
        {
            if (heroes[i].type != Hero.heroCharacter)
            {
                continue;
            }
            HeroCharacter hc = (HeroCharacter)heroes[i];
            // Example: with coverTillPing 120, the cover holds while the head is at 118 and ends
            // when the head reaches 120. A dead hero loses the cover without UnShield.
            if (hc.modShield && order[0].currentPing >= hc.coverTillPing)
            {
                hc.modShield = false;
                hc.shieldingCartridge = null;
                if (hc.aliveFlag)
                {
                    hc.UnShield();
                }
            }
        }
    }

    public int GetFirstAliveHeroID()
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            if (heroes[i].aliveFlag)
            {
                return i;
            }
        }
        return -1;
    }

    public void EnableScreenButtons()
    {
        if (screenConsoleButton != null)
        {
            screenConsoleButton.enabled = true;
        }
    }

    public void DisableScreenButtons()
    {
        if (screenConsoleButton != null)
        {
            screenConsoleButton.enabled = false;
        }
    }

    //--------------------------------------------------------------------------------
    // The end of the location

    /// <summary>
    /// win: the screen's OnLocationComplete, the location completed on the world map; otherwise
    /// the screen's OnLocationFailed. Either way the battle is reset and the world map opens after a
    /// short pause.
    /// </summary>
    public void LocationComplete(bool win)
    {
        if (endFlag)
        {
            return;
        }
        // endFlag is set first, so later calls (a second death in the same turn, a delayed
        // EndTurnDone) return at once.
        endFlag = true;
        heroTurnFlag = false;
        turnMode = 2;
        dynaTargetMode = 0;
        ClearCursors();
        DisableScreenButtons();

        if (win)
        {
            if (tutorialFlag)
            {
                // Lent things are taken back before the screen's win handler runs. On a loss they
                // stay until ResetBattle in FinishLocation removes them.
                RemoveTutorialThings();
                Globals.tutorialLocationComplete = true;
            }
            screen.OnLocationComplete();
            Globals.sounds.Play("win");
        }
        else
        {
            screen.OnLocationFailed();
            Globals.sounds.Play("lose");
        }

        // The result travels to FinishLocation as the delayed call's argument; the 3-second pause
        // leaves the win or loss on screen.
        Globals.CreateDelayCall(this, "FinishLocation", 3f, win);
    }

    /// <summary>
    /// Called by name from LocationComplete.
    /// </summary>
    public void FinishLocation(bool win)
    {
        ScreenPlanet planet = null;
        if (Globals.screens.ContainsKey(Globals.SCREEN_PLANET))
        {
            planet = Globals.screens[Globals.SCREEN_PLANET] as ScreenPlanet;
        }

        // The battle location is the one the player entered from the world map. A loss starts it
        // again from 0%, which the map then shows (a retreat may have left a higher percentage).
        if (!tutorialFlag && planet != null)
        {
            int id = planet.cursorZoneID;
            // The location is checked to be in range and a battle location before anything is
            // changed.
            if (id >= 0 && id < Globals.mapEditor.locations.Count && Globals.mapEditor.locations[id].isBattle)
            {
                // A win completes the location. A loss sets it to 0 unless it is already at 100,
                // so a completed location stays completed.
                if (win) planet.MakeCompleteLocation(id);
                else if (Globals.mapEditor.locations[id].completed < 100) Globals.mapEditor.SetLocCompleted(id, 0);
            }
        }

        // battleStartedFlag becomes false here, so the next OnEnter starts the battle anew through
        // StartBattle.
        ResetBattle();
        AutoSave.MarkDirty();

        Globals.ChangeToScreen(Globals.SCREEN_PLANET);
        Globals.StartZCUT(10);

        // The world map's own hints follow the battle tutorial.
        if (win && tutorialFlag && planet != null)
        {
            planet.tutHintFlag = true;
            planet.EnableTutHint(0);
        }
    }

    /// <summary>
    /// Called from the hero console on the battle screen: back to the world map. The battle stays
    /// as it is and goes on at the next entry; the map shows how far it got.
    /// </summary>
    public void Retreat()
    {
        heroTurnFlag = false;
        turnMode = 2;
        dynaTargetMode = 0;
        ClearCursors();

        // battleStartedFlag is left as it is, so the next OnEnter resumes this battle instead of
        // starting it again.
        if (battleStartedFlag && Globals.screens.ContainsKey(Globals.SCREEN_PLANET))
        {
            ScreenPlanet planet = Globals.screens[Globals.SCREEN_PLANET] as ScreenPlanet;
            if (planet != null)
            {
                int id = planet.cursorZoneID;
                // A location already at 100 is not lowered. The percentage written is the last one
                // Draw computed from battleProg.
                if (id >= 0 && id < Globals.mapEditor.locations.Count && Globals.mapEditor.locations[id].isBattle
                    && Globals.mapEditor.locations[id].completed < 100)
                {
                    MapLocation loc = Globals.mapEditor.locations[id];
                    loc.completed = curCompletePercent;
                    Globals.mapEditor.locations[id] = loc;
                }
            }
        }
        AutoSave.MarkDirty();

        Globals.ChangeToScreen(Globals.SCREEN_PLANET);
        Globals.StartZCUT(10);
    }

    /// <summary>
    /// Prints what a full schematic holds: the head of each schematic queue, once all its resources
    /// are collected, gives its thing (a cartridge for shields) and starts collecting again.
    /// </summary>
    public void ComposePrintOrder()
    {
        if (Globals.schematicsOrder == null)
        {
            return;
        }

        // k counts every category with a non-empty queue, printed or not, so each category keeps
        // its caption column. The third such category writes at x = 1 + 8 * 2 = 17.
        int k = 0;
        for (int i = Schematic.schBlasters; i <= Schematic.schShields; i++)
        {
            if (!Globals.schematicsOrder.ContainsKey(i) || Globals.schematicsOrder[i].Count == 0)
            {
                continue;
            }
            Schematic sch = Globals.schematicsOrder[i][0];
            // A schematic with resMaxCount 0 never prints. The test is >=, so a count above the
            // maximum also prints.
            if (sch.resMaxCount > 0 && sch.resCurCount >= sch.resMaxCount)
            {
                if (sch.category == Schematic.schShields)
                {
                    Globals.cartridgeList.Add(new Cartridge(sch.subtype));
                }
                else
                {
                    Thing th = sch.CreateThing();
                    if (th != null)
                    {
                        Globals.thingList.Add(th);
                    }
                }

                // Every resource count goes back to 0, so the same schematic starts collecting
                // again.
                List<int> keys = new List<int>(sch.resSetCur.Keys);
                for (int j = 0; j < keys.Count; j++)
                {
                    sch.resSetCur[keys[j]] = 0;
                }
                sch.resCurCount = 0;

                screen.flyCaption.Add("+" + Globals.S(sch.nameRes), 1 + 8 * k, 22, -5f, -1f, -1f, 1);
                Globals.sounds.Play("print_end");

                // With cloneLock the schematic leaves the queue after printing once, and the next
                // one in the queue becomes the head.
                if (sch.cloneLock)
                {
                    Globals.schematicsOrder[i].RemoveAt(0);
                }
            }
            k++;
        }
    }

    //--------------------------------------------------------------------------------
    // The player's turn

    bool InputBlocked()
    {
        // Also true while another screen is current (console, type bomb), so input that arrives
        // for this screen while it is hidden does nothing.
        return !battleStartedFlag || endFlag || turnMode != 0 || !heroTurnFlag || tutBlockInput
            || selHero == null || Globals.curScreenID != screen.ID;
    }

    /// <summary>
    /// The turn opens on the action list when the hero carries a thing, on the inventory panel when
    /// not, and on the inventory while the tutorial waits for a thing to be chosen.
    /// </summary>
    int DefaultFocus()
    {
        // The tutorial's choice comes first: a SelectItem step forces the panel and SelectAction
        // mode forces the list. Otherwise a hero without things opens on the panel, where
        // something can be equipped.
        if (TutorialStepIs(TutorialStepType.SelectItem))
        {
            return 0;
        }
        if (tutorialMode == BattleTutorialMode.SelectAction)
        {
            return 1;
        }
        return (selHero != null && selHero.things.Count > 0) ? 1 : 0;
    }

    void BuildActions()
    {
        actions.Clear();
        Hero h = selHero;
        if (h == null)
        {
            return;
        }

        // Only heroCharacter heroes get thing, cartridge and unique lines; any other hero gets
        // only the skip line.
        if (h.type == Hero.heroCharacter)
        {
            for (int i = 0; i < h.things.Count; i++)
            {
                Thing th = h.things[i];
                string name = ThingName(th);
                for (int j = 0; j < th.actionTypes.Count; j++)
                {
                    switch (th.actionTypes[j])
                    {
                        case ACT_SHOT:
                            AddAction(KIND_THING, ACT_SHOT, th.pingCost, TARGET_BOSS, th, name);
                            break;
                        case ACT_AIM:
                            // The aim cost is the thing's ping cost scaled and rounded. With
                            // pingCost 30 and a factor of 0.5 it would be 15.
                            AddAction(KIND_THING, ACT_AIM, Mathf.RoundToInt(th.pingCost * Calc.AIM_PING_COST_FACTOR), TARGET_NONE, th, Globals.S("lblModAim"));
                            break;
                        case ACT_INJECT_SELF:
                            AddAction(KIND_THING, ACT_INJECT_SELF, th.pingCost, TARGET_NONE, th, name);
                            break;
                        case ACT_INJECT_ALLY:
                            // " >" marks an entry that goes on to the choice of a hero.
                            AddAction(KIND_THING, ACT_INJECT_ALLY, th.pingCost, TARGET_HERO, th, name + " >");
                            break;
                        case ACT_THROW:
                            AddAction(KIND_THING, ACT_THROW, th.pingCost, TARGET_AREA, th, name);
                            break;
                    }
                }
            }

            if (h.cartridge != null)
            {
                // A cartridge line uses the cartridge's own ping and puts the cartridge type into
                // actionType, which UpdateActionsEnabled reads for the shield rule.
                AddAction(KIND_CARTRIDGE, h.cartridge.type, h.cartridge.ping, TARGET_NONE, null, Globals.S(h.cartridge.actStrRes));
            }

            if (h.uniqueAbility == UNIQUE_SACRI_SHOT)
            {
                AddAction(KIND_UNIQUE, UNIQUE_SACRI_SHOT, h.sacriPingCost, TARGET_BOSS, null, Globals.S("actSacri"));
            }
            else if (h.uniqueAbility == UNIQUE_SACRI_HEAL)
            {
                AddAction(KIND_UNIQUE, UNIQUE_SACRI_HEAL, h.sacriPingCost, TARGET_HERO, null, Globals.S("actSacriHeal"));
            }
        }

        AddAction(KIND_SKIP, 0, Calc.HERO_SKIP_PING_COST, TARGET_NONE, null, Globals.S("lblSkipTurn"));

        UpdateActionsEnabled();
        // actionIndex is kept when it still fits, so rebuilding (back from the inventory, a
        // language change) does not move the highlight.
        if (actionIndex >= actions.Count)
        {
            actionIndex = 0;
        }
    }

    void AddAction(int kind, int actionType, int ping, int target, Thing th, string label)
    {
        BattleAction ba = new BattleAction();
        ba.kind = kind;
        ba.actionType = actionType;
        ba.ping = ping;
        ba.target = target;
        ba.thing = th;
        ba.label = label;
        actions.Add(ba);
    }

    void UpdateActionsEnabled()
    {
        Hero h = selHero;
        for (int i = 0; i < actions.Count; i++)
        {
            BattleAction ba = actions[i];
            bool en = true;
            // Target availability comes first. The kind checks below can only turn a line off,
            // never back on.
            if (ba.target == TARGET_BOSS || ba.target == TARGET_AREA)
            {
                en = bosses.Count > 0;
            }
            if (ba.target == TARGET_HERO)
            {
                en = GetHeroTargets().Count > 0;
            }
            switch (ba.kind)
            {
                case KIND_THING:
                    // The tutorial ignores uses, and UseThing does not spend its things either.
                    if (ba.thing.curUsesCount <= 0 && !tutorialFlag)
                    {
                        en = false;
                    }
                    if (ba.actionType == ACT_AIM && aimHeroDic.ContainsKey(h) && aimHeroDic[h] == ba.thing)
                    {
                        en = false;
                    }
                    break;
                case KIND_CARTRIDGE:
                    if ((ba.actionType == Cartridge.crtPowerShield || ba.actionType == Cartridge.crtEnergyShield) && bosses.Count == 0)
                    {
                        en = false;
                    }
                    break;
                case KIND_UNIQUE:
                    // The sacrifice needs the hero to survive paying for it. With curHP 20 and a
                    // price of 20 it is disabled; with curHP 21 it is enabled.
                    if (h.curHP <= Calc.CalcSacriShotPrice(h))
                    {
                        en = false;
                    }
                    break;
            }
            ba.enabled = en;
        }
    }

    string ThingName(Thing th)
    {
        if (th.popUpPropPanel != null)
        {
            return Globals.S(th.popUpPropPanel.titleRes);
        }
        // A thing with no popup panel and no name resource gets an empty label, so its line shows
        // only the number, uses and cost.
        return th.nameStrRes != "" ? Globals.S(th.nameStrRes) : "";
    }

    void UpdateActionPing()
    {
        curActionPing = 0;
        if (actionCursorID == 1 && actionIndex >= 0 && actionIndex < actions.Count && selHero != null)
        {
            // The highlighted line's cost after PING.GetPingDebuff for the selected hero; 0 when
            // the panel has focus or the index is out of range.
            curActionPing = PING.GetPingDebuff(selHero, actions[actionIndex].ping);
        }
    }

    /// <summary>
    /// Targets of a hero action: the other heroes, dead ones too (an injection can bring them
    /// back).
    /// </summary>
    List<Hero> GetHeroTargets()
    {
        List<Hero> l = new List<Hero>();
        for (int i = 0; i < heroes.Count; i++)
        {
            // Only the selected hero and non-character heroes are left out, so dead characters can
            // be chosen.
            if (heroes[i] != selHero && heroes[i].type == Hero.heroCharacter)
            {
                l.Add(heroes[i]);
            }
        }
        return l;
    }

    void SelectHero(Hero h)
    {
        // Clicks on the current hero, on a hero outside the ready group or on a dead hero are
        // ignored.
        if (h == selHero || readyHeroes.IndexOf(h) < 0 || !h.aliveFlag)
        {
            return;
        }
        ClearTarget();
        selHero = h;
        actionIndex = 0;
        BuildActions();
        actionCursorID = DefaultFocus();
        UpdateActionPing();
        Globals.sounds.Play("counter");
    }

    void NextReadyHero(int d)
    {
        if (readyHeroes.Count < 2)
        {
            return;
        }
        // If selHero is not in the group, IndexOf gives -1, and one step forward lands on index 0.
        int i = readyHeroes.IndexOf(selHero);
        for (int k = 0; k < readyHeroes.Count; k++)
        {
            // Wraps around and skips dead heroes, trying at most Count positions. With three
            // heroes and the last one selected, d = 1 goes to index 0.
            i += d;
            if (i >= readyHeroes.Count) i = 0;
            if (i < 0) i = readyHeroes.Count - 1;
            if (readyHeroes[i].aliveFlag)
            {
                SelectHero(readyHeroes[i]);
                return;
            }
        }
    }

    void MoveActionCursor(int d)
    {
        if (actions.Count == 0)
        {
            return;
        }
        actionIndex += d;
        if (actionIndex >= actions.Count) actionIndex = 0;
        // Disabled lines are still reachable; ChooseAction denies them when confirmed.
        if (actionIndex < 0) actionIndex = actions.Count - 1;
        UpdateActionPing();
        Globals.sounds.Play("counter");
    }

    bool CanChooseAction(int i)
    {
        if (tutorialMode == BattleTutorialMode.SelectItem)
        {
            return false;
        }
        if (tutorialMode == BattleTutorialMode.SelectAction)
        {
            // In SelectAction mode only the line the tutorial names can be chosen.
            return i == tutShouldItemID;
        }
        return true;
    }

    bool CanTargetBoss(Boss b)
    {
        if (tutorialMode == BattleTutorialMode.SelectAction && tutShouldBossID >= 0 && tutShouldBossID < bosses.Count)
        {
            return b == bosses[tutShouldBossID];
        }
        return true;
    }

    bool CanEquip(Thing th)
    {
        if (tutorialMode == BattleTutorialMode.SelectItem)
        {
            return th.type == tutShouldItemType && th.subtype == tutShouldItemSubType;
        }
        // Outside SelectItem mode equipping works only when no tutorial mode is active.
        return tutorialMode == BattleTutorialMode.None;
    }

    void Deny()
    {
        Globals.sounds.Play("no_thing1");
    }

    /// <summary>
    /// Picks action i of the list: actions without a target are made at once, the others open the
    /// choice of a target.
    /// </summary>
    void ChooseAction(int i)
    {
        if (i < 0 || i >= actions.Count)
        {
            return;
        }
        if (!CanChooseAction(i))
        {
            Deny();
            return;
        }
        // The cursor moves to the line before the enabled check, so even a denied line stays
        // highlighted with its cost shown.
        ClearTarget();
        actionCursorID = 1;
        actionIndex = i;
        UpdateActionPing();

        BattleAction ba = actions[i];
        if (!ba.enabled)
        {
            Deny();
            return;
        }

        if (ba.target == TARGET_NONE)
        {
            MakeAction(ba, null, null);
        }
        else
        {
            StartTarget(ba);
        }
    }

    void StartTarget(BattleAction ba)
    {
        dynaTargetMode = ba.target;
        targetIndex = 0;
        // A hero target starts with nothing chosen; UpdateTarget then picks the first of
        // GetHeroTargets().
        if (ba.target == TARGET_HERO)
        {
            targetHero = null;
        }
        else
        {
            if (tutorialMode == BattleTutorialMode.SelectAction && tutShouldBossID >= 0 && tutShouldBossID < bosses.Count)
            {
                // For a boss, the tutorial's boss wins, then the boss aimed at last, otherwise the
                // first boss.
                targetIndex = tutShouldBossID;
            }
            else if (selBoss != null && bosses.IndexOf(selBoss) >= 0)
            {
                targetIndex = bosses.IndexOf(selBoss);
            }
        }
        UpdateTarget();
        Globals.sounds.Play("focus_before");
    }

    void UpdateTarget()
    {
        // Every select cursor is cleared first, so exactly one target shows the cursor afterwards.
        for (int i = 0; i < bosses.Count; i++)
        {
            bosses[i].showSelectCursor = false;
        }
        for (int i = 0; i < heroes.Count; i++)
        {
            heroes[i].showSelectCursor = false;
        }

        if (dynaTargetMode == TARGET_BOSS || dynaTargetMode == TARGET_AREA)
        {
            // With nothing left to aim at, target mode ends instead of keeping a stale target.
            if (bosses.Count == 0)
            {
                ClearTarget();
                return;
            }
            // Wrapping here lets MoveTarget step past either end: -1 becomes the last boss and
            // Count becomes 0.
            if (targetIndex >= bosses.Count) targetIndex = 0;
            if (targetIndex < 0) targetIndex = bosses.Count - 1;
            selBoss = bosses[targetIndex];
            selBoss.showSelectCursor = true;
        }
        else if (dynaTargetMode == TARGET_HERO)
        {
            List<Hero> l = GetHeroTargets();
            if (l.Count == 0)
            {
                ClearTarget();
                return;
            }
            if (targetIndex >= l.Count) targetIndex = 0;
            if (targetIndex < 0) targetIndex = l.Count - 1;
            targetHero = l[targetIndex];
            targetHero.showSelectCursor = true;
        }
    }

    void MoveTarget(int d)
    {
        targetIndex += d;
        UpdateTarget();
        Globals.sounds.Play("counter");
    }

    void ClearTarget()
    {
        dynaTargetMode = 0;
        targetHero = null;
        for (int i = 0; i < bosses.Count; i++)
        {
            bosses[i].showSelectCursor = false;
        }
        for (int i = 0; i < heroes.Count; i++)
        {
            heroes[i].showSelectCursor = false;
        }
    }

    void ConfirmTarget()
    {
        if (actionIndex < 0 || actionIndex >= actions.Count)
        {
            return;
        }
        BattleAction ba = actions[actionIndex];
        if (dynaTargetMode == TARGET_HERO)
        {
            if (targetHero == null)
            {
                Deny();
                return;
            }
            MakeAction(ba, null, targetHero);
        }
        else
        {
            // selBoss was set by UpdateTarget; a boss that died in the meantime, or one the
            // tutorial does not allow, is denied.
            if (selBoss == null || selBoss.iAmDead || !CanTargetBoss(selBoss))
            {
                Deny();
                return;
            }
            MakeAction(ba, selBoss, null);
        }
    }

    void Confirm()
    {
        // The panel takes Confirm first, then an open target choice, and only then the highlighted
        // action.
        if (actionCursorID == 0)
        {
            EquipCurrent();
            return;
        }
        if (dynaTargetMode != 0)
        {
            ConfirmTarget();
            return;
        }
        ChooseAction(actionIndex);
    }

    void Cancel()
    {
        if (dynaTargetMode != 0)
        {
            ClearTarget();
            Globals.sounds.Play("counter");
            return;
        }
        // Outside target mode, Cancel only leaves the panel for the list, and only when the hero
        // has something to act with and no tutorial mode is on.
        if (actionCursorID == 0 && selHero.things.Count > 0 && tutorialMode == BattleTutorialMode.None)
        {
            actionCursorID = 1;
            UpdateActionPing();
        }
    }

    void ToggleInventory()
    {
        if (tutorialMode != BattleTutorialMode.None)
        {
            Deny();
            return;
        }
        ClearTarget();
        // Any hero may leave the panel, but only a heroCharacter can open it, since only a
        // heroCharacter can equip things.
        if (actionCursorID == 0)
        {
            actionCursorID = 1;
        }
        else if (selHero.type == Hero.heroCharacter)
        {
            actionCursorID = 0;
            // The inventory may have shrunk since the panel was last open, so the cursor is moved
            // back onto an existing thing.
            KeepInvCursorInRange();
            Globals.sounds.Play("inv_panel_on");
        }
        UpdateActionPing();
    }

    void KeepInvCursorInRange()
    {
        int cnt = Thing.GetInventoryThingsCount();
        // Pulls the cursor left, then the first column, until it points inside the list. With 3
        // things, first 0 and cursor 5, it stops at cursor 2; with no things it ends at 0 and 0.
        while (Thing.invPanelFirstCol + Thing.invPanelCursorCol >= cnt && (Thing.invPanelCursorCol > 0 || Thing.invPanelFirstCol > 0))
        {
            if (Thing.invPanelCursorCol > 0) Thing.invPanelCursorCol--;
            else Thing.invPanelFirstCol--;
        }
    }

    void MoveInvCursor(int d)
    {
        int cnt = Thing.GetInventoryThingsCount();
        int pos = Thing.invPanelFirstCol + Thing.invPanelCursorCol + d;
        if (pos < 0 || pos >= cnt)
        {
            return;
        }
        Thing.invPanelCursorCol += d;
        // Seven columns show at once (0 to 6). Moving past either end scrolls by one: from first
        // 0, cursor 6, one step right gives first 1, cursor 6.
        if (Thing.invPanelCursorCol > 6)
        {
            Thing.invPanelCursorCol = 6;
            Thing.invPanelFirstCol++;
        }
        if (Thing.invPanelCursorCol < 0)
        {
            Thing.invPanelCursorCol = 0;
            Thing.invPanelFirstCol--;
        }
        Globals.sounds.Play("counter");
    }

    void PageInv(int d)
    {
        int cnt = Thing.GetInventoryThingsCount();
        int first = Thing.invPanelFirstCol + 7 * d;
        // A page is 7 things and the last page is kept full. With 10 things, paging forward from 0
        // gives first 3. With fewer than 7 things, first stays 0.
        if (first > cnt - 7) first = cnt - 7;
        if (first < 0) first = 0;
        Thing.invPanelFirstCol = first;
        KeepInvCursorInRange();
        Globals.sounds.Play("counter");
    }

    /// <summary>
    /// Gives the selected hero the thing under the inventory cursor. A hero carries slotsCount
    /// things, so the one it had goes back to the inventory. Free: the turn goes on.
    /// </summary>
    void EquipCurrent()
    {
        int id = Thing.GetCurrentThingID();
        if (id < 0 || selHero.type != Hero.heroCharacter)
        {
            Deny();
            return;
        }
        Thing th = Globals.thingList[id];
        if (!CanEquip(th))
        {
            Deny();
            return;
        }

        // With the slots full, the first thing carried goes back to the inventory. Max(1, ...)
        // still lets a hero with slotsCount 0 carry one thing.
        if (selHero.things.Count >= Mathf.Max(1, selHero.slotsCount))
        {
            selHero.DeleteThing(selHero.things[0]);
        }
        selHero.AddThing(th);
        // A new thing drops the old aim, since that aim was taken with a different thing.
        aimHeroDic.Remove(selHero);
        ((HeroCharacter)selHero).modAim = false;
        if (th.mainSprite != null)
        {
            th.mainSprite.SetBlink(Color.white, 0.4f);
        }
        Globals.sounds.Play("arkanoid_2");

        KeepInvCursorInRange();
        actionIndex = 0;
        // Equipping hands focus to the action list, rebuilt with the new thing; it costs no ping
        // and does not end the turn.
        actionCursorID = 1;
        BuildActions();
        UpdateActionPing();

        if (tutorialMode == BattleTutorialMode.SelectItem)
        {
            TutorialNextStep();
        }
    }

    /// <summary>
    /// Makes the chosen action of the selected hero: its ping is set to be added when the turn
    /// ends, the attack or heal goes through the hero's and Calc's own code, and the turn ends after
    /// the animation.
    /// </summary>
    void MakeAction(BattleAction ba, Boss tb, Hero th)
    {
        Hero h = selHero;
        float delay = 0.6f;

        heroTurnFlag = false;
        turnMode = 1;
        ClearCursors();
        DisableScreenButtons();

        // The ping is made pending before anything else, and every kind of action ends through
        // EndTurn, so even a skip costs its ping.
        PING.ShouldAddPingHero(this, h, ba.ping);
        h.lagFlag = false;

        switch (ba.kind)
        {
            case KIND_THING:
            {
                Thing thing = ba.thing;
                switch (ba.actionType)
                {
                    case ACT_SHOT:
                    {
                        // The use is spent before the hit and damage are computed; in the tutorial
                        // it is not spent.
                        UseThing(thing);
                        var hit = Calc.GetBlasterHitChance(this, h, thing, tb);
                        int dmg = Calc.CalcBlasterDamage(this, h, thing, hit.Item1, hit.Item2);
                        h.Attack(HeroCharacter.atkBlaster, tb, dmg, dmg == 0, 0f, 0f, 0f, thing, tutorialFlag);
                        // ClearAim runs after the hit chance and damage are computed, so an aim
                        // taken on an earlier turn is still set for this shot and is used up by
                        // it.
                        ClearAim(h);
                        delay = 2.5f;
                        break;
                    }
                    case ACT_AIM:
                    {
                        aimHeroDic[h] = thing;
                        ((HeroCharacter)h).modAim = true;
                        ((HeroCharacter)h).modAimTime = Globals.frameStartTime;
                        Globals.sounds.Play("focus");
                        delay = 0.8f;
                        break;
                    }
                    case ACT_THROW:
                    {
                        UseThing(thing);
                        var hit = Calc.GetGrenadeHitChance(this, h, thing, tb);
                        Vector2 ip = Calc.GenerateImpactPoint(this, h, tb, thing, hit.Item1);
                        // The grenade's own attackDamage is passed, together with the impact point
                        // Calc generated from the first value of the hit chance.
                        h.Attack(HeroCharacter.atkGrenade, tb, ((ThingGrenade)thing).attackDamage, false, ip.x, ip.y, hit.Item6, thing, tutorialFlag);
                        delay = 3.5f;
                        break;
                    }
                    case ACT_INJECT_SELF:
                    case ACT_INJECT_ALLY:
                    {
                        UseThing(thing);
                        // A self injection heals the acting hero; an ally injection heals the
                        // chosen target.
                        Heal(ba.actionType == ACT_INJECT_SELF ? h : th, Calc.CalcInjectorPowerHP(this, h, thing, false), h);
                        delay = 1.2f;
                        break;
                    }
                }
                break;
            }
            case KIND_CARTRIDGE:
            {
                Cartridge crt = h.cartridge;
                switch (crt.type)
                {
                    case Cartridge.crtPowerShield:
                        crt.StartAttack(this);
                        delay = crt.attackDuration + 1.7f;
                        break;
                    case Cartridge.crtEnergyShield:
                        crt.StartAttack(this);
                        delay = 2f;
                        break;
                    default:
                        // Cover cartridges shield every living hero whose shieldingCartridge is
                        // this cartridge once StartCover has run.
                        crt.StartCover(this, h);
                        for (int i = 0; i < heroes.Count; i++)
                        {
                            if (heroes[i].type == Hero.heroCharacter && ((HeroCharacter)heroes[i]).shieldingCartridge == crt && heroes[i].aliveFlag)
                            {
                                ((HeroCharacter)heroes[i]).Shield();
                            }
                        }
                        delay = 1.5f;
                        break;
                }
                break;
            }
            case KIND_UNIQUE:
            {
                int price = Calc.CalcSacriShotPrice(h);
                // The HP price is paid for both sacrifices, heal included. UpdateActionsEnabled
                // keeps curHP above the price, so the hero survives it.
                h.curHP -= price;
                screen.flyCaption.Add("-" + price, h.traceShotVec.x, h.traceShotVec.y, -3f, -1f, -1f, 0);
                if (ba.actionType == UNIQUE_SACRI_SHOT)
                {
                    h.Attack(HeroCharacter.atkBlaster, tb, Calc.CalcSacriShotDamage(this, h), false, 0f, 0f, 0f, null, tutorialFlag);
                    delay = 2.5f;
                }
                else
                {
                    Heal(th, Calc.CalcInjectorPowerHP(this, h, null, true), h);
                    delay = 1.2f;
                }
                break;
            }
            case KIND_SKIP:
            {
                screen.flyCaption.Add(Globals.S("lblSkipTurn"), h.traceShotVec.x, h.traceShotVec.y, -3f, -1f, -1f, 1);
                break;
            }
        }

        if (tutWaitMakeActionFlag)
        {
            tutWaitMakeActionFlag = false;
            TutorialNextStep();
        }

        // The delay gives the animation time to play. A shot waits 2.5 s, so the next turn starts
        // after the attack is drawn.
        EndTurn(delay);
    }

    void UseThing(Thing th)
    {
        // The tutorial's things are lent for the lesson and do not run out.
        if (!tutorialFlag && th.curUsesCount > 0)
        {
            th.curUsesCount--;
        }
    }

    void ClearAim(Hero h)
    {
        aimHeroDic.Remove(h);
        if (h.type == Hero.heroCharacter)
        {
            ((HeroCharacter)h).modAim = false;
        }
    }

    void Heal(Hero target, int hp, Hero fromHero)
    {
        if (target == null)
        {
            return;
        }
        // Whether the target was dead is read before TakeHeal, so only a heal that brings the hero
        // back puts it into the order.
        bool wasDead = !target.aliveFlag;
        target.TakeHeal(hp, fromHero);
        screen.flyCaption.Add("+" + hp, target.traceShotVec.x, target.traceShotVec.y, -3f, -1f, -1f, 1);
        Globals.sounds.Play("heal_one");
        if (wasDead && target.aliveFlag)
        {
            AddHeroToOrder(target);
        }
    }

    void ClearCursors()
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            heroes[i].showReadyCursor = false;
            heroes[i].showSelectCursor = false;
        }
        for (int i = 0; i < bosses.Count; i++)
        {
            bosses[i].showSelectCursor = false;
        }
        // The bosses' ready cursors are not touched here; EndTurnDone clears those.
        dynaTargetMode = 0;
        targetHero = null;
    }

    //--------------------------------------------------------------------------------
    // The type bomb

    /// <summary>
    /// Opens the type bomb screen during the player's turn; the bomb comes back through
    /// DetonateTypeBomb.
    /// </summary>
    public void OpenTypeBomb()
    {
        // The bomb opens only during the player's turn, once per battle, and only after it is
        // activated.
        if (!Globals.typeBombActivated || screen.typeBombUsedFlag || InputBlocked())
        {
            return;
        }
        ClearTarget();
        // typeBombFrom tells screen 22 where to return. OnEnter treats a return from 22 as the
        // turn going on.
        Globals.typeBombFrom = screen.ID;
        Globals.ChangeToScreen(22);
        Globals.StartZCUT(10);
    }

    /// <summary>
    /// Every boss takes Calc.CalcTypeBombToBossDamage; the bomb works once per battle and does not
    /// spend the turn.
    /// </summary>
    public void DetonateTypeBomb()
    {
        if (typeBomb == null || screen.typeBombUsedFlag || !battleStartedFlag || endFlag)
        {
            return;
        }
        screen.typeBombUsedFlag = true;
        typeBombEffectFlag = true;
        typeBombTime = Globals.frameStartTime;
        heroTurnFlag = false;
        turnMode = 1;
        ClearCursors();
        DisableScreenButtons();
        Globals.sounds.Play("bomb_expl");

        // The bosses are walked through a copy, so changes to bosses during TakeDamage do not
        // disturb the loop. Bosses already dead are skipped.
        List<Boss> l = new List<Boss>(bosses);
        for (int i = 0; i < l.Count; i++)
        {
            int dmg = Calc.CalcTypeBombToBossDamage(typeBomb, l[i]);
            if (dmg > 0 && !l[i].iAmDead)
            {
                l[i].TakeDamage(dmg, false, selHero);
            }
        }

        // Called by name after the burst; no ping is made pending here, so the player's turn does
        // not end.
        Globals.CreateDelayCall(this, "TypeBombDone", 2.5f);
    }

    /// <summary>
    /// Called by name after the bomb: the player's turn goes on, or the timeline moves on when no
    /// boss is left.
    /// </summary>
    public void TypeBombDone()
    {
        if (!battleStartedFlag || endFlag)
        {
            return;
        }
        // With no boss left, EndTurnDone moves the timeline to the next wave. Otherwise StartTurn
        // gives the same head its turn again.
        if (bosses.Count == 0)
        {
            EndTurnDone();
        }
        else
        {
            StartTurn();
        }
    }

    public void DrawTypeBombEffect(float t, float dt)
    {
        if (!typeBombEffectFlag || typeBomb == null)
        {
            return;
        }
        // k runs from 0 to 1 over two seconds, then the effect stops. Half a second in, k is 0.25.
        float k = (t - typeBombTime) * 0.5f;
        if (k >= 1f)
        {
            typeBombEffectFlag = false;
            return;
        }
        // The decorated bomb bursts from the middle of the screen: every glyph flies outwards and
        // fades.
        float spread = 1f + 25f * Globals.easingQuad(k);
        for (int y = 0; y < typeBomb.rows; y++)
        {
            for (int x = 0; x < typeBomb.cols; x++)
            {
                if (typeBomb.heights[y, x] <= 0f)
                {
                    continue;
                }
                // The burst is centred on column 48, row 15, the middle of a 96 by 30 screen. x
                // spreads 1.75 times faster than y, since cells are taller than wide.
                float px = 48f + (x - 0.5f * typeBomb.cols) * spread * 1.75f;
                float py = 15f - (y - 0.5f * typeBomb.rows) * spread;
                // The glyph's colour is brightened and mixed with white that fades out, and the
                // whole colour fades to black as k reaches 1.
                Color c = (typeBomb.colors[y, x] * 3f + Color.white * (1f - k)) * (1f - k);
                Globals.RenderChr(typeBomb.codes[y, x], px, py, -6f, c, false, true);
            }
        }
    }

    //--------------------------------------------------------------------------------
    // The tutorial

    bool TutorialStepIs(TutorialStepType tp)
    {
        return tutorialFlag && tutorialStep >= 0 && tutorialStep < tutorialSteps.Count && tutorialSteps[tutorialStep].type == tp;
    }

    /// <summary>
    /// Called by name by the tutorial's Wait steps, and here whenever a step's wait is over.
    /// </summary>
    public void TutorialNextStep()
    {
        if (!tutorialFlag || !battleStartedFlag || endFlag || tutorialSteps.Count == 0)
        {
            return;
        }

        BattleTutorialStep.NextStep(this);

        if (TutorialStepIs(TutorialStepType.SelectItem))
        {
            ClearTarget();
            actionCursorID = 0;
            UpdateActionPing();
        }
        else if (TutorialStepIs(TutorialStepType.WaitMakeAction))
        {
            ClearTarget();
            actionCursorID = 1;
            actionIndex = tutShouldItemID;
            if (actionIndex >= actions.Count) actionIndex = 0;
            UpdateActionPing();
        }
    }

    /// <summary>
    /// The tutorial teaches things the player does not own yet: what its SelectItem steps ask for
    /// is lent to the inventory for the battle.
    /// </summary>
    void CreateTutorialThings()
    {
        for (int i = 0; i < tutorialSteps.Count; i++)
        {
            if (tutorialSteps[i].type != TutorialStepType.SelectItem)
            {
                continue;
            }
            // Only a type and subtype the player lacks is lent, so things the player owns are
            // never duplicated or later removed.
            bool have = false;
            for (int j = 0; j < Globals.thingList.Count; j++)
            {
                if (Globals.thingList[j].type == tutorialSteps[i].itemType && Globals.thingList[j].subtype == tutorialSteps[i].itemSubType)
                {
                    have = true;
                }
            }
            if (!have)
            {
                Thing th = Thing.CreateThing(tutorialSteps[i].itemType, tutorialSteps[i].itemSubType);
                if (th != null)
                {
                    Globals.thingList.Add(th);
                    tutorialThings.Add(th);
                }
            }
        }
    }

    void RemoveTutorialThings()
    {
        for (int i = 0; i < tutorialThings.Count; i++)
        {
            // A lent thing that a hero carries is taken off that hero before it leaves the list.
            if (tutorialThings[i].ownerHero != null)
            {
                tutorialThings[i].ownerHero.DeleteThing(tutorialThings[i]);
            }
            Globals.thingList.Remove(tutorialThings[i]);
        }
        tutorialThings.Clear();
        // The inventory cursor goes back to the start, since the list it pointed into has shrunk.
        Thing.invPanelCursorCol = 0;
        Thing.invPanelFirstCol = 0;
    }

    //--------------------------------------------------------------------------------
    // Input forwarded by the screen

    Boss BossAt(float x, float y)
    {
        for (int i = 0; i < bosses.Count; i++)
        {
            Vec4 f = bosses[i].frameCursorPos;
            // frameCursorPos is read as left x, top y, right z and bottom w, with y growing
            // upward; the edges count as inside, and the first boss in list order wins.
            if (x >= f.x && x <= f.z && y <= f.y && y >= f.w)
            {
                return bosses[i];
            }
        }
        return null;
    }

    Hero HeroAt(float x, float y)
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            Vec4 f = heroes[i].frameCursorPos;
            if (x >= f.x && x <= f.z && y <= f.y && y >= f.w)
            {
                return heroes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Line of the action list under (x, y): 0..actions.Count-1, actions.Count for the inventory
    /// line, -1 for none.
    /// </summary>
    int MenuLineAt(float x, float y)
    {
        if (actionCursorID != 1 || menuLines == 0)
        {
            return -1;
        }
        if (x < menuX || x >= menuX + menuW)
        {
            return -1;
        }
        // A click inside the cell of row menuY - i arrives as a y between that row and the next.
        int line = Mathf.FloorToInt(menuY + 1f - y);
        if (line < 0 || line >= menuLines)
        {
            return -1;
        }
        return line;
    }

    /// <summary>
    /// Boss icon of the PING line under (x, y).
    /// </summary>
    Boss PingBossAt(float x, float y)
    {
        // The PING line sits on the bottom rows, so clicks above y 2 are never icons. Each icon
        // reaches one column left of its x and runs to x + w.
        if (y > 2f || orderSave == null)
        {
            return null;
        }
        for (int i = 0; i < orderSaveLength; i++)
        {
            if (orderSave[i].type == 1 && orderSave[i].boss != null && x >= orderSave[i].x - 1f && x <= orderSave[i].x + orderSave[i].w)
            {
                return orderSave[i].boss;
            }
        }
        return null;
    }

    void TargetBoss(Boss b, bool confirm)
    {
        int i = bosses.IndexOf(b);
        if (i < 0)
        {
            return;
        }
        targetIndex = i;
        UpdateTarget();
        if (confirm)
        {
            ConfirmTarget();
        }
    }

    public void Click(float x, float y)
    {
        if (InputBlocked())
        {
            return;
        }

        // The order of the hit tests decides what a click means: inventory slots and page arrows,
        // action lines, PING icons while aiming at a boss, then bosses, then heroes.
        if (actionCursorID == 0)
        {
            int slot = Thing.GetInvSlotByXY(x, y);
            if (slot >= 0)
            {
                Thing.invPanelCursorCol = slot;
                EquipCurrent();
                return;
            }
            // On the panel, a click that hits no slot or arrow still falls through to the boss and
            // hero tests below.
            if (y >= INV_Y + 1f && y <= INV_Y + 3f)
            {
                if (x >= INV_X && x <= INV_X + 3f) { PageInv(-1); return; }
                if (x >= INV_X + 62f && x <= INV_X + 65f) { PageInv(1); return; }
            }
        }

        int line = MenuLineAt(x, y);
        if (line >= 0)
        {
            if (line == actions.Count) ToggleInventory();
            else ChooseAction(line);
            return;
        }

        if (dynaTargetMode == TARGET_BOSS || dynaTargetMode == TARGET_AREA)
        {
            Boss pb = PingBossAt(x, y);
            if (pb != null)
            {
                TargetBoss(pb, true);
                return;
            }
        }

        Boss b = BossAt(x, y);
        if (b != null)
        {
            if (dynaTargetMode == TARGET_BOSS || dynaTargetMode == TARGET_AREA)
            {
                TargetBoss(b, true);
            }
            else if (actionCursorID == 1 && actionIndex < actions.Count
                && (actions[actionIndex].target == TARGET_BOSS || actions[actionIndex].target == TARGET_AREA))
            {
                ChooseAction(actionIndex);
                if (dynaTargetMode != 0) TargetBoss(b, true);
            }
            return;
        }

        Hero h = HeroAt(x, y);
        if (h != null)
        {
            if (dynaTargetMode == TARGET_HERO)
            {
                // In hero targeting, a click on a hero that is not a valid target does nothing;
                // outside targeting, a click on a hero selects it.
                int i = GetHeroTargets().IndexOf(h);
                if (i >= 0)
                {
                    targetIndex = i;
                    UpdateTarget();
                    ConfirmTarget();
                }
            }
            else
            {
                SelectHero(h);
            }
        }
    }

    public void MouseMove(float x, float y)
    {
        if (InputBlocked())
        {
            return;
        }

        if (dynaTargetMode == TARGET_BOSS || dynaTargetMode == TARGET_AREA)
        {
            Boss b = BossAt(x, y);
            if (b == null) b = PingBossAt(x, y);
            // Hovering only moves the target or the highlight, and only when it changes; it never
            // confirms.
            if (b != null && b != selBoss) TargetBoss(b, false);
            return;
        }
        if (dynaTargetMode == TARGET_HERO)
        {
            Hero h = HeroAt(x, y);
            int i = h != null ? GetHeroTargets().IndexOf(h) : -1;
            if (i >= 0 && h != targetHero)
            {
                targetIndex = i;
                UpdateTarget();
            }
            return;
        }

        int line = MenuLineAt(x, y);
        if (line >= 0 && line < actions.Count && line != actionIndex)
        {
            actionIndex = line;
            UpdateActionPing();
        }
    }

    public void MouseUp(float x, float y)
    {
    }

    public void ClickRight(float x, float y, bool down)
    {
        // Only the press of the right button cancels; the release does nothing.
        if (!down || InputBlocked())
        {
            return;
        }
        Cancel();
    }

    /// <summary>
    /// Keyboard of the player's turn: 1..9 pick an action, Enter/Space confirm, Esc/Backspace go
    /// back, I opens the inventory panel, Tab takes the next ready hero, K skips the turn, W/A/S/D
    /// work as the arrows.
    /// </summary>
    public void KeyPress()
    {
        Keyboard kb = Keyboard.current;
        if (kb == null || InputBlocked())
        {
            return;
        }

        // One key is handled per frame, in this order; Esc, Backspace and Enter win over the
        // letters and digits.
        if (kb[Key.Escape].wasPressedThisFrame || kb[Key.Backspace].wasPressedThisFrame)
        {
            Cancel();
            return;
        }
        if (kb[Key.Enter].wasPressedThisFrame || kb[Key.NumpadEnter].wasPressedThisFrame || kb[Key.Space].wasPressedThisFrame)
        {
            Confirm();
            return;
        }
        if (kb[Key.I].wasPressedThisFrame)
        {
            ToggleInventory();
            return;
        }
        if (kb[Key.Tab].wasPressedThisFrame)
        {
            NextReadyHero(1);
            return;
        }
        if (kb[Key.K].wasPressedThisFrame)
        {
            // Skip is always the last action, so K skips whatever the list holds.
            ChooseAction(actions.Count - 1);
            return;
        }
        if (kb[Key.W].wasPressedThisFrame) { ArrowPress(0); return; }
        if (kb[Key.S].wasPressedThisFrame) { ArrowPress(1); return; }
        if (kb[Key.A].wasPressedThisFrame) { ArrowPress(2); return; }
        if (kb[Key.D].wasPressedThisFrame) { ArrowPress(3); return; }

        for (int i = 0; i < 9; i++)
        {
            // Relies on Digit1 to Digit9 and Numpad1 to Numpad9 being consecutive values of Key.
            // Digit n picks line n - 1; numbers past the list do nothing.
            if (kb[(Key)((int)Key.Digit1 + i)].wasPressedThisFrame || kb[(Key)((int)Key.Numpad1 + i)].wasPressedThisFrame)
            {
                // On the panel a digit first switches to the list. In a tutorial mode
                // ToggleInventory denies, focus stays on the panel, and no action is chosen.
                if (actionCursorID == 0)
                {
                    ToggleInventory();
                }
                if (actionCursorID == 1)
                {
                    ChooseAction(i);
                }
                return;
            }
        }
    }

    public void FirePress()
    {
        if (InputBlocked())
        {
            return;
        }
        Confirm();
    }

    public void EscPress()
    {
        if (InputBlocked())
        {
            return;
        }
        Cancel();
    }

    public void PageNextPress()
    {
        if (InputBlocked())
        {
            return;
        }
        // On the panel the page keys page the inventory; on the list they step through the ready
        // heroes.
        if (actionCursorID == 0) PageInv(1);
        else NextReadyHero(1);
    }

    public void PagePrevPress()
    {
        if (InputBlocked())
        {
            return;
        }
        if (actionCursorID == 0) PageInv(-1);
        else NextReadyHero(-1);
    }

    public void EastPress()
    {
        if (InputBlocked())
        {
            return;
        }
        ToggleInventory();
    }

    public void NorthPress()
    {
    }

    public void CtrlPress(Key key)
    {
    }

    /// <summary>
    /// Directions 0 up, 1 down, 2 left, 3 right: targets while a target is chosen, the inventory
    /// cursor on the panel (down goes back to the actions), the action list otherwise (left and
    /// right change the hero of the ready group).
    /// </summary>
    public void ArrowPress(int dir)
    {
        if (InputBlocked())
        {
            return;
        }

        if (dynaTargetMode != 0)
        {
            // While a target is chosen, up and left go to the previous target, down and right to
            // the next.
            MoveTarget(dir == 0 || dir == 2 ? -1 : 1);
            return;
        }

        if (actionCursorID == 0)
        {
            if (dir == 2) MoveInvCursor(-1);
            if (dir == 3) MoveInvCursor(1);
            // On the panel, down goes back to the list through Cancel, which refuses while a
            // tutorial mode is on.
            if (dir == 1) Cancel();
            return;
        }

        if (dir == 0) MoveActionCursor(-1);
        if (dir == 1) MoveActionCursor(1);
        if (dir == 2) NextReadyHero(-1);
        if (dir == 3) NextReadyHero(1);
    }

    public void onCharacterInput(char c)
    {
    }

    /// <summary>
    /// First entry starts the battle. Back from the console or the type bomb the turn simply goes
    /// on; any other entry (from the world map, the menu or a loaded save) resumes the battle with
    /// the current party.
    /// </summary>
    public void OnEnter(int fromScreenID)
    {
        if (!battleStartedFlag)
        {
            StartBattle();
            return;
        }

        // Screen 22 is the type bomb. Coming back from it or from the console only rebuilds the
        // actions, since the things carried may have changed while away.
        if (fromScreenID == Globals.SCREEN_INVENTORY || fromScreenID == 22)
        {
            if (heroTurnFlag)
            {
                BuildActions();
                // A hero that lost all its things would face a list of only the skip line, so the
                // focus moves to the panel through DefaultFocus.
                if (actionCursorID == 1 && selHero.things.Count == 0) actionCursorID = DefaultFocus();
                UpdateActionPing();
            }
            return;
        }

        // Any other return (world map, menu, loaded save) clears endFlag, refreshes the PING state
        // of the current party and starts a fresh turn from the order.
        Globals.SAVE_LOADED_START_TURN = false;
        endFlag = false;
        PING.SelectHeroesCurrentPing(this);
        PING.RefreshHeroes(this);
        StartTurn();
    }

    public void OnLeave(int toScreenID)
    {
    }

    public void OnLNGChange()
    {
        if (heroTurnFlag)
        {
            // Labels are localised strings taken when the list is built, so a language change
            // needs a rebuild.
            BuildActions();
        }
    }

    //--------------------------------------------------------------------------------
    // Drawing

    /// <summary>
    /// Draws the battle interface: the things the heroes carry, the schematics panel, the type bomb
    /// icon, the BattleProg progress, the PING line, the player's action list or inventory panel,
    /// and the tutorial's hint window and boss talk.
    /// </summary>
    public void Draw(float t, float dt)
    {
        if (battleProg != null)
        {
            curCompletePercent = battleProg.GetCompletePercent();
        }

        Globals.RenderNextLayer(true, false);

        DrawHeroSlots(t);
        DrawSchematics(t);
        DrawTypeBombIcon(t, dt);

        if (battleProg != null && battleStartedFlag)
        {
            battleProg.DrawProgress(t);
        }

        // The PING line is hidden only during a player turn with no hero selected.
        if (showPingFlag && battleStartedFlag && orderSaveLength > 0 && !(turnMode == 0 && selHero == null))
        {
            PING.Draw(this, t, dt);
        }

        if (heroTurnFlag && turnMode == 0 && selHero != null && !endFlag)
        {
            if (actions.Count > 0) UpdateActionsEnabled();
            if (actionCursorID == 0)
            {
                Globals.RenderNextLayer(true, false);
                Thing.DrawInvPanel(INV_X, INV_Y, -4.5f, t, null, true, true);
                // menuLines 0 makes MenuLineAt ignore clicks on an action list that is not drawn.
                menuLines = 0;
            }
            else
            {
                DrawActionList(t);
                DrawTargetInfo(t);
            }
        }
        else if (Globals.tutorialUnoFlag && selHero != null && !endFlag)
        {
            // The control hint explains the action list, so it is shown under the hint.
            BuildActions();
            DrawActionList(t);
        }

        // The targets hint points at every boss.
        if (Globals.tutorialDosFlag)
        {
            for (int i = 0; i < bosses.Count; i++)
            {
                // The flag is set on every frame while the hint shows; this method never clears
                // it.
                bosses[i].showSelectCursor = true;
            }
        }

        DrawTutorial(t);
    }

    void DrawHeroSlots(float t)
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            Hero h = heroes[i];
            if (!h.aliveFlag || h.type != Hero.heroCharacter || h.things.Count == 0 || screen.doNotDrawHeroHP)
            {
                continue;
            }
            // Only the first thing carried is drawn. Its uses are written one sprite height below
            // the slot position.
            Thing th = h.things[0];
            if (th.mainSprite == null)
            {
                continue;
            }
            th.mainSprite.x = h.slotsPos.x;
            th.mainSprite.y = h.slotsPos.y;
            th.mainSprite.z = -2.5f;
            th.mainSprite.Draw(t);
            if (th.maxUsesCount > 0)
            {
                string s = th.curUsesCount + "/" + th.maxUsesCount;
                Globals.RenderString(s, h.slotsPos.x, h.slotsPos.y - th.mainSprite.cs.rows, -2.5f, Globals.COLOR_CREY_6, true, true);
            }
        }
    }

    void DrawSchematics(float t)
    {
        if (Globals.schematicsOrder == null || !Globals.schematicsOrder.ContainsKey(Schematic.schShields))
        {
            return;
        }
        int cnt = 0;
        for (int i = Schematic.schBlasters; i <= Schematic.schShields; i++)
        {
            if (Globals.schematicsOrder.ContainsKey(i) && Globals.schematicsOrder[i].Count > 0)
            {
                cnt++;
            }
        }
        // The count of non-empty queues is published before the panel is drawn, and no panel is
        // drawn when every queue is empty.
        Globals.schematicOnScreenCount = cnt;
        if (cnt > 0)
        {
            Schematic.DrawPanel(0, 28, t);
        }
    }

    /// <summary>
    /// The type bomb icon sits in the top right corner; TextScreen opens the bomb on a click around
    /// (typeBombLeft, typeBombTop).
    /// </summary>
    void DrawTypeBombIcon(float t, float dt)
    {
        if (!Globals.typeBombActivated || screen.typeBombUsedFlag || !battleStartedFlag)
        {
            return;
        }
        // The icon position is written on every frame, and TextScreen hit-tests the bomb around
        // it.
        Globals.typeBombLeft = 80;
        Globals.typeBombTop = 25;

        bool on = screen.mouseOnTypeBombFlag && turnMode == 0 && heroTurnFlag;
        Sprite3D icon = Globals.typeBombIcon3D;
        if (icon != null)
        {
            // The bomb is drawn small here, in the same two passes as when the world map gives it.
            Vector3 scale = icon.scaleVector;
            float k = on ? 0.3f : 0.25f;
            // The icon is drawn larger under the mouse. Its own scale is saved and restored, so
            // only these two passes use the small size.
            icon.scaleVector = new Vector3(k, k, k);
            Globals.RenderNextLayer(true, false);
            icon.Update(t, dt, 0f, 0f, 0f, Globals.typeBombLeft + 4.5f - icon.x, Globals.typeBombTop + 0.5f - icon.y, 0f, null, -1, false, null);
            Globals.RenderNextLayer(true, false);
            icon.Update(t, dt, 0f, 0f, 0f, Globals.typeBombLeft + 4.5f - icon.x, Globals.typeBombTop + 0.5f - icon.y, 0f, null, 1, false, null);
            icon.scaleVector = scale;
        }
        Globals.RenderNextLayer(true, false);
        string s = Globals.S("lblTypeBomb");
        Color c = on ? Globals.COLOR_CRE_READY : (turnMode == 0 ? Globals.COLOR_CREY_B : Globals.COLOR_CREY_4);
        Globals.RenderString(s, Globals.typeBombLeft + 4.5f - 0.5f * s.Length, Globals.typeBombTop - 2f, -5f, c, true, true);
        Globals.RenderString("Del", Globals.typeBombLeft + 3f, Globals.typeBombTop - 3f, -5f, c * 0.5f, true, true);
    }

    void DrawActionList(float t)
    {
        Hero h = selHero;
        menuLines = actions.Count + 1;

        int w = 0;
        for (int i = 0; i < actions.Count; i++)
        {
            // Width = label + 3 (marker, number, space) + uses + 1 + digits of the ping + 1. Label
            // "Shot" with " 3/6" and ping 25 gives 4 + 3 + 4 + 1 + 2 + 1 = 15, so menuW is 16.
            int l = actions[i].label.Length + 3 + UsesString(actions[i]).Length + 1 + Globals.GetDigitsCount(actions[i].ping) + 1;
            if (l > w) w = l;
        }
        string invLabel = "I " + Globals.S("btnInventory");
        if (invLabel.Length + 2 > w) w = invLabel.Length + 2;
        menuW = w + 1;

        menuX = Mathf.Round(h.x + menuDX);
        menuY = Mathf.Round(h.y + menuDY);
        // The list is kept on screen: its right edge at column 95 at most, its left at 1 at least,
        // its top row at 27 at most, and its bottom line above row 3.
        if (menuX + menuW > 95) menuX = 95 - menuW;
        if (menuX < 1) menuX = 1;
        if (menuY > 27) menuY = 27;
        if (menuY - menuLines < 3) menuY = menuLines + 3;

        Globals.RenderNextLayer(true, false);
        Globals.RenderClearRect(menuX - 1, menuY + 1, menuW + 2, menuLines + 2);
        Globals.RenderFrame('|', '-', '+', menuX - 1, menuY + 1, -4.9f, menuW + 2, menuLines + 2, menuFrameColor, false, -1);
        Globals.RenderNextLayer(false, false);

        for (int i = 0; i < actions.Count; i++)
        {
            BattleAction ba = actions[i];
            bool sel = i == actionIndex;
            bool en = ba.enabled && CanChooseAction(i);
            Color c = en ? (sel ? menuSelColor : menuColor) : menuOffColor;
            float y = menuY - i;

            if (sel)
            {
                // '*' replaces '>' while a target is chosen for the highlighted action.
                Globals.RenderChr(dynaTargetMode != 0 ? '*' : '>', menuX, y, -5f, menuSelColor, false, true);
            }
            // The printed number is the index plus 1, matching the digit keys in KeyPress.
            Globals.RenderString((i + 1).ToString(), menuX + 1, y, -5f, c * 0.5f, true, true);
            Globals.RenderString(ba.label + UsesString(ba), menuX + 3, y, -5f, c, true, true);

            string p = ba.ping.ToString();
            Globals.RenderChr('#', menuX + menuW - p.Length - 1, y, -5f, pingCostColor * 0.3f, false, true);
            Globals.RenderString(p, menuX + menuW - p.Length, y, -5f, en ? pingCostColor : menuOffColor, true, true);
        }

        // The inventory line shows as usable only for a heroCharacter with no tutorial mode on, as
        // ToggleInventory requires.
        bool invOn = tutorialMode == BattleTutorialMode.None && h.type == Hero.heroCharacter;
        Globals.RenderString(invLabel, menuX + 1, menuY - actions.Count, -5f, invOn ? Globals.COLOR_CREY_8 : menuOffColor, true, true);
    }

    string UsesString(BattleAction ba)
    {
        // An aim line shows no uses, since aiming spends none.
        if (ba.kind == KIND_THING && ba.thing.maxUsesCount > 0 && ba.actionType != ACT_AIM)
        {
            return " " + ba.thing.curUsesCount + "/" + ba.thing.maxUsesCount;
        }
        return "";
    }

    /// <summary>
    /// The chance to hit the boss being aimed at, next to it.
    /// </summary>
    void DrawTargetInfo(float t)
    {
        if ((dynaTargetMode != TARGET_BOSS && dynaTargetMode != TARGET_AREA) || selBoss == null || actionIndex >= actions.Count)
        {
            return;
        }
        BattleAction ba = actions[actionIndex];
        // Only shots and throws have a computed chance; every other action shows 100%, and a NaN
        // chance is shown as 100% too. A chance of 0.734 shows as 73%.
        float prob = 1f;
        if (ba.kind == KIND_THING && ba.actionType == ACT_SHOT)
        {
            prob = Calc.GetBlasterHitChance(this, selHero, ba.thing, selBoss).Item1;
        }
        else if (ba.kind == KIND_THING && ba.actionType == ACT_THROW)
        {
            prob = Calc.GetGrenadeHitChance(this, selHero, ba.thing, selBoss).Item1;
        }
        if (float.IsNaN(prob)) prob = 1f;
        string s = Mathf.RoundToInt(100f * prob) + "%";
        Globals.RenderNextLayer(false, false);
        Globals.RenderString(s, selBoss.frameCursorPos.z + 1f, selBoss.frameCursorPos.y, -5f, menuSelColor, true, true);
    }

    void DrawTutorial(float t)
    {
        if (tutShowWinFlag && tutInfoWin != null && tutInfoWin.enabled)
        {
            // The window's label is one of the screen's labels and is drawn by the screen.
            Globals.RenderNextLayer(true, false);
            Globals.RenderClearRect(tutInfoWin.left, tutInfoWin.top, tutInfoWin.cols, tutInfoWin.rows);
            tutInfoWin.backSprite.Draw(t);
            Globals.RenderNextLayer();
            tutInfoWin.frame.Draw(t);
            for (int i = 0; i < tutInfoWin.arrowSprites.Count; i++)
            {
                tutInfoWin.arrowSprites[i].Draw(t);
            }
        }

        if (tutShowBossBubbleFlag && tutBossBubble != null && tutBoss != null && tutBoss.bodySprite != null)
        {
            // The bubble is anchored to the boss's body sprite on every drawn frame.
            tutBossBubble.anchorSprite = tutBoss.bodySprite;
            tutBossBubble.hasAnchorSprite = true;
            Globals.RenderNextLayer(true, false);
            tutBossBubble.Draw(t);
        }
    }
}
