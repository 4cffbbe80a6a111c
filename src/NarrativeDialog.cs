/*
 * Shows a run of text bubbles one at a time, advanced by one next button that the constructor
 * registers on a TextScreen. AddTwoSideBubbles fills the list from numbered string resources and
 * alternates two speaker sprites. Start opens bubble 0 and raises Globals.narrativeDialogStarted.
 * Each press goes through PushNext, and passing the last bubble calls Finish, which lowers the
 * flag and schedules the dialog callback. Draw must run every frame to render the current bubble
 * and keep the button beside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class NarrativeDialog {
  public List<TextBubble> textBubbles = new List<TextBubble>();

  public int curBubbleID = 0;

  public bool hasNextButton = true;
  public Button nextButton;

  public CallbackNarrative callbackFinal;

  public bool hasFinalCallback;

  public bool enabled;

  public TextScreen screen;

  /// <summary>
  /// hasNextButton is already true from its initializer when this runs, so the button is always
  /// built; it stays disabled until Start.
  /// </summary>
  public NarrativeDialog(TextScreen scr) {
    screen = scr;
    if (hasNextButton) {
      nextButton = new Button(1, ">>", 0, 0, 0, 5, 3, 2, 4, PushNext, Key.Enter, 32, true, "Enter#202020;(#808080;A#202020;)", true, true);
      nextButton.enabled = false;
      scr.buttons.Add(nextButton);
    }
  }

  public void SetFinalCallback(CallbackNarrative func) {
    callbackFinal    = func;
    hasFinalCallback = true;
  }

  /// <summary>
  /// The callback runs from PushNext when the player leaves bubble bid for a following one; leaving
  /// the last bubble goes to Finish instead.
  /// </summary>
  public void SetBubbleCallback(int bid, CallbackNarrative func) {
    if (bid >= textBubbles.Count) {
      Debug.Log("ERROR: Can't set callback - index is too high: " + bid.ToString() + "!");
      return;
    }
    textBubbles[bid].callbackFinal    = func;
    textBubbles[bid].hasFinalCallback = true;
  }

  public void AddBubble() {
  }

  public void AddTwoSideBubbles(string resPrefix, bool firstIsRight, Sprite sprt1, Sprite sprt2, float dx1 = 0, float dy1 = 0, float dx2 = 0, float dy2 = 0) {
    string sn;
    TextBubble tb;
    Sprite[] sprt = new Sprite[]{sprt2, sprt1};
    float[] dx = new float[]{dx2, dx1};
    float[] dy = new float[]{dy2, dy1};
    int rOffset = firstIsRight ? 1 : 0;
    // Keys run prefix_1_1, prefix_1_2, prefix_2_1 and so on (pair number, then side 1 or 2),
    // stopping at the first missing key or after 99. Odd i uses sprt1, dx1, dy1 and sound tell4.
    // With firstIsRight, rOffset 1 makes i=1 give (1+1)%2==0, so the first bubble is right aligned
    // and the sides alternate.
    for (int i = 1; i < 100; i++) {
      sn = resPrefix + "_" + (1 + (i-1)/2).ToString() + "_" + ((i - 1) % 2 + 1).ToString();
      if (Globals.strings.Exists(sn) == false) break;
      tb = new TextBubble(sn, sprt[i%2], dx[i%2], dy[i%2], Globals.HEX2Color("666666"), Globals.COLOR_CREY_2*0.8f, 36, ((i + rOffset) % 2) == 0, true, true);
      if (i % 2 == 0) tb.sound = "tell1";
      else            tb.sound = "tell4";
      textBubbles.Add(tb);
    }
  }

  public void SetNextBubblePos() {
    if (hasNextButton == false) return;
    // Draw with justCalc only computes the layout, so the button can be placed before the bubble
    // is rendered.
    textBubbles[curBubbleID].Draw(Globals.frameStartTime, true);
    nextButton.SetPos(textBubbles[curBubbleID].xx + 3, textBubbles[curBubbleID].y-1, textBubbles[curBubbleID].z-0.01f);
  }

  public void PushNext(Button btn) {
    curBubbleID++;
    if (curBubbleID >= textBubbles.Count) {
      Finish();
      return;
    }

    if (textBubbles[curBubbleID].sound != "") Globals.sounds.Play(textBubbles[curBubbleID].sound);

    // This is the callback of the bubble just left; it runs after the new bubble's sound and
    // before the new start time is set.
    if (textBubbles[curBubbleID - 1].hasFinalCallback) {
      textBubbles[curBubbleID - 1].callbackFinal(this);
    }
    textBubbles[curBubbleID].startTime = Globals.frameStartTime;
    SetNextBubblePos();
  }

  public void Start() {
    if (textBubbles.Count == 0) {
      Debug.Log("ERROR: Can't start narrative dialog with empty bubbles!");
      return;
    }
    Globals.narrativeDialogStarted = true;
    enabled                 = true;
    curBubbleID             = 0;
    nextButton.enabled      = true;
    textBubbles[0].startTime = Globals.frameStartTime;
    if (textBubbles[0].sound != "") Globals.sounds.Play(textBubbles[0].sound);
    SetNextBubblePos();
  }

  public void Finish() {
    Globals.narrativeDialogStarted = false;
    enabled                 = false;
    nextButton.enabled      = false;

    if (hasFinalCallback) {
      // FinalCallback is passed by name as a string and runs 0.3 seconds later.
      Globals.CreateDelayCall(this, "FinalCallback", 0.3f);
    }
  }

  public void FinalCallback() {
    callbackFinal(this);
  }

  public void Draw(float t) {
    if (enabled == false) return;
    textBubbles[curBubbleID].Draw(t);
    nextButton.SetPos(textBubbles[curBubbleID].xx + 3, textBubbles[curBubbleID].y-1, textBubbles[curBubbleID].z-0.01f);
  }
}
