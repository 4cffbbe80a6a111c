/*
 * Holds one entry of a battle plan: a boss with its type, position and tag, a callback with its
 * id, or an empty filler. The type field records which constructor made it.
 */
using UnityEngine;
using UnityEngine.InputSystem;


public class BattleProgRecord{
	public static int bprEmpty=0;
	public static int bprBoss=1;
	public static int bprRunProg=2;
	public static int bprNarrative=3;

	public int type;
	public int bossType;
	public int tag;
	public char symbol;
	public Vector3 bossPos;
	public CallbackBattleProg callback;
	public int callbackID;
	/// <summary>
	/// Slot index; only ProgBoss sets it, on boss records.
	/// </summary>
	public int turnID;

	public BattleProgRecord(int bType, Vector3 bPos, int tg=0){
		type=bprBoss;
		bossType=bType;
		bossPos=bPos;
		tag=tg;
	}

	public BattleProgRecord(){
		type=bprEmpty;
	}

	public BattleProgRecord(CallbackBattleProg callback_, int callbackID_){
		type=bprRunProg;
		callback=callback_;
		callbackID=callbackID_;
	}
}
