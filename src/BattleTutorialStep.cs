/*
 * Describes one step of a scripted battle tutorial and walks a BattleController through a list of
 * such steps. Each constructor fills only the fields its step type reads, and builds any hint
 * window or speech bubble up front. NextStep advances the controller's index and calls InitStep to
 * apply the step. Instant steps chain straight into the next one, while waiting steps set a flag,
 * mode or delayed call and stop the chain. Running past the last step clears every tutorial flag.
 */
using System;

public class BattleTutorialStep
{
	public TutorialStepType type;
	public int itemType;
	public int itemSubType;
	public int itemID;
	public float delayTime;
	public string strID;
	public int bossID;
	public InfoWindow hintWin;
	public TextBubble tBubble;

	public BattleTutorialStep(TutorialStepType tp, float t)
	{
		type = tp;
		delayTime = t;
	}

	public BattleTutorialStep(TutorialStepType tp, int iType, int iSubType)
	{
		type = tp;
		itemType = iType;
		itemSubType = iSubType;
	}

	public BattleTutorialStep(TutorialStepType tp, int aID)
	{
		type = tp;
		itemID = aID;
		// SelectAction copies this -1 into tutShouldBossID. Overloads that never set bossID leave
		// it at 0.
		bossID = -1;
	}

	public BattleTutorialStep(TutorialStepType tp, int aID, int shouldBossID, char tch)
	{
		type = tp;
		itemID = aID;
		bossID = shouldBossID;
	}

	public BattleTutorialStep(TutorialStepType tp, TextScreen scr, string sid, float x, float y, float z, int w, int h)
	{
		type = tp;
		strID = sid;
		// The window is only put on screen later, when a ShowWin step enables it and its label.
		hintWin = new InfoWindow(scr, 0, x, y, z, w, h, sid, null, null, 2, 2);
	}

	public BattleTutorialStep(TutorialStepType tp)
	{
		type = tp;
	}

	public BattleTutorialStep(TutorialStepType tp, int bid, string sid, float dx, float dy)
	{
		type = tp;
		strID = sid;
		bossID = bid;
		tBubble = new TextBubble(sid, 0, 0, -5, Globals.HEX2Color("aa8866"), Globals.HEX2Color("221911"), 24, true, true, true, false);
		tBubble.adx = dx;
		tBubble.ady = dy;
		tBubble.appearFrame = true;
	}

	public static void NextStep(BattleController bc)
	{
		bc.tutorialStep++;
		// With 5 steps, advancing from index 4 gives 5 >= 5, so tutorial mode ends instead of
		// indexing past the list.
		if (bc.tutorialStep >= bc.tutorialSteps.Count)
		{// конец
			bc.tutorialMode = BattleTutorialMode.None;
			bc.tutShowWinFlag = false;
			bc.tutShowBossBubbleFlag = false;
			bc.tutBlockInput = false;
			bc.tutWaitEndTurnFlag = false;
			bc.tutWaitStartTurnFlag = false;
			bc.tutWaitMakeActionFlag = false;
			return;
		}
		// Recursion continues while steps report instant, so a run of Block, ShowWin and Pause
		// steps is applied in one call.
		if (InitStep(bc))
			NextStep(bc);
	}

	public static bool InitStep(BattleController bc)
	{ // возвращает true, если шаг обрабатывается мгновенно
		// The index must already be in range. NextStep checks this before calling.
		BattleTutorialStep step = bc.tutorialSteps[bc.tutorialStep];
		switch (step.type)
		{
			case TutorialStepType.Pause:
				bc.turnMode = 2;
				return true;

			case TutorialStepType.Block:
				bc.tutBlockInput = true;
				return true;

			case TutorialStepType.Unblock:
				bc.tutBlockInput = false;
				return true;

			case TutorialStepType.WaitEndTurn:
				bc.tutWaitEndTurnFlag = true;
				return false;

			case TutorialStepType.WaitStartTurn:
				bc.tutWaitStartTurnFlag = true;
				return false;

			case TutorialStepType.WaitMakeAction:
				bc.tutWaitMakeActionFlag = true;
				return false;

			case TutorialStepType.Wait:
				Globals.CreateDelayCall(bc, "TutorialNextStep", step.delayTime);
				return false;

			case TutorialStepType.SelectItem:
				bc.turnMode = 0;
				bc.tutorialMode = BattleTutorialMode.SelectItem;
				bc.tutShouldItemType = step.itemType;
				bc.tutShouldItemSubType = step.itemSubType;
				return false;

			case TutorialStepType.SelectAction:
				bc.turnMode = 0;
				bc.tutorialMode = BattleTutorialMode.SelectAction;
				bc.tutShouldItemID = step.itemID;
				bc.tutShouldBossID = step.bossID;
				bc.actionCursorID = 1;
				// Unlike SelectItem, this returns true, so the following steps start at once while
				// selection mode stays set.
				return true;

			case TutorialStepType.ShowWin:
				bc.tutShowWinFlag = true;
				bc.tutInfoWin = step.hintWin;
				step.hintWin.enabled = true;
				step.hintWin.label.enabled = true;
				return true;
			case TutorialStepType.HideWin:
				bc.tutShowWinFlag = false;
				// This hides whatever window the most recent ShowWin stored, not one belonging to
				// this step.
				bc.tutInfoWin.enabled = false;
				bc.tutInfoWin.label.enabled = false;
				return true;

			case TutorialStepType.ShowBossTalk:
				bc.tutShowBossBubbleFlag = true;
				bc.tutBossBubble = step.tBubble;
				// bossID is used as an index into the controller's boss list.
				bc.tutBoss = bc.bosses[step.bossID];
				return true;

			case TutorialStepType.HideBossTalk:
				bc.tutShowBossBubbleFlag = false;
				return true;

			case TutorialStepType.LocComplete:
				bc.LocationComplete(true);
				Globals.tutorialLocShown = true;
				// Returning false stops the chain after the location is completed.
				return false;

			default:
				return false;
		}
	}
}
