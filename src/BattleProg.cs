/*
 * Builds an ordered battle plan of turn slots and draws it as a one-line progress track. ProgRun,
 * ProgBoss and ProgEmpty append records to the slot at curID and advance curID unless
 * groupWithNext keeps the next call in the same slot. Every record also goes into recordSave in
 * call order. Only a new boss slot opens a group in orderRecords, and each boss call recomputes
 * the symbols. GetCompletePercent and DrawProgress both scan those groups backwards for the latest
 * one whose slot is flagged in doneFlags, and derive the same percentage from its position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;


public class BattleProg{
	/// <summary>
	/// Index of the slot that the next added record joins.
	/// </summary>
	public int curID=0;
	
	public Color colorLables, colorArrows, colorSymbols, colorCursor, colorPercent, colorDead;

	public List<BattleProgRecord> recordSave=new List<BattleProgRecord>();
	public Dictionary<int, List<BattleProgRecord>> records=new Dictionary<int, List<BattleProgRecord>>();
	public Dictionary<int, bool> doneFlags=new Dictionary<int, bool>();
	/// <summary>
	/// One list per boss slot, in slot order; the track and the percentage are built only from
	/// these lists.
	/// </summary>
	public List<List<BattleProgRecord>> orderRecords=new List<List<BattleProgRecord>>();
	public int bossCount=0;
	/// <summary>
	/// Characters handed out to distinct boss types; CalcBossSymbols never reaches the last one.
	/// </summary>
	public string symbolBank="*!&%#@";

	public BattleProg(){
		colorLables=Globals.COLOR_CREY_B;
		colorArrows=Globals.COLOR_CREY_2;
		colorSymbols=Globals.HEX2Color("ff7700");
		colorCursor=Globals.COLOR_CREY_9;
		colorPercent=Globals.HEX2Color("007700");//Darkish green
		colorDead=Globals.COLOR_CREY_4;
	}

	public void ProgRun(CallbackBattleProg callback_, int callbackID_=0, bool groupWithNext=false){
		if(!records.ContainsKey(curID)){
			records[curID]=new List<BattleProgRecord>();
			doneFlags[curID]=false;
		}
		records[curID].Add(new BattleProgRecord(callback_, callbackID_));
		recordSave.Add(records[curID][records[curID].Count-1]);
		if(!groupWithNext){curID++;}
	}
	public void ProgBoss(int bType, Vector3 bPos, bool groupWithNext=false, int tag=0){
		if(!records.ContainsKey(curID)){
			records[curID]=new List<BattleProgRecord>();
			doneFlags[curID]=false;
			orderRecords.Add(new List<BattleProgRecord>());
		}
		records[curID].Add(new BattleProgRecord(bType, bPos, tag));
		// turnID links the boss back to its slot so that doneFlags can be read for it.
		records[curID][records[curID].Count-1].turnID=curID;
		recordSave.Add(records[curID][records[curID].Count-1]);
		orderRecords[orderRecords.Count-1].Add(records[curID][records[curID].Count-1]);
		if(!groupWithNext){curID++;}
		bossCount++;
		CalcBossSymbols();
	}
	public void ProgEmpty(int cnt){
		for(int a=0; a<cnt; a++){
			if(!records.ContainsKey(curID)){
				records[curID]=new List<BattleProgRecord>();
				doneFlags[curID]=false;
			}
			records[curID].Add(new BattleProgRecord());
			recordSave.Add(records[curID][records[curID].Count-1]);
			curID++;
		}
	}

	/// <summary>
	/// Gives each distinct boss type, in order of first appearance, the bank character at its
	/// position, capped at index 4 so that later types share it. For example, types 7, 3, 7 get
	/// indexes 0, 1, 0.
	/// </summary>
	public void CalcBossSymbols(){
		int symbolBankCursor=0;
		List<int> bossTypes=new List<int>();
		List<BattleProgRecord> recordSlice;
		for(int a=0; a<orderRecords.Count; a++){
			recordSlice=orderRecords[a];
			for(int b=0; b<recordSlice.Count; b++){
				if(bossTypes.IndexOf(recordSlice[b].bossType)<0){
					bossTypes.Add(recordSlice[b].bossType);
					// The pre-incremented cursor minus one equals the type's position in
					// bossTypes, until the cap is reached.
					if(++symbolBankCursor>=symbolBank.Length){symbolBankCursor=symbolBank.Length-1;}
					recordSlice[b].symbol=symbolBank[symbolBankCursor-1];
				}else{
					recordSlice[b].symbol=symbolBank[Mathf.Min(bossTypes.IndexOf(recordSlice[b].bossType), symbolBank.Length-2)];
				}
			}
		}
	}

	/// <summary>
	/// Returns 0 when no group is done. Otherwise the latest done group at index a gives stageDone
	/// = count - a. With 4 groups and index 1 done, stageDone is 3 and the result is round(100 -
	/// 75) = 25.
	/// </summary>
	public int GetCompletePercent(){
		int finalPercent=0;
		int stageDone=0;
		bool calcOnce=false;
		bool done;
		List<BattleProgRecord> recordSlice;
		for(int a=orderRecords.Count-1; a>=0; a--){
			recordSlice=orderRecords[a];
			done=false;
			for(int b=recordSlice.Count-1; b>=0; b--){
				// calcOnce keeps only the first hit of the backward scan, which is the latest done
				// group.
				if(!calcOnce && doneFlags[recordSlice[b].turnID]){
					stageDone=orderRecords.Count-a;
					calcOnce=true;
					done=true;
				}
			}
			if(done){
				finalPercent=Mathf.RoundToInt(100f-100f*stageDone/orderRecords.Count);
			}
		}
		return finalPercent;
	}

	/// <summary>
	/// Draws right to left, starting from the exit label, so later groups come first. Groups
	/// earlier than the done one are drawn dimmed. Returns the same value as GetCompletePercent.
	/// </summary>
	public int DrawProgress(float t){
		int finalPercent=0;
		int stageDone=0;
		bool calcOnce=false;
		bool done;
		bool finalPercentRendered=false;
		string sample=Globals.S("lblExit");
		float curX=95-sample.Length;
		Globals.RenderString(sample, curX-1, 1f, -5f, colorLables, true, true);
		Globals.RenderString("==", curX-3, 1f, -5f, colorArrows*0.5f);
		curX-=5.0f;
		List<BattleProgRecord> recordSlice;
		for(int a=orderRecords.Count-1; a>=0; a--){
			recordSlice=orderRecords[a];
			Globals.RenderChr(']',curX+1, 1f, -5f, finalPercentRendered? colorArrows*0.5f:colorArrows);
			done=false;
			for(int b=recordSlice.Count-1; b>=0; b--){
				// curX-- moves one cell left per symbol, so each group's symbols still read in
				// order from left to right.
				Globals.RenderChr((int)recordSlice[b].symbol, curX--, 1f, -5f, finalPercentRendered? colorDead:colorSymbols);
				if(!calcOnce && doneFlags[recordSlice[b].turnID]){
					Globals.RenderChr('^',curX+1, 0f, -5f, colorCursor);
					stageDone=orderRecords.Count-a;
					calcOnce=true;
					done=true;
				}
			}
			Globals.RenderChr('[',curX, 1f, -5f, finalPercentRendered? colorArrows*0.5f:colorArrows);
			if(done){
				// Marks every symbol of the done group on the row below.
				for(int b=0; b<recordSlice.Count; b++){
					Globals.RenderChr('^',curX+1+b, 0f, -4.9f, colorCursor);
				}
				finalPercent=Mathf.RoundToInt(100f-100f*stageDone/orderRecords.Count);
				Globals.RenderString(finalPercent.ToString(), curX+1+recordSlice.Count, 0f, -5.1f, colorPercent, true, true);
				Globals.RenderChr('%',curX+1+recordSlice.Count+Globals.GetDigitsCount(finalPercent), 0f, -5.1f, colorPercent*0.3f, true, true);
				finalPercentRendered=true;
			}
			Globals.RenderString("==", curX-2, 1f, -5f, colorArrows*0.5f);
			curX-=4.0f;
		}
		sample=Globals.S("lblEntry");
		// Shifts left by the label length so that the entry label sits before the leftmost group.
		curX-=sample.Length;
		Globals.RenderString(sample, curX+2, 1f, -5f, colorLables, true, true);
		return finalPercent;
	}
}
