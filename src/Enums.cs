// The game's enums, with the members the code uses.

public enum GameState
{
    /// <summary>
    /// The values are explicit: 0 to 7, then 9 and 10, with 8 left out.
    /// </summary>
    Game_CheckDB = 0,
    Game_Update = 1,
    Game_LoadLua = 2,
    Game_ConnectSever = 3,
    Game_ReciveDataAndLoad = 4,
    Game_StartGame = 5,
    Game_LogFail = 6,
    Game_Playing = 7,
    City = 9,       //城内，点击有特效
    Plot = 10,      //剧情
}

/// <summary>
/// No values are given, so the members run 0 to 12 in this order, and moving one renumbers
/// everything after it.
/// </summary>
public enum GameStartTimeNode
{
    Game_Start,
    Game_CheckDB,
    Game_CheckDBOK,
    Game_LoadBaseLua,
    Game_LoadLUADll,
    Game_LoadGameLua,
    Game_RequireLua,
    Game_CityGround,
    Game_LoadPic_UI3,
    Game_UiPic_equip_material,
    Game_UiPic_uipic,
    Game_UiPic_item,
    Game_UiPic_mapback,
}

public enum Phone_Performance_Level
{
    /// <summary>
    /// These start at 1, so 0 is not a member.
    /// </summary>
    LEVEL_512M = 1,
    LEVEL_1024M = 2,
    LEVEL_2048M = 3,
    LEVEL_MAX = 4,  //未设置
}

public enum SettingType
{
    set_music,
    set_sound,
    set_phonelv,
    set_Lang,
    set_dbversion,
    set_accountname,
    set_password,
    set_userid,
    set_accounttype,
    set_serverid,
    set_regionid,
    set_serverip,
}

/// <summary>
/// These values are the channel index: they select the entry in each KeyConst array, and
/// AppConst.nLoginType holds one of them.
/// </summary>
public enum SDK_Type
{
    BINDTYPE_JALSAVIA = 0,
    BINDTYPE_YIJIE = 1,
    BINDTYPE_Quick = 2,
}

public enum WorldBuildType
{
    /// <summary>
    /// Explicit values from 0 to 6.
    /// </summary>
    Type_Base = 0,
    Type_City = 1,
    Type_Res = 2,
    Type_Fort = 3,
    Type_Land = 4,
    Type_Alliance = 5,
    Type_Rebel = 6,
}

public enum ResType
{
    None = 0,
}

public enum AnimaType
{
}

public enum DBCtrlType
{
    /// <summary>
    /// Implicit values from 0 to 3, in this order.
    /// </summary>
    Type_Open,
    Type_Get,
    Type_Updata,
    Type_Del,
}

public enum SpecialBuild
{
    FightTown = 10,  //主城
}

public enum CommandCmd
{
    CMD_TROOP_BACK = 2,
}

public enum MarchType
{
    MARCH_RESOURCE = 1,
}

public enum LineType
{
    /// <summary>
    /// These values index LineAnima's colour table: 0 is green, 1 is light blue and 2 is red.
    /// </summary>
    LinType_Mine = 0,
    LinType_Own = 1,
    LinType_Enemy = 2,
}
