/*
 * Keeps the game's managers in one dictionary keyed by name. StartUp first empties the dictionary.
 * It then puts fifteen manager components on a new GameObject named GameManager, registers each
 * under a name, and calls Init on the GameManager last. GetManager finds an entry by name and
 * casts it to the asked type. The registered names are the strings that Base uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaFramework;

/// <summary>
/// Creates the managers as components of one GameObject and finds them by their registered names.
/// </summary>
public class AppFacade
{
    private static AppFacade instance;
    private Dictionary<string, object> ManagerList = new Dictionary<string, object>();

    /// <summary>
    /// The instance is created on the first read and reused after that.
    /// </summary>
    public static AppFacade Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AppFacade();
            }
            return instance;
        }
    }

    /// <summary>
    /// 启动框架：添加管理器，然后初始化游戏
    /// </summary>
    public void StartUp()
    {
        // Only the dictionary is emptied here; a GameManager object from an earlier start is not
        // touched.
        ManagerList.Clear();
        GameObject managerobj = new GameObject("GameManager");
        AddManager<GameManager>(managerobj, "GameManager");
        AddManager<LuaManager>(managerobj, "LuaManager");
        AddManager<PanelManager>(managerobj, "PanelManager");
        AddManager<MapManager>(managerobj, "MapManager");
        AddManager<CityManager>(managerobj, "CityManager");
        AddManager<MarchManager>(managerobj, "MarchManager");
        AddManager<WarManager>(managerobj, "WarManager");
        AddManager<CacheManager>(managerobj, "CacheManager");
        AddManager<ChatManager>(managerobj, "ChatManager");
        AddManager<DBManager>(managerobj, "DBManager");
        AddManager<LogManager>(managerobj, "LogManager");
        AddManager<UpdateManager>(managerobj, "UpdateManager");
        AddManager<MusicManager>(managerobj, "MusicManager");
        // These two names differ from their type names: ImageManger is stored as "ImageManager"
        // and SDKManager as "SDK".
        AddManager<ImageManger>(managerobj, "ImageManager");
        AddManager<SDKManager>(managerobj, "SDK");
        // Init runs after every manager is registered, so it can look any of them up.
        GetManager<GameManager>("GameManager").Init();
    }

    private void AddManager<T>(GameObject obj, string strName) where T : Component
    {
        // The indexer replaces an entry with the same name; Add would throw on a duplicate name.
        ManagerList[strName] = obj.AddComponent<T>();
    }

    /// <summary>
    /// The manager registered under that name, or null.
    /// </summary>
    public T GetManager<T>(string strName) where T : class
    {
        object mager;
        if (!ManagerList.TryGetValue(strName, out mager))
        {
            return null;
        }
        // A name that is not registered gives null, and so does an entry that is not a T.
        return mager as T;
    }
}
