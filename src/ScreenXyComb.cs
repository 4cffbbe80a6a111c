/*
 * Runs a two-player dice-and-card mini-game screen in which the human (player 0) and an AI
 * opponent (player 1) take glyphs from a rolled die to fill three glyph slots on their cards.
 * Filling all three slots activates a card, scores a point and deals a new card, and the first
 * side to reach 5 points ends the game. Control moves through button callbacks (PushRoll, PushGet,
 * PushUse, PushSelectCard, PushEdge) and through named delayed calls made with
 * Globals.CreateDelayCall (AfterGetGlyph, ActCard, AfterActAcrd, AI_SelectGlyph), which fire after
 * the animations finish. Shared state sits in xyComb (turn, turnMode, PAUSED, curPlayerID, card
 * cursor) together with specMode and actCard. SetupButtons must be called after any change to that
 * state so the visible buttons match it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using System.Collections.Generic;

public enum XyCombGameCompleteStatus
{
	Win,
	Defeat,
	Draw,
}

public enum XyCombSpecMode
{
    None,
    SelectGlyph,
    SelectEdge,
    SelectOppCard,
    SelectMyCard,
}

public partial class ScreenXyComb: TextScreen
{
    /// <summary>
    /// When true, AI_SelectGlyph skips the branch that takes glyphs only to keep them away from the
    /// opponent's cards.
    /// </summary>
    public bool dumbMode = true;
    /// <summary>
    /// Gates glyph picking by mouse in ClickScreen; CreateNewGame sets it back to true.
    /// </summary>
    public bool selectGlyph = true;
    /// <summary>
    /// Set by StartGameComplete; while true, SetupButtons disables every button, and DrawScreen
    /// leaves the screen 3 seconds after gameCompleteTime.
    /// </summary>
    public bool gameComplete = false;
    public float gameCompleteTime = 0;
    public Color gameCompleteTextColor = Color.white;
    /// <summary>
    /// Resource key of the end-of-game text, chosen together with gameCompleteTextColor from
    /// gameCompleteStatus.
    /// </summary>
    public string gameCompleteStrRes = "";
    public XyCombGameCompleteStatus gameCompleteStatus = XyCombGameCompleteStatus.Defeat;
    /// <summary>
    /// One character per band row drawn by the five-row loop in DrawScreen, so the array must keep
    /// at least five entries.
    /// </summary>
    public char[] pathChars = new char[] { '.', '-', ':', '=', '#' };

    public XyComb xyComb;
    /// <summary>
    /// Raised 2.5 s after the die is destroyed and cleared at 5 s by delayed calls from
    /// MakeDiceDead; while set, DrawScreen shows the new die size box.
    /// </summary>
    public bool showNewDiceHint = false;
    /// <summary>
    /// Makes OnEnterScreen do the opening roll only on the first entry after CreateNewGame.
    /// </summary>
    public bool gameStarted = false;
    /// <summary>
    /// Holds the bool returned by MakeGlyphCursorByGlyph for the selected glyph; when true,
    /// DrawScreen draws the discard label at alpha 0.9 instead of 0.3.
    /// </summary>
    public bool highDiscard = false;
    /// <summary>
    /// Set by the Double card; AfterGetGlyph consumes it and gives the same side another pick
    /// instead of passing the turn.
    /// </summary>
    public bool getDouble = false;
    /// <summary>
    /// -1 means no pending initiative; the Initiative card stores its owner here, and
    /// CallbackXyComb applies it after the next roll and resets it to -1.
    /// </summary>
    public int initiativePlayer = -1;
    /// <summary>
    /// Row of the special-mode caption in DrawScreen; ActCard sets it to 3 or 6 depending on the
    /// card.
    /// </summary>
    public float actCaptY = 1;
    /// <summary>
    /// While this is not None, SetupButtons hides the normal buttons and shows only Cancel, and
    /// ClickScreen and the arrow keys accept only the kind of target the mode names.
    /// </summary>
    public XyCombSpecMode specMode = XyCombSpecMode.None;
    /// <summary>
    /// Resource key of the caption shown during a special mode; an empty string suppresses the
    /// caption.
    /// </summary>
    public string specModeStrRes = "";
    /// <summary>
    /// Five buttons for the Neighbor card; SetupEdgeButtons places them over the five die faces
    /// nearest the current one and writes each face index into the button's tag.
    /// </summary>
    public Button[] edgeButtons = new Button[5];
    public bool firstHintShown = false;
    /// <summary>
    /// Indexed in parallel with hintFlags: entry i is shown once and then hintFlags[i] is set so it
    /// is not shown again. CreateNewGame does not clear these flags, so they persist across games
    /// on this screen instance.
    /// </summary>
    public List<InfoWindow> hintWins = new List<InfoWindow>();
    public List<bool> hintFlags = new List<bool>();
    public int curHintID = -1;

    /// <summary>
    /// Particle box the dying die is dissolved into; DrawScreen draws it and, while blowFlag is
    /// set, pulls grains out of it as flying characters.
    /// </summary>
    public Sandbox sand;
    /// <summary>
    /// Set 1.3 s after the die is destroyed; DrawScreen clears it once every flying grain has
    /// faded.
    /// </summary>
    public bool blowFlag = false;
    /// <summary>
    /// Next frame time at which DrawScreen may pull more grains, spaced 0.05 s apart.
    /// </summary>
    public float blowTime = 0;
    /// <summary>
    /// Parallel to ligthPos2 and always added to and removed from together: x, y, spawn time and
    /// character code of each flying grain, while ligthPos2 holds its RGB color.
    /// </summary>
    public List<Vector4> ligthPos1 = new List<Vector4>();
    public List<Vector4> ligthPos2 = new List<Vector4>();

    public Button getButton, rollButton, useButton, menuButton, rerollButton, selectCardButton, cancelButton;
    /// <summary>
    /// Card whose effect is in progress and its owner's player index; they are set by
    /// UseSelectedCard or AI_UseCard and read by ActCard, PushSelectCard, PushEdge and
    /// AfterActAcrd.
    /// </summary>
    public XyCombCard actCard;
    public int actCardOwnerID;
    /// <summary>
    /// Set when the hint window tagged 1 closes; DrawScreen shows the "can use card" prompt only
    /// after that.
    /// </summary>
    public bool hintFlagPass1 = false;
    /// <summary>
    /// Set when AddNewCard deals a card after an activation; CallbackXyComb uses it to show hint 3.
    /// </summary>
    public bool wasActivatedFlag = false;
    /// <summary>
    /// Set when the player's pick is discarded; AfterGetGlyph uses it to show hint 4 and then
    /// clears it at the end of the player's second pick.
    /// </summary>
    public bool wasDiscardFlag = false;

    public InfoWindow hintWinSureExit;
    /// <summary>
    /// Screen positions of the reroll counters: rerollPlayerPos1 belongs to players[1] and
    /// rerollPlayerPos2 to players[0]. They are used both for drawing the counters and as the
    /// target of discard and CLR effects.
    /// </summary>
    public Vector2 rerollPlayerPos1;
    public Vector2 rerollPlayerPos2;
    public Color rollsCountColor;
    public Color rerollColor;

    /// <summary>
    /// Builds the whole screen once: back effect, dissolve sandbox, buttons, hint windows and the
    /// first game. The buttons must exist before CreateNewGame, because its closing SetupButtons
    /// call toggles them.
    /// </summary>
    public ScreenXyComb() : base(25)
    {
        base.backEffect = new BackEffect(3, ".:.:.:*+f#%X");

        sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f,
            "####################################################################################################\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "##                                                                                                ##\n" +
            "####################################################################################################", false);

        sand.SetAnchor(50, 32, 2.3f);
        // Both positions must be set before the reroll button is built, since that button's
        // position is derived from rerollPlayerPos2.
        rerollPlayerPos1 = new Vector2(21, 17);
        rerollPlayerPos2 = new Vector2(21, 13);

        // Escape is shared with cancelButton; SetupButtons disables the menu whenever Cancel is
        // enabled, so only one of them answers the key.
        this.menuButton = new Button(1, "btnExitXyComb", 94, 29, 0, 5, 3, 1, 4, this.PushMenu, Key.Escape, 16, true, "Esc#202020;(#808080;B#202020;)");
        this.buttons.Add(this.menuButton);
        // The Get and Roll buttons share a position and the Enter key; SetupButtons enables at
        // most one of them at a time and re-centers both under dice.cx.
        this.getButton = new Button(1, "btnSelect", 68, 4, 0, 5, 3, 3, 4, this.PushGet, Key.Enter, 32, true, "Enter#202020;(#808080;A#202020;)");
        this.buttons.Add(this.getButton);
        this.rollButton = new Button(1, "btnRoll", 68, 4, 0, 5, 3, 3, 4, this.PushRoll, Key.Enter, 32, true, "Enter#202020;(#808080;A#202020;)");
        this.buttons.Add(this.rollButton);

        // Placed just to the right of the player's reroll counter; SetupRerollButton decides when
        // it is visible.
        rerollButton = new Button(1, "btnReRoll", rerollPlayerPos2.x + 5.5f, rerollPlayerPos2.y + 1, 0, 5, 3, 3, 4, this.PushReRoll, Key.Tab, 8, true, "Tab#202020;(#808080;Y#202020;)");
        this.buttons.Add(this.rerollButton);
        this.rerollButton.enabled = false;

        // Its position is a placeholder; EnableUseButtonForCard moves it under whichever card is
        // selected.
        this.useButton = new Button(1, "cardUse", 18, 14, 0, 5, 3, 2, 4, this.PushUse, Key.Space, 4, true, "Space#202020;(#808080;X#202020;)");
        this.buttons.Add(this.useButton);
        // Confirms the target card during Swap, Erase, Freeze, Wildcard and Mirror; ActCard moves
        // it under the die and enables it.
        this.selectCardButton = new Button(1, "cardSelectCard", 18, 14, 0, 5, 3, 3, 4, this.PushSelectCard, Key.Enter, 32, true, "Enter#202020;(#808080;A#202020;)");
        this.selectCardButton.enabled = false;
        this.buttons.Add(this.selectCardButton);
        this.cancelButton = new Button(1, "btnCancel", 94, 24, 0, 5, 3, 1, 4, this.PushCancel, Key.Escape, 16, true, "Esc#202020;(#808080;B#202020;)");
        this.cancelButton.enabled = false;
        this.buttons.Add(this.cancelButton);

        // The x spacing of 7 is only the initial layout; SetupEdgeButtons repositions every edge
        // button around the die.
        for (int i = 0; i < this.edgeButtons.Length; i++)
        {
			this.edgeButtons[i] = new Button(0, "><", 76 - i * 7, 7, 0, 6, 3, 3, 4, this.PushEdge, Key.None, 0, true, "", true);
			this.edgeButtons[i].enabled = false;
			this.edgeButtons[i].selectable = true;
			this.buttons.Add(this.edgeButtons[i]);
		}

		// Eight flags, one per hint window added below; the indices used in CallbackXyComb and
		// AfterGetGlyph depend on this order.
		for (int i = 0; i < 8; i++)
		{
			this.hintFlags.Add(false);
		}
		// Each hint calls EndHint on close; AddArrow attaches a pointer to hints 0, 1, 2 and 4
		// only.
		this.hintWins.Add(new InfoWindow(this, 0, 50, 21, -2f, 40, 14, "xyCombPopHint1", this.EndHint, null, 2, 2));
		this.hintWins[0].AddArrow(3, 33, 16, -2f);
		this.hintWins.Add(new InfoWindow(this, 0, 12, 26, -2f, 40, 14, "xyCombPopHint2", this.EndHint, null, 2, 2));
		this.hintWins[1].AddArrow(2, 58, 23, -2f);
		this.hintWins.Add(new InfoWindow(this, 0, 43, 19, -2f, 40, 14, "xyCombPopHint3", this.EndHint, null, 2, 2));
		this.hintWins[2].AddArrow(3, 36, 9, -2f);
		this.hintWins.Add(new InfoWindow(this, 0, 43, 25, -2f, 40, 14, "xyCombPopHint4", this.EndHint, null, 2, 2));
		this.hintWins.Add(new InfoWindow(this, 0, 43, 25, -2f, 40, 14, "xyCombPopHint5", this.EndHint, null, 2, 2));
		this.hintWins[4].AddArrow(3, 32, 18, -2f);
		this.hintWins.Add(new InfoWindow(this, 0, 50, 21, -2f, 40, 14, "xyCombPopHint6", this.EndHint, null, 2, 2));
		this.hintWins.Add(new InfoWindow(this, 0, 12, 26, -2f, 40, 14, "xyCombPopHint7", this.EndHint, null, 2, 2));
		this.hintWins.Add(new InfoWindow(this, 0, 43, 25, -2f, 40, 14, "xyCombPopHint8", this.EndHint, null, 2, 2));
		// The tag is the window's index, which lets EndHint tell which hint was closed.
		for (int i = 0; i < this.hintWins.Count; i++)
		{
			this.hintWins[i].tag = i;
		}

		// Exit confirmation: OK ends the game as a defeat through EndHintOk, and Cancel only
		// re-enables the menu button.
		this.hintWinSureExit = new InfoWindow(this, 1, 27, 20, -2f, 42, 14, "lblExitXyCombSure", this.EndHintOk, this.EndHintCancel, 2, 2);

		this.CreateNewGame();

		this.SetupButtons();

		// The last int argument of later flyCaption.Add calls selects one of these three colors by
		// index.
		base.flyCaption = new FlyCaption(3, 3, 3, new Color[] { Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900") });

		rollsCountColor = Globals.HEX2Color("ff8800");
		rerollColor = Globals.HEX2Color("0653FF");
	}

    /// <summary>
    /// Resets every per-game field, creates a fresh XyComb wired to CallbackXyComb, and leaves it
    /// paused in WaitRoll on the player's turn. The hint flags, wasActivatedFlag and hintFlagPass1
    /// are not reset.
    /// </summary>
    public void CreateNewGame()
    {
		this.selectGlyph = true;
        this.gameComplete = false;
		this.gameCompleteTime = 0;
		this.gameCompleteStatus = XyCombGameCompleteStatus.Defeat;
		this.showNewDiceHint = false;
		this.gameStarted = false;
		this.highDiscard = false;
		this.getDouble = false;
		this.specMode = XyCombSpecMode.None;
		this.specModeStrRes = "";
		this.firstHintShown = false;
		this.blowFlag = false;
		this.blowTime = 0;
		this.initiativePlayer = -1;
		this.actCaptY = 1;
		// The callback passed here is how XyComb hands control back to this screen, which then
		// opens glyph selection.
		this.xyComb = new XyComb(this.CallbackXyComb);
		this.xyComb.turn = XyCombTurn.Player;
		this.xyComb.turnMode = XyCombTurnMode.WaitRoll;
		// Paused until OnEnterScreen starts the opening roll.
		this.xyComb.PAUSED = true;
		this.SetupButtons();
    }


    /// <summary>
    /// A mode change must be followed by SetupButtons so that Cancel and the edge buttons match the
    /// new mode.
    /// </summary>
    public void EnableSpecMode(XyCombSpecMode m)
    {
        this.specMode = m;
        this.SetupButtons();
    }

    public void DisableSpecMode()
    {
        this.specMode = XyCombSpecMode.None;
        this.SetupButtons();
    }

    /// <summary>
    /// OK on the exit confirmation: forces the defeat outcome through StartGameComplete(true),
    /// whatever the scores are.
    /// </summary>
    public void EndHintOk(InfoWindow win)
    {
        Debug.Log("OK");
        menuButton.enabled = true;
        this.StartGameComplete(true);
    }

    /// <summary>
    /// Cancel only restores the menu button that PushMenu disabled.
    /// </summary>
    public void EndHintCancel(InfoWindow win)
    {
        Debug.Log("Cancel");
        menuButton.enabled = true;
    }

    /// <summary>
    /// Only the hint tagged 1 has a side effect; it unlocks the "can use card" prompt in
    /// DrawScreen.
    /// </summary>
    public void EndHint(InfoWindow win)
    {
        if (win.tag == 1)
        {
            hintFlagPass1 = true;
        }
    }

    /// <summary>
    /// Applies a targeting card to the card under the cursor once the target is confirmed. It is
    /// reached from selectCardButton or from an AI_* method that sets the cursor itself. An
    /// accepted target schedules the effect after a delay, switches the card from its selection
    /// effect to its activation effect, and marks the card used 1 s later. A rejected target shows
    /// a warning and closes the mode without StartActEffect or AfterActAcrd, so the card stays
    /// unused.
    /// </summary>
    public void PushSelectCard(Button btn)
    {
        if (this.actCard.type == CardType.Freeze)
		{
			// The target is fetched here, before DisableCardCursor resets cardCursorPID and
			// cardCursorID to -1; reordering these calls would index with -1. The 1.7 s delay lets
			// the activation effect play before the freeze lands. Freeze has no validity check.
			Globals.CreateDelayCall(this, "DelayedFreezeCard", 1f + 0.5f + 0.2f, this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID]);
			this.DisableCardCursor();
			this.DisableSpecMode();
			this.xyComb.DisableAllGlyphCursors();
			this.actCard.StopActEffect2();
			this.actCard.StartActEffect();
			this.SetupButtons();
			Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
		}
		else if (this.actCard.type == CardType.Swap)
		{
			XyCombCard oppCard = this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID];
			// Active or already used cards cannot be swapped.
			if (oppCard.active || oppCard.used)
			{
				string txt = Globals.S("cardOverchargeWarn");
				// Centers the warning above the card: x + 5.5 - half the text length - 1, drawn 5
				// rows above the card.
				this.flyCaption.Add(txt, this.actCard.x + 5.5f - 0.5f * txt.Length - 1, this.actCard.y - 5f, -8f, -0.5f, 2.5f, 0, true);
				this.DisableCardCursor();
				this.DisableSpecMode();
				this.xyComb.DisableAllGlyphCursors();
				this.actCard.StopActEffect2();
				this.SetupButtons();
				return;
			}
			// The swap itself happens in DelayedSwapCard, which looks up the target's owner again,
			// so a target in either hand works.
			Globals.CreateDelayCall(this, "DelayedSwapCard", 1f + 0.5f + 0.2f, oppCard);
			this.DisableCardCursor();
			this.DisableSpecMode();
			this.xyComb.DisableAllGlyphCursors();
			this.actCard.StopActEffect2();
			this.actCard.StartActEffect();
			this.SetupButtons();
			Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
		}
		else if (this.actCard.type == CardType.Wildcard)
		{
			XyCombCard myCard = this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID];
			// Wildcard needs one of the owner's own cards that is neither active nor used.
			if (myCard.active || myCard.used)
			{
				string txt = Globals.S("cardOverchargeWarn");
				this.flyCaption.Add(txt, this.actCard.x + 5.5f - 0.5f * txt.Length - 1, this.actCard.y - 5f, -8f, -0.5f, 2.5f, 0, true);
				this.DisableCardCursor();
				this.DisableSpecMode();
				this.xyComb.DisableAllGlyphCursors();
				this.actCard.StopActEffect2();
				this.SetupButtons();
				return;
			}
			// Wildcard and Mirror use a shorter 1.3 s delay instead of the 1.7 s used by Freeze,
			// Swap and Erase.
			Globals.CreateDelayCall(this, "DelayedWildCard", 1f + 0.3f, myCard);
			this.DisableCardCursor();
			this.DisableSpecMode();
			this.xyComb.DisableAllGlyphCursors();
			this.actCard.StopActEffect2();
			this.actCard.StartActEffect();
			this.SetupButtons();
			Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
		}
		else if (this.actCard.type == CardType.Mirror)
		{
			XyCombCard myCard = this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID];
			// Mirror accepts only a card that is already used, which is the reverse of the other
			// cards' checks.
			if (!myCard.used)
			{
				string txt = Globals.S("cardOverchargeWarn");
				this.flyCaption.Add(txt, this.actCard.x + 5.5f - 0.5f * txt.Length - 1, this.actCard.y - 5f, -8f, -0.5f, 2.5f, 0, true);
				this.DisableCardCursor();
				this.DisableSpecMode();
				this.xyComb.DisableAllGlyphCursors();
				this.actCard.StopActEffect2();
				this.SetupButtons();
				return;
			}
			Globals.CreateDelayCall(this, "DelayedMirrorCard", 1f + 0.3f, myCard);
			this.DisableCardCursor();
			this.DisableSpecMode();
			this.xyComb.DisableAllGlyphCursors();
			this.actCard.StopActEffect2();
			this.actCard.StartActEffect();
			this.SetupButtons();
			Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
		}
		else if (this.actCard.type == CardType.Erase)
		{
			XyCombCard oppCard = this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID];
			// Erase also rejects a card with no filled glyphs, since there would be nothing to
			// clear.
			if (oppCard.active || oppCard.used || oppCard.GetFilledCount() == 0)
			{
				string txt = Globals.S("cardOverchargeWarn");
				this.flyCaption.Add(txt, this.actCard.x + 5.5f - 0.5f * txt.Length - 1, this.actCard.y - 5f, -8f, -0.5f, 2.5f, 0, true);
				this.DisableCardCursor();
				this.DisableSpecMode();
				this.xyComb.DisableAllGlyphCursors();
				this.actCard.StopActEffect2();
				this.SetupButtons();
				return;
			}
			Globals.CreateDelayCall(this, "DelayedEraseCard", 1f + 0.5f + 0.2f, oppCard);
			this.DisableCardCursor();
			this.DisableSpecMode();
			this.xyComb.DisableAllGlyphCursors();
			this.actCard.StopActEffect2();
			this.actCard.StartActEffect();
			this.SetupButtons();
			Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
		}

		// Reached only on the accepted paths, because every rejection returns earlier.
		Globals.sounds.Play("use2");
	}

    /// <summary>
    /// Sets a three-step counter; CallbackXyComb decrements freezeCnt on every card of the current
    /// player after each roll.
    /// </summary>
    public void DelayedFreezeCard(XyCombCard c)
    {
        c.freezeCnt = 3;
    }

    /// <summary>
    /// Replaces the given card in its owner's hand with the next unused deck card, taken from the
    /// front of notUsedCardsIDs, and carries the old card's filled glyph slots over to the new
    /// card. The old card object leaves the hand.
    /// </summary>
    public void DelayedSwapCard(XyCombCard c)
    {
        for (int i = 0; i < this.xyComb.players.Count; i++)
		{
			if (this.xyComb.players[i].cards.Contains(c))
			{
				int cid = this.xyComb.players[i].cards.IndexOf(c);
				if (cid < 0)
				{
					break;
				}
				this.xyComb.players[i].cards[cid] = this.xyComb.deck[this.xyComb.notUsedCardsIDs[0]];
				this.xyComb.notUsedCardsIDs.RemoveAt(0);
				// Slots are copied by index, so a card filled at [true,false,true] gives the new
				// card slots 0 and 2.
				for (int j = 0; j < c.glyphFlags.Length; j++)
				{
					if (c.glyphFlags[j])
					{
						this.xyComb.players[i].cards[cid].glyphFlags[j] = true;
						this.xyComb.players[i].cards[cid].EnableGlyph(j);
					}
				}
				// Relayouts the hands so the new card appears where the old one was.
				this.xyComb.MoveCardsToPlace();
				Globals.sounds.Play("arkanoid_0");
				break;
			}
		}
    }

    /// <summary>
    /// Clears only the lowest-index filled slot; for flags [false,true,true], slot 1 is cleared and
    /// the loop stops.
    /// </summary>
    public void DelayedEraseCard(XyCombCard c)
    {
        for (int i = 0; i < c.glyphFlags.Length; i++)
		{
			if (c.glyphFlags[i])
			{
				c.glyphFlags[i] = false;
				c.DisableGlyph(i);
				Globals.sounds.Play("drn");
				break;
			}
		}
    }

    /// <summary>
    /// Fills the lowest-index empty slot of the chosen card. If that brings the card to three
    /// filled slots, it activates the card, scores for actCardOwnerID and deals a new card after 1
    /// s. For flags [true,false,true], slot 1 is filled, the count becomes 3 and the card
    /// activates.
    /// </summary>
    public void DelayedWildCard(XyCombCard c)
    {
        for (int i = 0; i < c.glyphFlags.Length; i++)
		{
			if (!c.glyphFlags[i])
			{
				c.glyphFlags[i] = true;
				c.EnableGlyph(i);
				if (c.GetFilledCount() >= 3)
				{
					c.MakeActive();
					this.xyComb.players[this.actCardOwnerID].score++;
					Globals.CreateDelayCall(this, "AddNewCard", 1f, this.actCardOwnerID);
					Globals.sounds.Play("new_dice");
				}
				// The die's current glyph is hidden as well, so the wildcard fill also uses up the
				// glyph under the cursor.
				this.xyComb.dice.HideCurrentGlyph();
				// The glyph cursor is enabled just before StartFillEffect and disabled right after
				// it.
				c.EnableGlyphCursor(i, 0);
				c.StartFillEffect(i);
				c.DisableGlyphCursor();
				Globals.sounds.Play("fill");
				break;
			}
		}
    }

    /// <summary>
    /// Returns a used card to the unused state so it can be played again.
    /// </summary>
    public void DelayedMirrorCard(XyCombCard c)
    {
        c.MakeUnused();
        Globals.sounds.Play("new_dice");
    }

    /// <summary>
    /// Handles a Neighbor edge choice: the button's tag holds the die face index written by
    /// SetupEdgeButtons, and the die rotates to that face. PAUSED blocks input while the die turns.
    /// Setting firstHintShown keeps CallbackXyComb out of its first-roll hint branch.
    /// </summary>
    public void PushEdge(Button btn)
    {
		this.xyComb.PAUSED = true;
		this.DisableCardCursor();
		this.xyComb.DisableAllGlyphCursors();
		// The hidden glyphs are restored first, so the new face starts with every glyph
		// selectable.
		this.xyComb.dice.UnHideUsedGlyphs();
		this.xyComb.dice.UnHideCurrentSpecGlyph();
		this.highDiscard = false;
		firstHintShown = true;

		this.xyComb.dice.StartRotateTo(btn.tag);

        this.DisableSpecMode();
        this.actCard.StopActEffect2();
        this.actCard.StartActEffect();
        this.SetupButtons();
        // As with the other cards, the card is marked used 1 s after its activation effect starts.
        Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
        Globals.sounds.Play("roll");
    }

    /// <summary>
    /// Called by XyComb through the delegate given in CreateNewGame; tag is not read. It opens
    /// glyph selection for the side whose turn it is. For the AI it hands over to AI_SelectGlyph;
    /// for the player it shows at most one pending hint.
    /// </summary>
    public void CallbackXyComb(int tag)
    {
        this.xyComb.PAUSED = false;
        this.xyComb.turnMode = XyCombTurnMode.SelectGlyph;

        // First callback after the opening roll (OnEnterScreen clears firstHintShown after that
        // roll): the game goes back to WaitRoll with no face chosen and shows hint 0, so the
        // player makes the first real roll.
        if (!this.firstHintShown)
        {
            this.xyComb.turn = XyCombTurn.Player;
            this.xyComb.turnMode = XyCombTurnMode.WaitRoll;
            this.xyComb.dice.edgeID = -1;
            this.SetupButtons();
            this.hintWins[0].Show();
            this.hintFlags[0] = true;
            return;
        }

        // A pending Initiative card overrides whose turn it is, then is cleared so it applies to
        // one roll only.
        if (this.initiativePlayer >= 0)
		{
			if (this.initiativePlayer == 0)
			{
				this.xyComb.turn = XyCombTurn.Player;
				this.xyComb.curPlayerID = 0;
            }
			else
			{
				this.xyComb.turn = XyCombTurn.Oponent;
				this.xyComb.curPlayerID = 1;
            }
            initiativePlayer = -1;
        }

        // Counts down freeze on the current player's cards once per roll; for example, a frozen
        // card with freezeCnt 3 reaches 0 after three such callbacks.
        for (int i = 0; i < this.xyComb.players[this.xyComb.curPlayerID].cards.Count; i++)
        {
            this.xyComb.players[this.xyComb.curPlayerID].cards[i].freezeCnt--;
        }

        // Places the glyph cursor on the cards for the currently selected glyph and records
        // whether the discard label should be highlighted.
        this.highDiscard = this.xyComb.MakeGlyphCursorByGlyph(this.xyComb.dice.GetSelectedGlyph());

        if (this.xyComb.turn == XyCombTurn.Oponent)
		{
			this.AI_SelectGlyph();
            return;
        }

        this.SetupButtons();

        // The else-if chain shows at most one hint per roll, in priority order. Hint 7 also
        // requires a large die, and hint 6 takes any large-die roll first, so hint 7 can appear
        // only on a later large-die roll once flag 6 is set.
        if (!this.hintFlags[1])
        {
            this.hintWins[1].Show();
            this.hintFlags[1] = true;
        }
        else if (!this.hintFlags[3] && this.wasActivatedFlag)
        {
            this.hintWins[3].Show();
		    this.hintFlags[3] = true;
	    }
        else if (!this.hintFlags[5] && this.xyComb.dice.zeroEdge)
        {
            this.hintWins[5].Show();
            this.hintFlags[5] = true;
        }
		else if (!this.hintFlags[6] && this.xyComb.dice.size == CubeSize.Large)
		{
            this.hintWins[6].Show();
            this.hintFlags[6] = true;
        }
		else if (!this.hintFlags[7] && this.xyComb.dice.size == CubeSize.Large && this.xyComb.GetRollsLeft() <= 8)
		{
            this.hintWins[7].Show();
            this.hintFlags[7] = true;
        }
    }

    /// <summary>
    /// Marks the active card used. It is scheduled 1 s after an activation effect starts, or called
    /// directly on AI paths.
    /// </summary>
    public void AfterActAcrd()
    {
        this.actCard.MakeUsed();
    }

    /// <summary>
    /// Second stage of a card play. Immediate-effect cards reach it 0.7 s after UseSelectedCard;
    /// targeting cards reach it directly. Targeting cards enter a special mode and either wait for
    /// the player or call their AI_* routine, and they return early so that the shared AfterActAcrd
    /// at the end is not scheduled. Cards that take effect at once fall through to that final
    /// AfterActAcrd.
    /// </summary>
    public void ActCard()
    {
        this.specModeStrRes = "";
        this.actCaptY = 3;
        switch (this.actCard.type)
        {
            case CardType.Reroll:
            {
                // Reroll works only during a first pick; the roll is flagged as a reroll, so it
                // does not count toward die growth.
                if (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph)
                {
                    MakeAction_ROLL(true);
                    Globals.sounds.Play("use2");
				}
                break;
            }
            case CardType.Block:
            {
                // Block lets the owner hide one die glyph from the opponent. EnableSpecMode runs
                // SetupButtons, which disables Get, so the player path re-enables getButton
                // afterwards.
                EnableSpecMode(XyCombSpecMode.SelectGlyph);
                specModeStrRes = "cardBlockCapt";
                this.actCaptY = 6;
                if (this.actCardOwnerID == 1)
                {
                    AI_BlockGlyph();
                }
                else
                {
                    this.actCard.StartActEffect2();
                    this.getButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
                    this.getButton.enabled = true;
                }
                break;
            }
            case CardType.Plus:
            {
                // Plus adds a card to its owner's hand only during a first pick.
                if (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph)
				{
					this.xyComb.AddCardToPlayer(this.actCardOwnerID);
					this.xyComb.MoveCardsToPlace();
					this.SetupButtons();
                    Globals.sounds.Play("use2");
					// For the AI the card is marked used here and the method returns, so the
					// shared AfterActAcrd at the end is skipped and AI_SelectGlyph resumes the
					// pick after 0.7 s.
					if (this.actCardOwnerID == 1)
					{
						this.xyComb.turn = XyCombTurn.Oponent;
						this.xyComb.curPlayerID = 1;
						Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
						this.AfterActAcrd();
						return;
					}
				}
                break;
            }
            case CardType.Initiative:
            {
                // Takes effect only in CallbackXyComb after the next roll.
                this.initiativePlayer = this.actCardOwnerID;
                Globals.sounds.Play("use2");
				if (this.actCardOwnerID == 1)
				{
					Globals.CreateDelayCall(this, "AI_SelectGlyph", 2f, false);
				}
                break;
            }
            case CardType.Double:
            {
                // Double only works during a first pick; AfterGetGlyph then grants the extra pick.
                if (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph)
				{
					this.getDouble = true;
					Globals.sounds.Play("use2");
					if (this.actCardOwnerID == 1)
					{
						Globals.CreateDelayCall(this, "AI_SelectGlyph", 2f, false);
					}
				}
                break;
            }
            case CardType.Swap:
            {
                // Swap, Erase and Freeze target the other player's hand, so the cursor starts on
                // card 0 of the owner's opponent.
                this.EnableSpecMode(XyCombSpecMode.SelectOppCard);
                specModeStrRes = "cardSwapCapt";
                this.actCaptY = 6;
                if (this.actCardOwnerID == 1)
				{
					this.AI_Swap();
					return;
				}
				this.actCard.StartActEffect2();
				this.selectCardButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
                this.selectCardButton.enabled = true;
                this.SelectCursorCard((this.actCardOwnerID == 0 ? 1 : 0), 0);
                return;
            }
            case CardType.Erase:
            {
                this.EnableSpecMode(XyCombSpecMode.SelectOppCard);
                specModeStrRes = "cardEraseCapt";
                this.actCaptY = 6;
                if (this.actCardOwnerID == 1)
				{
					this.AI_Erase();
					return;
				}
				this.actCard.StartActEffect2();
				this.selectCardButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
                this.selectCardButton.enabled = true;
                this.SelectCursorCard((this.actCardOwnerID == 0 ? 1 : 0), 0);
				return;
            }
            case CardType.Wildcard:
            {
                this.EnableSpecMode(XyCombSpecMode.SelectMyCard);
                specModeStrRes = "cardWildcardCapt";
                this.actCaptY = 6;
                if (this.actCardOwnerID == 1)
				{
					this.AI_Wild();
					return;
				}
				this.actCard.StartActEffect2();
				this.selectCardButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
				this.selectCardButton.enabled = true;
				// Wildcard and Mirror target the owner's own hand, and the false argument keeps
				// the use button hidden while choosing.
				this.SelectCursorCard(this.actCardOwnerID, 0, false);
				return;
            }
            case CardType.Neighbor:
            {
                // Neighbor switches to edge selection; EnableSpecMode runs SetupButtons, which in
                // turn lets SetupEdgeButtons place and enable the edge buttons. It returns without
                // AfterActAcrd, because PushEdge schedules it.
                this.EnableSpecMode(XyCombSpecMode.SelectEdge);
                specModeStrRes = "cardNeighborDesc";
                this.actCaptY = 3;
                if (this.actCardOwnerID == 1)
				{
					this.AI_SelectNeighbor();
				}
				else
				{
					this.actCard.StartActEffect2();
				}
				Globals.sounds.Play("use2");
				return;
            }
            case CardType.Overcharge:
            {
					// Overcharge needs a card with exactly two filled slots; for fill counts
					// [1,2,0] it picks index 1, the first match.
					int cardWith2 = -1;
					for (int i = 0; i < this.xyComb.players[this.actCardOwnerID].cardCount; i++)
					{
						if (this.xyComb.players[this.actCardOwnerID].cards[i].GetFilledCount() == 2)
						{
							cardWith2 = i;
							break;
						}
					}

					// With no such card, the AI gets no warning and the card is not marked used,
					// because this return skips the final AfterActAcrd.
					if (cardWith2 < 0)
					{
						if (this.actCardOwnerID != 1)
						{
							string txt = Globals.S("cardOverchargeWarn");
							this.flyCaption.Add(txt, this.actCard.x + 5.5f - 0.5f * txt.Length - 1, this.actCard.y - 5f, -8f, -0.5f, 2.5f, 0, true);
							this.DisableCardCursor();
						}
						return;
					}

					// makeEffect false fills the missing slot without pausing or scheduling
					// AfterGetGlyph, so the current pick is not consumed.
					this.MakeAction_FILL_CARD(this.actCardOwnerID, cardWith2, this.xyComb.players[this.actCardOwnerID].cards[cardWith2].GetNonFilledGlyphID(), false);
					Globals.sounds.Play("use2");
					if (this.actCardOwnerID == 1)
					{
						Globals.CreateDelayCall(this, "AI_SelectGlyph", 2f, false);
					}
                break;
            }
            case CardType.Mirror:
            {
                this.EnableSpecMode(XyCombSpecMode.SelectMyCard);
                specModeStrRes = "cardMirrorCapt";
                this.actCaptY = 6;
                if (this.actCardOwnerID == 1)
				{
					this.AI_Mirror();
					return;
				}
				this.actCard.StartActEffect2();
				this.selectCardButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
				this.selectCardButton.enabled = true;
				this.SelectCursorCard(this.actCardOwnerID, 0, false);
                return;
            }
            case CardType.Freeze:
            {
                this.EnableSpecMode(XyCombSpecMode.SelectOppCard);
                specModeStrRes = "cardFreezeCapt";
                this.actCaptY = 6;
                if (this.actCardOwnerID == 1)
				{
					this.AI_Freeze();
					return;
				}
				this.actCard.StartActEffect2();
				this.selectCardButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
                this.selectCardButton.enabled = true;
                this.SelectCursorCard((this.actCardOwnerID == 0 ? 1 : 0), 0);
				return;
            }
        }
        // Reached by Reroll, Block, Plus (human, or outside a first pick), Initiative, Double and
        // a successful Overcharge.
        Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
    }

    /// <summary>
    /// Starts playing the card under the cursor for whichever player owns it. The cursor must still
    /// be set here, because the targeting branches clear it through DisableCardCursor. Targeting
    /// cards go straight to ActCard; the remaining cards play their activation effect and reach
    /// ActCard after 0.7 s.
    /// </summary>
    public void UseSelectedCard()
    {
        this.actCardOwnerID = this.xyComb.cardCursorPID;
        this.actCard = this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID];
        switch (this.actCard.type)
        {
            case CardType.Reroll:
            {
                // Reroll, Plus, Initiative, Double and Overcharge break out of the switch to share
                // the delayed ActCard path at the bottom.
                this.actCard.StartActEffect();
                break;
            }
            case CardType.Block:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
            case CardType.Plus:
            {
                this.actCard.StartActEffect();
                break;
            }
            case CardType.Initiative:
            {
                this.actCard.StartActEffect();
                break;
            }
            case CardType.Double:
            {
                this.actCard.StartActEffect();
                break;
            }
            case CardType.Swap:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
            case CardType.Erase:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
            case CardType.Wildcard:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
            case CardType.Neighbor:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
            case CardType.Overcharge:
            {
                this.actCard.StartActEffect();
                break;
            }
            case CardType.Mirror:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
            case CardType.Freeze:
            {
                this.DisableCardCursor();
                this.ActCard();
                return;
            }
        }
        this.DisableCardCursor();
        Globals.CreateDelayCall(this, "ActCard", 0.7f);
        Globals.sounds.Play("use1");
    }

    /// <summary>
    /// Cards can be played only by the player, during a first pick and while not paused.
    /// </summary>
    public void PushUse(Button btn)
    {
        if (this.xyComb.turn != XyCombTurn.Player || this.xyComb.turnMode != XyCombTurnMode.SelectGlyph || this.xyComb.PAUSED)
        {
			return;
		}
		
        this.UseSelectedCard();
    }

    public void DelayedShowExit()
	{
		this.hintWinSureExit.Show();
	}

    /// <summary>
    /// The menu stays disabled until EndHintOk or EndHintCancel re-enables it; the confirmation
    /// window opens through a short delayed call.
    /// </summary>
    public void PushMenu(Button btn)
    {
        this.menuButton.enabled = false;
        Globals.CreateDelayCall(this, "DelayedShowExit", 0.01f);
    }

    /// <summary>
    /// Leaves the special mode without activating the card, so actCard is neither marked used nor
    /// given its activation effect.
    /// </summary>
    public void PushCancel(Button btn)
    {
        this.DisableCardCursor();
        this.DisableSpecMode();
        this.xyComb.DisableAllGlyphCursors();
        this.actCard.StopActEffect2();
        this.SetupButtons();
    }

    /// <summary>
    /// The reroll button only works during a first pick.
    /// </summary>
    public void PushReRoll(Button btn)
    {
        if (xyComb.turnMode != XyCombTurnMode.SelectGlyph)
        {
            return;
        }

        MakeAction_REROLL_BUTTON();
    }

    public void PushRoll(Button btn)
    {
        MakeAction_ROLL();
    }

    /// <summary>
    /// Takes the glyph under the die cursor. In Block mode, it hides that glyph so it can't be
    /// taken this round and finishes the card. A special glyph on a large die runs the action named
    /// by SPECIAL_GLYPHS_RND for the current face. Otherwise the glyph fills a matching card slot,
    /// or is discarded to that player's reroll counter when no slot matches.
    /// </summary>
    public void PushGet(Button btn)
    {
        if (this.specMode == XyCombSpecMode.SelectGlyph)
        {
            this.DisableCardCursor();
            this.DisableSpecMode();
            this.xyComb.dice.HideCurrentGlyph();
            // On a large die a '-' glyph stands for the face's special action, so its special
            // marker is hidden too.
            if (this.xyComb.dice.GetSelectedGlyph() == '-' && xyComb.dice.size == CubeSize.Large)
            {
                this.xyComb.dice.HideCurrentSpecGlyph();
            }
            this.xyComb.DisableAllGlyphCursors();
            this.actCard.StopActEffect2();
            this.actCard.StartActEffect();
            this.SetupButtons();
            Globals.CreateDelayCall(this, "AfterActAcrd", 1f);
            return;
        }

        if (this.xyComb.dice.GetSelectedGlyph() == '-' && xyComb.dice.size == CubeSize.Large)
        {
            // The names checked here are RRL, DRN, FLL and CLR; any other name returns without
            // acting and without scheduling AfterGetGlyph.
            if (Globals.SPECIAL_GLYPHS_RND[this.xyComb.dice.edgeID] == "RRL")
            {
                MakeAction_ROLL(true);
                return;
            }

            if (Globals.SPECIAL_GLYPHS_RND[this.xyComb.dice.edgeID] == "DRN")
            {
                MakeAction_DRN();
                return;
            }

            if (Globals.SPECIAL_GLYPHS_RND[this.xyComb.dice.edgeID] == "FLL")
            {
                MakeAction_FLL();
                return;
            }

            if (Globals.SPECIAL_GLYPHS_RND[this.xyComb.dice.edgeID] == "CLR")
            {
                MakeAction_CLR();
            }
            return;
        }

        int pid = this.xyComb.curPlayerID;
        // On a zero edge the glyph goes to the other player: a pick by player 0 fills or charges
        // player 1's cards and counter, and the reverse.
        if (this.xyComb.dice.zeroEdge)
        {
            pid = (pid == 0 ? 1 : 0);
        }
        (int chosenCardID, int chosenGlyphID) = this.xyComb.GetCardGlyphToFillByGlyph(pid, this.xyComb.dice.GetSelectedGlyph());
        if (chosenCardID >= 0)
        {
            this.MakeAction_FILL_CARD(pid, chosenCardID, chosenGlyphID);
            return;
        }
        this.MakeAction_DISCARD(pid);
        wasDiscardFlag = true;
    }

    /// <summary>
    /// Runs after a pick finishes and passes control on. The side that picks first is followed by
    /// the other side's second pick. After the player's second pick the game waits for the Roll
    /// button; after the AI's second pick it rolls at once. The turn therefore alternates who picks
    /// first on each roll.
    /// </summary>
    public void AfterGetGlyph()
    {
        this.xyComb.PAUSED = false;
        // A Double card repeats the pick for the same side in SelectGlyph mode, even if the pick
        // was a second pick.
        if (this.getDouble)
        {
            this.getDouble = false;
            this.xyComb.turnMode = XyCombTurnMode.SelectGlyph;
            this.SetupButtons();
            if (actCardOwnerID == 1)
            {
                Globals.CreateDelayCall(this, "AI_SelectGlyph", 1.5f, false);
            }
            return;
        }

        if (this.xyComb.turn == XyCombTurn.Player)
        {
            if (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph)
            {
                this.xyComb.turn = XyCombTurn.Oponent;
                this.xyComb.curPlayerID = 1;
                this.xyComb.turnMode = XyCombTurnMode.SelectSecondGlyph;
                // The true argument marks a second pick, so the AI will not play a card on it.
                this.AI_SelectGlyph(true);
                string txt = Globals.S("cardOppTurn");
                this.flyCaption.Add(txt, this.xyComb.dice.cx - 0.5f * txt.Length - 1, this.xyComb.dice.cy, -8f, -0.5f, 2.5f, 2, true);
                this.SetupButtons();
            }
            else if (this.xyComb.turnMode == XyCombTurnMode.SelectSecondGlyph)
            {
                this.xyComb.turnMode = XyCombTurnMode.WaitRoll;
                this.SetupButtons();

                // At most one of hints 2 and 4 is shown; hint 4 waits for a round in which a glyph
                // was discarded.
                if (!hintFlags[2])
                {
                    hintWins[2].Show();
                    hintFlags[2] = true;
                }
                else if (!hintFlags[4] && wasDiscardFlag)
                {
                    hintWins[4].Show();
                    hintFlags[4] = true;
                }
                wasDiscardFlag = false;
            }
        }
        else
        {
            if (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph)
            {
                this.xyComb.turn = XyCombTurn.Player;
                this.xyComb.curPlayerID = 0;
                this.xyComb.turnMode = XyCombTurnMode.SelectSecondGlyph;
                string txt = Globals.S("cardYourTurn");
                this.flyCaption.Add(txt, this.xyComb.dice.cx - 0.5f * txt.Length - 1, this.xyComb.dice.cy, -8f, -0.5f, 2.5f, 1, true);
                this.xyComb.dice.CalcRandomCurGlyph();
                // The glyph cursor and the discard highlight are recomputed for the newly chosen
                // glyph.
                this.highDiscard = this.xyComb.MakeGlyphCursorByGlyph(this.xyComb.dice.GetSelectedGlyph());
                this.SetupButtons();
            }
            else if (this.xyComb.turnMode == XyCombTurnMode.SelectSecondGlyph)
            {
                this.xyComb.turnMode = XyCombTurnMode.SelectGlyph;
                // After the AI's second pick, the next roll starts without waiting for a button.
                this.PushRoll(null);
                this.SetupButtons();
            }
        }
    }

    /// <summary>
    /// Outside edge selection, or once the game is over, this hides every edge button. Otherwise it
    /// finds the five faces whose centers are nearest the current face and places one button over
    /// each, storing the face index in its tag. enableButtons false computes positions and tags
    /// only, which AI_SelectNeighbor uses.
    /// </summary>
    public void SetupEdgeButtons(bool enableButtons = true)
    {
        if (this.specMode != XyCombSpecMode.SelectEdge || this.gameComplete)
        {
            for (int i = 0; i < this.edgeButtons.Length; i++)
            {
                this.edgeButtons[i].enabled = false;
            }
            this.DisableCursor();
            return;
        }

        if (enableButtons)
        {
            for (int i = 0; i < this.edgeButtons.Length; i++)
            {
                this.edgeButtons[i].enabled = true;
            }
        }

        XyCombDice dice = this.xyComb.dice;
        // With no face chosen (edgeID -1) there is nothing to measure from, so the buttons keep
        // their old positions and tags.
        if (dice.edgeID < 0)
        {
            return;
        }

        Vector3 v1 = dice.vecCenters[dice.edgeID];

        Vector3[] dist = new Vector3[this.edgeButtons.Length];
        float[] d = new float[this.edgeButtons.Length];
        int[] d_id = new int[this.edgeButtons.Length];

        for (int i = 0; i < this.edgeButtons.Length; i++)
        {
            d[i] = float.MaxValue;
        }

        // Insertion into three parallel arrays kept sorted by ascending distance in d. For
        // example, with distances face1 2.0, face2 1.0 and face3 3.0: face1 goes to slot 0, face2
        // then shifts it to slot 1 and takes slot 0, and face3 lands in slot 2.
        for (int i = 0; i < dice.vecCenters.Length; i++)
        {
            if (i == dice.edgeID)
            {
                continue;
            }

            float d2 = Vector3.Distance(dice.vecCenters[i], v1);

            for (int j = 0; j < this.edgeButtons.Length; j++)
            {
                if (d2 < d[j])
                {
                    // Shifts the tail right by one slot, dropping whatever was in the last slot.
                    for (int k = this.edgeButtons.Length - 1; k > j; k--)
                    {
                        d[k] = d[k - 1];
                        dist[k] = dist[k - 1];
                        d_id[k] = d_id[k - 1];
                    }

                    d[j] = d2;
                    dist[j] = dice.vecCenters[i];
                    d_id[j] = i;
                    break;
                }
            }
        }

        for (int i = 0; i < dist.Length; i++)
        {
            // Turns the face direction by the die's current rotation so each button sits over
            // where that face is drawn.
            Vector3 v2 = dice.curRotQ * dist[i].normalized;

            // The button sits 18 cells out from the die center; the y offset is divided by 1.8 and
            // raised one row.
            this.edgeButtons[i].SetPos(dice.x + v2.x * 18f, dice.y + v2.y * 18f / 1.8f + 1f, this.edgeButtons[i].z);
            this.edgeButtons[i].tag = d_id[i];
        }

        if (enableButtons)
        {
            this.EnableCursor(-5f);
            this.AutoSelectCursorButton();
        }
    }

    /// <summary>
    /// The reroll button appears only when the player's counter is full (5 or more), on the
    /// player's first pick, and while the use button is hidden.
    /// </summary>
    public void SetupRerollButton()
    {
        this.rerollButton.enabled = false;
        if (this.xyComb.players[0].rerollCount >= 5 && this.xyComb.turn == XyCombTurn.Player && this.xyComb.turnMode == XyCombTurnMode.SelectGlyph && !this.useButton.enabled)
        {
            this.rerollButton.enabled = true;
        }
    }

    /// <summary>
    /// Brings every button into line with the current state; call it after any change to PAUSED,
    /// turn, turnMode, specMode or gameComplete. It clears the card cursor and re-lays out the edge
    /// buttons first.
    /// </summary>
    public void SetupButtons()
    {
        this.DisableCardCursor();
        this.SetupEdgeButtons();

        // While paused, in a special mode or after the game ends, every main button including the
        // menu is disabled; only Cancel comes back, and only in a special mode.
        if (this.xyComb.PAUSED || this.specMode != XyCombSpecMode.None || this.gameComplete)
        {
            this.getButton.enabled = false;
            this.rollButton.enabled = false;
            this.rerollButton.enabled = false;
            this.selectCardButton.enabled = false;
            this.cancelButton.enabled = false;
            this.menuButton.enabled = false;
            if (this.specMode != XyCombSpecMode.None)
            {
                this.cancelButton.enabled = true;
            }
            return;
        }

        this.getButton.SetPos(this.xyComb.dice.cx, this.getButton.y, this.getButton.z);
        this.rollButton.SetPos(this.xyComb.dice.cx, this.rollButton.y, this.rollButton.z);

        // On the player's turn, Get is offered for either pick, Roll in WaitRoll, and the menu
        // stays available.
        if (this.xyComb.turn == XyCombTurn.Player)
        {
            this.menuButton.enabled = true;
            this.getButton.enabled = false;
            this.rollButton.enabled = false;
            this.selectCardButton.enabled = false;
            this.cancelButton.enabled = false;
			switch (this.xyComb.turnMode)
            {
                case XyCombTurnMode.SelectGlyph:
                    {
                        this.getButton.enabled = true;
                        break;
                    }

                case XyCombTurnMode.SelectSecondGlyph:
                    {
                        this.getButton.enabled = true;
						break;
					}

				case XyCombTurnMode.WaitRoll:
					{
						this.rollButton.enabled = true;
						break;
					}
            }
        }
        else
        {
            // During the AI's turn the player has no buttons at all.
            this.menuButton.enabled = false;
            this.getButton.enabled = false;
            this.rollButton.enabled = false;
            this.rerollButton.enabled = false;
            this.selectCardButton.enabled = false;
            this.cancelButton.enabled = false;
        }

        SetupRerollButton();
    }

    public void Test()
    {
    }

	/// <summary>
	/// Dissolves the die into the sandbox and adds its 3D sprite to the sandbox. With regen, it
	/// schedules the replacement timeline: grains start flying at 1.3 s, the size hint appears at
	/// 2.5 s, a sound plays at 3.2 s, the new die arrives at 4 s and the hint is removed at 5 s.
	/// </summary>
	public void MakeDiceDead(bool regen = true)
    {
        this.xyComb.dice.MakeDead(this.sand);
        this.sand.AddSprite3D(this.xyComb.dice.dice3D, 0, 3, Globals.frameStartTime, 0f, 0f, 0f, 0, 0, 0, 0.3f, 0f, this.xyComb.dice.curRotQ);
        if (regen)
        {
            Globals.CreateDelayCall(this, "StartBlow", 1.3f);
            Globals.CreateDelayCall(this, "MakeNewDiceSound", 3.2f);
            Globals.CreateDelayCall(this, "MakeNewDice", 4f);
            Globals.CreateDelayCall(this, "ShowNewDiceHint", 2.5f);
            Globals.CreateDelayCall(this, "HideNewDiceHint", 5f);
            Globals.sounds.Play("dice_dead");
        }
    }

    public void StartBlow()
    {
        this.blowFlag = true;
    }

    public void MakeNewDiceSound()
    {
        Globals.sounds.Play("new_dice");
    }

    /// <summary>
    /// The new die's opening roll is not flagged as a reroll, so it counts toward diceSizeCount.
    /// </summary>
    public void MakeNewDice()
    {
        this.xyComb.MakeDice();
        this.xyComb.dice.dice3D.StartTransition(Globals.frameStartTime, 2f);
        this.MakeAction_ROLL(false);
    }

    public void ShowNewDiceHint()
    {
        this.showNewDiceHint = true;
    }

    public void HideNewDiceHint()
    {
        this.showNewDiceHint = false;
    }

    /// <summary>
    /// Runs 1 s after a card activates. If either score has already reached 5, the game ends
    /// instead of dealing a card.
    /// </summary>
    public void AddNewCard(int pid)
    {
        if (this.xyComb.players[0].score >= 5 || this.xyComb.players[1].score >= 5)
        {
            this.StartGameComplete();
            return;
        }
        this.xyComb.AddCardToPlayer(pid);
        this.xyComb.MoveCardsToPlace();
        Globals.sounds.Play("arkanoid_0");
        wasActivatedFlag = true;
    }

    /// <summary>
    /// makeLose forces a defeat whatever the scores are; otherwise the scores decide. gameComplete
    /// is set before SetupButtons, so every button goes off. A draw shares the defeat color and
    /// sound but has its own text.
    /// </summary>
    public void StartGameComplete(bool makeLose = false)
    {
        this.gameComplete = true;
        this.gameCompleteTime = Globals.frameStartTime;
        this.SetupButtons();
        if (makeLose)
        {
            this.gameCompleteStatus = XyCombGameCompleteStatus.Defeat;
        }
        else if (this.xyComb.players[0].score > this.xyComb.players[1].score)
        {
            this.gameCompleteStatus = XyCombGameCompleteStatus.Win;
        }
        else if (this.xyComb.players[0].score < this.xyComb.players[1].score)
        {
            this.gameCompleteStatus = XyCombGameCompleteStatus.Defeat;
        }
        else
        {
            this.gameCompleteStatus = XyCombGameCompleteStatus.Draw;
        }
        switch (this.gameCompleteStatus)
        {
            case XyCombGameCompleteStatus.Win:
            {
                this.gameCompleteTextColor = Color.green;
                this.gameCompleteStrRes = "xyCombWin";

				Globals.sounds.Play("win");
				break;
            }

            case XyCombGameCompleteStatus.Defeat:
            {
                this.gameCompleteTextColor = Globals.HEX2Color("FF4400");
                this.gameCompleteStrRes = "xyCombLose";

				Globals.sounds.Play("lose");
				break;
            }

            case XyCombGameCompleteStatus.Draw:
            {
                this.gameCompleteTextColor = Globals.HEX2Color("FF4400");
                this.gameCompleteStrRes = "xyCombEqual";

				Globals.sounds.Play("lose");
				break;
            }
        }
    }

    /// <summary>
    /// Rolls the die. rerollFlag true skips counting the roll toward die growth. When the die sits
    /// on its zero edge, or has run out of rolls, it is destroyed and regenerated instead of
    /// bouncing. PAUSED stays set until the roll completes.
    /// </summary>
    public void MakeAction_ROLL(bool rerollFlag = false)
    {
        this.DisableCardCursor();
        this.xyComb.DisableAllGlyphCursors();
        this.xyComb.dice.UnHideUsedGlyphs();
        this.xyComb.dice.UnHideCurrentSpecGlyph();
        this.highDiscard = false;
        this.firstHintShown = true;
        if (!rerollFlag)
        {
            this.xyComb.diceSizeCount++;
            // For example, when GetRollsLeft drops to 0 after this increment, the die is marked to
            // grow.
            if (this.xyComb.GetRollsLeft() <= 0)
            {
                this.xyComb.shouldIncreaseDice = true;
            }
        }
        if (!this.xyComb.dice.zeroEdge)
        {
            if (!this.xyComb.shouldIncreaseDice)
            {
				this.xyComb.dice.StartBounce();
				Globals.sounds.Play("roll");
			}
        }
        this.xyComb.PAUSED = true;
        this.SetupButtons();
        if (this.xyComb.dice.zeroEdge || this.xyComb.shouldIncreaseDice)
        {
            if (this.xyComb.shouldIncreaseDice)
            {
                // A true result from IncreaseDiceSize ends the game; otherwise the die is
                // destroyed and replaced at its new size.
                if (this.xyComb.IncreaseDiceSize())
                {
                    this.StartGameComplete();
                    return;
                }
            }
            this.MakeDiceDead();
            this.SetupButtons();
        }
    }

    /// <summary>
    /// Spends the whole reroll counter on one reroll that does not count toward die growth.
    /// </summary>
    public void MakeAction_REROLL_BUTTON()
    {
        this.xyComb.players[this.xyComb.curPlayerID].rerollCount = 0;
        this.MakeAction_ROLL(true);
        SetupRerollButton();
    }

    /// <summary>
    /// DRN removes a glyph from each player's card chosen by GetMostFilledCardGlyph, blinks that
    /// card and shows "-1" at its glyph cursor. The AfterGetGlyph delay is 1.1 s when anything
    /// changed and 0.6 s when nothing did.
    /// </summary>
    public void MakeAction_DRN()
    {
        int cardID;
        int glyphID;
        bool somethingChanged = false;
        for (int i = 0; i < this.xyComb.players.Count; i++)
        {
            (cardID, glyphID) = this.xyComb.GetMostFilledCardGlyph(i);
            if (cardID >= 0)
            {
                this.xyComb.players[i].cards[cardID].DisableGlyph(glyphID);
                this.xyComb.players[i].cards[cardID].DisableGlyphCursor();
                this.xyComb.players[i].cards[cardID].bodySprite.SetBlink(Globals.HEX2Color("ff2200"), 0.2f);
                this.flyCaption.Add("-1", this.xyComb.players[i].cards[cardID].glyphCursor.x, this.xyComb.players[i].cards[cardID].glyphCursor.y, -8f, -0.5f, 2.5f, 0, false);
				somethingChanged = true;
			}
        }
        this.xyComb.PAUSED = true;
        this.SetupButtons();
        this.xyComb.dice.HideCurrentGlyph();
        this.xyComb.dice.HideCurrentSpecGlyph();
        this.xyComb.DisableAllGlyphCursors();
        Globals.CreateDelayCall(this, "AfterGetGlyph", somethingChanged ? 1.1f : 0.6f);
        Globals.sounds.Play("drn");
    }

    /// <summary>
    /// FLL fills a slot on each player's card chosen by GetLeastFilledCardGlyph; a card that
    /// reaches three filled slots activates, scores and gets a new card dealt 1 s later.
    /// </summary>
    public void MakeAction_FLL()
    {
        int cardID;
        int glyphID;
        bool somethingChanged = false;
        for (int i = 0; i < this.xyComb.players.Count; i++)
        {
            (cardID, glyphID) = this.xyComb.GetLeastFilledCardGlyph(i);
            if (cardID >= 0)
            {
                this.xyComb.players[i].cards[cardID].EnableGlyph(glyphID);
                if (this.xyComb.players[i].cards[cardID].glyphFlags[0] && this.xyComb.players[i].cards[cardID].glyphFlags[1] && this.xyComb.players[i].cards[cardID].glyphFlags[2])
                {
                    this.xyComb.players[i].cards[cardID].MakeActive();
					this.xyComb.players[i].score++;
					Globals.CreateDelayCall(this, "AddNewCard", 1f, i);
					Globals.sounds.Play("new_dice");
				}
                this.xyComb.players[i].cards[cardID].StartFillEffect(glyphID);
                this.xyComb.players[i].cards[cardID].DisableGlyphCursor();
				somethingChanged = true;
			}
        }
		this.xyComb.PAUSED = true;
		this.SetupButtons();
		this.xyComb.dice.HideCurrentGlyph();
		this.xyComb.dice.HideCurrentSpecGlyph();
		this.xyComb.DisableAllGlyphCursors();
		Globals.CreateDelayCall(this, "AfterGetGlyph", somethingChanged ? 1.1f : 0.6f);
		Globals.sounds.Play("fill");
	}

	/// <summary>
	/// CLR takes one charge from each player's reroll counter that is above zero; for counters 3
	/// and 0, only the first drops, to 2.
	/// </summary>
	public void MakeAction_CLR()
    {
        bool somethingChanged = false;
        for (int i = 0; i < this.xyComb.players.Count; i++)
        {
            if (this.xyComb.players[i].rerollCount > 0)
            {
                this.flyCaption.Add("-1", (i == 0 ? rerollPlayerPos2.x : rerollPlayerPos1.x), (i == 0 ? rerollPlayerPos2.y : rerollPlayerPos1.y), -8f, -0.5f, 2.5f, 0, false);
                this.xyComb.players[i].rerollCount--;
				somethingChanged = true;
			}
        }
        this.xyComb.PAUSED = true;
        this.SetupButtons();
        this.SetupRerollButton();
        this.xyComb.dice.HideCurrentGlyph();
        this.xyComb.dice.HideCurrentSpecGlyph();
        this.xyComb.DisableAllGlyphCursors();
        Globals.CreateDelayCall(this, "AfterGetGlyph", somethingChanged ? 1.1f : 0.6f);
        Globals.sounds.Play("drn");
    }

    /// <summary>
    /// Fills slot gid of a card; all three slots filled activates it, adds a point and deals a new
    /// card 1 s later. makeEffect false skips the pause, the visuals and AfterGetGlyph, which lets
    /// Overcharge fill a slot in the middle of a turn.
    /// </summary>
    public void MakeAction_FILL_CARD(int pid, int cid, int gid, bool makeEffect = true)
    {
        this.xyComb.players[pid].cards[cid].EnableGlyph(gid);
        Globals.sounds.Play("fill");
        if (this.xyComb.players[pid].cards[cid].glyphFlags[0] && this.xyComb.players[pid].cards[cid].glyphFlags[1] && this.xyComb.players[pid].cards[cid].glyphFlags[2])
        {
			this.xyComb.players[pid].cards[cid].MakeActive();
			this.xyComb.players[pid].score++;
			Globals.CreateDelayCall(this, "AddNewCard", 1f, pid);
			Globals.sounds.Play("new_dice");
		}
        if (makeEffect)
        {
			this.xyComb.PAUSED = true;
			this.SetupButtons();
			this.xyComb.players[pid].cards[cid].StartFillEffect(gid);
			this.xyComb.dice.HideCurrentGlyph();
			this.xyComb.players[pid].cards[cid].DisableGlyphCursor();
			this.xyComb.DisableAllGlyphCursors();
			Globals.CreateDelayCall(this, "AfterGetGlyph", 1.1f);
		}
	}

	/// <summary>
	/// Charges the player's reroll counter by one, capped at 5 (a counter at 5 stays at 5), plays
	/// the discard effect between the counter position and the current glyph, then passes the turn
	/// on through AfterGetGlyph.
	/// </summary>
	public void MakeAction_DISCARD(int pid)
    {
        Globals.sounds.Play("charge");
        if (this.xyComb.players[pid].rerollCount < 5)
        {
            this.xyComb.players[pid].rerollCount++;
            SetupRerollButton();
        }
        this.xyComb.PAUSED = true;
        this.SetupButtons();
        this.xyComb.StartFillDiscard(new Vector4((pid == 0 ? rerollPlayerPos2.x : rerollPlayerPos1.x), (pid == 0 ? rerollPlayerPos2.y : rerollPlayerPos1.y), this.xyComb.dice.curGlyphX, this.xyComb.dice.curGlyphY));
        this.xyComb.dice.HideCurrentGlyph();
        this.xyComb.DisableAllGlyphCursors();
        Globals.CreateDelayCall(this, "AfterGetGlyph", 1.1f);
    }

    /// <summary>
    /// Computes the edge tags without showing the buttons, rotates to a randomly chosen edge
    /// button's face, then restores the AI's turn.
    /// </summary>
    public void AI_SelectNeighbor()
    {
        this.SetupEdgeButtons(false);

        this.PushEdge(this.edgeButtons[Globals.Range(0, this.edgeButtons.Length)]);
        this.AfterActAcrd();
        this.xyComb.turn = XyCombTurn.Oponent;
        this.xyComb.curPlayerID = 1;
    }

    /// <summary>
    /// The AI targets its first used card for Mirror; when it has none, the selection is skipped
    /// but the card is still marked used and the pick still continues 0.7 s later.
    /// </summary>
    public void AI_Mirror()
    {
        int curPID = this.xyComb.curPlayerID;
        this.xyComb.cardCursorPID = curPID;
        this.xyComb.cardCursorID = -1;
        for (int i = 0; i < xyComb.players[curPID].cards.Count; i++)
        {
            if (this.xyComb.players[curPID].cards[i].used)
            {
                this.xyComb.cardCursorID = i;
                break;
            }
        }
        if (this.xyComb.cardCursorID >= 0)
        {
            this.PushSelectCard(null);
        }
        this.AfterActAcrd();
        this.xyComb.turn = XyCombTurn.Oponent;
        this.xyComb.curPlayerID = 1;
        Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
    }

    /// <summary>
    /// Targets the AI's first card that is neither active nor used, falling back to card 0, which
    /// PushSelectCard may then reject.
    /// </summary>
    public void AI_Wild()
    {
        int curPID = this.xyComb.curPlayerID;
        this.xyComb.cardCursorPID = curPID;
        this.xyComb.cardCursorID = 0;
        for (int i = 0; i < this.xyComb.players[curPID].cards.Count; i++)
        {
            if (!this.xyComb.players[curPID].cards[i].active && !this.xyComb.players[curPID].cards[i].used)
            {
                this.xyComb.cardCursorID = i;
                break;
            }
        }
        this.PushSelectCard(null);
        this.AfterActAcrd();
        this.xyComb.turn = XyCombTurn.Oponent;
        this.xyComb.curPlayerID = 1;
        Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
    }

    /// <summary>
    /// Freeze targets the first unused card in the other player's hand, or card 0 if every card is
    /// used.
    /// </summary>
    public void AI_Freeze()
    {
        int curPID = (this.xyComb.curPlayerID == 0 ? 1 : 0);
        this.xyComb.cardCursorPID = curPID;
        this.xyComb.cardCursorID = 0;
        for (int i = 0; i < this.xyComb.players[curPID].cards.Count; i++)
        {
            if (!this.xyComb.players[curPID].cards[i].used)
            {
                this.xyComb.cardCursorID = i;
                break;
            }
        }
        this.PushSelectCard(null);
        this.AfterActAcrd();
        this.xyComb.turn = XyCombTurn.Oponent;
        this.xyComb.curPlayerID = 1;
        Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
    }

    /// <summary>
    /// Erase targets the first opposing card that is not active, not used and has at least one
    /// filled slot, falling back to card 0.
    /// </summary>
    public void AI_Erase()
    {
        int curPID = (this.xyComb.curPlayerID == 0 ? 1 : 0);
        this.xyComb.cardCursorPID = curPID;
        this.xyComb.cardCursorID = 0;
        for (int i = 0; i < this.xyComb.players[curPID].cards.Count; i++)
        {
            if (!this.xyComb.players[curPID].cards[i].active && !this.xyComb.players[curPID].cards[i].used && this.xyComb.players[curPID].cards[i].GetFilledCount() > 0)
            {
                this.xyComb.cardCursorID = i;
                break;
            }
        }
        this.PushSelectCard(null);
        this.AfterActAcrd();
        this.xyComb.turn = XyCombTurn.Oponent;
        this.xyComb.curPlayerID = 1;
        Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
    }

    /// <summary>
    /// Swap targets the first opposing card that is neither active nor used, falling back to card
    /// 0.
    /// </summary>
    public void AI_Swap()
    {
        int curPID = (this.xyComb.curPlayerID == 0 ? 1 : 0);
        this.xyComb.cardCursorPID = curPID;
        this.xyComb.cardCursorID = 0;
        for (int i = 0; i < this.xyComb.players[curPID].cards.Count; i++)
        {
            if (!this.xyComb.players[curPID].cards[i].active && !this.xyComb.players[curPID].cards[i].used)
            {
                this.xyComb.cardCursorID = i;
                break;
            }
        }
        this.PushSelectCard(null);
        this.AfterActAcrd();
        this.xyComb.turn = XyCombTurn.Oponent;
        this.xyComb.curPlayerID = 1;
        Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
    }

    /// <summary>
    /// Hides the first die glyph that could fill one of the other player's cards; if no glyph
    /// could, nothing is hidden. Item4 of the tuple is the glyph's index on the die.
    /// </summary>
    public void AI_BlockGlyph()
    {
        int pid = (this.xyComb.curPlayerID == 0 ? 1 : 0);
        List<(char, int)> curGlyphs = this.xyComb.dice.GetCurEdgeGlyphs();
        List<(int, int, char, int, int)> filledCards = AI_GetFilledCardsByGlyphs(pid, curGlyphs);
        if (filledCards.Count > 0)
        {
            this.xyComb.dice.SetGlyphCursorID(filledCards[0].Item4);
            this.xyComb.dice.HideCurrentGlyph();
            if (this.xyComb.dice.GetSelectedGlyph() == '-' && xyComb.dice.size == CubeSize.Large)
            {
                this.xyComb.dice.HideCurrentSpecGlyph();
            }
            this.xyComb.DisableAllGlyphCursors();

            Globals.sounds.Play("drn");
        }
        this.DisableSpecMode();
        this.AfterActAcrd();
        Globals.CreateDelayCall(this, "AI_SelectGlyph", 0.7f, false);
    }

    /// <summary>
    /// Puts the cursor on the AI's card without showing the use button, then plays it 1 s later
    /// through UseSelectedCard.
    /// </summary>
    public void AI_UseCard(int pid, int cid)
    {
        this.actCardOwnerID = pid;
        this.actCard = this.xyComb.players[pid].cards[cid];
        this.SelectCursorCard(pid, cid, false);
		Globals.sounds.Play("sparrow_click");
		Globals.CreateDelayCall(this, "UseSelectedCard", 1f);
    }

    /// <summary>
    /// Picks for the side in curPlayerID by a fixed priority list. In order: play its first active
    /// card if that card's utility is positive (first picks only); handle a zero edge; fill its own
    /// most-filled matching card; use FLL, then CLR; spend a full reroll counter; deny the opponent
    /// (only when dumbMode is off); use RRL, then DRN; otherwise take a random glyph.
    /// </summary>
    public void AI_SelectGlyph(bool second = false)
    {
        int curPID = this.xyComb.curPlayerID;
        int nonCurPID = (curPID == 0 ? 1 : 0);

        List<int> myActiveCards = new List<int>();
        for (int i = 0; i < this.xyComb.players[curPID].cards.Count; i++)
        {
            if (this.xyComb.players[curPID].cards[i].active)
            {
                myActiveCards.Add(i);
            }
        }

        List<(char, int)> curGlyphs = this.xyComb.dice.GetCurEdgeGlyphs();
        List<(int, int, char, int, int)> myFilled = AI_GetFilledCardsByGlyphs(curPID, curGlyphs);
        List<(int, int, char, int, int)> oppFilled = AI_GetFilledCardsByGlyphs(nonCurPID, curGlyphs);

        List<(int, int)> myUtilityByCards = AI_GetCardsUtility(curPID, myFilled, oppFilled);
        List<(int, int)> oppUtilityByCards = AI_GetCardsUtility(nonCurPID, oppFilled, myFilled);

        int myMaxFilled = AI_MaxCardCount(myFilled);
        int oppMaxFilled = AI_MaxCardCount(oppFilled);

        bool specGlyph = this.xyComb.dice.size == CubeSize.Large;
        string specGlyphName = (specGlyph ? Globals.SPECIAL_GLYPHS_RND[this.xyComb.dice.edgeID] : "");

        // Only the first active card is considered; other active cards are ignored even when they
        // would score higher.
        if (!second && myActiveCards.Count > 0 && myUtilityByCards.Exists(p => p.Item1 == myActiveCards[0] && p.Item2 > 0))
        {
            this.AI_UseCard(curPID, myActiveCards[0]);
            return;
        }

        // On a zero edge the glyph goes to the opponent, so the AI first looks for a glyph that
        // fills none of the opponent's cards. Failing that, it takes the opponent match with the
        // lowest filled count.
        if (this.xyComb.dice.zeroEdge)
        {
            for (int i = 0; i < curGlyphs.Count; i++)
            {
                (int chCardID, int chGlyphID) = this.xyComb.GetCardGlyphToFillByGlyph(nonCurPID, curGlyphs[i].Item1); // Item1 = char, Item2 = id
                if (chCardID < 0)
                {
                    this.xyComb.MakeGlyphCursorByGlyph(curGlyphs[i].Item1);
                    this.xyComb.dice.SetGlyphCursorID(curGlyphs[i].Item2);
                    this.PushGet(null);
                    return;
                }
            }
            int maxFilledIID = 0;
            int maxFilled = (1000000);
            for (int i = 0; i < oppFilled.Count; i++)
            {
                if (oppFilled[i].Item5 < maxFilled)
                {
                    maxFilledIID = i;
                    maxFilled = oppFilled[i].Item5;
                }
            }
            this.xyComb.MakeGlyphCursorByGlyph(oppFilled[maxFilledIID].Item3);
            this.xyComb.dice.SetGlyphCursorID(oppFilled[maxFilledIID].Item4);
            this.PushGet(null);
            return;
        }

        // Takes the first match whose card is most filled; for filled counts [1,2,2] that is entry
        // 1.
        if (myFilled.Count > 0)
        {
            int maxFilledIID = 0;
            for (int i = 0; i < myFilled.Count; i++)
            {
                if (myFilled[i].Item5 == myMaxFilled)
                {
                    maxFilledIID = i;
                    break;
                }
            }
            this.xyComb.MakeGlyphCursorByGlyph(myFilled[maxFilledIID].Item3);
            this.xyComb.dice.SetGlyphCursorID(myFilled[maxFilledIID].Item4);
            this.PushGet(null);
            return;
        }

        if (specGlyph && specGlyphName == "FLL")
        {
            (int c, int g) = this.xyComb.GetLeastFilledCardGlyph(curPID);
            if (c >= 0)
            {
                this.xyComb.dice.SetGlyphCursorOnSpecial();
                this.MakeAction_FLL();
                return;
            }
        }

        // CLR is used only when the AI's counter is at least the opponent's, since it drains both.
        if (specGlyph && specGlyphName == "CLR" && this.xyComb.players[curPID].rerollCount >= this.xyComb.players[nonCurPID].rerollCount)
        {
            this.xyComb.dice.SetGlyphCursorOnSpecial();
            this.MakeAction_CLR();
            return;
        }

        // Spends a full counter only on a first pick, which matches PushReRoll's own check.
        if (this.xyComb.players[curPID].rerollCount >= 5 && this.xyComb.turnMode == XyCombTurnMode.SelectGlyph)
        {
            this.PushReRoll(null);
            return;
        }

        if (oppFilled.Count > 0 && !dumbMode)
        {
            int maxFilledIID = 0;
            for (int i = 0; i < oppFilled.Count; i++)
            {
                if (oppFilled[i].Item5 == oppMaxFilled)
                {
                    maxFilledIID = i;
                    break;
                }
            }
            this.xyComb.MakeGlyphCursorByGlyph(oppFilled[maxFilledIID].Item3);
            this.xyComb.dice.SetGlyphCursorID(oppFilled[maxFilledIID].Item4);
            this.PushGet(null);
            return;
        }

        if (specGlyph && specGlyphName == "RRL")
        {
            this.xyComb.dice.SetGlyphCursorOnSpecial();
            this.MakeAction_ROLL(true);
            return;
        }

        if (specGlyph && specGlyphName == "DRN")
        {
            this.xyComb.dice.SetGlyphCursorOnSpecial();
            this.MakeAction_DRN();
            return;
        }

        // Last resort: any glyph index on the current face.
        this.xyComb.dice.SetGlyphCursorID(Globals.Range(0, curGlyphs.Count));
        this.PushGet(null);
    }

    /// <summary>
    /// Builds one entry for each die glyph that can fill a slot on one of PID's cards; glyphs that
    /// fit nowhere are left out, and the same card can appear for several glyphs.
    /// </summary>
    public List<(int, int, char, int, int)> AI_GetFilledCardsByGlyphs(int PID, List<(char, int)> glyphs)
    {
        List<(int, int, char, int, int)> tmp = new List<(int, int, char, int, int)>();
        for (int i = 0; i < glyphs.Count; i++)
        {
            (int chCardID, int chGlyphID) = this.xyComb.GetCardGlyphToFillByGlyph(PID, glyphs[i].Item1);
            if (chCardID >= 0)
            {
                tmp.Add((chCardID, chGlyphID, glyphs[i].Item1, glyphs[i].Item2, xyComb.players[PID].cards[chCardID].GetFilledCount())); // cid, gid, char, gid_cur, filled count
            }
        }
        return tmp;
    }

    /// <summary>
    /// Scores every card in PID's hand, active or not, as (card index, value), where 0 means not
    /// worth playing now. AI_SelectGlyph only checks whether its first active card scores above 0.
    /// </summary>
    public List<(int, int)> AI_GetCardsUtility(int PID, List<(int, int, char, int, int)> myCards, List<(int, int, char, int, int)> oppCards)
    {
        int v;
        List<(int, int)> res = new List<(int, int)>();
        for (int i = 0; i < xyComb.players[PID].cardCount; i++)
        {
            v = 0;
            switch (xyComb.players[PID].cards[i].type)
            {
                case CardType.Reroll:
                {
                    v = AI_GetReRollUtility(PID, myCards, oppCards);
                    break;
                }
                case CardType.Block:
                {
                    if (oppCards.Count > 0)
                    {
                        v = 9;
                    }
                    else
                    {
                        v = 0;
                    }
                    break;
                }
                case CardType.Plus:
                {
                    // Plus is worth 10 with three cards in hand, 5 with four, and 0 with any other
                    // count.
                    if (this.xyComb.players[PID].cardCount == 3)
                    {
                        v = 10;
                    }
                    else if (this.xyComb.players[PID].cardCount == 4)
                    {
                        v = 5;
                    }
                    break;
                }
                case CardType.Initiative:
                {
                    v = 6;
                    break;
                }
                case CardType.Double:
                {
                    if (myCards.Count > 1)
                    {
                        v = 11;
                    }
                    else
                    {
                        v = 3;
                    }
                    break;
                }
                case CardType.Swap:
                {
                    v = 6;
                    break;
                }
                case CardType.Erase:
                {
                    if (this.AI_MaxCardCount(oppCards) > 0)
                    {
                        v = 8;
                    }
                    else
                    {
                        v = 0;
                    }
                    break;
                }
                case CardType.Wildcard:
                {
                    v = 7;
                    break;
                }
                case CardType.Neighbor:
                {
                    // Neighbor is worth 9 when no glyph fits either side, 5 when only the opponent
                    // can use the face, and 0 when the AI itself has a match.
                    if (myCards.Count == 0 && oppCards.Count == 0)
                    {
                        v = 9;
                    }
                    else if (myCards.Count == 0 && oppCards.Count > 0)
                    {
                        v = 5;
                    }
                    else
                    {
                        v = 0;
                    }
                    break;
                }
                case CardType.Overcharge:
                {
                    v = 0;
                    for (int j = 0; j < this.xyComb.players[PID].cardCount; j++)
                    {
                        if (this.xyComb.players[PID].cards[j].GetFilledCount() == 2)
                        {
                            v = 11;
                            break;
                        }
                    }
                    break;
                }
                case CardType.Mirror:
                {
                    v = 0;
                    for (int j = 0; j < this.xyComb.players[PID].cardCount; j++)
                    {
                        if (this.xyComb.players[PID].cards[j].used)
                        {
                            v = 8;
                        }
                    }
                    break;
                }
                case CardType.Freeze:
                {
                    v = 7;
                    break;
                }
            }
            res.Add((i, v));
        }
        return res;
    }

    /// <summary>
    /// Rerolling is worthless when the AI already has a match (0). It is worth 3 when only the
    /// opponent has one, 2 when neither has one and the counter is not yet full, and 11 when
    /// neither has one and the counter is full.
    /// </summary>
    public int AI_GetReRollUtility(int PID, List<(int, int, char, int, int)> myCards, List<(int, int, char, int, int)> oppCards)
    {
        if (myCards.Count > 0)
        {
            return 0;
        }
        else if (oppCards.Count > 0)
        {
            return 3;
        }
        else if (this.xyComb.players[PID].rerollCount < 5)
        {
            return 2;
        }
        return 11;
    }

    /// <summary>
    /// Returns the highest filled count in the list, or 0 for an empty list.
    /// </summary>
    public int AI_MaxCardCount(List<(int, int, char, int, int)> cards)
    {
        int ma = 0;
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].Item5 > ma)
            {
                ma = cards[i].Item5;
            }
        }
        return ma;
    }

	/// <summary>
	/// Draws the whole screen each frame in layers: background and sprites, an animated band, the
	/// sandbox and flying grains, the reroll counters, the board, the captions and control hints,
	/// the end-of-game banner, then labels, frames and buttons. It also performs the hand-off to
	/// screen 24 once the end banner has shown for 3 seconds.
	/// </summary>
	public override void LightmapScreen(Single t, Single dt)
	{
	}

	public override void OnLNGChangeScreen()
	{
	}

	public override void DrawScreen(Single t, Single dt)
	{
        base.DrawBackEffect(t, dt);
        Globals.RenderNextLayer();
        base.DrawSprites(t, dt);
        Globals.RenderNextLayer();
        string str;
        float x;
        float y;
        float a = 0f;

        Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, xyComb.dice.x, xyComb.dice.y, 12f, 0f, 0f, 0f, Globals.HEX2Color("dd7727") * 0.65f, false, 1.7f);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1f);

        // Five rows of 96 characters whose brightness waves with time; each row moves at its own
        // speed ti, and brightness is rounded to steps of 1/32.
        for (int j = 0; j < 5; j++)
        {
            for (int i = 0; i < 96; i++)
            {
                float ti = 0.3f + 0.7f * j / 5f;
                float lightPower = (0.3f * Mathf.Sin(1f * t * ti + j * 2f + i * 0.2f / ti)) + (0.3f * Mathf.Cos(1f * t * ti + j * 2f + i * 0.2f / ti)) + 0.4f;
                Globals.RenderChr(this.pathChars[j], i, 4f - j + a, 16f, Color.white * 0.4f * (Mathf.RoundToInt(0.1f * ti * lightPower * 32f) / 32f), false, true);
            }
        }

        Globals.RenderNextLayer();
        this.sand.Draw(Globals.frameStartTime);

        // Every 0.05 s, up to two random grains leave the sandbox and become flying characters,
        // recorded in the parallel ligthPos lists.
        if (this.blowFlag && t >= this.blowTime)
        {
            this.blowTime = t + 0.05f;

            (int s, int l) = this.sand.FindRandomSand();

            if (s >= 0)
            {
                Globals.RenderNextLayer();
                this.ligthPos1.Add(new Vector4(l + this.sand.x, this.sand.y - s, Globals.frameStartTime, this.sand.codes[s, l][0]));
                this.ligthPos2.Add(new Vector4(this.sand.colors1[s, l].r, this.sand.colors1[s, l].g, this.sand.colors1[s, l].b, 0f));
                this.sand.DeleteOneSand(s, l);
            }

            (s, l) = this.sand.FindRandomSand();

            if (s >= 0)
            {
                Globals.RenderNextLayer();
                this.ligthPos1.Add(new Vector4(l + this.sand.x, this.sand.y - s, Globals.frameStartTime, this.sand.codes[s, l][0]));
                this.ligthPos2.Add(new Vector4(this.sand.colors1[s, l].r, this.sand.colors1[s, l].g, this.sand.colors1[s, l].b, 0f));
                this.sand.DeleteOneSand(s, l);
            }
        }

        // Each grain lives 1/0.3, about 3.3 s. It drifts 50 cells right with quadratic easing and
        // 30 up with bounce easing, fading from full color to 10%. The index is stepped back after
        // each removal so the next entry is not skipped.
        for (int i = 0; i < this.ligthPos1.Count; i++)
        {
            float frac = (Globals.frameStartTime - this.ligthPos1[i].z) * 0.3f;
            
            if (frac >= 1f)
            {
                this.ligthPos1.RemoveAt(i);
                this.ligthPos2.RemoveAt(i);
                i--;
                // The blow ends only once every flying grain has expired.
                if (this.ligthPos1.Count == 0 && this.ligthPos2.Count == 0)
                {
                    this.blowFlag = false;
                }
                continue;
            }

            float fracy = Globals.easingBounce(frac);
            frac = Globals.easingQuad(frac);
            x = (this.ligthPos1[i].x * (1f - frac)) + ((this.ligthPos1[i].x + 50) * frac);
            y = (this.ligthPos1[i].y * (1f - fracy)) + ((this.ligthPos1[i].y + 30) * fracy);

            Globals.RenderChr(Mathf.RoundToInt(this.ligthPos1[i].w), x, y, 0.03f, new Color(this.ligthPos2[i].x, this.ligthPos2[i].y, this.ligthPos2[i].z) * (0.1f + ((1f - frac) * 0.9f)), false, true);
        }

        x = this.rerollPlayerPos1.x;
        y = this.rerollPlayerPos1.y;

        str = Globals.S("cardDiscard");
        float alpha = 0.3f;
        if (highDiscard)
        {
            alpha = 0.9f;
        }
        Globals.RenderString(str, x + 4.5f - 0.5f * str.Length, y - 2f, -2f, this.rerollColor * alpha, true, true);

        // The frame brightens when the opponent's counter is full (5).
        Globals.RenderFrame('|', '-', '+', x - 1, y + 1, -1.9f, 11, 3, (xyComb.players[1].rerollCount < 5 ? Globals.COLOR_CREY_1 : Globals.COLOR_CREY_8));

        Globals.RenderString(xyComb.players[1].rerollCount.ToString(), x++, y, -2f, Globals.COLOR_CREY_8);
        Globals.RenderChr(47, x++, y, -1.9f, Globals.COLOR_CREY_1);
        Globals.RenderChr(53, x++, y, -1.9f, Globals.COLOR_CREY_6);
        Globals.RenderChr(58, x++, y, -1.9f, Globals.COLOR_CREY_1);

        // Five slots: the first rerollCount are drawn in the reroll color and the rest in grey; a
        // count of 3 gives 3 colored and 2 grey.
        for (int i = 0; i < this.xyComb.players[1].rerollCount; i++)
        {
            Globals.RenderChr(35, x++, y, -1.9f, rerollColor);
        }
        for (int i = this.xyComb.players[1].rerollCount; i < 5; i++)
        {
            Globals.RenderChr(35, x++, y, -1.9f, Globals.COLOR_CREY_1);
        }

        x = this.rerollPlayerPos2.x;
        y = this.rerollPlayerPos2.y;

        Globals.RenderFrame('|', '-', '+', x - 1, y + 1, -1.9f, 11, 3, (xyComb.players[0].rerollCount < 5 ? Globals.COLOR_CREY_1 : Globals.COLOR_CREY_8));

        Globals.RenderString(xyComb.players[0].rerollCount.ToString(), x++, y, -2f, Globals.COLOR_CREY_8);
        Globals.RenderChr(47, x++, y, -1.9f, Globals.COLOR_CREY_1);
        Globals.RenderChr(53, x++, y, -1.9f, Globals.COLOR_CREY_6);
        Globals.RenderChr(58, x++, y, -1.9f, Globals.COLOR_CREY_1);

        for (int i = 0; i < this.xyComb.players[0].rerollCount; i++)
        {
            Globals.RenderChr(35, x++, y, -1.9f, rerollColor);
        }
        for (int i = this.xyComb.players[0].rerollCount; i < 5; i++)
        {
            Globals.RenderChr(35, x++, y, -1.9f, Globals.COLOR_CREY_1);
        }

        this.xyComb.Draw(t, dt);
        
        // The rolls-left line is shown only once the first real roll has been made.
        if (this.firstHintShown)
        {
            str = Globals.S("lblRollsLeft");
            x = 96f - str.Length - 7f;
            y = 26f;
            Globals.RenderString(str, x, y, -1f, rollsCountColor, true, true);
            x += str.Length;
            Globals.RenderChr(58, x, y, -0.9f, Globals.COLOR_CREY_1 * 0.5f);
            x += 2f;
            int n = this.xyComb.GetRollsLeft();
            Globals.RenderString(n.ToString(), x, y, -1f, Globals.COLOR_CREY_8);
            x += Globals.GetDigitsCount(n);
            Globals.RenderChr(47, x++, y, -0.9f, Globals.COLOR_CREY_1);
            n = this.xyComb.GetRollsLimit();
            Globals.RenderString(n.ToString(), x, y, -1f, Globals.COLOR_CREY_6);
        }

        str = Globals.S("cardOpponent");
        Globals.RenderString(str, 1f, 29f, -2f, Globals.COLOR_CREY_6, true, true);
        x = 1f + str.Length;
        Globals.RenderChr(58, x, 29f, -1.9f, Globals.COLOR_CREY_1);
        x += 2f;
        // The opponent's name key cycles through ten entries; for example, xyCombPlayerID 23 gives
        // "cardPlayer4".
        str = Globals.S("cardPlayer" + ((Globals.xyCombPlayerID % 10) + 1).ToString());
        Globals.RenderString(str, x, 29f, -2f, rollsCountColor, true, true);

        Globals.bigDigits.Draw(xyComb.players[0].score, 5, 17, -1f, 3, t);
        Globals.bigDigits.Draw(xyComb.players[1].score, 14, 17, -1f, 3, t);

        Globals.RenderChr(42, 9f, 16f, -1f, Globals.COLOR_CREY_1);
        Globals.RenderChr(42, 9f, 14f, -1f, Globals.COLOR_CREY_1);

        Globals.RenderString("XyComb", this.xyComb.dice.cx - 3f, 28f, -2f, Globals.COLOR_CREY_B);

        bool zeroFlag = false;
        bool specFlag = false;

        if (getDouble)
        {
            str = Globals.S("cardDoubleCaption");
            Globals.RenderString(str, this.xyComb.dice.cx - 0.5f * str.Length, 6f, -2f, rollsCountColor, true, true);
        }
        if (initiativePlayer >= 0)
        {
            str = Globals.S("cardInitiativeDesc");
            // The Initiative caption drops one row when the Double caption is also shown.
            Globals.RenderString(str, this.xyComb.dice.cx - 0.5f * str.Length, 6f + (getDouble ? 1 : 0), -2f, rollsCountColor, true, true);
        }

        if (showNewDiceHint)
        {
            str = Globals.S("cardNewDice");
            x = this.xyComb.dice.cx - 0.5f * str.Length - 2f;
            Globals.RenderString(str, x, this.xyComb.dice.cy, -2f, rollsCountColor, true, true);
            Globals.RenderFrame('|', '-', '+', x - 1, this.xyComb.dice.cy + 1, -1.9f, str.Length + 6, 3, Globals.COLOR_CREY_5, false, t);
            x += str.Length;
            Globals.RenderChr(58, x++, this.xyComb.dice.cy, -2f, Globals.COLOR_CREY_1);
            switch (this.xyComb.dice.size)
            {
                case CubeSize.Small:
                {
                    Globals.RenderChr(49, x++, this.xyComb.dice.cy, -2f, Globals.COLOR_CREY_8);
                    break;
                }

                case CubeSize.Medium:
                {
                    Globals.RenderChr(50, x++, this.xyComb.dice.cy, -2f, Globals.COLOR_CREY_8);
                    break;
                }

                case CubeSize.Large:
                {
                    Globals.RenderChr(51, x++, this.xyComb.dice.cy, -2f, Globals.COLOR_CREY_8);
                    break;
                }
            }
            Globals.RenderChr(47, x++, this.xyComb.dice.cy, -2f, Globals.COLOR_CREY_1);
            Globals.RenderChr(51, x++, this.xyComb.dice.cy, -2f, Globals.COLOR_CREY_6);
        }
        
        // The zero-edge notice appears only during an unpaused pick with no special mode, the
        // Double caption or the new-die hint showing; zeroFlag then suppresses the "can use card"
        // prompt.
        if (xyComb.dice.zeroEdge && !getDouble && !showNewDiceHint && !xyComb.PAUSED)
        {
            if (xyComb.turnMode == XyCombTurnMode.SelectGlyph || xyComb.turnMode == XyCombTurnMode.SelectSecondGlyph)
            {
                if (specMode == XyCombSpecMode.None)
                {
                    str = Globals.S("zeroEdgeDesc");
                    Globals.RenderString(str, this.xyComb.dice.cx - 0.5f * str.Length, 24f, -2f, rollsCountColor, true, true);
                    Globals.RenderFrame('|', '-', '+', this.xyComb.dice.cx - 0.5f * str.Length - 1, 25f, -1.9f, str.Length + 2, 3, Globals.COLOR_CREY_5, false, t);
                    zeroFlag = true;
                }
            }
        }

        if (this.xyComb.turn == XyCombTurn.Player)
        {
            if (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph || this.xyComb.turnMode == XyCombTurnMode.SelectSecondGlyph)
            {
                // On a large die a selected '-' shows the description of this face's special
                // action, whose key is "card" plus the name.
                if (this.xyComb.dice.size == CubeSize.Large && this.xyComb.dice.GetSelectedGlyph() == '-' && specMode == XyCombSpecMode.None && !this.xyComb.PAUSED)
                {
                    str = Globals.S("card" + Globals.SPECIAL_GLYPHS_RND[this.xyComb.dice.edgeID]);
                    Globals.RenderTypeStringCR(str, t, this.xyComb.dice.cx - 15f, 24f, -2f, rollsCountColor, Color.white, 30, true, true);
                    specFlag = true;
                }
            }
        }

        // The "can use card" prompt is shown only on the player's unpaused first pick, after hint
        // 1 has been closed, and when no zero-edge or special text is already in that row.
        if (!zeroFlag && !specFlag && firstHintShown && hintFlagPass1 && this.xyComb.turn == XyCombTurn.Player && this.xyComb.turnMode == XyCombTurnMode.SelectGlyph && specMode == XyCombSpecMode.None && !this.xyComb.PAUSED)
        {
            str = Globals.S("cardCanUseCard");
            float fade = Globals.RenderTypeStringCR(str, t, this.xyComb.dice.cx - 15f, 24f, -2f, Globals.COLOR_CREY_3, Globals.COLOR_CREY_F, 32, true, true);
        }

        // The control-hint row is built from right to left: x starts at 72 minus the glyph label
        // length, and each earlier piece moves x left by its own width.
        str = Globals.S("xyCombSelectGlyph");
        x = (72f - str.Length);
        y = 0;
        Globals.RenderString("PgUp", x + 3, y, 0.05f, Color.green * 0.35f, true, true);
        Globals.RenderChr(124, x + 7, y, 0.05f, Globals.COLOR_CREY_1 * 0.5f, true, true);

        Globals.RenderString("PgDn", x + 8, y, 0.05f, Color.green * 0.35f, true, true);
        Globals.RenderChr(47, x + 13, y, 0.05f, Globals.COLOR_CREY_1, true, true);
        Globals.RenderString("LB", x + 15, y, 0.05f, Globals.COLOR_CREY_5, true, true);
        Globals.RenderChr(124, x + 17, y, 0.05f, Globals.COLOR_CREY_1 * 0.5f, true, true);
        Globals.RenderString("RB", x + 18, y, 0.05f, Globals.COLOR_CREY_5, true, true);
        Globals.RenderChr(45, x + 21, y, 0.05f, Globals.COLOR_CREY_1, true, true);

        Globals.RenderString(str, x + 23, y, -1f, Globals.COLOR_CREY_6, true, true);

        str = Globals.S("xyCombSelectCard");
        x -= str.Length;

        Globals.RenderString(str, x, y, -1f, Globals.COLOR_CREY_6, true, true);

        x -= 2;
        Globals.RenderChr(45, x, y, 0.05f, Globals.COLOR_CREY_1, true, true);
        x -= 5;
        Globals.RenderString("DPad", x--, y, -1f, Globals.COLOR_CREY_5, true, true);
        Globals.RenderChr(47, x, y, -1f, Globals.COLOR_CREY_1, true, true);

        str = Globals.S("lblArrows");
        x -= str.Length;
        Globals.RenderString(str, x, y, -1f, Color.green * 0.35f, true, true);

        if (this.specMode != XyCombSpecMode.None && specModeStrRes != "")
        {
            str = Globals.S(this.specModeStrRes);
            Globals.RenderString(str, this.xyComb.dice.cx - 0.5f * str.Length, this.actCaptY, -2f, Globals.COLOR_CREY_F, true , true);

            Globals.RenderFrame('|', '-', '+', this.xyComb.dice.cx - 0.5f * str.Length - 1, this.actCaptY + 1, -1.9f, str.Length + 2, 3, Color.green * 0.4f, false, t);
        }

        Globals.RenderNextLayer(false);
        this.flyCaption.Draw(t, dt);

        if (this.gameComplete)
        {
            // After 3 seconds the flag is cleared first, so the hand-off runs once; the result is
            // then reported to screen 24 as a plain win or not-win.
            if (t - this.gameCompleteTime >= 3f)
            {
                this.gameComplete = false;

                Globals.ChangeToScreen(24);

                ((ScreenPlanet)Globals.screens[24]).ReturnFromMiniGame(this.gameCompleteStatus == XyCombGameCompleteStatus.Win);
                return;
            }

            str = Globals.S(this.gameCompleteStrRes);
            int sl = str.Length;
            int sx = (int)(48f - (sl * 0.5f));
            float sy = 16;

            Globals.RenderNextLayer(false);

            Globals.RenderString(str, sx, sy, -9f, this.gameCompleteTextColor, (Globals.curLNG != "en"), true);

            // The banner border grows 4 rings per second; ring i adds rows above and below of
            // width sl + 2i plus side columns, each ring dimmer by 1/(1+i). One second in, four
            // rings are drawn.
            int size = (int)((t - this.gameCompleteTime) * 4);
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < sl + (i * 2); j++)
                {
                    Globals.RenderChr(42, sx - i + j, sy + i + 1, -8f + i, this.gameCompleteTextColor * 0.5f / (1 + i), false, true);
                    Globals.RenderChr(42, sx - i + j, sy - i - 1, -8f + i, this.gameCompleteTextColor * 0.5f / (1 + i), false, true);
                }
                for (int j = 0; j < (i * 2) - 1; j++)
                {
                    Globals.RenderChr(42, sx - i - 1, sy + i - j - 1, -8f + i, this.gameCompleteTextColor * 0.5f / (1 + i), false, true);
                    Globals.RenderChr(42, sx + i + sl, sy + i - j - 1, -8f + i, this.gameCompleteTextColor * 0.5f / (1 + i), false, true);
                }
            }
        }

        Globals.RenderNextLayer();

        base.DrawLabels(t, dt);

        Globals.RenderNextLayer();

        base.DrawFrames(t, dt);
        base.DrawButtons(t, dt);
    }

    /// <summary>
    /// A click selects a die glyph or a card, depending on the mode. Outside any special mode both
    /// are allowed; SelectGlyph allows glyphs only, and SelectOppCard or SelectMyCard allow cards
    /// only. A successful glyph click returns before any card is checked.
    /// </summary>
    public override void ClickScreen(Single x, Single y)
    {
        bool canSelectGlyph = true;
        bool canSelectCard = true;

        if (specMode != XyCombSpecMode.None)
        {
            canSelectGlyph = false;
            canSelectCard = false;
            if (specMode == XyCombSpecMode.SelectGlyph)
            {
                canSelectGlyph = true;
            }
            if (specMode == XyCombSpecMode.SelectOppCard || specMode == XyCombSpecMode.SelectMyCard)
            {
                canSelectCard = true;
            }
        }

        if (canSelectGlyph)
        {
            if (this.xyComb.turn == XyCombTurn.Player && (this.xyComb.turnMode == XyCombTurnMode.SelectGlyph || this.xyComb.turnMode == XyCombTurnMode.SelectSecondGlyph))
            {
                if (selectGlyph)
                {
                    int glyphID = this.xyComb.dice.GetGlyphByXY(x, y);
                    if (glyphID >= 0)
                    {
                        this.xyComb.dice.glyphID = glyphID;
                        this.highDiscard = this.xyComb.MakeGlyphCursorByGlyph(this.xyComb.dice.GetSelectedGlyph());
                        Globals.sounds.Play("sparrow_click");
						return;
                    }
                }
            }
        }

        if (canSelectCard)
        {
            for (int j = 0; j < 2; j++)
            {
                // SelectOppCard restricts clicks to player 1's cards and SelectMyCard to player
                // 0's cards.
                if (specMode == XyCombSpecMode.SelectOppCard && j == 0)
                {
                    continue;
                }
                if (specMode == XyCombSpecMode.SelectMyCard && j == 1)
                {
                    continue;
                }
                for (int i = 0; i < this.xyComb.players[j].cardCount; i++)
                {
                    if (this.xyComb.players[j].cards[i].mouseOver)
                    {
                        // Clicking the card already under the cursor does nothing.
                        if (j == this.xyComb.cardCursorPID && i == this.xyComb.cardCursorID)
                        {
                            continue;
                        }

                        // In SelectMyCard the use button stays hidden, so choosing one's own card
                        // as a target cannot trigger a play.
                        this.SelectCursorCard(j, i, !(specMode == XyCombSpecMode.SelectMyCard));
                        Globals.sounds.Play("sparrow_click");
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the card cursor and restarts the card-type hint timer; showUseButton false keeps the
    /// use button as it was.
    /// </summary>
    public void SelectCursorCard(int PID, int CID, bool showUseButton = true)
	{
		this.xyComb.DisableCardCursor();

		this.xyComb.cardCursorPID = PID;
		this.xyComb.cardCursorID = CID;
		this.xyComb.typeHintTime = Globals.frameStartTime;
		this.xyComb.EnableCardCursor(this.xyComb.cardCursorID, this.xyComb.cardCursorPID);

        if (showUseButton)
        {
		    this.EnableUseButtonForCard(this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID]);
        }
	}

	public override void MouseMoveScreen(Single x, Single y)
	{
	}

	public override void MouseUpScreen(Single x, Single y)
	{
	}

	public override void ClickRightScreen(Single x, Single y, Boolean down)
	{
	}

	/// <summary>
	/// W, S, A and D map to arrow directions 0, 1, 2 and 3; Q matches PageUp and E matches
	/// PageDown.
	/// </summary>
	public override void KeyPressScreen()
	{
		if (Keyboard.current[Key.W].isPressed)
		{
			this.ArrowPressScreen(0);
		}
		if (Keyboard.current[Key.A].isPressed)
		{
			this.ArrowPressScreen(2);
		}
		if (Keyboard.current[Key.S].isPressed)
		{
			this.ArrowPressScreen(1);
		}
		if (Keyboard.current[Key.D].isPressed)
		{
			this.ArrowPressScreen(3);
		}		
		if (Keyboard.current[Key.PageUp].isPressed || Keyboard.current[Key.Q].isPressed)
		{
			this.PageNextPressScreen();
		}
		if (Keyboard.current[Key.PageDown].isPressed || Keyboard.current[Key.E].isPressed)
		{
			this.PagePrevPressScreen();
		}
    }

	public override void FirePressScreen()
	{
	}

	public override void EscPressScreen()
	{
	}

	/// <summary>
	/// Moves the die cursor to the next glyph on the current face, wrapping to 0 and skipping
	/// hidden glyphs; with four glyphs, ID 3 goes to 0. The loop bound stops the search after one
	/// extra lap if every glyph is hidden.
	/// </summary>
	public override void PageNextPressScreen()
    {
        if (specMode != XyCombSpecMode.None && specMode != XyCombSpecMode.SelectGlyph)
        {
            return;
        }

        if (this.xyComb.PAUSED || this.xyComb.turn != XyCombTurn.Player || this.xyComb.turnMode != XyCombTurnMode.SelectGlyph && this.xyComb.turnMode != XyCombTurnMode.SelectSecondGlyph)
        {
			return;
		}
		int i = 0;
		do
		{
			if (this.xyComb.dice.glyphID < this.xyComb.dice.glyphIDS[this.xyComb.dice.edgeID].Count - 1)
			{
				this.xyComb.dice.glyphID++;
			}
			else
			{
				this.xyComb.dice.glyphID = 0;
			}
			if (this.xyComb.dice.hidedIDS.IndexOf(this.xyComb.dice.glyphIDS[this.xyComb.dice.edgeID][this.xyComb.dice.glyphID]) < 0)
			{
				break;
			}
		}
		while (i++ < this.xyComb.dice.glyphIDS[this.xyComb.dice.edgeID].Count);
		this.highDiscard = this.xyComb.MakeGlyphCursorByGlyph(this.xyComb.dice.GetSelectedGlyph());
		Globals.sounds.Play("sparrow_click");
	}

	/// <summary>
	/// Same as PageNextPressScreen but moves backward, wrapping from 0 to the last glyph.
	/// </summary>
	public override void PagePrevPressScreen()
	{
        if (specMode != XyCombSpecMode.None && specMode != XyCombSpecMode.SelectGlyph)
        {
            return;
        }
        if (this.xyComb.PAUSED || this.xyComb.turn != XyCombTurn.Player || this.xyComb.turnMode != XyCombTurnMode.SelectGlyph && this.xyComb.turnMode != XyCombTurnMode.SelectSecondGlyph)
        {
			return;
		}
		int i = 0;
		do
		{
			if (this.xyComb.dice.glyphID > 0)
			{
				this.xyComb.dice.glyphID--;
			}
			else
			{
				this.xyComb.dice.glyphID = this.xyComb.dice.glyphIDS[this.xyComb.dice.edgeID].Count - 1;
			}
			if (this.xyComb.dice.hidedIDS.IndexOf(this.xyComb.dice.glyphIDS[this.xyComb.dice.edgeID][this.xyComb.dice.glyphID]) < 0)
			{
				break;
			}
		}
		while (i++ < this.xyComb.dice.glyphIDS[this.xyComb.dice.edgeID].Count);
		this.highDiscard = this.xyComb.MakeGlyphCursorByGlyph(this.xyComb.dice.GetSelectedGlyph());
		Globals.sounds.Play("sparrow_click");
	}

	public override void EastPressScreen()
	{
	}

	public override void NorthPressScreen()
	{
	}

	public override void CtrlPressScreen(Key key)
    {
    }

	/// <summary>
	/// Moves the card cursor: 0 and 1 switch between the opponent's and the player's rows (only
	/// outside special modes), while 2 and 3 step the card index up and down within the row.
	/// Special modes that pick a glyph or an edge ignore arrows.
	/// </summary>
	public override void ArrowPressScreen(Int32 dir)
	{
		if (this.specMode == XyCombSpecMode.SelectEdge || this.specMode == XyCombSpecMode.SelectGlyph)
		{
			return;
		}
        // With no cursor yet, it starts on the player's first card.
        if (this.xyComb.cardCursorID < 0 || this.xyComb.cardCursorPID < 0)
        {
            this.xyComb.cardCursorID = 0;
            this.xyComb.cardCursorPID = 0;
            this.xyComb.EnableCardCursor(this.xyComb.cardCursorID, this.xyComb.cardCursorPID);
        }
		switch (dir)
		{
			case 0:
            {
                // In a special mode the row cannot change, so the cursor stays on the hand being
                // targeted.
                if (this.xyComb.cardCursorPID == 0 && this.specMode == XyCombSpecMode.None)
                {
					this.xyComb.DisableCardCursor();
					this.xyComb.cardCursorPID = 1;
					this.xyComb.typeHintTime = Globals.frameStartTime;
					this.xyComb.EnableCardCursor(this.xyComb.cardCursorID, this.xyComb.cardCursorPID);
					this.EnableUseButtonForCard(this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID]);
                }
                break;
            }
			case 2:
			{
				if (this.xyComb.cardCursorID < this.xyComb.players[this.xyComb.cardCursorPID].cardCount - 1)
				{
					this.xyComb.DisableCardCursor();
					this.xyComb.cardCursorID++;
					this.xyComb.typeHintTime = Globals.frameStartTime;
					this.xyComb.EnableCardCursor(this.xyComb.cardCursorID, this.xyComb.cardCursorPID);
					if (this.specMode != XyCombSpecMode.SelectMyCard)
					{
						this.EnableUseButtonForCard(this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID]);
					}
				}
				break;
			}
			case 1:
			{
				if (this.xyComb.cardCursorPID == 1 && this.specMode == XyCombSpecMode.None)
				{
					this.xyComb.DisableCardCursor();
					this.xyComb.cardCursorPID = 0;
					this.xyComb.typeHintTime = Globals.frameStartTime;
					this.xyComb.EnableCardCursor(this.xyComb.cardCursorID, this.xyComb.cardCursorPID);
					this.EnableUseButtonForCard(this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID]);
				}
				break;
			}
			case 3:
			{
				if (this.xyComb.cardCursorID > 0)
				{
					this.xyComb.DisableCardCursor();
					this.xyComb.cardCursorID--;
					this.xyComb.typeHintTime = Globals.frameStartTime;
					this.xyComb.EnableCardCursor(this.xyComb.cardCursorID, this.xyComb.cardCursorPID);
					if (this.specMode != XyCombSpecMode.SelectMyCard)
					{
						this.EnableUseButtonForCard(this.xyComb.players[this.xyComb.cardCursorPID].cards[this.xyComb.cardCursorID]);
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// The use button appears only under the player's own active card (not isAI) on an unpaused
	/// first pick. SetupRerollButton runs afterwards because the reroll button's visibility depends
	/// on the use button.
	/// </summary>
	public void EnableUseButtonForCard(XyCombCard c)
    {
        if (c.active && !c.isAI && this.xyComb.turn == XyCombTurn.Player && this.xyComb.turnMode == XyCombTurnMode.SelectGlyph && !this.xyComb.PAUSED)
        {
            this.useButton.SetPos(c.bodySprite.x - 1, c.bodySprite.y + 4, this.useButton.z);
            this.useButton.enabled = true;
        }
        else
        {
            this.useButton.enabled = false;
        }
        this.SetupRerollButton();
    }

    /// <summary>
    /// Clears the cursor to -1, which marks no selection; ArrowPressScreen restarts it at player 0,
    /// card 0.
    /// </summary>
    public void DisableCardCursor()
    {
        this.xyComb.DisableCardCursor();
        this.useButton.enabled = false;
        this.xyComb.cardCursorPID = -1;
        this.xyComb.cardCursorID = -1;
        this.SetupRerollButton();
    }

	public override void ArrowStickPressScreen(Int32 dir)
	{
	}

	public override void onCharacterInputScreen(Char ch)
	{
	}

	public override void OnLeaveScreen(Int32 toScreenID)
	{
    }

	/// <summary>
	/// On the first entry after CreateNewGame it makes an opening roll that does not count toward
	/// growth. firstHintShown must be cleared after that roll, because MakeAction_ROLL sets it, so
	/// that CallbackXyComb shows the first hint.
	/// </summary>
	public override void OnEnterScreen(Int32 fromScreenID)
	{
        this.gameComplete = false;
        this.xyComb.MoveCardsToPlace();
        this.xyComb.dice.dice3D.StartTransition(Globals.frameStartTime, 2f);
        if (!this.gameStarted)
        {
            this.MakeAction_ROLL(true);
            this.firstHintShown = false;
            this.gameStarted = true;
        }

        // Music restarts on every entry except from screen 2.
        if (fromScreenID != 2)
		{
			Globals.music.Stop();
			Globals.music.Play("11", true);
		}
	}

	public override void OnLocationComplete()
	{
	}

	public override void OnLocationFailed()
	{
	}
}
