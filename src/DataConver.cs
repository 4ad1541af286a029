/*
 * Bridges Lua scripts and the game's C# managers: Register exposes a set of static callbacks as
 * Lua globals, and each reads its arguments off the Lua stack, converts them and pushes any result
 * back. Lua tables, whether passed as arguments or looked up by global name, are copied by
 * SetTable into nested Hashtables and handed to managers fetched from the AppFacade. Other
 * callbacks convert between date strings, epoch values and formatted time text, pack numbers into
 * reversed-byte strings, read a double from a byte buffer, map numbers to text anchors and add
 * components to GameObjects. Register must run first, since it stores the Lua state, the facade
 * and the 1970 epoch that the later calls read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LuaInterface;
using LuaFramework;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Used to parse lua returned tables
public static class DataConver
{
    /// <summary>
    /// Buffer and reader used by impl_readFloat; Init creates them once and each read refills the
    /// same stream.
    /// </summary>
    static MemoryStream memStream;
    static BinaryReader reader;
    /// <summary>
    /// Set by Register; every manager lookup in the callbacks goes through it, so those callbacks
    /// depend on Register having run.
    /// </summary>
    static AppFacade Appinstance = null;
    static LuaState luastate = null;
    /// <summary>
    /// Unix epoch, 1970-01-01 00:00:00, used by ConverToUTC and GetUTCTime; it holds
    /// DateTime.MinValue until Register assigns it.
    /// </summary>
    static System.DateTime initTime;
    /// <summary>
    /// Reused by every GetUTCTime call, which empties it before formatting.
    /// </summary>
    static StringBuilder strbuild = new StringBuilder();

    /// <summary>
    /// Exposes each callback as a global Lua function under the quoted name; for GetSystemLanguage
    /// the Lua name, get_system_language, differs from the C# name.
    /// </summary>
    public static void Register(LuaState state, AppFacade instance)
    {
        luastate = state;
        // A null module name makes the functions registered below global in Lua.
        state.BeginModule(null);
        
        state.RegFunction("impl_readFloat", impl_readFloat);
        state.RegFunction("impl_ShortToStream", impl_ShortToStream);
        state.RegFunction("impl_UShortToStream", impl_UShortToStream);
        state.RegFunction("impl_IntToStream", impl_IntToStream);
        state.RegFunction("impl_UIntToStream", impl_UIntToStream);
        state.RegFunction("impl_Int64ToStream", impl_Int64ToStream);
        state.RegFunction("GetTable", GetTable);
        state.RegFunction("NotifyPanelUpdate", NotifyPanelUpdate);
        state.RegFunction("GetTime", GetTime);
        state.RegFunction("GetUTCTime", GetUTCTime);
        state.RegFunction("RemoveMapPos", RemoveMapPos);
        state.RegFunction("GetNewMsgTable", GetNewMsgTable);
        state.RegFunction("GetGiftTable", GetGiftTable);
        state.RegFunction("GetNewSharePosTable", GetNewSharePosTable);
        state.RegFunction("GetNewShareReport", GetNewShareReport);
        state.RegFunction("SetTGTS", SetTGTS);
        state.RegFunction("get_system_language", GetSystemLanguage);
        state.RegFunction("SetTextAnchor", SetTextAnchor);
        state.RegFunction("ConverToUTC", ConverToUTC);
        
        state.RegFunction("LuaAddComponent", LuaAddComponent);
        state.EndModule();
        Appinstance = instance;
        initTime = new System.DateTime(1970, 1, 1, 0, 0, 0);
    }

    /// <summary>
    /// Creates the stream and reader on the first call and returns at once on later calls, so
    /// calling it before every use only costs a null check.
    /// </summary>
    public static void Init()
    {
        if (null!=memStream)
            return;
        memStream = new System.IO.MemoryStream();
        reader = new System.IO.BinaryReader(memStream);
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int ConverToUTC(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        string strTime = ToLua.CheckString(L, 1);
        string[] timeStrList = strTime.Split('-');
        int[] timeList = new int[6];
        // Missing parts stay 0 and parts past the sixth are ignored; TryParse leaves 0 in a slot
        // whose text is not a number.
        for (int i = 0; i < timeStrList.Length && i < 6; ++i)
        {
            int.TryParse(timeStrList[i] , out timeList[i]);
        }

        System.DateTime dtTime = new System.DateTime(timeList[0], timeList[1], timeList[2], timeList[3], timeList[4], timeList[5]);

        // TotalMilliseconds is a double; Convert.ToInt64 rounds it to the nearest long.
        long gtm = System.Convert.ToInt64(((dtTime - initTime).TotalMilliseconds));

        LuaDLL.lua_pushnumber(L, gtm);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int NotifyPanelUpdate(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        string strkey = ToLua.CheckString(L, 1);
        GameManager gameManager = Appinstance.GetManager<GameManager>("GameManager");
        gameManager.UpdatePanel(strkey);
        return 0;
    }


    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int RemoveMapPos(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 2);
        int nx = (int)LuaDLL.luaL_checknumber(L, 1);
        int ny = (int)LuaDLL.luaL_checknumber(L, 2);
        CacheManager cacheManager = Appinstance.GetManager<CacheManager>("CacheManager");
        cacheManager.RemoveDataByPos(nx, ny);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetNewMsgTable(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        LuaTable table = ToLua.CheckLuaTable(L, 1);

        ChatManager chatManager = Appinstance.GetManager<ChatManager>("ChatManager");
        Hashtable resulthash = new Hashtable();

        // SetTable disposes the LuaTable it is given, so table must not be used after this call.
        SetTable(table, ref resulthash);
        
        chatManager.SetNewMsgHash(resulthash);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetNewSharePosTable(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        LuaTable table = ToLua.CheckLuaTable(L, 1);

        ChatManager chatManager = Appinstance.GetManager<ChatManager>("ChatManager");
        Hashtable resulthash = new Hashtable();

        SetTable(table, ref resulthash);

        chatManager.SetNewPositionMsgHash(resulthash);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetNewShareReport(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        LuaTable table = ToLua.CheckLuaTable(L, 1);

        ChatManager chatManager = Appinstance.GetManager<ChatManager>("ChatManager");
        Hashtable resulthash = new Hashtable();

        SetTable(table, ref resulthash);

        chatManager.SetNewMailMsgHash(resulthash);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetGiftTable(IntPtr L)
    {
        ToLua.CheckArgsCount( L, 1);
        LuaTable table = ToLua.CheckLuaTable(L, 1); 

        ChatManager chatManager = Appinstance.GetManager<ChatManager>("ChatManager");
        Hashtable resulthash = new Hashtable();

        SetTable(table, ref resulthash);

        chatManager.SetNewGiftHash(resulthash);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int SetTGTS(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        LuaTable table = ToLua.CheckLuaTable(L, 1);

        GameManager gameManager = Appinstance.GetManager<GameManager>("GameManager");
        Hashtable resulthash = new Hashtable();

        SetTable(table, ref resulthash);

        gameManager.SetTGTS(resulthash);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int SetTextAnchor(IntPtr L)
    {
        ToLua.CheckArgsCount(L , 1);
        int intVal = (int)(long)ToLua.CheckLuaInteger64(L, 1);
        switch (intVal)
        {
            case 0:
                ToLua.Push(L, TextAnchor.UpperLeft);
                break;
            case 1:
                ToLua.Push(L, TextAnchor.UpperCenter);
                break;
            case 2:
                ToLua.Push(L, TextAnchor.UpperRight);
                break;
            case 3:
                ToLua.Push(L, TextAnchor.MiddleLeft);
                break;
            case 4:
                ToLua.Push(L, TextAnchor.MiddleCenter);
                break;
            case 5:
                ToLua.Push(L, TextAnchor.MiddleRight);
                break;
            case 6:
                ToLua.Push(L, TextAnchor.LowerLeft);
                break;
            case 7:
                ToLua.Push(L, TextAnchor.LowerCenter);
                break;
            case 8:
                ToLua.Push(L, TextAnchor.LowerRight);
                break;
        }
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetTable(IntPtr L)
    {
        ToLua.CheckArgsCount(L , 1);
        string strname = ToLua.CheckString(L, 1);

        Util.Log("Get Table " + strname + "From Lua");
        LuaTable table = luastate.GetTable(strname);
        if (table == null)
        {
            return 0;
        }
        Hashtable resulthash = null;

        switch (strname)
        {
            case "chat_uilist.ChildSizeList":
                // resulthash is still null here, so SetTable allocates a new Hashtable for
                // UIChatList.
                SetTable(table, ref resulthash);
                UIChatList.SetTable(resulthash);
                break;
            case "flag_data":
                {
                    MapManager mapmanager = Appinstance.GetManager<MapManager>("MapManager");
                    // The manager's own Hashtable is cleared and refilled in place; the Set call
                    // afterwards still matters when the getter returned null and SetTable had to
                    // allocate a new one. The cases below repeat this get, refill, set sequence.
                    resulthash = mapmanager.GetFlagHash();
                    SetTable(table, ref resulthash);  

                    mapmanager.SetFlagHash(resulthash);
                }
                break;

            case "_GameData.user_info":
                {
                    GameManager gameManager = Appinstance.GetManager<GameManager>("GameManager");
                    resulthash = gameManager.GetHash();

                    SetTable(table, ref resulthash);

                    gameManager.SetHash(resulthash);
                }
                break;
            case "_GameData.grid_info":
                {
                    MapManager mapmanager = Appinstance.GetManager<MapManager>("MapManager");
                    resulthash = mapmanager.GetWorldHash();

                    SetTable(table, ref resulthash);
                
                    mapmanager.SetHash(resulthash);
                }
                break;
            case "_GameData.building_info_kv":
                {
                    CityManager cityManager = Appinstance.GetManager<CityManager>("CityManager");
                    resulthash = cityManager.GetBuildHash();

                    SetTable(table, ref resulthash);

                    cityManager.SetBuildHash(resulthash);
                }
                break;
            case "_GameData.march_list_info":
                {
                    MarchManager marchManager = Appinstance.GetManager<MarchManager>("MarchManager");
                    resulthash = marchManager.GetMarchHash();

                    SetTable(table, ref resulthash);

                    marchManager.SetHash(resulthash);
                }
                break;
            case "GLobalConst":
                {
                    GameManager gameManager = Appinstance.GetManager<GameManager>("GameManager");
                    resulthash = gameManager.globalConstHash;
                    SetTable(table, ref resulthash);
                    gameManager.globalConstHash = resulthash;
                }
                break;
            case "update_check.updatetable":
                {
                    UpdateManager updateManager = Appinstance.GetManager<UpdateManager>("UpdateManager");
                    // A new Hashtable is built for each update request instead of reusing one held
                    // by the manager.
                    resulthash = null;
                    SetTable(table, ref resulthash);
                    updateManager.StartUpdateByHash(resulthash);
                }
                break;
            case "game_server_version":
            // Both names lead to the same SaveVerSion call, so DBManager receives only the table
            // contents, not which name they came from.
            case "game_local_version":
                {
                    DBManager dbManager = Appinstance.GetManager<DBManager>("DBManager");
                    resulthash = null;
                    SetTable(table, ref resulthash);
                    dbManager.SaveVerSion(resulthash);                 
                }
                break;
                
            default:
                break;
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetSystemLanguage(IntPtr L)
    {
        string strLanguage = Application.systemLanguage.ToString();

        LuaDLL.lua_pushstring(L, strLanguage.ToLower());
            
            return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetTime(IntPtr L)
    {
        GameManager gameManager = Appinstance.GetManager<GameManager>("GameManager");
        long gtm = gameManager.GetCurTime();
         LuaDLL.lua_pushnumber(L, gtm);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GetUTCTime(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);
        double gtm = LuaDLL.luaL_checknumber(L, 1);
        System.DateTime dtTime = initTime.AddSeconds(gtm);

        // Setting Length to 0 empties the shared builder so text from the previous call is not
        // kept.
        strbuild.Length = 0;
        strbuild.Append(dtTime.Year + "/");

        if (dtTime.Month < 10)
        {
            strbuild.Append("0" + dtTime.Month + "/");
        }
        else
        {
            strbuild.Append(dtTime.Month + "/");
        }

        if (dtTime.Day < 10)
        {
            strbuild.Append("0" + dtTime.Day + " ");
        }
        else
        {
            strbuild.Append(dtTime.Day + " ");
        }

        if (dtTime.Hour < 10)
        {
            strbuild.Append("0" + dtTime.Hour+ ":");
        }
        else
        {
            strbuild.Append(dtTime.Hour + ":");
        }
        if (dtTime.Minute < 10)
        {
            strbuild.Append("0" + dtTime.Minute + ":");
        }
        else
        {
            strbuild.Append(dtTime.Minute + ":");
        }

        if (dtTime.Second < 10)
        {
            strbuild.Append("0" + dtTime.Second);
        }
        else
        {
            strbuild.Append(dtTime.Second );
        }

        LuaDLL.lua_pushstring(L, strbuild.ToString());
        
        return 1;
    }



    /// <summary>
    /// C#-side counterpart of GetTable: returns a new Hashtable copy of the named Lua global table,
    /// or null when the lookup yields no table.
    /// </summary>
    public static Hashtable GetPanelData(string strName)
    {
        LuaTable table = luastate.GetTable(strName);
        if (table != null)
        {
            Hashtable resulthash = null;
            SetTable(table, ref resulthash);       
            return resulthash;
        }
        return null;
    }
    /// <summary>
    /// Copies a Lua table into hash recursively: nested Lua tables become new Hashtables and other
    /// values are stored as tolua converted them. A null hash is allocated; an existing one is
    /// cleared first, so a caller passing a manager's table keeps the same object but loses its old
    /// entries. The table and each nested table are disposed during the copy.
    /// </summary>
    public static void SetTable(LuaTable table, ref Hashtable hash)
    {
        if (null == hash)
        {
            hash = new Hashtable();
        }
        hash.Clear();
        LuaDictTable dictable = table.ToDictTable();
        IEnumerator<DictionaryEntry> it = dictable.GetEnumerator();
        table.Dispose();
        while (it.MoveNext())
        {
            DictionaryEntry keyValues = it.Current;
            // The runtime type is compared exactly, so only values that are LuaTable itself are
            // recursed into; all others are stored as they are.
            if (keyValues.Value.GetType() == typeof(LuaTable))
            {
                Hashtable tempTable = new Hashtable();
                SetTable((LuaTable)keyValues.Value, ref tempTable);
                hash.Add(keyValues.Key, tempTable);
            }
            else
            {
                hash.Add(keyValues.Key, keyValues.Value);
            }

        }
        it.Dispose();
        dictable.Dispose();

    }

    /// <summary>
    /// Walks the table at stack slot nIndex with lua_next, starting from a pushed nil key, and
    /// builds a Hashtable keyed by each key's string form. Numbers are stored as float, strings and
    /// booleans as they are, and nested tables by recursing on the value's stack slot; a repeated
    /// string form overwrites the earlier entry.
    /// </summary>
    static Hashtable ParseTable(IntPtr L, int nIndex)
    {
        LuaDLL.lua_pushnil(L);

        Hashtable hashtable = new Hashtable();

        while (LuaDLL.lua_next(L, nIndex) != 0)
        {
            string strKey = LuaDLL.lua_tostring(L, -2);

            Util.Log("Parse Key:" + strKey);

            LuaTypes eType = LuaDLL.lua_type(L, -1);
            switch (eType)
            {
                case LuaTypes.LUA_TNUMBER:
                    {
                        // float keeps about seven significant digits, so 16777217 is stored as
                        // 16777216.
                        float dVal = (float)LuaDLL.luaL_checknumber(L, -1);
                        if(hashtable.ContainsKey(strKey))
                        {
                            hashtable[strKey] = dVal;
                        }
                        else
                        {
                            hashtable.Add(strKey, dVal);
                        }
                    }
                    break;
                case LuaTypes.LUA_TSTRING:
                    {
                        string strVal = LuaDLL.lua_tostring(L, -1);
                        if (hashtable.ContainsKey(strKey))
                        {
                            hashtable[strKey] = strVal;
                        }
                        else
                        {
                            hashtable.Add(strKey, strVal);
                        }
                    }
                    break;
                case LuaTypes.LUA_TTABLE:
                    {
                        int top = LuaDLL.lua_gettop(L);
                        Hashtable tempTable = ParseTable(L, top);
                        if (tempTable == null)
                        {
                            continue;
                        }
                        if (hashtable.ContainsKey(strKey))
                        {
                            hashtable[strKey] = tempTable;
                        }
                        else
                        {
                            hashtable.Add(strKey, tempTable);
                        }
                    }
                    break;
                case LuaTypes.LUA_TBOOLEAN:
                    {
                        bool val = LuaDLL.lua_toboolean(L, -1);
                        if (hashtable.ContainsKey(strKey))
                        {
                            hashtable[strKey] = val;
                        }
                        else
                        {
                            hashtable.Add(strKey, val);
                        }
                    }
                    break;
                default:
                    continue;
            }

            // Pops the value so the key stays on top for the next lua_next call.
            LuaDLL.lua_pop(L, 1);
        }

        return hashtable;
    }


    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int impl_readFloat(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);

        byte[] src = ToLua.CheckByteBuffer(L, 1);
        double f = 0;
        try
        {
            Init();
            // SetLength(0) discards the previous call's bytes, so the stream holds only this
            // buffer before it is rewound and read.
            memStream.SetLength(0);
            memStream.Seek(0, System.IO.SeekOrigin.End);
            memStream.Write(src, 0, src.Length);
            memStream.Seek(0, System.IO.SeekOrigin.Begin);
            f = reader.ReadDouble();
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }
     
        LuaDLL.lua_pushnumber(L, f);
        
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int impl_ShortToStream(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);

        short num = (short)LuaDLL.luaL_checknumber(L, 1);

        byte[] src = null;
        try
        {
            Init();
            src = System.BitConverter.GetBytes(num);
            Array.Reverse(src);
            // lua_pushlstring takes an explicit length, so zero bytes inside the value are kept in
            // the Lua string.
            LuaDLL.lua_pushlstring(L, src, src.Length);
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int impl_UShortToStream(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);

        ushort num = (ushort)LuaDLL.luaL_checknumber(L, 1);

        byte[] src = null;
        try
        {
            Init();
            src = System.BitConverter.GetBytes(num);
            Array.Reverse(src);
            LuaDLL.lua_pushlstring(L, src, src.Length);
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int impl_IntToStream(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);

        int num = (int)LuaDLL.luaL_checknumber(L, 1);

        byte[] src = null;
        try
        {
            Init();
            src = System.BitConverter.GetBytes(num);
            Array.Reverse(src);
            LuaDLL.lua_pushlstring(L, src, src.Length);
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int impl_UIntToStream(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);

        uint num = (uint)LuaDLL.luaL_checknumber(L, 1);

        byte[] src = null;
        try
        {
            Init();
            src = System.BitConverter.GetBytes(num);
            Array.Reverse(src);
            LuaDLL.lua_pushlstring(L, src, src.Length);
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int impl_Int64ToStream(IntPtr L)
    {
        ToLua.CheckArgsCount(L, 1);

        // The argument arrives as a double, so integers above 2^53 are already rounded before the
        // cast to long.
        long num = (long)LuaDLL.luaL_checknumber(L, 1);

        byte[] src = null;
        try
        {
            Init();
            src = System.BitConverter.GetBytes(num);
            Array.Reverse(src);
            LuaDLL.lua_pushlstring(L, src, src.Length);
        }
        catch (Exception e)
        {
            return LuaDLL.toluaL_exception(L, e);
        }

        return 1;
    }

    #region Lua扩展
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int LuaAddComponent(IntPtr L)
    {
        string errorInfo = string.Empty;
        ToLua.CheckArgsCount(L, 2);
        object singleObj = luastate.CheckObject(1, typeof(GameObject), out errorInfo);
        string componentName = luastate.CheckString(2, out errorInfo);

        Type componentType = Type.GetType(componentName);
        if (singleObj != null && componentType != null)
        {
            GameObject go = singleObj as GameObject;
            if (go != null && go.GetComponent(componentName) == null)
            {
                go.AddComponent(componentType);
            }
        }
        return 1;
    }
    #endregion
}
