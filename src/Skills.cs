/*
 * Holds a hero's level in each of seven skills, indexed by the constants, all starting at 1. Every
 * constructor call resets the shared static focusColor.
 */
using UnityEngine;

public class Skills
{
	public const int skllPower = 0;
	public const int skllBlaster = 1;
	public const int skllGrenade = 2;
	public const int skllCartridge = 3;
	public const int skllInjector = 4;
	public const int skllTalent = 5;
	public const int skllPing = 6;
	
	public static int SKILLS_COUNT = 7;
	
	public static Color focusColor;
	
	public int[] levels;
	
	public Skills()
	{
		int i;
		
		levels = new int[SKILLS_COUNT];
		for (i = 0; i < SKILLS_COUNT; i++)
		{
			levels[i] = 1;
		}
		
		focusColor = Globals.HEX2Color("22ffff");
	}
	public int LevelByType(int tp)
	{
		return levels[tp];
	}
	public void Draw(float t)
	{
	}
}
