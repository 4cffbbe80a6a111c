/*
 * Builds the reward setup for one of two fixed ids. CreateMiniOnMap fills three parallel arrays
 * indexed by stage: an ascending threshold in stageLimits, a prize kind in stagePrizes, and a
 * prize object of that kind in prizes. complete, wins and stage keep their defaults here.
 */
using UnityEngine;

public class MiniOnMap
{
	public bool complete;
	public int wins, stage;
	public int[] stageLimits;
	public MiniPrizeTypes[] stagePrizes;
	public object[] prizes;

	/// <summary>
	/// Ids 0 and 1 differ only in thresholds (1,2,3 versus 1,3,5) and in the schematic and
	/// cartridge arguments. Any other id skips the switch and returns an instance whose three
	/// arrays are null.
	/// </summary>
	public static MiniOnMap CreateMiniOnMap(int id)
	{
		MiniOnMap ofm = new MiniOnMap();

		switch(id)
		{
		case 0:
			ofm.stageLimits = new int[3];
			ofm.stageLimits[0] = 1;
			ofm.stageLimits[1] = 2;
			ofm.stageLimits[2] = 3;

			ofm.stagePrizes = new MiniPrizeTypes[3];
			ofm.stagePrizes[0] = MiniPrizeTypes.Thing;
			ofm.stagePrizes[1] = MiniPrizeTypes.Schematic;
			ofm.stagePrizes[2] = MiniPrizeTypes.Cartridge;

			ofm.prizes = new object[3];

			ofm.prizes[0] = ThingBlaster.Create(2);
			ofm.prizes[1] = new Schematic(1, 1, 3,
				Globals.cSprites.cs["VintageBlaster"], null,
				"thngBlasterVintage", -1, false);
			ofm.prizes[2] = new Cartridge(1);

			break;

		case 1:
			ofm.stageLimits = new int[3];
			ofm.stageLimits[0] = 1;
			ofm.stageLimits[1] = 3;
			ofm.stageLimits[2] = 5;

			ofm.stagePrizes = new MiniPrizeTypes[3];
			ofm.stagePrizes[0] = MiniPrizeTypes.Thing;
			ofm.stagePrizes[1] = MiniPrizeTypes.Schematic;
			ofm.stagePrizes[2] = MiniPrizeTypes.Cartridge;

			ofm.prizes = new object[3];

			ofm.prizes[0] = ThingBlaster.Create(2);
			ofm.prizes[1] = new Schematic(3, 3, 3,
				Globals.cSprites.cs["AtomicInjector"], null,
				"thngInjectorAtomic", -1, false);
			ofm.prizes[2] = new Cartridge(3);

			break;
		}

		return ofm;
	}
}
