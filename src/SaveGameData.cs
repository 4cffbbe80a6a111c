/*
 * Plain [Serializable] classes that JsonUtility turns into the save file's JSON: SaveGameData is
 * the root, and the other classes are its nested records. JsonUtility cannot write dictionaries or
 * lists of lists, so maps are flattened into IntIntMap pairs of parallel lists and nested lists
 * are wrapped in IntList. List fields start as empty lists, so code that fills a snapshot can call
 * Add without creating them first.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveGameData
{
    // Флаг обучения
    public bool tutLocationComplete;

    // Общие данные локации
    public int cursorZoneID;
    public StringBoolIntMap miniDialogFlags;
    public int curPlace;
    public bool makeStartTurn;

    // Бонусы секторов (BattleController.CS_SectorBonus)
    public bool sBUFF_accuracy;
    /// <summary>
    /// Each sBUFF_ flag sits beside its own _value float, and the value is stored whether or not
    /// the flag is set.
    /// </summary>
    public float sBUFF_accuracy_value;

    public bool sBUFF_exp;
    public float sBUFF_exp_value;

    public bool sBUFF_ping;
    public float sBUFF_ping_value;

    // Бонусы секторов (Things.SectorBonus)
    public bool sBUFF_power;
    public float sBUFF_power_value;

    public bool sBUFF_talent;
    public float sBUFF_talent_value;

    public bool sBUFF_injector;
    public float sBUFF_injector_value;

    public bool sBUFF_cartridge;
    public float sBUFF_cartridge_value;

    public bool sBUFF_glyph;
    public float sBUFF_glyph_value;

    public bool sBUFF_aiming;
    public float sBUFF_aiming_value;

    /// <summary>
    /// Set to 1 on every newly built object, so each written save carries 1 unless code changes it
    /// before saving.
    /// </summary>
    public int saveVersion = 1;

    public List<ThingState> things = new List<ThingState>();


    public List<CartridgeState> cartridges = new List<CartridgeState>();

   // Библиотека схематиков
    public List<SchematicState> schematics = new List<SchematicState>();

    public List<int> schematicsHave = new List<int>();      // Schematic.type
    /// <summary>
    /// Each inner list is wrapped in an IntList, so one entry appears in the JSON as an object
    /// holding a values array.
    /// </summary>
    public List<IntList> schematicsOrder = new List<IntList>(); // BattleControllerState.order

    // Боссы
    public List<BossState> bosses = new List<BossState>();

    // Герои (игроки)
    public List<HeroState> heroes = new List<HeroState>();

    // Геймконтроллер
    public List<BattleControllerState> battleControllers = new List<BattleControllerState>();

    /// <summary>
    /// Plain int lists, which JsonUtility writes directly as JSON arrays without a wrapper.
    /// </summary>
    public List<int> locationState = new List<int>();     // BaseLocation.stateFlags
    public List<int> locationCompleted = new List<int>(); // BaseLocation.curDialogIDs

    public List<XyCombState> XyCombs = new List<XyCombState>(); // во всех локациях
    
    // Для сброса флагов состояний в локациях при переходе на новое место
    public List<string> visitResetFlags = new List<string>();
    /// <summary>
    /// Both reset lists hold strings, which are written as plain JSON arrays of text.
    /// </summary>
    public List<string> completeResetFlags = new List<string>();
}

// Вспомогательные контейнеры, чтобы JsonUtility мог сериализовать списки

[Serializable]
public class IntList
{
    public List<int> values = new List<int>();
}

[Serializable]
public class IntIntMap
{
    /// <summary>
    /// A map is stored as two parallel lists paired by position: the entries 1→5 and 3→7 become
    /// keys [1,3] and values [5,7].
    /// </summary>
    public List<int> keys = new List<int>();
    public List<int> values = new List<int>();
}

[Serializable]
public class ThingState
{
    public int type;
    public int subtype;
    public int curUsesCount;
}

//----------------------------------------------------

[Serializable]
public class HeroState
{
    public int heroID;      // HeroRecord.heroType

    public int level;
    public int exp;
    public int upgradePoints;

    /// <summary>
    /// The position is kept as three separate floats rather than as a vector.
    /// </summary>
    public float x, y, z;
    public int curHP;
    public int maxHP;
    public int baseHP;

    public int ping;
    public int sacriPingCost;
    public IntIntMap pings;
    public int currentPing;
    public int curBodyOwnerID; //-1, 0,..., maxLinked-1 

    public bool aliveFlag;
    public bool wasLevelUpFlag;
    public int missCount;
    public bool lagFlag;

    public int cartridgeID;
    public bool hasGrenade;
    public bool modAim;
    public bool modShield;
    public float modAimTime;
    public float modShieldTime;
    public int shieldingCartridgeID;
    public int coverTillPing;

    public List<int> skillLevels = new List<int>();
    public List<int> thingsID = new List<int>();
}

//----------------------------------------------------
// Брелок
//----------------------------------------------------

[Serializable]
public class CartridgeState
{
    public int type;
}

//----------------------------------------------------
// Схемы и меню схематиков
//----------------------------------------------------

[Serializable]
public class SchematicState
{
    public int type;
    public int subtype;
    public int category;
    public int heroType;
    public bool cloneLock;

    public string nameRes;
    public string iconCSName;
    public string iconBackCSName;

    public int resCurCount;
}

//----------------------------------------------------
// Боссы
//----------------------------------------------------

[Serializable]
public class BossState
{
    public int ID;

    public int type;
    public float x, y, z;

    public int curHP;
    public int maxHP;
    public int currentPing;

    public bool enabled;
    public bool iAmDead;

    public int tag;
    public int tagInt;

    public bool modeSwitchingFlag;
    public bool modeChangeFlag;

    public int mode;
    public int modesCount;
    public float modeDur;
    public float modeChangeDur;

    public int screenID;
}

//----------------------------------------------------
// Геймконтроллер
//----------------------------------------------------

[Serializable]
public class BattleControllerState
{
    public int screenID;

    public bool battleStartedFlag;

    public IntIntMap aimHeroDic;

    public int turnCount;
    public bool tutorialFirstBoss;

    public int orderSaveLength;
    public bool orderSaveChanged;

    public IntIntMap wasHeros;
    public IntIntMap wasBosses;

    public IntIntMap doneFlagsBattleProg;
    public int curIDBattleProg;

    /// <summary>
    /// order and orderSave use the same record type, so both lists serialize in the same shape.
    /// </summary>
    public List<OneTurnPersonState> order = new List<OneTurnPersonState>();
    public List<OneTurnPersonState> orderSave = new List<OneTurnPersonState>();

    /// <summary>
    /// Another list of lists, held in IntList wrappers like schematicsOrder.
    /// </summary>
    public List<IntList> orderRecordsBattleProg = new List<IntList>();
}

[Serializable]
public class OneTurnPersonState
{
    //  сущность игрока
    public int type;
    public int currentPing;

    /// <summary>
    /// Both ID fields are written for every record, whatever its type.
    /// </summary>
    public int bossID;   // BattleTurnController.CS_Boss.ID
    public int heroID;   // BattleTurnController.CS_Hero.HERO.data.heroType
}

//-------------------------------------------------------------------------
//XyCombState
[Serializable]
public class XyCombState
{
    /// <summary>
    /// XyCombs holds one of these per entry: a completion flag and two counters.
    /// </summary>
    public bool complete;
    public int wins;
    public int stage;
}
//-------------------------------------------------------------------------
