/*
 * Builds and runs a two-player glyph dice game. The game object owns two players, a deck with one
 * card per CardType, and a twelve-faced die whose face glyphs come from the first glyph of each
 * player's five cards. XyCombDice animates a throw as gravity bounces across the free area right
 * of the hands, aligns a random face while rising to its rest point, and reports through
 * endRollCallback(0); StartRotateTo turns to a chosen face and reports endRollCallback(1). Once
 * the die rests, a glyph cursor on the current face drives the hiding of used glyphs and the
 * highlighting of player card slots. Each frame, XyComb.Draw renders the die, then the hands and
 * hints, then the discard line and card activation effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Die state: face content, Sprite3D rendering, bounce physics, settling animations, and a cursor
/// over the glyphs of the face that is up (edgeID).
/// </summary>
public class XyCombDice {
    public CubeSize size;
    public Sprite3D dice3D;
    public XyComb game;
    /// <summary>
    /// One list per face of (glyph, colour): slot 0 uses the unique colour, 1 shared, 2 common, and
    /// slot 3 onward holds '-' in grey.
    /// </summary>
    public List<List<(char, Color)>> edgeChars = new List<List<(char, Color)>>();
    /// <summary>
    /// True only when a Medium die settles on face 1 or 10; MakeGlyphCursorByGlyph then swaps which
    /// player's slot gets cursor style 0 or 1.
    /// </summary>
    public bool zeroEdge = false;
    public List<XyCombPlayer> players = new List<XyCombPlayer>();
    public float cx;
    public float cy;
    public float radius;
    public Quaternion curRotQ = Quaternion.identity;
    public Vector3[] vecCenters;
    /// <summary>
    /// Per face, the indices of its glyph points inside dice3D, filled by GenerateDodecahedron;
    /// glyphID indexes into the inner list.
    /// </summary>
    public List<List<int>> glyphIDS = new List<List<int>>();
    public int edgeID = -1; // edge id
    public int glyphID = -1; // glyph id on edge edgeID
    public float curGlyphX;
    public float curGlyphY;
    /// <summary>
    /// Parallel with hidedColors: entry i is a greyed point id and the colour it had before, so
    /// UnHideUsedGlyphs can restore it.
    /// </summary>
    public List<int> hidedIDS = new List<int>();
    /// <summary>
    /// Filled by GenerateDodecahedron; it is indexed by edgeID once the die settles, so when
    /// non-empty it needs one entry per face.
    /// </summary>
    public List<int> specIDS = new List<int>();
    public List<Color> hidedColors = new List<Color>();
    public bool iAmDead = false;
    public bool bounceFlag = false;
    public float g = 133; // gravity force...
    public float vX; // X velocity
    public float vY; // Y velocity
    public float x;
    public float y;
    public float z;
    /// <summary>
    /// Rest point where a throw ends, set by CalcCenter.
    /// </summary>
    public float xStop;
    public float yStop;
    public int maxBounces = 2;
    public int bounceCount = 0;
    public bool isLastBounce = false;
    /// <summary>
    /// Range for the random landing target chosen at each bounce.
    /// </summary>
    public float leftWall;
    public float rightWall;
    public float goalX;
    /// <summary>
    /// Time until the target point: flight to the next ground contact, or to the apex on the last
    /// bounce; vX is derived from it.
    /// </summary>
    public float flyT = 1;
    public Vector3 angularVelocity = Vector3.zero;
    public bool isAligning = false;
    public Quaternion startRotQ = Quaternion.identity;
    public Quaternion targetRotQ = Quaternion.identity;
    /// <summary>
    /// A settled face's normal is rotated onto this direction.
    /// </summary>
    public Vector3 desiredDirection = Vector3.back;
    public bool stopEffectFlag = false;
    public float stopEffectTime;
    public bool rotateToFlag = false;
    public float rotateToTime = 0;

    /// <summary>
    /// Requires two players, each with at least five cards and a cardCount of at most five (a
    /// larger count makes a free array size negative); in-hand cards fill ps arrays and the rest
    /// fill free arrays.
    /// </summary>
    public XyCombDice(CubeSize size_, XyComb game_) {
        size = size_;
        game = game_;
        players = game.players;
        string[] ps1 = new string[game.players[0].cardCount];
        string[] ps2 = new string[game.players[1].cardCount];
        string[] free1 = new string[5 - game.players[0].cardCount];
        string[] free2 = new string[5 - game.players[1].cardCount];
        for (int i = 0; i < 5; i++) {
            if (i < game.players[0].cardCount) {
                ps1[i] = game.players[0].cards[i].glyphs[0].ToString();
            }
            else {
                free1[i - game.players[0].cardCount] = game.players[0].cards[i].glyphs[0].ToString();
            }
            if (i < game.players[1].cardCount) {
                ps2[i] = game.players[1].cards[i].glyphs[0].ToString();
            } else {
                free2[i - game.players[1].cardCount] = game.players[1].cards[i].glyphs[0].ToString();
            }
        }

        // dice_content is indexed [face][slot]; only the first character of each of the first
        // three slot strings is used.
        string[][] dice_content = null;
        switch (size) {
            case CubeSize.Small:
                dice_content = CubeFaceGenerator.GenerateCubeFaces(ps1, ps2, free1, free2, CubeSize.Small);
                break;
            case CubeSize.Medium:
                dice_content = CubeFaceGenerator.GenerateCubeFaces(ps1, ps2, free1, free2, CubeSize.Medium);
                break;
            case CubeSize.Large:
                dice_content = CubeFaceGenerator.GenerateCubeFaces(ps1, ps2, free1, free2, CubeSize.Large);
                break;
        }

        // curCol carries over between slots, so every slot past 3 stays grey as well.
        Color curCol = Color.white;
        for (int i = 0; i < 12; i++) {
            edgeChars.Add(new List<(char, Color)>());
            List<(char, Color)> tabch = edgeChars[edgeChars.Count - 1];
            for (int j = 0; j < dice_content[i].Length; j++) {
                switch (j) {
                    case 0:
                        curCol = XyCombCard.GLYPH_UNIQUE_COLOR;
                        break;
                    case 1:
                        curCol = XyCombCard.GLYPH_SHARED_COLOR;
                        break;
                    case 2:
                        curCol = XyCombCard.GLYPH_COMMON_COLOR;
                        break;
                    case 3:
                        curCol = Globals.COLOR_CREY_1;
                        break;
                }
                // Slots from 3 on become '-', the same marker passed to GenerateDodecahedron and
                // searched for by SetGlyphCursorOnSpecial.
                tabch.Add((j < 3 ? dice_content[i][j][0] : '-', curCol));
            }
        }

        dice3D = new Sprite3D();
        dice3D.lightFlag = true;
        dice3D.lightVector = new Vector3(10, 5, -20);
        dice3D.havePointLight = true;
        dice3D.pointColor = Globals.HEX2Color("ff8800");
        dice3D.minColorK = 0.8f;
        dice3D.pointLightPos = new Vector3(-10, 5, 20);
        dice3D.zShadeFlag = true;
        dice3D.zShadeFactor = 3;
        dice3D.aninOneFrameDur = 0.1f;
        dice3D.zCut = 0;
        dice3D.captionColor = Globals.HEX2Color("ff4400");
        // UnHideCurrentSpecGlyph restores this same curCaptionColor value.
        dice3D.curCaptionColor = Globals.HEX2Color("ff8800");

        // Radius also serves as ground height for bounces and as the inset of both walls.
        switch (size) {
            case CubeSize.Small:
                radius = 5;
                break;
            case CubeSize.Medium:
                radius = 6;
                break;
            case CubeSize.Large:
                radius = 7;
                break;
        }
        vecCenters = new Vector3[12];
        dice3D.GenerateDodecahedron(radius, false, "::::", edgeChars, vecCenters, glyphIDS, specIDS, '-', size == CubeSize.Medium ? 0.7f : -1);

        // anims is the ceiling of the square root of the point count; for example 50 points gives
        // 8, so the call gets 9, 7, 8, 8.
        int anims = Mathf.CeilToInt(Mathf.Sqrt(dice3D.points.Count));
        dice3D.AddTransitionFlat(anims + 1, anims - 1, anims, anims, 0, 0, 0, null);

        // Captions follow SPECIAL_GLYPHS_RND order, which is why the game can look up
        // SPECIAL_GLYPHS_RND[dice.edgeID] for the settled face.
        for (int i = 0; i < specIDS.Count; i++) {
            dice3D.AddCaption(specIDS[i], Globals.SPECIAL_GLYPHS_RND[i]);
        }

        // The die starts at its rest point, at depth 10.
        CalcCenter();
        x = cx;
        y = cy;
        z = 10;
    }

    /// <summary>
    /// The right wall is 96 minus radius; the left edge lies past the wider hand. Example: step 13
    /// and max cardCount 3 give 39, cx = 39 + 28.5 - 3 = 64.5, and with radius 5 the walls become
    /// 44 and 91.
    /// </summary>
    public void CalcCenter() {
        rightWall = 96 - radius;
        leftWall = game.handCardStep * Mathf.Max(players[0].cardCount, players[1].cardCount);
        cx = leftWall + 0.5f * (96 - leftWall) - 3;
        leftWall += radius;
        cy = 15f;
        xStop = cx;
        yStop = cy;
    }

    /// <summary>
    /// Sets launch state only; Draw integrates the motion. Each axis spins randomly within ±170
    /// degrees per second, and the bounce counter restarts.
    /// </summary>
    public void StartBounce() {
        vX = Globals.Range(-20, 20);
        vY = 23;
        bounceFlag = true;
        isLastBounce = false;
        bounceCount = 0;
        angularVelocity = new Vector3(
            Globals.Range(-170,170),
            Globals.Range(-170, 170),
            Globals.Range(-170, 170)
        );

        goalX = cx;
    }

    /// <summary>
    /// Computes the target as a world-space turn that brings the chosen face's normal onto
    /// desiredDirection, applied after the current rotation; Draw slerps over one second, so t must
    /// share a clock with Globals.frameStartTime.
    /// </summary>
    public void StartRotateTo(int newEdgeID) {
        rotateToFlag = true;
        rotateToTime = Globals.frameStartTime;

        startRotQ = curRotQ;
        edgeID = newEdgeID;
        Vector3 faceDirLocal = vecCenters[edgeID].normalized;
        Quaternion rotQ = Quaternion.FromToRotation(startRotQ * faceDirLocal, desiredDirection);
        targetRotQ = rotQ * startRotQ;
    }

    /// <summary>
    /// Greys the selected glyph point and records its old colour; it does nothing when no face or
    /// glyph is selected.
    /// </summary>
    public void HideCurrentGlyph() {
        if (edgeID < 0 || glyphID < 0) {
            return;
        }
        int realGlyphID = glyphIDS[edgeID][glyphID];
        hidedIDS.Add(realGlyphID);
        hidedColors.Add(dice3D.colors[realGlyphID]);

        dice3D.colors[realGlyphID] = Globals.COLOR_CREY_1 * 0.5f;
    }

    public void UnHideUsedGlyphs() {
        for (int i = 0; i < hidedIDS.Count; i++) {
            dice3D.colors[hidedIDS[i]] = hidedColors[i];
        }
        hidedIDS.Clear();
        hidedColors.Clear();
    }

    /// <summary>
    /// The special glyph is hidden only by changing the caption colour, not through hidedIDS.
    /// </summary>
    public void HideCurrentSpecGlyph() {
        dice3D.curCaptionColor = Globals.COLOR_CREY_1;
    }

    public void UnHideCurrentSpecGlyph() {
        dice3D.curCaptionColor = Globals.HEX2Color("ff8800");
    }

    public void MakeDead(Sandbox sand) {
        // From now on Draw returns at once; the Sandbox argument is not used.
        iAmDead = true;
    }

    /// <summary>
    /// Runs once per frame: bounce physics, then settle pulse, then rotate-to animation, then
    /// rendering and the glyph cursor.
    /// </summary>
    public void Draw(float t, float dt) {
        if (iAmDead) {
            return;
        }
        // Rendering uses the orientation from before this frame's rotation update.
        Quaternion realQ = curRotQ;
        if (bounceFlag) {
            // Long frames are capped at 0.05 s so one step cannot jump far through the ground.
            if (dt > 0.05f) {
                dt = 0.05f;
            }
            vY -= g * dt;
            float newX = x + vX * dt;
            float newY = y + vY * dt;
            // Ground contact is when the centre drops below radius; every contact picks a new
            // target and spin and plays a sound.
            if (newY < radius) {
                bounceCount++;
                goalX = Globals.Range(leftWall, rightWall);
                angularVelocity = new Vector3(
                    Globals.Range(-170,170),
                    Globals.Range(-170, 170),
                    Globals.Range(-170, 170)
                );
                Globals.sounds.Play("antena1", false);

                // Last bounce: launch speed is sqrt(2g·h) so the apex lands at the rest height.
                // Example: g 133, yStop 15, radius 5 gives h = 11, vY ≈ 54.1, flyT ≈ 0.41 s. A
                // random face becomes the result.
                if (bounceCount >= maxBounces) {
                    isLastBounce = true;
                    vY = Mathf.Sqrt(2 * g * (yStop - radius + 1));
                    newY = radius + 0.0001f;
                    goalX = xStop;
                    flyT = vY / g;
                    isAligning = true;

                    startRotQ = curRotQ;
                    edgeID = Globals.Range(0, vecCenters.Length);
                    Vector3 faceDirLocal = vecCenters[edgeID].normalized;
                    Quaternion rotQ = Quaternion.FromToRotation(startRotQ * faceDirLocal, desiredDirection);
                    targetRotQ = rotQ * startRotQ;
                } else {
                    // Reflects with 0.95 restitution and mirrors the penetration; flyT = 2v/g is
                    // the full air time. Example: impact at -30 gives 28.5 and about 0.43 s.
                    vY = -vY * 0.95f;
                    newY = 2 * radius - newY;
                    flyT = 2 * vY / g;
                }
                // Horizontal speed reaches goalX exactly when flyT runs out.
                vX = (goalX - x) / flyT;
            }
            if (isAligning) {
                // Alignment progress follows height, so the face is fully aligned at yStop; at y =
                // 10 with radius 5 and yStop 15 it is 0.5.
                float progress = Mathf.Clamp01((newY - radius) / (yStop - radius));
                curRotQ = Quaternion.Slerp(startRotQ, targetRotQ, progress);
            } else {
                if (angularVelocity != Vector3.zero) {
                    // Free spin rotates about the angular velocity axis by |ω|·dt each frame.
                    Vector3 angRad = angularVelocity * Mathf.Deg2Rad;
                    float angleStep = angRad.magnitude * dt;
                    if (angleStep > 0f) {
                        Vector3 axis = angRad.normalized;
                        Quaternion deltaRotation = Quaternion.AngleAxis(angleStep * Mathf.Rad2Deg, axis);
                        curRotQ = deltaRotation * curRotQ;
                    }
                }

            }

            // Stops within 0.06 below the apex while still rising, snaps to the rest height, and
            // starts the settle pulse.
            if (isLastBounce && newY >= yStop - 0.06f && vY > 0) {
                newY = yStop;
                vX = 0;
                vY = 0;
                bounceFlag = false;
                isAligning = false;
                angularVelocity = Vector3.zero;
                stopEffectFlag = true;
                stopEffectTime = t;
                Globals.sounds.Play("thing_del", false);
            }
            x = newX;
            y = newY;
        }

        if (stopEffectFlag) {
            // The pulse lasts 1/3.5 ≈ 0.29 s while the scale rises from 1 to 1.2 and back through
            // a sine.
            float dk = (t - stopEffectTime) * 3.5f;
            if (dk >= 1) {
                dk = 1;
                stopEffectFlag = false;
                if (specIDS.Count > 0) {
                    dice3D.curCaptionID = specIDS[edgeID];
                }
                if (size == CubeSize.Medium) {
                    if (edgeID == 1 || edgeID == 10) {
                        zeroEdge = true;
                    } else {
                        zeroEdge = false;
                    }
                } else {
                    zeroEdge = false;
                }
                // Argument 0 tells the game a throw has settled.
                game.endRollCallback(0);
            }
            float scale = 1f + 0.2f * Mathf.Sin(dk * Mathf.PI);
            dice3D.scaleVector = new Vector3(scale, scale, scale);
        }

        if (rotateToFlag) {
            // The rotate-to lasts one second with the same scale pulse; it ends with callback
            // argument 1.
            float dk = t - rotateToTime;
            if (dk >= 1) {
                dk = 1;
                rotateToFlag = false;
                if (specIDS.Count > 0) {
                    dice3D.curCaptionID = specIDS[edgeID];
                }
                if (size == CubeSize.Medium) {
                    if (edgeID == 1 || edgeID == 10) {
                        zeroEdge = true;
                    } else {
                        zeroEdge = false;
                    }
                } else {
                    zeroEdge = false;
                }
                game.endRollCallback(1);
            }
            float scale = 1f + 0.2f * Mathf.Sin(dk * Mathf.PI);
            dice3D.scaleVector = new Vector3(scale, scale, scale);

            curRotQ = Quaternion.Slerp(startRotQ, targetRotQ, dk);
        }

        dice3D.x = x;
        dice3D.y = y;
        dice3D.z = z;
        // Adds a slow wobble of up to 5 degrees on two axes.
        Quaternion tq = Quaternion.Euler(5f * Mathf.Sin(0.5f * t), 5f * Mathf.Cos(0.5f * t), 0);
        // shadow
        Globals.RenderNextLayer(true);
        dice3D.Update(t, dt, 0, 0, 0, 0, 0, 0, null, -1, false, realQ * tq);
        // dice
        Globals.RenderNextLayer(true);
        dice3D.Update(t, dt, 0, 0, 0, 0, 0, 0, null, 1, false, realQ * tq);

        // The cursor frame appears only on a resting die with a selection; glyphID wraps to 0 if
        // it exceeds the new face's count. A hidden glyph gets no frame and keeps the old cursor
        // coordinates.
        if (!bounceFlag && edgeID >= 0 && glyphID >= 0) {
            if (glyphID >= glyphIDS[edgeID].Count) {
                glyphID = 0;
            }
            Globals.RenderNextLayer(true);
            int realGlyphID = glyphIDS[edgeID][glyphID];
            if (hidedIDS.IndexOf(realGlyphID) < 0) {
                curGlyphX = dice3D.pointsView[realGlyphID].x;
                curGlyphY = dice3D.pointsView[realGlyphID].y;
                Globals.RenderFrame('|', '-', '+', curGlyphX - 2, curGlyphY +1, -1, 5, 3, Color.white * 0.4f, false, t);
            }
        } else {
            // Consumes a layer even without a frame, so later layers keep the same order.
            Globals.RenderNextLayer(true);
        }
        dice3D.DrawCaptions("-");
        Globals.RenderNextLayer(true, true);
    }

    /// <summary>
    /// Reads projected positions from the last dice3D.Update, so it gives current values only after
    /// a Draw.
    /// </summary>
    public void SetGlyphCursorPos() {
        if (bounceFlag || edgeID < 0 || glyphID < 0) {
            return;
        }
        if (glyphID >= glyphIDS[edgeID].Count) {
            glyphID = 0;
        }

        int realGlyphID = glyphIDS[edgeID][glyphID];
        if (hidedIDS.IndexOf(realGlyphID) < 0) {
            curGlyphX = dice3D.pointsView[realGlyphID].x;
            curGlyphY = dice3D.pointsView[realGlyphID].y;
        }
    }

    public void SetGlyphCursorID(int gid) {
        glyphID = gid;
        SetGlyphCursorPos();
    }

    /// <summary>
    /// Selects the first '-' slot on the current face; if there is none, glyphID stays as it was.
    /// Needs edgeID ≥ 0.
    /// </summary>
    public void SetGlyphCursorOnSpecial() {
        for (int i = 0; i < edgeChars[edgeID].Count; i++) {
            if (edgeChars[edgeID][i].Item1 == '-') {
                glyphID = i;
                break;
            }
        }
        SetGlyphCursorPos();
    }

    /// <summary>
    /// Returns the face-local index of the nearest visible glyph within distance 4 of (x, y), or
    /// -1. The locals shadow the fields, so the selection does not change.
    /// </summary>
    public int GetGlyphByXY(float x, float y) {
        if (bounceFlag || edgeID < 0) {
            return -1;
        }
        float dist;
        float minDist = 1000000;
        int minID;
        int glyphID = 0;
        for (int i = 0; i < glyphIDS[edgeID].Count; i++) {
            minID = glyphIDS[edgeID][i];
            // Hidden glyphs get the same value as the starting minimum, so they can never win.
            if (hidedIDS.IndexOf(minID) >= 0) {
                dist = 1000000;
            } else {
                dist = Globals.rhoTXT2(x, y, dice3D.pointsView[minID].x, dice3D.pointsView[minID].y);
            }
            if (dist < minDist) {
                minDist = dist;
                glyphID = i;
            }
        }
        if (minDist < 4)
            return glyphID;
        return -1;
    }
    /// <summary>
    /// Returns '-' when nothing can be chosen, which matches the special-slot marker.
    /// </summary>
    public char GetSelectedGlyph() {
        if (bounceFlag || edgeID < 0 || glyphID < 0) {
            return '-';
        }
        if (hidedIDS.IndexOf(glyphIDS[edgeID][glyphID]) >= 0) {
            return '-';
        }
        return edgeChars[edgeID][glyphID].Item1;
    }

    /// <summary>
    /// Visible glyphs on the current face paired with their face-local index; the list is empty
    /// while the die is bouncing or before a face is set.
    /// </summary>
    public List<(char, int)> GetCurEdgeGlyphs() {
        List<(char, int)> res = new List<(char, int)>();

        if (bounceFlag || edgeID < 0) {
            return res;
        }

        for (int i = 0; i < glyphIDS[edgeID].Count; i++) {
            if (hidedIDS.IndexOf(glyphIDS[edgeID][i]) < 0) {
                res.Add((edgeChars[edgeID][i].Item1, i));
            }
        }
        return res;
    }

    /// <summary>
    /// Leaves glyphID unchanged when every glyph on the face is hidden.
    /// </summary>
    public void CalcRandomCurGlyph() {
        List<(char, int)> lst = GetCurEdgeGlyphs();
        if (lst.Count == 0) {
            return;
        }
        glyphID = lst[Globals.Range(0, lst.Count)].Item2;
    }
}

/// <summary>
/// cards holds all five of a player's cards; only the first cardCount are in hand, and the die uses
/// the rest as free glyphs.
/// </summary>
public class XyCombPlayer {
    public bool ai;
    public int cardCount = 0;
    public List<XyCombCard> cards = new List<XyCombCard>();
    public int score = 0;
    public int rerollCount = 0;

    public XyCombPlayer(bool isAI) {
        ai = isAI;
    }
}

public class XyComb {
    /// <summary>
    /// Deck indices that were not dealt to either player.
    /// </summary>
    public List<int> notUsedCardsIDs=new List<int>();
    public XyCombTurn turn;
    public XyCombTurnMode turnMode;
    public bool nextOponentTurn;
    public bool PAUSED;
    public List<XyCombPlayer> players = new List<XyCombPlayer>();
    public XyCombCard[] deck;
    /// <summary>
    /// Number of rolls allowed at each die size before it grows.
    /// </summary>
    public Dictionary<CubeSize, int> diceCountLimits = new Dictionary<CubeSize, int>();
    public int curPlayerID;
    public XyCombDice dice;
    public CubeSize curDiceSize;
    /// <summary>
    /// Rolls made at the current size.
    /// </summary>
    public int diceSizeCount = 0;
    public bool shouldIncreaseDice = false;
    public int cardCursorID = -1;
    public int cardCursorPID = -1;
    public float typeHintTime;
    /// <summary>
    /// Spacing between hand cards; CalcCenter also uses it for the die's left wall.
    /// </summary>
    public float handCardStep = 13;
    public bool fillDiscardFlag = false;
    public float fillDiscardTime;
    public Vector4 fillDiscardPos;
    /// <summary>
    /// Called with 0 after a throw settles and with 1 after a rotate-to ends.
    /// </summary>
    public CallbackXyComb endRollCallback;
    public Color CRAD_FRAME_COLOR;
    public Vector2 handPlayerPos;
    public Vector2 handOponentPos;
    public Vector3 cardHintPos;
    public int cardHintW;

    /// <summary>
    /// Cards must be dealt before MakeDice, because the die reads the players' cards and cardCount.
    /// </summary>
    public XyComb(CallbackXyComb call) {
        endRollCallback = call;
        handPlayerPos = new Vector2(1, 10);
        handOponentPos = new Vector2(1, 27);
        cardHintPos = new Vector3(2, 1, -2);
        cardHintW = 58;

        players.Add(new XyCombPlayer(false));
        players.Add(new XyCombPlayer(true));

        int i = 0;
        // One card per CardType, in enum order, so deck indices equal enum positions.
        deck = new XyCombCard[Enum.GetValues(typeof(CardType)).Length];
        foreach (CardType ct in Enum.GetValues(typeof(CardType))) {
            deck[i++] = new XyCombCard(ct, this, false);
        }


        GeneratePlayersCards();

        curDiceSize = CubeSize.Small;
        MakeDice();
        diceCountLimits[CubeSize.Small] = 4;
        diceCountLimits[CubeSize.Medium] = 7;
        diceCountLimits[CubeSize.Large] = 15;

        CRAD_FRAME_COLOR = Globals.HEX2Color("666666");
    }

    public void MakeDice() {
        dice = new XyCombDice(curDiceSize, this);
    }

    /// <summary>
    /// Example: Medium allows 7 rolls; after 5 rolls GetRollsLeft gives 2 and this returns false.
    /// </summary>
    public bool IsDiceCountLimit() {
        return diceSizeCount >= diceCountLimits[curDiceSize];
    }

    public int GetRollsLeft() {
        return diceCountLimits[curDiceSize] - diceSizeCount;
    }

    public int GetRollsLimit() {
        return diceCountLimits[curDiceSize];
    }


    // returns true, if game end by rolls
    public bool IncreaseDiceSize() {
        // Moves to the next size only; the die is not rebuilt here, so MakeDice is needed for the
        // new size. A Large die stays Large.
        shouldIncreaseDice = false;
        diceSizeCount = 0;
        switch (curDiceSize) {
            case CubeSize.Small:
                curDiceSize = CubeSize.Medium;
                break;
            case CubeSize.Medium:
                curDiceSize = CubeSize.Large;
                break;
            case CubeSize.Large:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Recolours the non-letter border cells of the card body and saves their colours by (row,
    /// col). It does not restore any card that was highlighted before.
    /// </summary>
    public void EnableCardCursor(int cid, int pid) {
        cardCursorID = cid;
        cardCursorPID = pid;
        XyCombCard card = players[pid].cards[cid];
        for (int i = 0; i < card.bodySprite.cs.rows; i++) {
            for (int j = 0; j < card.bodySprite.cs.cols; j++) {
                if (i <= 0 || i >= card.bodySprite.cs.rows - 1 || j <= 0 || j >= card.bodySprite.cs.cols - 1) {
                    if (!Char.IsLetter((char)card.bodySprite.cs.codes[0, i, j])) {
                        card.saveColor[(i, j)] = card.bodySprite.cs.colors[0, i, j];
                        card.bodySprite.cs.colors[0, i, j] = Globals.COLOR_CREY_B;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Restores the saved border colours and clears them; the cursor ids are kept.
    /// </summary>
    public void DisableCardCursor() {
        if (cardCursorID < 0 || cardCursorPID < 0) {
            return;
        }
        XyCombCard card = players[cardCursorPID].cards[cardCursorID];
        for (int i = 0; i < card.bodySprite.cs.rows; i++) {
            for (int j = 0; j < card.bodySprite.cs.cols; j++) {
                if (card.saveColor.ContainsKey((i, j))) {
                    card.bodySprite.cs.colors[0, i, j] = card.saveColor[(i, j)];
                }
            }
        }
        card.saveColor.Clear();
    }

    /// <summary>
    /// v holds the line ends as (x, y)–(z, w); Draw shows it for one second.
    /// </summary>
    public void StartFillDiscard(Vector4 v) {
        fillDiscardFlag = true;
        fillDiscardTime = Globals.frameStartTime;
        fillDiscardPos = v;
    }

    public void GeneratePlayersCards() {
        // Uses the first ten random deck indices: five go to player 0 and five to player 1, whose
        // cards are marked AI. Each player starts with three in hand.
        List<int> rnd = Globals.RandomMFromN(10, 12);
        players[0].cardCount = 3;
        players[1].cardCount = 3;
        for (int i = 0; i < 5; i++) {
            players[0].cards.Add(deck[rnd[i]]);
            players[1].cards.Add(deck[rnd[i + 5]]);
            deck[rnd[i + 5]].isAI = true;
        }

        notUsedCardsIDs.Clear();
        for (int i = 0; i < deck.Length; i++) {
            if (!rnd.Contains(i)) {
                notUsedCardsIDs.Add(i);
            }
        }


        for (int i = 0; i < players[0].cardCount; i++) {
            // Cards start off to the left so MoveCardsToPlace slides them in; with three cards x
            // is -3, -26, -49, and the targets are 27, 14, 1.
            players[0].cards[i].SetPos(handPlayerPos.x + (players[0].cardCount - i-1) * handCardStep - 30 - i * 10, handPlayerPos.y, 0);
        }
        for (int i = 0; i < players[1].cardCount; i++) {
            players[1].cards[i].SetPos(handOponentPos.x + (players[1].cardCount - i - 1) * handCardStep - 30 - i * 10, handOponentPos.y, 0);
        }
    }

    // for end of game, not for "add mid game" effect
    public void AddCardToPlayer(int pid) {
        // Capped at five. The new card appears at x = -21, level with the first card, and the die
        // walls are recomputed for the wider hand.
        if (players[pid].cardCount >= 5)
        {
            return;
        }
        players[pid].cardCount++;
        players[pid].cards[players[pid].cardCount - 1].SetPos(-21, players[pid].cards[0].y, players[pid].cards[0].z);
        dice.CalcCenter();
    }

    public void MoveCardsToPlace() {
        XyCombCard c;
        for (int i = 0; i < players[0].cardCount; i++) {
            c = players[0].cards[i];
            // Card 0 takes the rightmost slot; each card moves toward depth -2.
            c.StartMove(new Vector3(c.x, c.y, c.z), new Vector3(handPlayerPos.x + (players[0].cardCount - i - 1) * handCardStep, handPlayerPos.y, -2), 20);
        }
        for (int i = 0; i < players[1].cardCount; i++) {
            c = players[1].cards[i];
            c.StartMove(new Vector3(c.x, c.y, c.z), new Vector3(handOponentPos.x + (players[1].cardCount - i - 1) * handCardStep, handOponentPos.y, -2), 20);
        }
    }

    public void DisableAllGlyphCursors() {
        for (int i = 0; i < players.Count; i++) {
            for (int j = 0; j < players[i].cards.Count; j++) {
                players[i].cards[j].DisableGlyphCursor();
            }
        }
    }
    /// <summary>
    /// Finds the first card in hand order and the first slot with glyph ch that is unfilled, on a
    /// card that is neither used nor frozen; returns (-1, -1) if none.
    /// </summary>
    public (int cid, int gid) GetCardGlyphToFillByGlyph(int pid, char ch) {

        bool found = false;
        int go_cid = -1;
        int go_gid = -1;
        for (int i = 0; i < players[pid].cardCount; i++) {
            for (int j = 0; j < 3; j++) {
                if (players[pid].cards[i].glyphs[j] == ch && !players[pid].cards[i].glyphFlags[j] && !players[pid].cards[i].used && players[pid].cards[i].freezeCnt<=0) {
                    go_cid = i;
                    go_gid = j;
                    found = true;
                    break;
                }
            }
            if (found) {
                break;
            }
        }

        return (go_cid, go_gid);
    }

    /// <summary>
    /// Among inactive, unused, unfrozen cards, picks the one with the fewest filled slots, first on
    /// ties; gid is its last empty slot. Flags [T, F, F] give a count of 1 and gid 2.
    /// </summary>
    public (int cid, int gid) GetLeastFilledCardGlyph(int pid) {

        int go_cid = -1;
        int go_gid = -1;
        int cnt;
        int gid;
        int minCount = 1000000;
        for (int i = 0; i < players[pid].cardCount; i++) {
            if (!players[pid].cards[i].active && !players[pid].cards[i].used && players[pid].cards[i].freezeCnt <= 0) {
                cnt = 0;
                gid = -1;
                for (int j = 0; j < 3; j++) {
                    if (players[pid].cards[i].glyphFlags[j]) {
                        cnt++;
                    }
                    else {
                        gid = j;
                    }
                }
                if (cnt < minCount) {
                    minCount = cnt;
                    go_cid = i;
                    go_gid = gid;
                }
            }
        }
        // A full winner has no empty slot, so the result is dropped.
        if (go_cid >= 0 && go_gid < 0) {
            go_cid = -1;
        }
        return (go_cid, go_gid);
    }


    /// <summary>
    /// Same filter, but picks the most filled card and its last filled slot; an empty winner has
    /// gid -1 and is dropped below.
    /// </summary>
    public (int cid, int gid) GetMostFilledCardGlyph(int pid) {

        int go_cid = -1;
        int go_gid = -1;
        int cnt;
        int gid;
        int maxCount = -1;
        for (int i = 0; i < players[pid].cardCount; i++) {
            if (!players[pid].cards[i].active && !players[pid].cards[i].used && players[pid].cards[i].freezeCnt <= 0) {
                cnt = 0;
                gid = -1;
                for (int j = 0; j < 3; j++) {
                    if (players[pid].cards[i].glyphFlags[j]) {
                        cnt++;
                        gid = j;
                    }
                }
                if (cnt > maxCount) {
                    maxCount = cnt;
                    go_cid = i;
                    go_gid = gid;
                }
            }
        }
        if (go_cid >= 0 && go_gid < 0) {
            go_cid = -1;
        }

        return (go_cid, go_gid);
    }

    // returns false, if nobody had been found thats need glyph ch
    public bool MakeGlyphCursorByGlyph(char ch) {
        // For a Large die's special face, the face's code chooses the rule: "FLL" marks each
        // player's least filled slot with style 1, "DRN" the most filled with style 2. This path
        // always returns false.
        DisableAllGlyphCursors();
        if (ch == '-' && dice.size == CubeSize.Large) {
            if (Globals.SPECIAL_GLYPHS_RND[dice.edgeID] == "FLL") {
                for (int i = 0; i < players.Count; i++) {
                    (int cid, int gid) = GetLeastFilledCardGlyph(i);
                    if (cid >= 0) {
                        players[i].cards[cid].EnableGlyphCursor(gid, 1);
                    }
                }
            }
            else if (Globals.SPECIAL_GLYPHS_RND[dice.edgeID] == "DRN") {
                for (int i = 0; i < players.Count; i++) {
                    (int cid, int gid) = GetMostFilledCardGlyph(i);
                    if (cid >= 0) {
                        players[i].cards[cid].EnableGlyphCursor(gid, 2);
                    }
                }
            }
            return false;
        }
        // Style 1 marks the current player and 0 the other, swapped on a zero edge. The flag is
        // set when player 0 matches (or player 1 on a zero edge), so the method returns true only
        // when that player has no match.
        bool succNotFound = false;
        for (int i = 0; i < players.Count; i++) {
            (int cid, int gid) = GetCardGlyphToFillByGlyph(i, ch);
            if (cid >= 0) {
                if (dice.zeroEdge) {
                    players[i].cards[cid].EnableGlyphCursor(gid, i == curPlayerID ? 0 : 1);
                    if (i == 1) {
                        succNotFound = true;
                    }
                } else {
                    players[i].cards[cid].EnableGlyphCursor(gid, i == curPlayerID ? 1 : 0);
                    if (i == 0) {
                        succNotFound = true;
                    }
                }
            }
        }
        return !succNotFound;
    }

    /// <summary>
    /// Draws the die first, then the hands, so cards layer over it; then the discard line and
    /// activation effects.
    /// </summary>
    public void Draw(float t, float dt) {
        Color curCaptionColor;
        curCaptionColor = Globals.COLOR_CREY_3;

        Globals.RenderNextLayer(true);
        dice.Draw(t, dt);
        Globals.RenderNextLayer(true);
        string s;

        for (int i = 0; i < 2; i++) {
            for (int j = 0; j < players[i].cardCount; j++) {
                players[i].cards[j].Draw(t, dt);
                if (cardCursorID == j && cardCursorPID == i) {
                    if (i == 0 && players[i].cards[j].active) {
                        curCaptionColor = Globals.tabCurCaptionColor;
                    } else if (i == 0) {
                        // For player 0's cursor card that is not active, shows the used or
                        // non-active label centred on the card.
                        s = !players[i].cards[j].used ? s = Globals.S("cardNonActive") : s = Globals.S("cardUsed");
                        Globals.RenderString(s, players[i].cards[j].bodySprite.x + 5.5f - 0.5f * s.Length, players[i].cards[j].bodySprite.y + 1, -2, Globals.COLOR_CREY_2);
                    }
                    s = Globals.S(players[i].cards[j].resStr);
                    // The hint text is typed out from typeHintTime onward.
                    Globals.RenderTypeStringCR(s, t - typeHintTime, cardHintPos.x, cardHintPos.y, cardHintPos.z, curCaptionColor, Color.white, cardHintW);
                }
            }
        }

        if (fillDiscardFlag) {
            float dk = t - fillDiscardTime;
            if (dk >= 1) {
                dk = 1;
                fillDiscardFlag = false;
            }
            // Brightness falls to zero by 0.5 s, and the last argument toggles every 0.1 s.
            Globals.RenderLine((int)fillDiscardPos.x, (int)fillDiscardPos.y, (int)fillDiscardPos.z, (int)fillDiscardPos.w, -5, 60, Globals.COLOR_CREY_A * ( 1 - 2*dk), 1, (int)(dk * 10) %2);
        }

        Globals.RenderNextLayer(true);
        // Scans the whole deck, so effects also show for cards outside the hands; each card is
        // redrawn over its ring.
        for (int i=0;i<deck.Length;i++) {
            if (deck[i].actEffectFlag || deck[i].actEffect2Flag) {
                Globals.DrawNoisyRingEx(deck[i].x + 5, deck[i].y - 4, 0, deck[i].actR1, deck[i].actR2, Globals.COLOR_CREY_F, "01", 0.2f, 0.2f, deck[i].actTT * 2, deck[i].actTT);
                Globals.RenderNextLayer(true);
                deck[i].bodySprite.Draw(t);
            }
        }

        Globals.RenderNextLayer(true);
    } // func

} // class
