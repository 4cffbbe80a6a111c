/*
 * Converts the live game state held in Globals into a serializable SaveGameData, and writes such a
 * snapshot back into Globals. Object references are saved as integer positions. Things,
 * schematics, cartridges and heroes are stored by their index in the matching Globals list, bosses
 * by a per-snapshot number, and screens by their key in Globals.screens. ApplySnapshot first
 * rebuilds things, schematics, cartridges and bosses as new objects. It then updates the existing
 * hero objects, and finally the battle controllers, because each later step resolves indices
 * against the lists built by the earlier ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public static class SaveWorld
{

	/// <summary>
	/// Only reads Globals and changes nothing there. Lookups go through List.IndexOf, so any
	/// reference missing from its list, null included, is stored as -1.
	/// </summary>
	public static SaveGameData BuildSnapshot()
	{
		SaveGameData data = new SaveGameData();

		data.tutLocationComplete = Globals.tutorialLocationComplete;

		int schematicIndex;
		IntList orderList;
		List<Boss> sceneBosses;
		BattleController battleController;
		XyCombState xyCombState;
		StringBoolIntMap miniDialogState;

		// Things are saved by type, subtype and remaining uses only. Their position in this list
		// is what heroes and battle controllers refer to further down.
		for (int i = 0; i < Globals.thingList.Count; i++) {
			ThingState thingState = new ThingState();
			thingState.type = Globals.thingList[i].type;
			thingState.subtype = Globals.thingList[i].subtype;
			thingState.curUsesCount = Globals.thingList[i].curUsesCount;
			data.things.Add(thingState);
		}

		for (int i = 0; i < Globals.schematics.Count; i++) {
			SchematicState schematicState = new SchematicState();
			schematicState.type = Globals.schematics[i].type;
			schematicState.subtype = Globals.schematics[i].subtype;
			schematicState.category = Globals.schematics[i].category;
			schematicState.heroType = Globals.schematics[i].heroType;
			schematicState.cloneLock = Globals.schematics[i].cloneLock;
			schematicState.nameRes = Globals.schematics[i].nameRes;
			// icoCS is read without a null check, so every schematic needs a main icon. The back
			// icon is optional, and an empty name marks its absence, which ApplySnapshot turns
			// back into null.
			schematicState.iconCSName = Globals.schematics[i].icoCS.csName;
			schematicState.resCurCount = Globals.schematics[i].resCurCount;
			if (Globals.schematics[i].icoBackCS != null) {
				schematicState.iconBackCSName = Globals.schematics[i].icoBackCS.csName;
			} else {
				schematicState.iconBackCSName = "";
			}
			data.schematics.Add(schematicState);
		}

		// schematicsHave holds references into schematics. Each one is saved as its position
		// there, and any reference not found is skipped.
		for (int i = 0; i < Globals.schematicsHave.Count; i++) {
			schematicIndex = Globals.schematics.IndexOf(Globals.schematicsHave[i]);
			if (schematicIndex >= 0) {
				data.schematicsHave.Add(schematicIndex);
			}
		}

		// One IntList is written per key, in the dictionary's enumeration order, and the key
		// itself is not written. ApplySnapshot restores the lists under keys 1, 2, 3... by
		// position, so the first list enumerated here comes back under key 1.
		foreach (int key in Globals.schematicsOrder.Keys) {
			orderList = new IntList();
			data.schematicsOrder.Add(orderList);
			for (int j = 0; j < Globals.schematicsOrder[key].Count; j++) {
				schematicIndex = Globals.schematics.IndexOf(Globals.schematicsOrder[key][j]);
				if (schematicIndex >= 0) {
					orderList.values.Add(schematicIndex);
				}
			}
		}

		// Save cartridges
		for (int i = 0; i < Globals.cartridgeList.Count; i++) {
			CartridgeState cartridgeState = new CartridgeState();
			cartridgeState.type = Globals.cartridgeList[i].type;
			data.cartridges.Add(cartridgeState);
		}

		// sceneBosses records every boss in the order it is numbered here, so the same boss object
		// gets the same ID wherever battle controllers refer to it below. IDs run across all
		// screens: two bosses on the first screen enumerated and one on the next get IDs 0, 1 and
		// 2.
		sceneBosses = new List<Boss>();
		foreach (int screenID in Globals.screens.Keys) {
			for (int j = 0; j < Globals.screens[screenID].bosses.Count; j++) {
				BossState bossState = new BossState();
				bossState.ID = sceneBosses.Count;
				bossState.type = Globals.screens[screenID].bosses[j].type;
				bossState.x = Globals.screens[screenID].bosses[j].x;
				bossState.y = Globals.screens[screenID].bosses[j].y;
				bossState.z = Globals.screens[screenID].bosses[j].z;
				bossState.curHP = Globals.screens[screenID].bosses[j].curHP;
				bossState.maxHP = Globals.screens[screenID].bosses[j].maxHP;
				bossState.currentPing = Globals.screens[screenID].bosses[j].currentPing;
				bossState.enabled = Globals.screens[screenID].bosses[j].enabled;
				bossState.iAmDead = Globals.screens[screenID].bosses[j].iAmDead;
				bossState.tag = Globals.screens[screenID].bosses[j].tag;
				bossState.tagInt = Globals.screens[screenID].bosses[j].tagInt;
				bossState.modeSwitchingFlag = Globals.screens[screenID].bosses[j].modeSwitchingFlag;
				bossState.modeChangeFlag = Globals.screens[screenID].bosses[j].modeChangeFlag;
				bossState.mode = Globals.screens[screenID].bosses[j].mode;
				bossState.modesCount = Globals.screens[screenID].bosses[j].modesCount;
				bossState.modeDur = Globals.screens[screenID].bosses[j].modeDur;
				bossState.modeChangeDur = Globals.screens[screenID].bosses[j].modeChangeDur;
				bossState.screenID = screenID;
				data.bosses.Add(bossState);
				sceneBosses.Add(Globals.screens[screenID].bosses[j]);
			}
		}

		// Each hero in heroSubList is saved with heroID set to its position in heroList. On load,
		// that existing hero object is looked up and overwritten rather than created.
		for (int i = 0; i < Globals.heroSubList.Count; i++) {
			HeroState heroState = new HeroState();
			heroState.heroID = Globals.heroList.IndexOf(Globals.heroSubList[i]);
			heroState.level = Globals.heroSubList[i].level;
			heroState.exp = Globals.heroSubList[i].exp;
			heroState.upgradePoints = Globals.heroSubList[i].upgradePoints;
			heroState.x = Globals.heroSubList[i].x;
			heroState.y = Globals.heroSubList[i].y;
			heroState.z = Globals.heroSubList[i].z;
			heroState.curHP = Globals.heroSubList[i].curHP;
			heroState.maxHP = Globals.heroSubList[i].maxHP;
			heroState.baseHP = Globals.heroSubList[i].baseHP;
			heroState.ping = Globals.heroSubList[i].ping;
			heroState.sacriPingCost = Globals.heroSubList[i].sacriPingCost;
			heroState.currentPing = Globals.heroSubList[i].currentPing;
			heroState.curBodyOwnerID = Globals.heroSubList[i].curBodyOwnerID;
			heroState.aliveFlag = Globals.heroSubList[i].aliveFlag;
			heroState.wasLevelUpFlag = Globals.heroSubList[i].wasLevelUpFlag;
			heroState.missCount = Globals.heroSubList[i].missCount;
			heroState.lagFlag = Globals.heroSubList[i].lagFlag;
			// A hero without a cartridge, or with one not in cartridgeList, gets -1, which
			// ApplySnapshot reads back as null.
			heroState.cartridgeID = Globals.cartridgeList.IndexOf(Globals.heroSubList[i].cartridge);
			heroState.pings = new IntIntMap();
			// pings is keyed by BattleController, which cannot be saved directly, so each key is
			// replaced by the key of the screen that owns that controller. Null keys, and
			// controllers found on no screen, are left out of the save.
			foreach (BattleController battleControllerKey in Globals.heroSubList[i].pings.Keys) {
				if (battleControllerKey != null) {
					schematicIndex = -1;
					foreach (int screenIndex in Globals.screens.Keys) {
						if (Globals.screens[screenIndex].battleController == battleControllerKey) {
							schematicIndex = screenIndex;
							break;
						}
					}
					if (schematicIndex >= 0) { // valid screen index
						heroState.pings.keys.Add(schematicIndex);
						heroState.pings.values.Add(Globals.heroSubList[i].pings[battleControllerKey]);
					}
				}
			}
			for (int j = 0; j < Globals.heroSubList[i].things.Count; j++) {
				// Each carried thing becomes its position in thingList, matching the order written
				// by the first loop.
				heroState.thingsID.Add(Globals.thingList.IndexOf(Globals.heroSubList[i].things[j]));
			}
			// Every slot of the skill level array is written in order, and ApplySnapshot copies
			// the slots back by the same position.
			for (int j = 0; j < Globals.heroSubList[i].skills.levels.Length; j++) {
				heroState.skillLevels.Add(Globals.heroSubList[i].skills.levels[j]);
			}
			// Type 1 marks a HeroCharacter, which carries extra combat fields. The cast relies on
			// that pairing and throws for any other class.
			if (Globals.heroSubList[i].type == 1) {
				HeroCharacter character = (HeroCharacter)Globals.heroSubList[i];
				heroState.hasGrenade = character.hasGrenade;
				heroState.modAim = character.modAim;
				heroState.modShield = character.modShield;
				heroState.modAimTime = character.modAimTime;
				heroState.modShieldTime = character.modShieldTime;
				heroState.shieldingCartridgeID = Globals.cartridgeList.IndexOf(character.shieldingCartridge);
				heroState.coverTillPing = character.coverTillPing;
			}
			data.heroes.Add(heroState);
		}

		// Only screens that have a battle controller produce an entry. Each entry is tagged with
		// its screen key so the load can find the same controller again.
		foreach (int screenID in Globals.screens.Keys) {
			battleController = Globals.screens[screenID].battleController;
			if (battleController != null) {
				BattleControllerState battleControllerState = new BattleControllerState();
				battleControllerState.screenID = screenID;
				battleControllerState.battleStartedFlag = battleController.battleStartedFlag;
				battleControllerState.turnCount = battleController.turnCount;
				battleControllerState.tutorialFirstBoss = battleController.tutorialFirstBoss;
				battleControllerState.orderSaveLength = battleController.orderSaveLength;
				battleControllerState.orderSaveChanged = battleController.orderSaveChanged;
				battleControllerState.aimHeroDic = new IntIntMap();
				// aimHeroDic maps a hero to a thing, and both sides are stored as list positions.
				foreach (Hero hero in battleController.aimHeroDic.Keys) {
					battleControllerState.aimHeroDic.keys.Add(Globals.heroList.IndexOf(hero));
					battleControllerState.aimHeroDic.values.Add(Globals.thingList.IndexOf(battleController.aimHeroDic[hero]));
				}
				battleControllerState.wasHeros = new IntIntMap();
				foreach (Hero hero in battleController.wasHeros.Keys) {
					battleControllerState.wasHeros.keys.Add(Globals.heroList.IndexOf(hero));
					battleControllerState.wasHeros.values.Add(battleController.wasHeros[hero]);
				}
				battleControllerState.wasBosses = new IntIntMap();
				// Bosses that were not numbered in sceneBosses above are dropped, since they would
				// have no ID to restore.
				foreach (Boss boss in battleController.wasBosses.Keys) {
					if (sceneBosses.IndexOf(boss) >= 0) {
						battleControllerState.wasBosses.keys.Add(sceneBosses.IndexOf(boss));
						battleControllerState.wasBosses.values.Add(battleController.wasBosses[boss]);
					}
				}
				// Each turn slot stores both a boss index and a hero index; a reference that is
				// null comes out as -1. ApplySnapshot uses type to pick the side: 0 means hero,
				// anything else means boss.
				for (int i = 0; i < battleController.order.Count; i++) {
					OneTurnPersonState oneTurnPersonState = new OneTurnPersonState();
					oneTurnPersonState.type = battleController.order[i].type;
					oneTurnPersonState.currentPing = battleController.order[i].currentPing;
					oneTurnPersonState.bossID = sceneBosses.IndexOf(battleController.order[i].boss);
					oneTurnPersonState.heroID = Globals.heroList.IndexOf(battleController.order[i].hero);
					battleControllerState.order.Add(oneTurnPersonState);
				}
				// A null orderSave is saved as an empty list, and on load it becomes an empty
				// array rather than null.
				if (battleController.orderSave != null) {
					for (int i = 0; i < battleController.orderSave.Length; i++) {
						OneTurnPersonState oneTurnPersonState = new OneTurnPersonState();
						oneTurnPersonState.type = battleController.orderSave[i].type;
						oneTurnPersonState.currentPing = battleController.orderSave[i].currentPing;
						oneTurnPersonState.bossID = sceneBosses.IndexOf(battleController.orderSave[i].boss);
						oneTurnPersonState.heroID = Globals.heroList.IndexOf(battleController.orderSave[i].hero);
						battleControllerState.orderSave.Add(oneTurnPersonState);
					}
				}
				battleControllerState.curIDBattleProg = battleController.battleProg.curID;
				battleControllerState.doneFlagsBattleProg = new IntIntMap();
				// doneFlags booleans are stored as 1 or 0 in the int map and read back as value ==
				// 1.
				foreach (int key in battleController.battleProg.doneFlags.Keys) {
					battleControllerState.doneFlagsBattleProg.keys.Add(key);
					battleControllerState.doneFlagsBattleProg.values.Add(battleController.battleProg.doneFlags[key] ? 1 : 0);
				}
				// Each record is saved as its position in battleProg.recordSave. At load time,
				// recordSave must hold the same records in the same order for these indices to
				// resolve.
				for (int i = 0; i < battleController.battleProg.orderRecords.Count; i++) {
					IntList orderRecordsBattleProgList = new IntList();
					battleControllerState.orderRecordsBattleProg.Add(orderRecordsBattleProgList);
					for (int j = 0; j < battleController.battleProg.orderRecords[i].Count; j++) {
						orderRecordsBattleProgList.values.Add(battleController.battleProg.recordSave.IndexOf(battleController.battleProg.orderRecords[i][j]));
					}
				}
				data.battleControllers.Add(battleControllerState);
			}
		}

		// locationState and locationCompleted are filled in step, one entry per map location, and
		// ApplySnapshot walks both by the same index.
		for (int i = 0; i < Globals.mapEditor.locations.Count; i++) {
			data.locationState.Add(Globals.mapEditor.locations[i].state);
			data.locationCompleted.Add(Globals.mapEditor.locations[i].completed);
		}

		// Screen key 24 is read as a ScreenPlanet. Its cursor zone is saved, along with its two
		// minigame states mini1 and mini2, which become XyCombs entries 0 and 1.
		data.cursorZoneID = ((ScreenPlanet)Globals.screens[24]).cursorZoneID;

		xyCombState = new XyCombState();
		xyCombState.complete = ((ScreenPlanet)Globals.screens[24]).mini1.complete;
		xyCombState.wins = ((ScreenPlanet)Globals.screens[24]).mini1.wins;
		xyCombState.stage = ((ScreenPlanet)Globals.screens[24]).mini1.stage;
		data.XyCombs.Add(xyCombState);
		xyCombState = new XyCombState();
		xyCombState.complete = ((ScreenPlanet)Globals.screens[24]).mini2.complete;
		xyCombState.wins = ((ScreenPlanet)Globals.screens[24]).mini2.wins;
		xyCombState.stage = ((ScreenPlanet)Globals.screens[24]).mini2.stage;
		data.XyCombs.Add(xyCombState);

		for (int i = 0; i < Globals.visitResetFlags.Count; i++) {
			data.visitResetFlags.Add(Globals.visitResetFlags[i]);
		}

		for (int i = 0; i < Globals.completeResetFlags.Count; i++) {
			data.completeResetFlags.Add(Globals.completeResetFlags[i]);
		}

		// The string-to-bool dialog flags are flattened into parallel key and value lists.
		miniDialogState = new StringBoolIntMap();
		foreach (string key in Globals.miniDialogFlags.Keys) {
			miniDialogState.keys.Add(key);
			miniDialogState.values.Add(Globals.miniDialogFlags[key]);
		}
		data.miniDialogFlags = miniDialogState;

		// Decides which screen the game resumes on. A battle screen keeps curScreenID, screens 2
		// and 21 opened from a battle resume in that battle (consoleFrom); every other case at 0.
		if (Globals.curScreen.battleController != null) {
			data.curPlace = Globals.curScreenID;
		} else if (Globals.curScreen.ID == 2 || Globals.curScreen.ID == 21) {
			if (Globals.curScreen.ID == 2) {
				// menuFrom and consoleFrom hold screen keys. A negative value means there is no
				// origin screen, and the check short-circuits before the lookup.
				if (Globals.menuFrom >= 0 && Globals.screens[Globals.menuFrom].ID == 21) {
					if (Globals.consoleFrom >= 0 && Globals.screens[Globals.consoleFrom].battleController != null) {
						data.curPlace = Globals.consoleFrom; // in battle
					} else {
						data.curPlace = 0; // remnant Worker - go to Worldmap
					}
				} else {
					data.curPlace = 0; // remnant Menu - go to Worldmap
				}
			} else { // Globals.curScreen.ID == 21 - Remnant Main Screen
				if (Globals.consoleFrom >= 0 && Globals.screens[Globals.consoleFrom].battleController != null) {
					data.curPlace = Globals.consoleFrom; // in battle, starts prepared battle
				} else {
					data.curPlace = 0; // remnant Main Screen - go to Worldmap
				}
			}
		} else {
			data.curPlace = 0;
		}
		// makeStartTurn is set only when resuming on a nonzero place while a narrative dialog has
		// started. For example, curPlace 0 (the world map) leaves it false whatever the dialog
		// flag says.
		data.makeStartTurn = false;
		if (data.curPlace > 0 && Globals.narrativeDialogStarted) {
			data.makeStartTurn = true;
		}

		// Each buff flag is copied together with its value, and ApplySnapshot writes the same
		// pairs back.
		data.sBUFF_accuracy = Globals.BUFF_accuracy;
		data.sBUFF_accuracy_value = Globals.BUFF_accuracy_value;
		data.sBUFF_exp = Globals.BUFF_exp;
		data.sBUFF_exp_value = Globals.BUFF_exp_value;
		data.sBUFF_ping = Globals.BUFF_ping;
		data.sBUFF_ping_value = Globals.BUFF_ping_value;
		data.sBUFF_power = Globals.BUFF_power;
		data.sBUFF_power_value = Globals.BUFF_power_value;
		data.sBUFF_talent = Globals.BUFF_talent;
		data.sBUFF_talent_value = Globals.BUFF_talent_value;
		data.sBUFF_injector = Globals.BUFF_injector;
		data.sBUFF_injector_value = Globals.BUFF_injector_value;
		data.sBUFF_cartridge = Globals.BUFF_cartridge;
		data.sBUFF_cartridge_value = Globals.BUFF_cartridge_value;
		data.sBUFF_glyph = Globals.BUFF_glyph;
		data.sBUFF_glyph_value = Globals.BUFF_glyph_value;
		data.sBUFF_aiming = Globals.BUFF_aiming;
		data.sBUFF_aiming_value = Globals.BUFF_aiming_value;

		return data;
	}

	/// <summary>
	/// Returns false only for a null snapshot; otherwise it overwrites Globals and returns true. A
	/// failed lookup (sprite name, screen key or list index) throws instead of returning false, and
	/// any state already applied stays applied.
	/// </summary>
	public static bool ApplySnapshot(SaveGameData data)
	{
		if (data == null) {
			return false;
		}

		Globals.tutorialLocationComplete = data.tutLocationComplete;

		// thingList is cleared and refilled before anything that indexes it, so heroes and aim
		// maps resolve against the new things.
		Globals.thingList.Clear();

		int index;

		int bossID;
		TextScreen textScreen;
		Boss boss;
		Dictionary<int, Boss> sceneBosses;

		for (int i = 0; i < data.things.Count; i++) {
			Thing thing = null;
			// Only type codes 1, 2, 3, 6 and 7 have a factory here. Any other type leaves thing
			// null, and that entry is not added.
			switch (data.things[i].type) {
			case 1:
				thing = ThingBlaster.Create(data.things[i].subtype);
				break;
			case 2:
				thing = ThingGrenade.Create(data.things[i].subtype);
				break;
			case 3:
				thing = ThingInjector.Create(data.things[i].subtype);
				break;
			case 6:
				thing = ThingMech.Create(data.things[i].subtype);
				break;
			case 7:
				thing = ThingPet.Create(data.things[i].subtype);
				break;
			}

			if (thing != null) {
				thing.curUsesCount = data.things[i].curUsesCount;
				Globals.thingList.Add(thing);
			}
		}

		Globals.schematics.Clear();
		for (int i = 0; i < data.schematics.Count; i++) {
			// Icons are looked up by sprite name in cSprites.cs. An empty back-icon name stands
			// for no back icon and becomes null.
			Schematic schematic = new Schematic(data.schematics[i].category, data.schematics[i].type, data.schematics[i].subtype, Globals.cSprites.cs[data.schematics[i].iconCSName],
				data.schematics[i].iconBackCSName == "" ? null : Globals.cSprites.cs[data.schematics[i].iconBackCSName], data.schematics[i].nameRes, data.schematics[i].heroType, data.schematics[i].cloneLock);
			schematic.resCurCount = data.schematics[i].resCurCount;
			Globals.schematics.Add(schematic);
		}

		Globals.schematicsHave.Clear();
		for (int i = 0; i < data.schematicsHave.Count; i++) {
			index = data.schematicsHave[i];
			// Indices outside the rebuilt schematics list are skipped instead of throwing.
			if (index >= 0 && index < Globals.schematics.Count) {
				Globals.schematicsHave.Add(Globals.schematics[index]);
			}
		}

		Globals.schematicsOrder.Clear();
		for (int i = 0; i < data.schematicsOrder.Count; i++) {
			// Saved position i becomes key i + 1, and out-of-range schematic indices are skipped.
			Globals.schematicsOrder[i + 1] = new List<Schematic>();
			for (int j = 0; j < data.schematicsOrder[i].values.Count; j++) {
				index = data.schematicsOrder[i].values[j];
				if (index >= 0 && index < Globals.schematics.Count) {
					Globals.schematicsOrder[i + 1].Add(Globals.schematics[index]);
				}
			}
		}

		Globals.cartridgeList.Clear();
		for (int i = 0; i < data.cartridges.Count; i++) {
			// Cartridges are recreated from their type alone; ownerHero links are set later, while
			// heroes load.
			Cartridge cartridge = new Cartridge(data.cartridges[i].type);
			Globals.cartridgeList.Add(cartridge);
		}

		// sceneBosses maps each saved boss ID to its new Boss, so wasBosses and turn order entries
		// can be resolved by ID later.
		sceneBosses = new Dictionary<int, Boss>();
		for (int i = 0; i < data.bosses.Count; i++) {
			textScreen = Globals.screens[data.bosses[i].screenID];
			// Each boss is created on the screen named by its screenID, using that screen's fire,
			// fireJet and flyCaption. It is then appended to the screen's boss list, which is not
			// cleared here.
			boss = Boss.FabricCreate(data.bosses[i].type, textScreen,
				data.bosses[i].x, data.bosses[i].y, data.bosses[i].z, textScreen.fire, textScreen.fireJet, textScreen.flyCaption, data.bosses[i].tag);
			boss.tagInt = data.bosses[i].tagInt;
			boss.curHP = data.bosses[i].curHP;
			boss.maxHP = data.bosses[i].maxHP;
			boss.currentPing = data.bosses[i].currentPing;
			boss.enabled = data.bosses[i].enabled;
			boss.iAmDead = data.bosses[i].iAmDead;
			boss.modeSwitchingFlag = data.bosses[i].modeSwitchingFlag;
			boss.modeChangeFlag = data.bosses[i].modeChangeFlag;
			boss.mode = data.bosses[i].mode;
			boss.modesCount = data.bosses[i].modesCount;
			boss.modeDur = data.bosses[i].modeDur;
			boss.modeChangeDur = data.bosses[i].modeChangeDur;
			textScreen.bosses.Add(boss);
			sceneBosses[data.bosses[i].ID] = boss;
		}


		// heroSubList is rebuilt from the save. The heroes themselves come from heroList and are
		// updated in place.
		Globals.heroSubList.Clear();

		for (int i = 0; i < data.heroes.Count; i++) {
			Hero hero = Globals.heroList[data.heroes[i].heroID];
			hero.level = data.heroes[i].level;
			hero.exp = data.heroes[i].exp;
			hero.upgradePoints = data.heroes[i].upgradePoints;
			hero.x = data.heroes[i].x;
			hero.y = data.heroes[i].y;
			hero.z = data.heroes[i].z;
			hero.curHP = data.heroes[i].curHP;
			hero.maxHP = data.heroes[i].maxHP;
			hero.baseHP = data.heroes[i].baseHP;
			hero.ping = data.heroes[i].ping;
			hero.sacriPingCost = data.heroes[i].sacriPingCost;
			hero.currentPing = data.heroes[i].currentPing;
			hero.curBodyOwnerID = data.heroes[i].curBodyOwnerID;
			hero.aliveFlag = data.heroes[i].aliveFlag;
			hero.wasLevelUpFlag = data.heroes[i].wasLevelUpFlag;
			hero.missCount = data.heroes[i].missCount;
			hero.lagFlag = data.heroes[i].lagFlag;
			// -1 means no cartridge. Otherwise the chosen cartridge also gets this hero as its
			// owner.
			hero.cartridge = data.heroes[i].cartridgeID < 0 ? null : Globals.cartridgeList[data.heroes[i].cartridgeID];
			if (hero.cartridge != null) {
				Globals.cartridgeList[data.heroes[i].cartridgeID].ownerHero = hero;
			}
			// Each saved key is a screen key, and the ping value is stored under that screen's
			// current battle controller. pings is not cleared first, so controllers absent from
			// the save keep their old entries.
			for (int j = 0; j < data.heroes[i].pings.keys.Count; j++) {
				bossID = data.heroes[i].pings.keys[j];
				index = data.heroes[i].pings.values[j];
				textScreen = Globals.screens[bossID];
				hero.pings[textScreen.battleController] = index;
			}
			// Things are attached by index into the rebuilt thingList, and each one gets this hero
			// as its owner.
			hero.things.Clear();
			for (int j = 0; j < data.heroes[i].thingsID.Count; j++) {
				hero.things.Add(Globals.thingList[data.heroes[i].thingsID[j]]);
				Globals.thingList[data.heroes[i].thingsID[j]].ownerHero = hero;
			}
			// Only as many levels as were saved are written; any remaining slots of skills.levels
			// keep their current values.
			for (int j = 0; j < data.heroes[i].skillLevels.Count; j++) {
				hero.skills.levels[j] = data.heroes[i].skillLevels[j];
			}
			// Matches the type 1 check in BuildSnapshot. A shieldingCartridgeID of -1 restores
			// null.
			if (hero.type == 1) {
				((HeroCharacter)hero).hasGrenade = data.heroes[i].hasGrenade;
				((HeroCharacter)hero).modAim = data.heroes[i].modAim;
				((HeroCharacter)hero).modShield = data.heroes[i].modShield;
				((HeroCharacter)hero).modAimTime = data.heroes[i].modAimTime;
				((HeroCharacter)hero).modShieldTime = data.heroes[i].modShieldTime;
				((HeroCharacter)hero).shieldingCartridge = data.heroes[i].shieldingCartridgeID < 0 ? null : Globals.cartridgeList[data.heroes[i].shieldingCartridgeID];
				((HeroCharacter)hero).coverTillPing = data.heroes[i].coverTillPing;
			}
			Globals.heroSubList.Add(hero);
		}

		for (int i = 0; i < data.locationState.Count; i++) {
			// loc is written back after editing; if MapLocation is a struct, changes made to the
			// local copy would otherwise not reach the list.
			MapLocation loc = Globals.mapEditor.locations[i];
			loc.state = data.locationState[i];
			loc.completed = data.locationCompleted[i];
			Globals.mapEditor.locations[i] = loc;
		}
		((ScreenPlanet)Globals.screens[24]).cursorZoneID = data.cursorZoneID;
		// The 3D map and the location signs are refreshed after the location states and cursor
		// zone are set, so they show the loaded values.
		Globals.mapEditor.ApplyTo3D(((ScreenPlanet)Globals.screens[24]).sprt3D);
		((ScreenPlanet)Globals.screens[24]).SetupLocSigns();
		// Entry 0 goes to mini1 and entry 1 to mini2; any further entries are ignored.
		for (int i = 0; i < data.XyCombs.Count; i++) {
			switch (i) {
			case 0:
				((ScreenPlanet)Globals.screens[24]).mini1.complete = data.XyCombs[i].complete;
				((ScreenPlanet)Globals.screens[24]).mini1.wins = data.XyCombs[i].wins;
				((ScreenPlanet)Globals.screens[24]).mini1.stage = data.XyCombs[i].stage;
				break;
			case 1:
				((ScreenPlanet)Globals.screens[24]).mini2.complete = data.XyCombs[i].complete;
				((ScreenPlanet)Globals.screens[24]).mini2.wins = data.XyCombs[i].wins;
				((ScreenPlanet)Globals.screens[24]).mini2.stage = data.XyCombs[i].stage;
				break;
			}
		}

		Globals.visitResetFlags.Clear();
		for (int i = 0; i < data.visitResetFlags.Count; i++) {
			Globals.visitResetFlags.Add(data.visitResetFlags[i]);
		}

		Globals.completeResetFlags.Clear();
		for (int i = 0; i < data.completeResetFlags.Count; i++) {
			Globals.completeResetFlags.Add(data.completeResetFlags[i]);
		}

		Globals.miniDialogFlags.Clear();
		for (int i = 0; i < data.miniDialogFlags.keys.Count; i++) {
			Globals.miniDialogFlags[data.miniDialogFlags.keys[i]] = data.miniDialogFlags.values[i];
		}
		// typeBombActivated is derived rather than saved. It is true only when the
		// DATA_CENTER2_DOWNLOADED flag exists and is true.
		Globals.typeBombActivated = Globals.miniDialogFlags.ContainsKey("DATA_CENTER2_DOWNLOADED") && Globals.miniDialogFlags["DATA_CENTER2_DOWNLOADED"];

		// The resume place chosen by BuildSnapshot is only stored here; this method does not
		// switch the current screen.
		Globals.SAVE_LOADED_PLACE = data.curPlace;

		// после того как подгрузились героии - проставляем orderSave боссам и Орденцам
		for (int i = 0; i < data.battleControllers.Count; i++) {
			// Each entry finds its controller through the screen key saved with it. Heroes, things
			// and bosses must already be restored, because every map below indexes into them.
			BattleController battleController = Globals.screens[data.battleControllers[i].screenID].battleController;
			battleController.battleStartedFlag = data.battleControllers[i].battleStartedFlag;
			battleController.turnCount = data.battleControllers[i].turnCount;
			battleController.tutorialFirstBoss = data.battleControllers[i].tutorialFirstBoss;
			battleController.orderSaveLength = data.battleControllers[i].orderSaveLength;
			battleController.orderSaveChanged = data.battleControllers[i].orderSaveChanged;
			battleController.aimHeroDic.Clear();
			for (int j = 0; j < data.battleControllers[i].aimHeroDic.keys.Count; j++) {
				battleController.aimHeroDic[Globals.heroList[data.battleControllers[i].aimHeroDic.keys[j]]] = Globals.thingList[data.battleControllers[i].aimHeroDic.values[j]];
			}
			battleController.wasHeros.Clear();
			for (int j = 0; j < data.battleControllers[i].wasHeros.keys.Count; j++) {
				battleController.wasHeros[Globals.heroList[data.battleControllers[i].wasHeros.keys[j]]] = data.battleControllers[i].wasHeros.values[j];
			}
			battleController.wasBosses.Clear();
			for (int j = 0; j < data.battleControllers[i].wasBosses.keys.Count; j++) {
				boss = sceneBosses[data.battleControllers[i].wasBosses.keys[j]];
				battleController.wasBosses[boss] = data.battleControllers[i].wasBosses.values[j];
			}
			battleController.order.Clear();
			for (int j = 0; j < data.battleControllers[i].order.Count; j++) {
				OneTurnPerson oneTurnPerson;
				// Type 0 rebuilds a hero slot from heroList, and any other type rebuilds a boss
				// slot from sceneBosses.
				if (data.battleControllers[i].order[j].type == 0) { // hero
					oneTurnPerson = new OneTurnPerson(Globals.heroList[data.battleControllers[i].order[j].heroID],
						data.battleControllers[i].order[j].currentPing);
				} else { // boss
					oneTurnPerson = new OneTurnPerson(sceneBosses[data.battleControllers[i].order[j].bossID],
						data.battleControllers[i].order[j].currentPing);
				} 
				battleController.order.Add(oneTurnPerson);
			}
			// After loading, orderSave is always an array, of length 0 when nothing was saved.
			battleController.orderSave = new OneTurnPerson[data.battleControllers[i].orderSave.Count];
			for (int j = 0; j < data.battleControllers[i].orderSave.Count; j++) {
				OneTurnPerson oneTurnPerson;
				if (data.battleControllers[i].orderSave[j].type == 0) { // hero
					// A -1 index restores a slot holding a null hero or boss instead of failing
					// the lookup.
					index = data.battleControllers[i].orderSave[j].heroID;
					oneTurnPerson = new OneTurnPerson(index < 0 ? null : Globals.heroList[index], // index == -1 <-> battle not yet started
						data.battleControllers[i].orderSave[j].currentPing);
				} else { // boss
					bossID = data.battleControllers[i].orderSave[j].bossID;
					oneTurnPerson = new OneTurnPerson(bossID < 0 ? null : sceneBosses[bossID],
						data.battleControllers[i].orderSave[j].currentPing);
				}
				battleController.orderSave[j] = oneTurnPerson;
			}
			battleController.battleProg.curID = data.battleControllers[i].curIDBattleProg;
			// Only keys present in the save are set; doneFlags keys absent from it keep their
			// current value.
			for (int j = 0; j < data.battleControllers[i].doneFlagsBattleProg.keys.Count; j++) {
				battleController.battleProg.doneFlags[data.battleControllers[i].doneFlagsBattleProg.keys[j]] = data.battleControllers[i].doneFlagsBattleProg.values[j] == 1;
			}
			battleController.battleProg.orderRecords.Clear();
			for (int j = 0; j < data.battleControllers[i].orderRecordsBattleProg.Count; j++) {
				IntList orderRecordsBattleProgList = data.battleControllers[i].orderRecordsBattleProg[j];
				List<BattleProgRecord> orderRecord = new List<BattleProgRecord>();
				battleController.battleProg.orderRecords.Add(orderRecord);
				for (int k = 0; k < orderRecordsBattleProgList.values.Count; k++) {
					// Records are resolved by position in recordSave, which must match the list
					// present when the snapshot was built.
					orderRecord.Add(battleController.battleProg.recordSave[orderRecordsBattleProgList.values[k]]);
				}
			}

			battleController.orderSaveChanged = true; // миссии уже подгузились
			Globals.SAVE_LOADED_START_TURN = true; // чтобы вывести орденцев сразу после подгрузки
		}

		// Buff flags and values are restored last, and nothing earlier in this method reads them.
		Globals.BUFF_accuracy = data.sBUFF_accuracy;
		Globals.BUFF_accuracy_value = data.sBUFF_accuracy_value;
		Globals.BUFF_exp = data.sBUFF_exp;
		Globals.BUFF_exp_value = data.sBUFF_exp_value;
		Globals.BUFF_ping = data.sBUFF_ping;
		Globals.BUFF_ping_value = data.sBUFF_ping_value;
		Globals.BUFF_power = data.sBUFF_power;
		Globals.BUFF_power_value = data.sBUFF_power_value;
		Globals.BUFF_talent = data.sBUFF_talent;
		Globals.BUFF_talent_value = data.sBUFF_talent_value;
		Globals.BUFF_injector = data.sBUFF_injector;
		Globals.BUFF_injector_value = data.sBUFF_injector_value;
		Globals.BUFF_cartridge = data.sBUFF_cartridge;
		Globals.BUFF_cartridge_value = data.sBUFF_cartridge_value;
		Globals.BUFF_glyph = data.sBUFF_glyph;
		Globals.BUFF_glyph_value = data.sBUFF_glyph_value;
		Globals.BUFF_aiming = data.sBUFF_aiming;
		Globals.BUFF_aiming_value = data.sBUFF_aiming_value;

		return true;
	}

}
